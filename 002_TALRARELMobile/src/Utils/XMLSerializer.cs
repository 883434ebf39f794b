using System.IO;
using System.Xml.Serialization;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// XML (System.Xml.Serialization) deserialization of T; errors are thrown to the caller.
    /// </summary>
    public static class XMLSerializer<T>
    {
        /// <summary>Object of an XML text.</summary>
        public static T DeserializeObject(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // Malformed XML or a mismatched root raises InvalidOperationException to the
                // caller.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
