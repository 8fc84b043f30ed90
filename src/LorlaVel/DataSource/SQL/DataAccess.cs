using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading;
using System.Collections.Generic;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.Logging;

namespace LorlaVel.DataSource.SQL
{


    /// <summary>
    /// Encapsulates a database transaction.
    /// </summary>
    public enum DbTransactionScope
    {
        /// <summary>
        /// Always enlist in an ambient transaction.  This is the default behavior for configuring
        /// a transaction context.
        /// </summary>
        Ambient,
        /// <summary>
        /// Always enlist in a transaction.  If there is no ambient transaction, start a new one.  
        /// </summary>
        Required,
        /// <summary>
        /// Always create a new transaction.
        /// </summary>
        RequiresNew,
        /// <summary>
        /// Always suppress an ambient transaction.  If there is no ambient transaction, 
        /// a database transaction is not started.
        /// </summary>
        Supress
    }
    /// <summary>
    /// Provides simple ADO calls for a SQL target.
    /// </summary>
    public class DataAccess : IDisposable
    {
        private const string ContextStackSlotName = "DBCTXSTACK";

        private DbTransactionScope _scope;
        private bool _isComplete;
        private int _commandTimeout;
        private DataAccessSettings _settings;
        private TransactionContext _currentContext;
        private bool _disposed;
  
        /// <summary>
        /// Instantiates a DataAccessSQL object that uses ambient transactions.
        /// </summary>
        public DataAccess(DataAccessSettings settings) : this(settings, DbTransactionScope.Ambient)
        {
        }
        /// <summary>
        /// Instantiates a DataAccessSQL object using the specified transaction semantics.
        /// </summary>
        /// <param name="scope">Transaction Scope.</param>
        public DataAccess(DataAccessSettings settings, DbTransactionScope scope)
        {
            _settings = settings;
            // Only the top of this thread's stack is considered; contexts lower down are never
            // reused directly.
            if (ContextStack.Count > 0)
            {
                _currentContext = ContextStack.Peek() as TransactionContext;
            }
            _scope = scope;

            switch (scope)
            {
                case DbTransactionScope.Supress: // Always suppress an ambient transaction.
                    // Suppress opens a separate connection only when the current context has a
                    // transaction; a transaction-free context is simply shared.
                    if (_currentContext != null)
                    {
                        if (_currentContext.Transaction != null)
                        {
                            // Suppress the transaction by pushing a new one on the stack that contains
                            // a null transaction and a new connection. 
                            _currentContext = new TransactionContext(CreateConnection(), false);
                            ContextStack.Push(_currentContext);
                        }
                        else
                        {
                            // No transaction at this level, just increment the count.
                            _currentContext.Count++;
                        }
                    }
                    else
                    {
                        // No context, create a new one.
                        _currentContext = new TransactionContext(CreateConnection(), false);
                        ContextStack.Push(_currentContext);
                    }
                    break;
                case DbTransactionScope.Ambient: // Use any ambient transaction.
                    if (_currentContext != null)
                    {
                        // Ambient never starts a transaction; it joins whatever is on top, with or
                        // without one.
                        _currentContext.Count++;
                    }
                    else
                    {
                        // No context, create a new one.
                        _currentContext = new TransactionContext(CreateConnection(), false);
                        ContextStack.Push(_currentContext);
                    }
                    break;
                case DbTransactionScope.Required: // Enlist in a transaction.  Create on if needed.
                    if (_currentContext == null)
                    {
                        // no context. Create one with a transaction.
                        _currentContext = new TransactionContext(CreateConnection(), true);
                        ContextStack.Push(_currentContext);
                    }
                    else
                    {
                        // A transaction-free top context cannot be enlisted in, so a new
                        // connection with its own transaction is pushed over it.
                        if (_currentContext.Transaction == null)
                        {
                            // Started in supress mode.
                            // No transaction, create a new contect with a transaction
                            _currentContext = new TransactionContext(CreateConnection(), true);
                            ContextStack.Push(_currentContext);
                        }
                        else
                        { 
                            // Joining adds to the usage count; only the last Dispose of that
                            // context commits or rolls back.
                            _currentContext.Count++;
                        }
                    }
                    break;
                case DbTransactionScope.RequiresNew: // Always enlist in a new transaction.
                    // RequiresNew always pushes a separate connection and transaction, even over
                    // an existing transactional one.
                    _currentContext = new TransactionContext(CreateConnection(), true);
                    ContextStack.Push(_currentContext);
                    break;
            }
        }

