using System.Data.SqlClient;
using System.Configuration;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.Logging;

namespace LorlaVel.DataSource.SQL
{
    /// <summary>
    /// Configuration Settings for the LorlaVel.DataSource.SQL.DataAccess class.
    /// </summary>
    public class DataAccessSettings : Settings
    {
        private string _connectionString = null;

        #region Construction
        /// <summary>
        /// Instantiates a new <see cref="LorlaVel.DataSource.SQL.DataAccessSettings"/>.
        /// </summary>
        /// <param name="sourceName">Name of the settings source.</param>
        public DataAccessSettings (string sourceName)            
          : base (sourceName + "DataAccessSettings.config", Settings.Level.Application )
		{
		}
        /// <summary>
        /// Instantiates a new <see cref="LorlaVel.DataSource.SQL.DataAccessSettings"/>.
        /// </summary>
        public DataAccessSettings () : this ("")
        {
        }
        #endregion

        /// <summary>
        /// Gets the connection string used to connect to the database.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // The string is built once and cached; every setter that feeds it clears the cache
                // so the next read rebuilds it.
                if ( _connectionString == null)
                {
                    EncryptDecrypt encryptDecrypt = new EncryptDecrypt();
                    // Password holds the encrypted form, so it is decrypted here before going into
                    // the connection string.
                    string decryptedPassword = encryptDecrypt.DecryptData(this.Password);
                    // ConnectionTimeout becomes the connect timeout; its setter clears the cache.
                    _connectionString = BuildConnectionString(Server, Database, UserName, decryptedPassword, ConnectionTimeout);
                }
                return _connectionString;
            }
        }
        /// <summary>
        /// Gets or sets the user name to use to connect to the database.
        /// </summary>
        public string UserName
        {
            get { return (string) this.GetValue("UserName", ""); }
            set 
            { 
                SetValue("UserName",value);
                _connectionString = null;
            }
        }

        /// <summary>
        /// Gets or sets the pasword to use to connect to the database.
        /// Note: values stored are encrypted.
        /// </summary>
        public string Password
        {
            get { return (string) this.GetValue("Password",""); }
            set 
            {
                SetValue("Password",value);
                _connectionString = null;
            }
        }
        /// <summary>
        /// Gets or sets the name of the server that contains the target database.
        /// </summary>
        public string Server
        {
            get { return (string) this.GetValue("Server", "");}
            set 
            {
                SetValue("Server",value);
                _connectionString = null;
            }
        }
        /// <summary>
        /// Gets or sets the name of the database to use.
        /// </summary>
        public string Database
        {
            get { return (string) this.GetValue("Database", "");}
            set 
            {
                SetValue("Database",value);
                _connectionString = null;
            }
        }
        /// <summary>
        /// Gets / sets the settings database password.
        /// </summary>
        public string ReadablePassword
        {
            get
            {
                EncryptDecrypt encryptDecrypt = new EncryptDecrypt();
                // Can't decrypt a blank
                if ( string.IsNullOrEmpty(this.Password)) {return "";}
                try
                {
                    // Any decryption failure yields an empty string instead of an exception, so
                    // callers cannot tell a bad value from a missing one.
                    return encryptDecrypt.DecryptData(this.Password);
                }
                catch
                {
                    // Error if we're unable to decrypt and just return blank.
                    return "";
                }
            }
            set 
            {
                EncryptDecrypt encryptDecrypt = new EncryptDecrypt();
                // Setting the readable form stores the encrypted form through Password, which also
                // clears the cached connection string.
                this.Password = encryptDecrypt.EncryptData(value);
            }
        }
        /// <summary>
        /// Gets or sets the database timeout in seconds.
        /// </summary>
        public int Timeout
        {
            get { return (int) this.GetValue("Timeout",6000);}
            set { this.SetValue("Timeout",value);}
        }

        /// <summary>
        /// Gets or sets the database connection timeout in seconds.
        /// </summary>
        public int ConnectionTimeout
        {
            get { return (int) this.GetValue("ConnectionTimeout",30);}
            set 
            { 
                this.SetValue("ConnectionTimeout",value);
                // The connect timeout is part of the built string, so the cache is cleared.
                _connectionString = null;
            }
        }

        #region ConnectionStringBuilder
        /// <summary>
        /// Builds a database connection string given the supplied parameters.
        /// </summary>
        /// <param name="server">Name of the database server.</param>
        /// <param name="database">Name of the database.</param>
        /// <param name="user">Name of the user.</param>
        /// <param name="password">Password for the user.</param>
        /// <param name="timeout">Default Timeout for the connection.</param>
        /// <returns></returns>
        public static string BuildConnectionString( string server,string database, string user, string password, int timeout)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            // SQL authentication is forced, so user and password must be supplied.
            builder.IntegratedSecurity = false;
            builder.InitialCatalog = database;
            builder.UserID = user;
            builder.Password = password;
            builder.ConnectTimeout = timeout;
            // DataAccess runs its own transactions; an ambient System.Transactions transaction (such
            // as the one Mono's WCF leaves on a thread that opened a net.tcp host) is not joined.
            builder.Enlist = false;

            return builder.ConnectionString;
        }
        #endregion
    }
}
