/*
 * Loads an XML file once in the constructor. GetMessage then scans every Infor element and returns
 * the Msg attribute of the last one whose ID equals the given id.
 */
using System.Xml;

namespace TAX.HTKK.Utilities.Entity
{
    public class XMLMessage
    {
        /// <summary>
        /// Keeps the last found message between calls, so a lookup with no match returns the
        /// previous result, or null before any match.
        /// </summary>
        private string msg;
        private string _PathFile;

        public string PathFile
        {
            get { return _PathFile; }
            set { _PathFile = value; }
        }
        private XmlDocument _XDocument;

        public XmlDocument XDocument
        {
            get { return _XDocument; }
            set { _XDocument = value; }
        }
        public XMLMessage(string pathFile)
        {
            PathFile = pathFile;
            XDocument = new XmlDocument();
            XDocument.Load(PathFile);
        }
        public string GetMessage(string id)
        {
            XmlNodeList nodeList = XDocument.GetElementsByTagName("Infor");
            for (int i = 0; i < nodeList.Count; i++)
            {
                if (id == nodeList[i].Attributes["ID"].Value)
                {
                    msg = nodeList[i].Attributes["Msg"].Value;
                }
            }
            return msg;
        }
    }
}