        /// <summary>
        /// The stack lives in a named thread data slot, so contexts are shared by every DataAccess
        /// on one thread and never across threads.
        /// </summary>
        private Stack<TransactionContext> ContextStack
        {
            get
            {
                Object contextStack;
                contextStack = Thread.GetData(Thread.GetNamedDataSlot(ContextStackSlotName));
                // Created lazily on first use per thread and stored back into the slot so later
                // reads get the same instance.
                if (contextStack == null)
                {
                    Stack<TransactionContext> newStack = new Stack<TransactionContext>();
                    Thread.SetData(Thread.GetNamedDataSlot(ContextStackSlotName),newStack);
                    return newStack;
                }
                return (Stack<TransactionContext>)contextStack;
            }
        }
        /// <summary>
        /// Gets or sets the number of seconds a command will be allowed to run.  
        /// </summary>
        public int CommandTimeout 
        {
            get 	    
            {
                return _commandTimeout;
            }
            set
            {
                _commandTimeout = value;
            }
        }

        private SqlConnection CreateConnection()
        {
            try
            {
                SqlConnection cn = new SqlConnection(_settings.ConnectionString);
                // The connection is opened immediately, so constructing a DataAccess opens a
                // connection whenever a new context is pushed.
                cn.Open();
                return cn;
            }
            catch (SqlException ex)
            {
                // Only SqlException is wrapped; other failures, such as a malformed connection
                // string, pass through unchanged.
                throw new LorlaVel.VSF.Exceptions.DataConnectionException("Connection failed.", ex);
            }
        }

        private void CloseConnection(SqlConnection cn)
        {
            cn.Close();
        }

