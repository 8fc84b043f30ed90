using System;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.Logging;

namespace LorlaVel.DataSource.SQL
{
    /// <summary>
    /// Encapsulates DataContext functionality against a SQl server.
    /// </summary>
    public class DataContextSQL : DataContext
    {
        private DataAccess _dataAccess;
        private bool _disposed;

        #region Construction
        /// <summary>
        /// Instantiates a new DataContextSQL object with no transaction.
        /// </summary>
        public DataContextSQL(DataAccessSettings settings) : this(TransactionLevel.None,settings)
        {
        }
        /// <summary>
        /// Instantiates a new DataContextSQL object.
        /// </summary>
        /// <param name="level">Transaction control level.</param>
        public DataContextSQL(TransactionLevel level, DataAccessSettings settings)
        {
            DbTransactionScope scope;
            // Ambient level asks for a required transaction; every other level, None included,
            // just shares whatever context is on the thread's stack.
            if (level == TransactionLevel.Ambient)
            {
                scope = DbTransactionScope.Required;
            }
            else
            {
                scope = DbTransactionScope.Ambient;
            }
            // The DataAccess pushes or joins a per-thread context here and must be disposed on the
            // same thread to unwind it.
            _dataAccess = new DataAccess(settings, scope);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Mark transaction complete.
        /// </summary>
        public override void Complete()
        {
            _dataAccess.Complete();
        }
        /// <summary>
        /// Gets the current DataAccess object.
        /// </summary>
        internal DataAccess DataAccess
        {
            get { return _dataAccess;}
        }
        #endregion
        
        #region IDisposable
        /// <summary>
        /// Dispose of resources.
        /// </summary>
        /// <param name="disposing">Whether or not called while disposing.</param>
        public override void Dispose(bool disposing)
        {
            // The base runs first on every call; the guard below only stops the DataAccess from
            // being disposed twice.
            base.Dispose (disposing);
            if ( !_disposed )
            {
                if (disposing)
                {
                    // The DataAccess is only disposed on an explicit Dispose, never from the
                    // finalizer, because its context stack lives on the owning thread.
                    if ( _dataAccess != null )
                    {
                        _dataAccess.Dispose();
                    }
                }
                _disposed = true;
            }
        }
        /// <summary>
        /// Create object descructor.
        /// </summary>
        ~DataContextSQL()
        {
            // Passing false skips the DataAccess, so an undisposed context leaves its entry on the
            // thread's stack.
            Dispose(false);
        }
        #endregion

    }
}
