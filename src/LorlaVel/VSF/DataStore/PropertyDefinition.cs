using System;
using System.Xml.Serialization;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// One mapped value of a model: its name in results and searches, the entity property it
    /// fills, and the column it lives in. PropertyName defaults to Name, Table to the model's
    /// primary table and the column's name to Name (see DataConnector).
    /// </summary>
    public class PropertyDefinition
    {
        [Flags]
        public enum PropertyDirections { In = 1, Out = 2 }

        private string _propertyName;

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string PropertyName
        {
            get { return _propertyName ?? Name; }
            set { _propertyName = value; }
        }

        [XmlAttribute]
        public string Table { get; set; }

        [XmlIgnore]
        public string Field
        {
            get { return FieldDefinition.Name; }
        }

        [XmlAttribute]
        public PropertyDirections Direction { get; set; } = PropertyDirections.In | PropertyDirections.Out;

        [XmlAttribute]
        public string DefaultValue { get; set; }

        [XmlElement("Field")]
        public FieldDefinition FieldDefinition { get; set; }
    }
}
