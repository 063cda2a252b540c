/*
 * Mutable holder for one sheet entry, with six properties that each read and write their own
 * private field without checks.
 */
namespace TAX.HTKK.Utilities.Core
{
    public class HTKKSheetInMenu
    {
        /// <summary>
        /// Until assigned, this stays 0 and every string field here stays null.
        /// </summary>
        int _stt;
        public int stt { get { return _stt; } set { _stt = value; } }

        string _id;
        public string id { get { return _id; } set { _id = value; } }

        string _sheetName;
        public string sheetName { get { return _sheetName; } set { _sheetName = value; } }

        /// <summary>
        /// Active is a string rather than a bool, so it stores any text or null as given.
        /// </summary>
        string _Active;
        public string Active { get { return _Active; } set { _Active = value; } }

        string _dataFile;

        public string dataFile
        {
            get { return _dataFile; }
            set { _dataFile = value; }
        }

        string _version;

        public string version
        {
            get { return _version; }
            set { _version = value; }
        }
    }
}
