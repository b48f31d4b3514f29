/*
 * Base class for types serialized to and from XML with an XmlSerializer built for T, which is
 * meant to be the deriving type itself. FusionPipe uses it as the message format.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Common.Utils
{
    public abstract class SerializableXmlObject<T>
    {
        public string Serialize() 
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stringWriter = new StringWriter())
            using (var writer = XmlWriter.Create(stringWriter))
            {
                // The serializer is built for typeof(T) and writes this instance, so it only works
                // when this object is a T.
                serializer.Serialize(writer, this);
                stringWriter.Flush();

                return stringWriter.ToString();
            }
        }

        public static T Deserialize(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stringReader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(stringReader);
            }
        }
    }
}
