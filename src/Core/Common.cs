using System.IO;
using System.Xml.Serialization;

namespace Core
{
    /// <summary>
    /// Serializes the engine's models to xml and back
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// To write an object as XmlSerializer xml
        /// </summary>
        public static string Serialize<T>(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// To read an object back from XmlSerializer xml
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
