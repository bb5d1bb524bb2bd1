using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Connect.Tools.Serialization
{
    /// <summary>
    /// XmlSerializer round trips. The output has no XML declaration, so that it can be appended
    /// to another document as a fragment.
    /// </summary>
    public static class SerializationHelper
    {
        public static string Serialize(object obj)
        {
            return Serialize(obj.GetType(), obj);
        }

        public static string Serialize(Type type, object obj)
        {
            var text = new StringBuilder();
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
            using (var writer = XmlWriter.Create(text, settings))
                new XmlSerializer(type).Serialize(writer, obj);
            return text.ToString();
        }

        public static T Deserialize<T>(string xml)
        {
            return (T)Deserialize(typeof(T), xml);
        }

        public static object Deserialize(Type type, string xml)
        {
            using (var reader = new StringReader(xml))
                return new XmlSerializer(type).Deserialize(reader);
        }
    }
}
