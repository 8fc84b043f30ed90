/*
 * Loads the connector's definitions file once, on the first request for a definition, and turns
 * each entity's named model into an EntityMapper bound to that model's data source. The public
 * getters differ only in the model type they ask for: in-queue, out-queue or physical. When no
 * entity name is given, the getters fall back to the type's simple name. Loading fills in defaults
 * for every property, so mappers and data sources can rely on Table and FieldDefinition.Name being
 * set.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// Reads the data source and entity definitions from the file that ships beside the concrete
    /// connector's assembly (&lt;assembly name&gt;.Definitions.xml, with DataSource and Entity elements
    /// under its root), and hands out mappers over them.
    /// </summary>
    public abstract class DataConnector : IDataConnector
    {
        /// <summary>
        /// Both maps are keyed by name, and a duplicate name in the file keeps the last element
        /// read. They stay null until Load finishes, so a load that throws is tried again on the
        /// next call.
        /// </summary>
        private Dictionary<string, DataSourceDefinition> _dataSources;
        private Dictionary<string, EntityDefinition> _entities;

        protected DataConnector()
        {
        }

        public abstract bool CheckVersion(out int majorVersionCurrent, out int minorVersionCurrent, out int revisionCurrent, out int majorVersionRequired, out int minorVersionRequired, out int revisionRequired);

        public EntityMapper<T> GetInQueueMapper<T>() where T : EntityBase, new()
        {
            // For example, GetInQueueMapper<Order>() looks up the Entity named Order.
            return GetInQueueMapper<T>(typeof(T).Name);
        }

        public EntityMapper<T> GetInQueueMapper<T>(string entityName) where T : EntityBase, new()
        {
            return GetMapper<T>(entityName, EntityModel.ModelType.InQueue);
        }

        public EntityMapper<T> GetOutQueueMapper<T>() where T : EntityBase, new()
        {
            return GetOutQueueMapper<T>(typeof(T).Name);
        }

        public EntityMapper<T> GetOutQueueMapper<T>(string entityName) where T : EntityBase, new()
        {
            return GetMapper<T>(entityName, EntityModel.ModelType.OutQueue);
        }

        public EntityMapper<T> GetDirectMapper<T>() where T : EntityBase, new()
        {
            return GetMapper<T>(typeof(T).Name, EntityModel.ModelType.Physical);
        }

        public EntityDefinition GetEntityDefinition(string entityName)
        {
            Load();
            // An unknown name throws KeyNotFoundException from the dictionary.
            return _entities[entityName];
        }

        public DataSourceDefinition GetDataSourceDefinition(string dataSourceName)
        {
            Load();
            return _dataSources[dataSourceName];
        }

        private EntityMapper<T> GetMapper<T>(string entityName, EntityModel.ModelType type) where T : EntityBase, new()
        {
            EntityModel model = GetEntityDefinition(entityName).GetEntityModel(type);
            if (model == null)
            {
                throw new KeyNotFoundException(string.Format("Entity {0} has no {1} model.", entityName, type));
            }
            // Each definition creates its data source only once. The cast throws
            // InvalidCastException when the configured type derives from DataProviderBase but not
            // from DataSource.
            return new EntityMapper<T>(model, (DataSource)GetDataSourceDefinition(model.DataSource).DataSource);
        }

        private void Load()
        {
            lock (this)
            {
                // _entities is assigned after _dataSources, so a non-null value means both maps
                // are complete.
                if (_entities != null)
                {
                    return;
                }
                // CodeBase, not Location: the file lies beside the assembly as shipped, not a shadow copy.
                XElement root = XElement.Load(Path.ChangeExtension(new System.Uri(GetType().Assembly.CodeBase).LocalPath, ".Definitions.xml"));
                Dictionary<string, DataSourceDefinition> dataSources = new Dictionary<string, DataSourceDefinition>();
                foreach (XElement element in root.Elements("DataSource"))
                {
                    DataSourceDefinition dataSource = Read<DataSourceDefinition>(element);
                    dataSources[dataSource.Name] = dataSource;
                }
                Dictionary<string, EntityDefinition> entities = new Dictionary<string, EntityDefinition>();
                foreach (XElement element in root.Elements("Entity"))
                {
                    EntityDefinition entity = Read<EntityDefinition>(element);
                    foreach (EntityModel model in entity.Models)
                    {
                        model.EntityName = entity.Name;
                        foreach (PropertyDefinition property in model.Properties)
                        {
                            // A property without a Table takes the name of the model's primary
                            // table, so a model whose properties leave Table out needs a primary
                            // table. A property without a Field element gets a column named after
                            // the property itself.
                            property.Table = property.Table ?? model.PrimaryTable.Name;
                            property.FieldDefinition = property.FieldDefinition ?? new FieldDefinition();
                            property.FieldDefinition.Name = property.FieldDefinition.Name ?? property.Name;
                        }
                    }
                    entities[entity.Name] = entity;
                }
                _dataSources = dataSources;
                _entities = entities;
            }
        }

        /// <summary>
        /// Deserializes a single element, whose name must match the type's XmlRoot: DataSource or
        /// Entity.
        /// </summary>
        private static T Read<T>(XElement element)
        {
            using (System.Xml.XmlReader reader = element.CreateReader())
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