        /// <summary>
        /// Escapes a name for use inside square brackets.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            // Doubling a closing bracket keeps the name inside the brackets used by the callers;
            // for example "a]b" becomes "a]]b".
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Get's the schema table for the given table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable GetSchemaTable(string tableName) 
        {
            string qry = string.Format("select * from [{0}]",QuoteIdentifier(tableName));
            SqlCommand cmd = CreateCommand(qry, CommandType.Text, null);
            AttachCommandToContext(cmd);
            try
            {
                // SchemaOnly returns column metadata without running the select for rows; KeyInfo
                // adds key and base-table details.
                using ( SqlDataReader rdr = cmd.ExecuteReader( CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                {
                    return rdr.GetSchemaTable();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(LogCategory.Error,ex,"DataAccess.GetSchemaTable({0})", qry);
                throw;
            }
        }

        #region Execute Methods
        /// <summary>
        /// Executes an SQL command that does not return a result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <returns>An integer indicating the number of rows that were affected.</returns>
        public int Execute(string cmdText)
        {
            return Execute(cmdText, CommandType.Text, null);
        }

        /// <summary>
        /// Executes an SQL command that does not return a result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <param name="parameterList">List of parameters to apply to the command.</param>
        /// <returns>An integer indicating the number of rows that were affected.</returns>
        public int Execute(string cmdText, params DbParameter[] parameterList)
        {
            return Execute(cmdText, CommandType.Text, parameterList);
        }

        /// <summary>
        /// Executes an SQL command that does not return a result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <param name="cmdType">The type of command.</param>
        /// <param name="parameterList">List of parameters to apply to the command.</param>
        /// <returns>An integer indicating the number of rows that were affected.</returns>
        public int Execute(string cmdText, CommandType cmdType, params DbParameter[] parameterList)
        {
            if (string.IsNullOrEmpty(cmdText)) { throw new ArgumentNullException("cmdText"); }

            SqlCommand cmd = CreateCommand(cmdText, cmdType, parameterList);
            return Execute(cmd);
        }

        /// <summary>
        /// Executes an SQL command that does not return a result set.
        /// </summary>
        /// <param name="cmd"><see cref="System.Data.SqlClient.SqlCommand"/>.</param>
        /// <returns>An integer indicating the number of rows that were affected.</returns>
        public int Execute(SqlCommand cmd)
        {
            // The command always runs on this instance's context connection and transaction; a
            // zero or negative CommandTimeout leaves the command's own timeout unchanged.
            cmd.Connection = _currentContext.Connection;
            cmd.Transaction = _currentContext.Transaction;
            if ( _commandTimeout > 0 ) { cmd.CommandTimeout = _commandTimeout;}
            try
            {
                return cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ExecuteReader Methods

        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <returns>A SqlDataReader object encapsulating the result sets returned.</returns>
        public SqlDataReader ExecuteReader(string cmdText)
        {
            if (string.IsNullOrEmpty(cmdText)) { throw new ArgumentNullException("cmdText"); }

            return ExecuteReader(cmdText, null);
        }

        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <param name="parameterList">List of parameters to apply to the command.</param>
        /// <returns>A SqlDataReader object encapsulating the result sets returned.</returns>
        public SqlDataReader ExecuteReader(string cmdText, params DbParameter[] parameterList)
        {
            if (string.IsNullOrEmpty(cmdText)) { throw new ArgumentNullException("cmdText"); }

            SqlCommand cmd = CreateCommand(cmdText, CommandType.Text, parameterList);
            return ExecuteReader(cmd);
        }

        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmd">A (TrackedCommand) that is to be executed.</param>
        /// <returns><see cref="IDataReader"/>.</returns>
        public SqlDataReader ExecuteReader(SqlCommand cmd)
        {
            if (null == cmd) { throw new ArgumentNullException("cmd"); }

            AttachCommandToContext(cmd);
            try
            {
                // The reader keeps the shared connection busy until it is closed, so close it
                // before running another command on the same context.
                return cmd.ExecuteReader();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ExecuteDataset Methods

        /// <summary>
        /// Executes an SQL command that returns a DataSet.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <param name="startRecord">The page start record.</param>
        /// <param name="maxRecords">The maximum number of records the page can contain.</param>
        /// <returns>A DataSet.</returns>
        public DataSet ExecuteDataSet(string cmdText, int startRecord, int maxRecords)
        {
            if (string.IsNullOrEmpty(cmdText)) { throw new ArgumentNullException("cmdText"); }

            SqlCommand cmd = CreateCommand(cmdText, CommandType.Text, null);
            return ExecuteDataSet(cmd, startRecord, maxRecords);
        }

        /// <summary>
        /// Executes an SQL Comand that returns a DataSet.
        /// </summary>
        /// <param name="cmd">Command to be executed. </param>
        /// <param name="startRecord">The page start record.</param>
        /// <param name="maxRecords">The maximum number of records the page can contain.</param>
        /// <returns>A DataSet</returns>
        public DataSet ExecuteDataSet(SqlCommand cmd, int startRecord, int maxRecords)
        {
            AttachCommandToContext(cmd);

            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            try 
            {
                // startRecord is a zero-based row offset and maxRecords the row count; for example
                // 20 and 10 return rows 20 to 29 into a table named Table1.
                da.Fill(ds, startRecord,maxRecords, "Table1");
                return ds;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <returns>A DataSet encapsulating the entire result set.</returns>
        public DataSet ExecuteDataSet(string cmdText)
        {
            return ExecuteDataSet(cmdText, CommandType.Text, null);
        }

        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <param name="parameterList">List of parameters to apply to the command.</param>
        /// <returns>A DataSet encapsulating the entire result set.</returns>
        public DataSet ExecuteDataSet(string cmdText, params DbParameter[] parameterList)
        {
            return ExecuteDataSet(cmdText, CommandType.Text, parameterList);
        }

        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <param name="commandType"><see cref="System.Data.CommandType"/>Type of command.</param>
        /// <param name="parameterList">List of parameters to apply to the command.</param>
        /// <returns>A DataSet encapsulating the entire result set.</returns>
        public DataSet ExecuteDataSet(string cmdText, CommandType commandType, params DbParameter[] parameterList)
        {
            if (string.IsNullOrEmpty(cmdText)) { throw new ArgumentNullException("cmdText"); }

            SqlCommand cmd = CreateCommand(cmdText, commandType, parameterList);
            return ExecuteDataSet(cmd);
        }

        /// <summary>
        /// Executes an SQL Comand that returns a DataSet.
        /// </summary>
        /// <param name="cmd">Command to be executed. </param>
        /// <returns>A DataSet</returns>
        public DataSet ExecuteDataSet(SqlCommand cmd)
        {
            AttachCommandToContext(cmd);

            SqlDataAdapter da = new SqlDataAdapter(cmd);
            try
            {
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ExecuteScalar
        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmdText">Command text.</param>
        /// <returns>A object event we've expecting an integer from the database.</returns>
        public object ExecuteScalar(string cmdText)
        {
            return ExecuteScalar(cmdText, null);
        }

        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmd">Command to be executed.</param>
        /// <returns>A object event we've expecting an integer from the database.</returns>
        public object ExecuteScalar(SqlCommand cmd)
        {
            AttachCommandToContext(cmd);

            try
            {
                return cmd.ExecuteScalar();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Executes an SQL command that returns a single result set.
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public object ExecuteScalar(string cmdText, params DbParameter[] paramList)
        {
            SqlCommand cmd = CreateCommand(cmdText, CommandType.Text, paramList);
            return ExecuteScalar(cmd);
        }
        #endregion

        /// <summary>
        /// Gets a count of rows in the specified table that match the provided (optional) where clause.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="whereClause">Where Clause (including where).</param>
        /// <returns>Total row count.</returns>
        public int GetTableRowCount(string tableName, string whereClause)
        {
            string query = string.Format("SELECT COUNT(*) FROM [{0}] ", QuoteIdentifier(tableName));
            // The where clause is appended as raw text and must include the WHERE keyword itself.
            if (!string.IsNullOrEmpty(whereClause)) { query += whereClause; }

            try
            {
                // Suppress keeps the count on a transaction-free context, sharing this thread's
                // connection only when the top context has no transaction.
                using (DataAccess da = new DataAccess(_settings, DbTransactionScope.Supress))
                {
                    // COUNT(*) returns an int, so the cast holds; counts beyond int range would
                    // fail in SQL Server first.
                    int rowcount = (int)da.ExecuteScalar(query);
                    // Since this is a supressed transaction this is not nessessary, but
                    // just in case someone changes the way this works, we don't want to orhpan
                    // the transaction.
                    da.Complete();
                    return rowcount;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Ensures that the passed in command work within the context of the current
        /// DataAccess.
        /// </summary>
        /// <param name="command"></param>
        private void AttachCommandToContext(SqlCommand command)
        {
            command.Connection = _currentContext.Connection;
            command.Transaction = _currentContext.Transaction;
            if ( _commandTimeout > 0 ) { command.CommandTimeout = _commandTimeout;}

        }

        /// <summary>
        /// Creates a tracked command out of the specified information.
        /// </summary>
        private SqlCommand CreateCommand(string cmdText, CommandType commandType, params DbParameter[] prams)
        {
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.CommandType = commandType;
            if (prams != null)
            {
                // Each parameter must be a SqlParameter; any other DbParameter throws an
                // InvalidCastException here.
                foreach (SqlParameter prm in prams)
                {
                    cmd.Parameters.Add(prm);
                }
            }

            return cmd;
        }

        /// <summary>
        /// Mark the transaction complete.
        /// </summary>
        public void Complete()
        {
            // Completing only sets a flag; the commit happens when the last user of the context
            // disposes, and only if every user of it was completed.
            _isComplete = true;
        }

        private void Rollback()
        {
            _currentContext.Transaction.Rollback();
        }

        private void Commit()
        {
            _currentContext.Transaction.Commit();
        }

        #region Helper class to construct parameter types centrally.
        /// <summary>
        /// Constuct a SqlParameter.
        /// </summary>
        /// <param name="name">The SqlParameter name to use.</param> 
        /// <param name="dbType"><see cref="System.Data.SqlDbType"/></param>
        /// <param name="value">The SqlParameter value to use.</param>
        /// <returns></returns>
        public static SqlParameter CreateParameter(string name, SqlDbType dbType, object value)
        {
            // If we're dealing with a timestamp set things up right.
            if (dbType == SqlDbType.Timestamp)
            {
                if (value is long)
                {
                    // Timestamp values given as long become eight bytes in big-endian order, as
                    // SQL Server rowversion expects; for example 1 becomes 00 00 00 00 00 00 00
                    // 01.
                    value = BitConverter.GetBytes((long)value);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse((byte[])value);
                    }
                }
            }

            SqlParameter param = new SqlParameter(name, dbType);
            if (value == null)
            {
                // Null becomes DBNull so the parameter is sent as SQL NULL instead of being left
                // without a value.
                param.Value = DBNull.Value;
            }
            else
            {
                param.Value = value;
            }

            return param;
        }
        /// <summary>
        /// Constuct a SqlParameter.
        /// </summary>
        /// <param name="name">The SqlParameter name to use.</param> 
        /// <param name="dbType"><see cref="System.Data.SqlDbType"/></param>
        /// <param name="value">The SqlParameter value to use.</param>
        /// <param name="size">The size to set the parameter.</param>
        /// <returns>A SqlParameter object</returns>
        public static SqlParameter CreateParameter(string name, SqlDbType dbType, object value, int size )
        {
            // If we're dealing with a timestamp set things up right.
            if (dbType == SqlDbType.Timestamp)
            {
                if (value is long)
                {
                    value = BitConverter.GetBytes((long)value);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse((byte[])value);
                    }
                }
            }
            SqlParameter param = new SqlParameter(name, dbType, size);
            if (value == null)
            {
                param.Value = DBNull.Value;
            }
            else
            {
                param.Value = value;
            }

            return param;
        }
        #endregion
        /// <summary>
        /// Executes the 'query' and fills 'ds' with the results.
        /// </summary>
        /// <param name="query">SQL Query.</param>
        /// <param name="ds">DataSet to fill.</param>
        /// <param name="pageSize">Page size of the list.</param>
        /// <param name="pageNum">Page number, from 1.</param>
        public void Fill(string query, DataSet ds, int pageSize, int pageNum)
        {
            using (SqlCommand cmd = this.CreateCommand(query, CommandType.Text, null))
            {
                AttachCommandToContext(cmd);
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    try
                    {
                        // Page pageNum starts after the pageSize rows of each page before it; with
                        // pageSize 0 every row is returned.
                        da.Fill(ds, (pageNum - 1) * pageSize, pageSize, "Results");
                    }
                    catch( Exception)
                    {
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Executes the 'query' and fills 'ds' with the results.
        /// </summary>
        /// <param name="query">SQL Query.</param>
        /// <param name="ds">DataSet to fill.</param>
        public void Fill(string query, DataSet ds)
        {
            // Offset 0 and size 0 fill all rows into a table named Results.
            Fill(query, ds, 0,0);
        }

        /// <summary>
        /// Executes the 'query' and fills 'table' with the results.
        /// </summary>
        /// <param name="query">SQL Query.</param>
        /// <param name="table">DataTable to fill.</param>
        public void Fill(string query, DataTable table)
        {
            using (SqlCommand cmd = this.CreateCommand(query, CommandType.Text, null))
            {
                AttachCommandToContext(cmd);
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    try
                    {
                        da.Fill(table);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        #region TransactionContext
        // Tracks the connection, transaction and usage count shared on the context stack.
        class TransactionContext
        {
            private SqlConnection _connection;
            private SqlTransaction _transaction;
            private int _count;
            private bool _incomplete;

            /// <summary>
            /// The count starts at 1 for the instance that creates the context; joiners increment
            /// it.
            /// </summary>
            public TransactionContext(SqlConnection cn, bool createTransaction)
            {
                _connection = cn;

                if (createTransaction)
                {
                    // The transaction is begun on the already open connection and lives as long as
                    // this context.
                    _transaction = cn.BeginTransaction();
                }
                _count = 1;
            }
            public SqlConnection Connection
            {
                get { return _connection; }
            }
            public SqlTransaction Transaction
            {
                get {return _transaction;}
            }
            public int Count
            {
                get { return _count;}
                set {_count = value;}
            }
            /// <summary>
            /// Set once a user of the context disposed without completing; the transaction then
            /// rolls back.
            /// </summary>
            public bool Incomplete
            {
                get { return _incomplete;}
                set {_incomplete = value;}
            }
        }
        #endregion
        #region IDisposable
        /// <summary>
        /// Dispose of resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of resources.
        /// </summary>
        /// <param name="disposing">Whether or not this is called at disposal.</param>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Each instance releases one use of the context it joined or pushed,
                    // regardless of which instance created it.
                    _currentContext.Count--;
                    if (!_isComplete)
                    {
                        _currentContext.Incomplete = true;
                    }

                    if (_currentContext.Count == 0)
                    {
                        // Popping assumes this context is on top, which holds only when DataAccess
                        // instances are disposed in reverse order of creation on the thread.
                        ContextStack.Pop();
                        try
                        {
                            if (_currentContext.Transaction != null)
                            {
                                // The transaction commits only when every instance that used the
                                // context completed.
                                if (!_currentContext.Incomplete)
                                {
                                    Commit();
                                }
                                else
                                {
                                    Rollback();
                                }
                            }
                        }
                        finally
                        {
                            // The connection is closed only when no user remains; joined instances
                            // leave it open for the rest.
                            CloseConnection(_currentContext.Connection);
                        }
                    }
                }
                _disposed = true;
            }
        }
        /// <summary>
        /// Create object descructor.
        /// </summary>
        ~DataAccess()
        {
            Dispose(false);
        }
        #endregion
    }
}
