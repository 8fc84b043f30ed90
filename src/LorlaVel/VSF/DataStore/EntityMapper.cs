using System.Collections.Generic;
using System.Data.Common;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// Loads, searches and saves entities of type T through one model and its data source.
    /// </summary>
    public class EntityMapper<T> where T : EntityBase, new()
    {
        private readonly EntityModel _model;
        private readonly DataSource _dataSource;

        public EntityMapper(EntityModel model, DataSource dataSource)
        {
            _model = model;
            _dataSource = dataSource;
        }

        /// <summary>
        /// The first entity whose properties named by keys hold values, or null. A null context
        /// reads through a context of the mapper's own.
        /// </summary>
        public T Load(DataContext context, List<string> keys, List<string> values)
        {
            using (DataContext own = context == null ? _dataSource.RequestContext(DataContext.TransactionLevel.None) : null)
            using (DbDataReader reader = _dataSource.LoadDataReader(context ?? own, _model, keys, values))
            {
                return reader.Read() ? Read(reader) : null;
            }
        }

        /// <summary>
        /// Every entity the search selects, in its order.
        /// </summary>
        public List<T> Search(EntitySearch<T> search)
        {
            List<PropertyDefinition> properties = _model.Properties.FindAll(p => (p.Direction & PropertyDefinition.PropertyDirections.Out) != 0);
            List<T> entities = new List<T>();
            using (DataContext context = _dataSource.RequestContext(DataContext.TransactionLevel.None))
            using (DbDataReader reader = _dataSource.SearchDataReader(context, _model, search, properties))
            {
                while (reader.Read())
                {
                    entities.Add(Read(reader));
                }
            }
            return entities;
        }

        /// <summary>
        /// Saves the entity in a transactional context of its own, kept only when every table
        /// saved.
        /// </summary>
        public bool Save(T entity)
        {
            using (DataContext context = _dataSource.RequestContext())
            {
                if (!Save(context, entity))
                {
                    return false;
                }
                context.Complete();
                return true;
            }
        }

        /// <summary>
        /// Saves the entity inside the caller's context, which the caller completes. A table whose
        /// key has no value, or a value not in the table yet, gets an insert (an identity key then
        /// takes the new value); otherwise an update. False when a row was not saved.
        /// </summary>
        public bool Save(DataContext context, T entity)
        {
            List<TableDefinition> tables = new List<TableDefinition>(_model.Tables);
            tables.Sort((a, b) => (a.Relationship == TableDefinition.RelationTypes.primary ? 0 : 1) - (b.Relationship == TableDefinition.RelationTypes.primary ? 0 : 1));
            foreach (TableDefinition table in tables)
            {
                string keyProperty = _model.GetPropertyDefinition(table.Key).PropertyName;
                int key = EntityHelper.GetProperty<int>(entity, keyProperty);
                bool saved;
                if (key == 0 || !_dataSource.DoesKeyExistInTable(context, _model, entity, table, key))
                {
                    int newKey;
                    saved = _dataSource.InsertTableEntity(context, _model, entity, table, out newKey);
                    if (saved && table.KeyIsIdentity)
                    {
                        EntityHelper.SetProperty(entity, keyProperty, newKey);
                    }
                }
                else
                {
                    saved = _dataSource.UpdateTableEntity(context, _model, entity, table);
                }
                if (!saved)
                {
                    return false;
                }
            }
            return true;
        }

        private T Read(DbDataReader reader)
        {
            T entity = new T();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                PropertyDefinition property = _model.GetPropertyDefinition(reader.GetName(i));
                EntityHelper.SetProperty(entity, property != null ? property.PropertyName : reader.GetName(i), reader.GetValue(i));
            }
            return entity;
        }
    }
}
