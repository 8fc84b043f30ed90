/*
 * Declares the storage operations an EntityMapper drives. Each operation runs inside a context
 * that the caller got from RequestContext. The keys and values lists are paired by index.
 * InsertTableEntity reports the new key through newKeyValue, and the mapper writes it back when
 * the table's key is an identity. The search methods get only the model properties marked Out.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// A store of entity tables, reached through the contexts it hands out.
    /// </summary>
    public abstract class DataSource : DataProviderBase
    {
        /// <summary>
        /// This constructor signature is needed because DataSourceDefinition creates instances
        /// through Activator, passing itself as the argument.
        /// </summary>
        protected DataSource(DataSourceDefinition sourceDefinition)
        {
        }

        public abstract DbDataReader LoadDataReader(DataContext context, EntityModel model, List<string> keys, List<string> values);

        public abstract DataSet LoadDataSet(DataContext context, EntityModel model, List<string> keys, List<string> values);

        public abstract bool InsertTableEntity(DataContext context, EntityModel model, EntityBase entity, TableDefinition table, out int newKeyValue);

        public abstract bool UpdateTableEntity(DataContext context, EntityModel model, EntityBase entity, TableDefinition table);

        public abstract bool DeleteTableEntity(DataContext context, EntityModel model, int id, TableDefinition table);

        public abstract bool DoesKeyExistInTable(DataContext context, EntityModel model, EntityBase entity, TableDefinition table, int key);

        public abstract DataSet SearchDataSet<T>(DataContext context, EntityModel model, EntitySearch<T> search, List<PropertyDefinition> properties)
            where T : EntityBase, new();

        public abstract DbDataReader SearchDataReader<T>(DataContext context, EntityModel model, EntitySearch<T> search, List<PropertyDefinition> properties)
            where T : EntityBase, new();
    }
}
