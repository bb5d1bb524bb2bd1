using System;
using System.Xml.Serialization;

namespace Connect.Tools.Serialization
{
    /// <summary>
    /// A TimeSpan that XmlSerializer can write and read: it is stored as the element's text in
    /// TimeSpan's own format ("00:00:05").
    /// </summary>
    public class SerializableTimeSpan
    {
        public SerializableTimeSpan()
        {
        }

        public SerializableTimeSpan(TimeSpan value)
        {
            Value = value;
        }

        [XmlIgnore]
        public TimeSpan Value { get; set; }

        [XmlText]
        public string Text
        {
            get { return Value.ToString(); }
            set { Value = TimeSpan.Parse(value); }
        }

        public static implicit operator SerializableTimeSpan(TimeSpan value)
        {
            return new SerializableTimeSpan(value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
