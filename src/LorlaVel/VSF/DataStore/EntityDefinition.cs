using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// An entity and the models (physical table, in-queue, out-queue) it is stored through.
    /// </summary>
    [XmlRoot("Entity")]
    public class EntityDefinition
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Model")]
        public List<EntityModel> Models { get; set; } = new List<EntityModel>();

        public EntityModel GetEntityModel(EntityModel.ModelType type)
        {
            return Models.Find(m => m.Type == type);
        }
    }
}
