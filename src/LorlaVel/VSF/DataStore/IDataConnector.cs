using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// The store database as the connector sees it: mappers over each entity's in-queue, out-queue
    /// and physical models, and the definitions behind them.
    /// </summary>
    public interface IDataConnector
    {
        bool CheckVersion(out int majorVersionCurrent, out int minorVersionCurrent, out int revisionCurrent, out int majorVersionRequired, out int minorVersionRequired, out int revisionRequired);

        EntityMapper<T> GetInQueueMapper<T>() where T : EntityBase, new();

        EntityMapper<T> GetInQueueMapper<T>(string entityName) where T : EntityBase, new();

        EntityMapper<T> GetOutQueueMapper<T>() where T : EntityBase, new();

        EntityMapper<T> GetOutQueueMapper<T>(string entityName) where T : EntityBase, new();

        EntityMapper<T> GetDirectMapper<T>() where T : EntityBase, new();

        EntityDefinition GetEntityDefinition(string entityName);

        DataSourceDefinition GetDataSourceDefinition(string dataSourceName);
    }
}
