using System;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// A unit of work against a data source. Work done in a transactional context is kept only
    /// when Complete was called before the context is disposed.
    /// </summary>
    public abstract class DataContext : IDisposable
    {
        public enum TransactionLevel
        {
            /// <summary>No transaction of its own; shares whatever the thread already has.</summary>
            None,
            /// <summary>A transaction, joining the one the thread already has.</summary>
            Ambient
        }

        public abstract void Complete();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {
        }
    }
}
