using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// What HTKKToKhaiImpl.WriteXml writes into a data file: the Value of the Cell whose CellID is
    /// the key (the text before the first comma), and the Version of the file.
    /// </summary>
    public class HTKKToKhaiInfo
    {
        public List<KeyValuePair<string, string>> ListConfigCells { get; set; }
        public string Version { get; set; }
    }
}
