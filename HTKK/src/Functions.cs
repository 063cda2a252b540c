using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public static class Functions
    {
        /// <summary>
        /// Reads a catalogue of INTERFACE_INI whose items carry Value="code###name" and returns
        /// it keyed by the name shown in the drop-down, so the code of a picked text is
        /// dictionary[text]. The first item of a repeated name wins.
        /// </summary>
        public static Dictionary<string, string> getDictionary(string catalogueXml)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(HTKKConfig.INTERFACE_INI + "\\" + catalogueXml);
            foreach (XmlNode item in doc.SelectNodes("//*[@Value]"))
            {
                string[] parts = Regex.Split(item.Attributes["Value"].Value, "###");
                if (parts.Length < 2) continue;
                if (!dic.ContainsKey(parts[1]))
                    dic.Add(parts[1], parts[0]);
            }
            return dic;
        }
    }
}
