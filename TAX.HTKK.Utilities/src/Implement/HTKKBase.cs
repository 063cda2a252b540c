using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace TAX.HTKK.Utilities.Implement
{
    /// <summary>
    /// What the implementation classes share for their info type T: reading it from its XML form
    /// and listing infos as a table.
    /// </summary>
    public class HTKKBase<T>
    {
        /// <summary>
        /// Replaces info with the object the XML serializes.
        /// </summary>
        protected void XmlToObject(string xml, ref T info)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                info = (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// One column per public property of T, one row per info.
        /// </summary>
        protected DataTable ToDataTable(List<T> infos)
        {
            DataTable table = new DataTable(typeof(T).Name);
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
                table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            foreach (T info in infos)
            {
                DataRow row = table.NewRow();
                foreach (PropertyInfo property in properties)
                    row[property.Name] = property.GetValue(info, null) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
