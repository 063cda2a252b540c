using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace HTKKSerializer
{
    /// <summary>Reads the catalogue files (danhmuc, dmconfig) and copies catalogue items.</summary>
    public class Serializer
    {
        /// <summary>The object an XML text holds, written by XmlSerializer (as dmconfig.ToXML does).</summary>
        public T Deserialize<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>An independent copy of a [Serializable] object graph.</summary>
        public static T DeepCopy<T>(T obj)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
