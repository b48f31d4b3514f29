using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Text;
using System.Data.Entity.Core.EntityClient;
using Common.Licensing;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;
using Tomers.WPF.Localization;

// ReSharper disable CheckNamespace
namespace NormeRa.PelviVan.Data
{
    public partial class NormeRaEntities
    {
        #region Constants

        /// <summary>
        /// Databases older than this version are not upgraded.
        /// </summary>
        public static readonly Version RequiredDatabaseVersion = new Version("4.9.2"); //First version of db which is upgradeable.

        private const string DatabaseProviderSqlCe40 = "System.Data.SqlServerCe.4.0";
        private const string DatabaseProviderSqlServer = "System.Data.SqlClient";
	    private const string DatabaseProviderMysql = "MySql.Data.MySqlClient";

		/// <summary>
		/// SQL Server Compact is the default provider. The MySQL provider is accepted only when the
		/// MySQL feature is licensed.
		/// </summary>
		public const string DefaultProviderName = DatabaseProviderSqlCe40;

        public const string LocalSqlServer = "LocalSqlServer";
        public const string LocalMySqlServer = "LocalMySqlServer";

        /// <summary>
        /// These names match the connection string names in the application config file.
        /// </summary>
        public static readonly string[] DefaultConnectionStrings = {"LocalSqlServer", "LocalMySqlServer"}; //Same as config names in NormeRa.exe.config

        #endregion

        #region Fields

        /// <summary>
        /// Set only through Setup. Contexts built before Setup is called use an empty provider
        /// name, and building the connection string then throws.
        /// </summary>
        internal static string ProviderName { get; private set; } = "";
        internal static string ProviderConnectionString { get; private set; } = string.Empty;

        /// <summary>
        /// MySQL is not listed here, even though GetEntityConnectionString accepts it when
        /// licensed.
        /// </summary>
        public static readonly ReadOnlyCollection<string> Providers = new ReadOnlyCollection<string>(new List<string> { DatabaseProviderSqlServer, DatabaseProviderSqlCe40 });

        #endregion

        internal static DbConnection GetDefaultDbConnection()
	    {
		    return GetDbConnection(ProviderName, ProviderConnectionString);
	    }

	    /// <summary>
	    /// Throws InvalidOperationException when the provider is not registered with
	    /// DbProviderFactories. The returned connection is not opened.
	    /// </summary>
	    internal static DbConnection GetDbConnection(string providerName, string connectionString)
	    {
		    var connection = ProviderFactory().CreateConnection();
		    connection.ConnectionString = connectionString;
		    return connection;

		    DbProviderFactory ProviderFactory()
		    {
			    // Column 2 of the factory table is the provider's invariant name. It is matched
			    // case-sensitively against providerName.
			    return DbProviderFactories.GetFactoryClasses().Rows.Cast<System.Data.DataRow>() .Select(o => (string)o[2]).ToList().Contains(providerName)
					    ? DbProviderFactories.GetFactory(providerName)
					    : throw new InvalidOperationException($"Database provider {providerName} not found"); // Will always pick the first (and hopefully only) provider named 'providerName'
		    }
	    }

	    #region Object maintenance & Connection

	    /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public NormeRaEntities()
            : base("name=NormeRaEntities", "NormeRaEntities")
        {
            // Navigation properties load on first access, which issues extra queries while this
            // context is open.
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public NormeRaEntities(string connectionString)
            : base(connectionString, "NormeRaEntities")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public NormeRaEntities(EntityConnection connection)
            : base(connection, "NormeRaEntities")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }
        #endregion

        /// <summary>
        /// Reads the stored db_version setting. Returns null if the setting is missing.
        /// Version.Parse throws on a malformed value, and SingleOrDefault throws if the key appears
        /// twice.
        /// </summary>
        public Version Version
        {
            get
            {
                var setting = GlobalSettingSet.SingleOrDefault(o => o.Key == "db_version");
                if (setting == null)
                {
                    return null;
                }
                else
                {
                    return Version.Parse(setting.Value);
                }
            }
        }


        public static void Setup(string provider, string connectionString)
        {
             ProviderName = provider;
             ProviderConnectionString = connectionString;
        }

        public static NormeRaEntities GetContext()
        {
            return ConstructContext();
        }


        /// <summary>
        /// Keeps track of all created contexts. Do not let this class live too long or all contexts will be saved in static list.
        /// </summary>
        private static readonly List<WeakReference> AllContexts = new List<WeakReference>();
        private static object LockAllContextsList = new object();

        /// <summary>
        /// Opens a connection to prove the settings work, then runs the early settings migration.
        /// It has to run before the model queries GlobalSettingSet by Id.
        /// </summary>
        public static void TestConnection()
        {
            using (var context = ConstructContext())
            {
                context.Connection.Open();
                MigrateGlobalSettings(context); // Early migration
            }

        }

