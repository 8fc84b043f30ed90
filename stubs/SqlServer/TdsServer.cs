// Stand-in for SQL Server: listens on 127.0.0.1 for TDS 7.4 clients (System.Data.SqlClient) and
// runs their T-SQL on one SQLite database file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace LorlaVel.Stubs.SqlServer
{
    public sealed class TdsServer : IDisposable
    {
        private readonly string _dataFile;
        private readonly string[] _scripts;
        private readonly List<TdsSession> _sessions = new List<TdsSession>();
        private TcpListener _listener;
        private Thread _acceptThread;

        /// <param name="port">Port on 127.0.0.1; 0 takes a free one (see Port).</param>
        /// <param name="dataFile">The SQLite file that holds the data.</param>
        /// <param name="user">The login's user name.</param>
        /// <param name="password">The login's password.</param>
        /// <param name="database">The one database the login may open.</param>
        /// <param name="scripts">T-SQL script files run when the data file is created by this start.</param>
        public TdsServer(int port, string dataFile, string user, string password, string database, params string[] scripts)
        {
            Port = port;
            _dataFile = Path.GetFullPath(dataFile);
            _scripts = scripts;
            User = user;
            Password = password;
            Database = database;
        }

        public int Port { get; private set; }

        public TextWriter Log { get; set; }

        internal string User { get; private set; }

        internal string Password { get; private set; }

        internal string Database { get; private set; }

        public void Start()
        {
            bool created = !File.Exists(_dataFile);
            using (SqliteConnection connection = OpenDatabase())
            {
                Scalar(connection, "PRAGMA journal_mode=WAL");
                if (created)
                {
                    TdsSession runner = new TdsSession(this, null, connection);
                    foreach (string script in _scripts)
                    {
                        runner.RunScript(File.ReadAllText(script));
                        WriteLog("ran {0}", script);
                    }
                }
            }
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(Accept) { IsBackground = true, Name = "TDS accept" };
            _acceptThread.Start();
        }

        internal SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + _dataFile + ";Version=3;Pooling=False");
            connection.Open();
            // Every session writes to the same SQLite file, where only one transaction at a time
            // can write; a blocked statement waits up to 10 seconds and then fails, whereas SQL
            // Server locks rows and pages and by default waits without limit.
            Scalar(connection, "PRAGMA busy_timeout=10000");
            return connection;
        }

        /// <summary>
        /// Runs sql and gives its first value; the command is disposed, so the connection closes
        /// cleanly.
        /// </summary>
        internal static object Scalar(SqliteConnection connection, string sql, params SqliteParameter[] parameters)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                return command.ExecuteScalar();
            }
        }

        internal void WriteLog(string format, params object[] args)
        {
            TextWriter log = Log;
            if (log != null)
            {
                lock (log)
                {
                    log.WriteLine(format, args);
                }
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                client.NoDelay = true;
                TdsSession session = new TdsSession(this, client, null);
                lock (_sessions)
                {
                    _sessions.Add(session);
                }
                new Thread(() =>
                {
                    session.Run();
                    lock (_sessions)
                    {
                        _sessions.Remove(session);
                    }
                }) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Stop();
            }
            lock (_sessions)
            {
                foreach (TdsSession session in _sessions)
                {
                    session.Close();
                }
                _sessions.Clear();
            }
        }
    }
}
