using System.Xml.Serialization;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// A table column: its name, type, length, whether it needs a value and its default.
    /// </summary>
    public class FieldDefinition
    {
        public enum Types
        {
            ansiText, binary, boolean, byte1, dateTime, date, time, currency, decimal1, fixedBinary, fixedAnsiChars,
            single1, uniqueIdentifier, variantBinary, int32, int64, variantAnsiChars, int16, unicodeText, unicodeChars, timestamp
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public Types Type { get; set; }

        [XmlAttribute]
        public int Length { get; set; }

        [XmlAttribute]
        public bool Required { get; set; }

        [XmlAttribute]
        public string DefaultValue { get; set; }
    }
}