        /// <summary>
        /// Does nothing when context is null. Otherwise the SQL goes through a separate connection
        /// from MigrationHelper, not through the context passed in.
        /// </summary>
        public static void MigrateGlobalSettings(NormeRaEntities context)
        {
            if (context != null)
            {
                var migrationHelper = new Migrations.MigrationHelper();
                using (var connectionHelper = migrationHelper.GetConnection())
                {
                    connectionHelper.Open();
                    // Key is double-quoted because it is a reserved word. Only the value column,
                    // index 1, is read.
                    List<string> versions = connectionHelper.ExecuteReader("SELECT \"Key\",\"Value\" FROM GlobalSettingSet WHERE \"Key\"='db_version'",
                        dataReader => dataReader.GetString(1))
                        .ToList();
                    if (versions.Any())
					{
                        var firstGuidMigration = new Version("4.8.1");
                        // Only databases older than 4.8.1 get the primary key swapped to a new Id
                        // column. The first db_version row found decides this.
                        if (Version.Parse(versions.First()) < firstGuidMigration)
                        {
                            try
                            {
                                // The old primary key must be dropped before the new Id column can
                                // replace it as the key.
                                var alterSql = "ALTER TABLE GlobalSettingSet DROP CONSTRAINT PK_GlobalSettingSet";
                                connectionHelper.ExecuteScriptAsWhole(alterSql, null);
                                alterSql = "ALTER TABLE GlobalSettingSet ADD Id uniqueidentifier NOT NULL DEFAULT(newid());";
                                connectionHelper.ExecuteScriptAsWhole(alterSql, null);
                            }
                            catch (Exception)
                            {
                                //don't care if it fails.  It will either be because it's already been done or the primary key
                                //doesn't exist in this case.
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Used when DB model changes so old serialized data do not break.
        /// </summary>
        internal static NormeRaEntities ConstructContext(string provider = null, string connectionString = null)
        {
            // The lock keeps AllContexts consistent when contexts are built from several threads.
            // Each context is held only weakly, so the list does not keep contexts alive, though
            // dead entries are never pruned from it.
            lock (LockAllContextsList)
            {
                // Arguments left null fall back to the values stored by Setup.
                var entityConnectionString = GetEntityConnectionString(provider ?? ProviderName, connectionString ?? ProviderConnectionString);
                var context = new NormeRaEntities(entityConnectionString);
                AllContexts.Add(new WeakReference(context));
                return context;
            }
        }

        private static void PrintStats(int newHashCode)
        {
            lock (LockAllContextsList)
            {
                // If more than 20 tracked contexts are still alive, a full collection is forced.
                if (AllContexts.Count(o => o.IsAlive) > 20)
                {
                    GC.Collect();
                }
            }
        }

        private bool _disposed;

        protected override void Dispose(bool disposing)
        {
            _disposed = true;
            base.Dispose(disposing);
        }

        private bool _silentSave;

        /// <summary>
        /// SaveChanges runs without sending ContextSaved. If the save throws, _silentSave stays
        /// true, and later saves on this context stay silent too.
        /// </summary>
        public int SaveChangesSilent()
        {
            _silentSave = true;
            var result = SaveChanges();
            _silentSave = false;
            return result;
        }

        /// <summary>
        /// Pozor, pokud se stejny entita pouziva v ruznych kontextech, nastava problem a tedy je nutno toto zde osetrit.
        /// http://msdn.microsoft.com/en-us/library/bb896241(v=vs.90).aspx
        /// </summary>
        public override int SaveChanges(SaveOptions options)
        {
            int result = -1;
            try
            {
                // When the save succeeds, result is the number of written objects. When a conflict
                // retry succeeds, the method still returns -1, because the retry's count is not
                // captured.
                result = base.SaveChanges(options);
            }
            catch (OptimisticConcurrencyException ex)
            {
                // When the only conflicting entry is a User, the database copy is kept and just
                // LastActivity is stamped again. Any local edits to that user are lost.
                if (ex.StateEntries.Count == 1 && ex.StateEntries.First().Entity is User)
                {
                    // We don't care if other users are modifying LastActivity attribute.
                    var user = (User)ex.StateEntries.First().Entity;
                    Refresh(RefreshMode.StoreWins, user);
                    user.LastActivity = DateTime.Now;
                    // The retry calls this same override, so another conflict retries again and
                    // sends ContextSaved once more.
                    SaveChanges(options);
                }
                else
                {
                    // For any other conflict, only the first conflicting entity is refreshed with
                    // ClientWins, so local values overwrite the store on the retry. If that entity
                    // is null, the exception is rethrown.
                    var entityRef = ex.StateEntries.First().Entity;
                    if (entityRef != null)
                    {
                        Refresh(RefreshMode.ClientWins, entityRef);
                        SaveChanges(options);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // ContextSaved is sent even when the save was retried.
            if (!_silentSave)
            {
                Messenger.Send(PublicMessages.ContextSaved);
            }
            
            return result;
        }

        /// <summary>
        /// Builds the EntityClient connection string: the storage model picked for the provider,
        /// plus the shared conceptual model and mapping files, all loaded from the Data folder next
        /// to the executable. For example, SqlClient uses
        /// NormeRaData_System_Data_SqlClient_2005.ssdl together with NormeRaData.csdl and
        /// NormeRaData.msl.
        /// </summary>
        private static string GetEntityConnectionString(string provider, string connectionString)
        {
            string res;
            switch (provider)
            {
                case DatabaseProviderSqlCe40: res = "NormeRaData.ssdl";
                    break;
                case DatabaseProviderSqlServer: res = "NormeRaData_System_Data_SqlClient_2005.ssdl";
                    break;
                // MySQL is accepted only when licensed. If it is not licensed, the call falls
                // through to default and throws.
                case DatabaseProviderMysql when Services.Get<ILicenseService>().IsFeatureEnabled(Licencing.Features.MySql):
					res = "NormeRaData_MySql.ssdl";
                    break;
                default: throw new InvalidOperationException($"Unsupported database provider provider: {provider}");
            }
            var currentFolder = IOHelper.GetCurrentExecutableFolder() + "\\" + "Data\\";

            EntityConnectionStringBuilder entityConnectionStringBuilder = new EntityConnectionStringBuilder();
            entityConnectionStringBuilder.Metadata = string.Format("{0}|{1}|{2}",
                currentFolder + res, currentFolder + "NormeRaData.csdl", currentFolder + "NormeRaData.msl");
            entityConnectionStringBuilder.Provider = provider;
            entityConnectionStringBuilder.ProviderConnectionString = connectionString;
            return entityConnectionStringBuilder.ToString();
        }
    }
}
