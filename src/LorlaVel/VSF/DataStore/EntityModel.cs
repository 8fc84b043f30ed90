using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// How one entity maps onto the tables of a data source.
    /// </summary>
    public class EntityModel
    {
        public enum ModelType { Physical, InQueue, OutQueue }

        [XmlIgnore]
        public string EntityName { get; set; }

        [XmlAttribute]
        public ModelType Type { get; set; }

        /// <summary>
        /// The name of the data source definition the model's tables live in.
        /// </summary>
        [XmlAttribute]
        public string DataSource { get; set; }

        [XmlElement("Table")]
        public List<TableDefinition> Tables { get; set; } = new List<TableDefinition>();

        [XmlElement("Property")]
        public List<PropertyDefinition> Properties { get; set; } = new List<PropertyDefinition>();

        public TableDefinition PrimaryTable
        {
            get { return Tables.Find(t => t.Relationship == TableDefinition.RelationTypes.primary); }
        }

        public PropertyDefinition GetPropertyDefinition(string name)
        {
            return Properties.Find(p => p.Name == name);
        }
    }
}
