using System;
using System.IO;
using LorlaVel.DataSource.SQL;
using LorlaVel.Stubs.SqlServer;
using Xunit;

namespace LorlaVel.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free port, with the store schema and the tests' own tables, and
    /// the DataAccessSettings of the Store data source (saved beside the tests) pointing at it.
    /// </summary>
    public sealed class StoreDatabase : IDisposable
    {
        public const string SourceName = "Store";
        private readonly TdsServer _server;
        private readonly string _dataFile;

        public StoreDatabase()
        {
            // A fresh GUID in the name keeps each run's data file apart from those of other runs.
            _dataFile = Path.Combine(Path.GetTempPath(), "lorlavel-test-" + Guid.NewGuid().ToString("N") + ".db");
            _server = new TdsServer(0, _dataFile, "connector", "st0re-pw", "Store",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoreSchema.sql"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "StoreTest.sql"));
            _server.Start();
            // Settings are built only after Start, so the port read in Connect is the one actually
            // in use.
            Settings = Connect("st0re-pw");
            Settings.Save();
        }

        public DataAccessSettings Settings { get; private set; }

        /// <summary>
        /// Takes the password as an argument, so a test can build settings with a password that
        /// differs from the server's.
        /// </summary>
        public DataAccessSettings Connect(string password)
        {
            DataAccessSettings settings = new DataAccessSettings(SourceName);
            settings.Server = "127.0.0.1," + _server.Port;
            settings.Database = "Store";
            settings.UserName = "connector";
            settings.ReadablePassword = password;
            settings.ConnectionTimeout = 5;
            return settings;
        }

        public void Dispose()
        {
            _server.Dispose();
            // Deletes every file whose name starts with the data file's name, which includes the
            // data file itself.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(_dataFile), Path.GetFileName(_dataFile) + "*"))
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// xUnit creates one StoreDatabase for the whole Store collection and disposes it after the
    /// collection's last test.
    /// </summary>
    [CollectionDefinition("Store")]
    public class StoreCollection : ICollectionFixture<StoreDatabase>
    {
    }
}
