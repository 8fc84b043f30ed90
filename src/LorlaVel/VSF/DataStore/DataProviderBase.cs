namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// Hands out data contexts.
    /// </summary>
    public abstract class DataProviderBase
    {
        /// <summary>
        /// A transactional context: Ambient.
        /// </summary>
        public DataContext RequestContext()
        {
            return RequestContext(DataContext.TransactionLevel.Ambient);
        }

        public abstract DataContext RequestContext(DataContext.TransactionLevel transactionLevel);
    }
}
