using System.Xml.Serialization;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// A table of a model, its key property and how it joins the model's primary table.
    /// </summary>
    public class TableDefinition
    {
        public enum RelationTypes { primary, inner, leftOuter, rightOuter, fullOuter }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The name of the key's property definition.
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public bool KeyIsIdentity { get; set; }

        [XmlAttribute]
        public RelationTypes Relationship { get; set; }
    }
}
