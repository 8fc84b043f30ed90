/*
 * Checks that settings saved under a name load back into a fresh instance made with the same name.
 * The stored Password must come back neither empty nor equal to the typed text, while
 * ReadablePassword and the built connection string must give the plain text and the other values
 * unchanged.
 */
using System.Data.SqlClient;
using LorlaVel.DataSource.SQL;
using Xunit;

namespace LorlaVel.Tests
{
    public class DataAccessSettingsTests
    {
        [Fact]
        public void SavedSettingsLoadBackWithEncryptedPasswordAndBuildTheConnectionString()
        {
            DataAccessSettings settings = new DataAccessSettings("SettingsTest");
            settings.Server = "127.0.0.1,14330";
            settings.Database = "Store";
            settings.UserName = "connector";
            settings.ReadablePassword = "s3cret";
            settings.ConnectionTimeout = 45;
            settings.Save();

            DataAccessSettings loaded = new DataAccessSettings("SettingsTest");
            loaded.Load();

            // Password holds the stored form, so it must differ from the typed text, while
            // ReadablePassword turns it back.
            Assert.NotEqual("s3cret", loaded.Password);
            Assert.NotEqual("", loaded.Password);
            Assert.Equal("s3cret", loaded.ReadablePassword);
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(loaded.ConnectionString);
            Assert.Equal("s3cret", builder.Password);
            Assert.Equal("127.0.0.1,14330", builder.DataSource);
            Assert.Equal("Store", builder.InitialCatalog);
            Assert.Equal("connector", builder.UserID);
            Assert.Equal(45, builder.ConnectTimeout);
        }
    }
}
