/*
 * Converts objects of type T to and from strings with an XmlSerializer, either as XML text or as
 * Base64 of the serialized bytes. Each constructor first calls InitializeComponent, which sets the
 * serializer and the defaults Xml and UTF-8. It then overrides only the values it was given.
 * Serialize and Deserialize dispatch on SerializationMethod to a matching private pair. A string
 * must therefore be read back with the same method it was written with, and for XML with the same
 * encoding.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

namespace ZenviVio.Bindings.BindingObject
{
    [ComVisible(false)]
    public class SerializationProvider<T>
    {
        public XmlSerializer Serializer { get; set; }
        public SerializerTargetOutput SerializationMethod { get; private set; }
        public Encoding DefaultEncoding { get; private set; }

        public SerializationProvider()
        {
            InitializeComponent();
        }

        public SerializationProvider(SerializerTargetOutput serializationMethod)
        {
            InitializeComponent();
            SerializationMethod = serializationMethod;
        }

        public SerializationProvider(SerializerTargetOutput serializationMethod, Encoding targetEncoding)
        {
            InitializeComponent();
            SerializationMethod = serializationMethod;
            DefaultEncoding = targetEncoding;
        }

        private void InitializeComponent()
        {
            Serializer = new XmlSerializer(typeof(T));
            SerializationMethod = SerializerTargetOutput.Xml;
            DefaultEncoding = Encoding.UTF8;
        }

        /// <summary>
        /// The Base64 form carries the serializer's raw bytes, so DefaultEncoding plays no part
        /// here. For example, an object whose XML takes 120 bytes yields a 160-character string.
        /// </summary>
        private string SerializeToBase64String(T serializationTarget)
        {
            string base64Str;
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, serializationTarget);
                base64Str = System.Convert.ToBase64String(ms.ToArray());
            }

            return base64Str;
        }

        private string SerializeToXmlString(T serializationTarget)
        {
            string xmlStr;
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, serializationTarget);
                // The bytes the serializer wrote are decoded as DefaultEncoding, so the text is
                // faithful only when that encoding matches those bytes.
                xmlStr = DefaultEncoding.GetString(ms.ToArray());
            }

            return xmlStr;
        }

        private T DeserializeFromBase64String(string input)
        {
            T result;
            // FromBase64String throws FormatException for input that is not valid Base64. The
            // deserializer then throws InvalidOperationException for bytes that are not XML for
            // type T.
            var encoder = System.Convert.FromBase64String(input);
            using (var ms = new MemoryStream(encoder, 0, encoder.Length))
            {
                result = (T) Serializer.Deserialize(ms);
            }
            return result;
        }

        private T DeserializeFromXmlString(string input)
        {
            T result;
            // Re-encodes the text with DefaultEncoding before parsing, which mirrors
            // SerializeToXmlString.
            using (var ms = new MemoryStream(DefaultEncoding.GetBytes(input)))
            {
                result = (T) Serializer.Deserialize(ms);
            }
            return result;
        }

        public string Serialize(T input)
        {
            switch (SerializationMethod)
            {
                case SerializerTargetOutput.Xml:
                    return SerializeToXmlString(input);
                case SerializerTargetOutput.Base64:
                    return SerializeToBase64String(input);
                default:
                    // Reached only for a SerializationMethod value that has no case above. The
                    // same holds in Deserialize.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public T Deserialize(string input)
        {
            switch (SerializationMethod)
            {
                case SerializerTargetOutput.Xml:
                    return DeserializeFromXmlString(input);
                case SerializerTargetOutput.Base64:
                    return DeserializeFromBase64String(input);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
