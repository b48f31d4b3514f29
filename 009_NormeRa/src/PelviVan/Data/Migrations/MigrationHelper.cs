using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Transactions;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using Common.Utils;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Migrations
{
    /// <summary>
    ///  Main entry point to migrate NormeRa Databases.
    /// </summary>
    /// <remarks>
    /// To register a new migration to be used, create a class which implements NormeRa.PelviVan.Data.Migrations.IMigration 
    /// and make it an Export with MEF mapping using [Export(typeof(NormeRa.PelviVan.Data.Migrations.IMigration))]
    /// annotation. Automatically, MigrationHelper will recognize it from its own .dll and find a migration from a version
    /// to another if you start the migration
    /// </remarks>
    public class MigrationHelper
    {
        /// <summary>
        /// Filled once by the static constructor and never changed after, so every helper instance
        /// sees the same set of migrations.
        /// </summary>
        private static readonly List<IMigration> Migrations = new List<IMigration>();

        /// <summary>
        /// Only types exported as IMigration from this assembly are found; migrations living in
        /// other assemblies are not picked up.
        /// </summary>
        static MigrationHelper()
        {
            // Construct dictionary of all migrations using MEF
            var container = new CompositionContainer(new AssemblyCatalog(typeof(MigrationHelper).Assembly));
            var list = container.GetExportedValues<IMigration>().ToList();
            Migrations.AddRange(list);
        }

        public string Provider { get; private set; }

        public string ConnectionString { get; private set; }

        /// <summary>
        /// Uses the provider and connection string of the default entities, so callers that need
        /// another database must use the two-argument constructor.
        /// </summary>
        public MigrationHelper() : this(NormeRaEntities.ProviderName, NormeRaEntities.ProviderConnectionString)
        {
        }


        public MigrationHelper(string provider, string connectionString)
        {
            // Both values are passed on as they are to every migration, so null is refused here
            // rather than later inside a migration step.
            if (provider == null) throw new ArgumentNullException("provider");
            if (connectionString == null) throw new ArgumentNullException("connectionString");

            Provider = provider;
            ConnectionString = connectionString;
        }

        /// <remarks>Inheriting classes MUST dispose of this object when done with it!</remarks>
        internal DbConnection GetConnection()
        {
            return NormeRaEntities.GetDbConnection(Provider, ConnectionString);
        }

        /// <summary>
        /// SingleOrDefault throws if two registered migrations share the same From and To, so each
        /// pair must be unique.
        /// </summary>
        private static IMigration GetMigration(Version from, Version to)
        {
            return Migrations.SingleOrDefault(o => o.From == from && o.To == to);
        }

        /// <summary>
        /// SingleOrDefault throws if two migrations start from the same version, which means the
        /// upgrade path can never branch.
        /// </summary>
        private static IMigration GetMigrationToAnything(Version from)
        {
            return Migrations.SingleOrDefault(o => o.From == from);
        }

        /// <summary>
        /// Finds migration from one version of datbase to another
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns>If migration is available and false otherwise</returns>
        public static bool CanMigrate(Version @from, Version to)
        {
            return GetMigration(@from, to) != null;
        }

        /// <summary>
        /// Return the highest possible version PelviVan has upgrade possibility for from given database version
        /// </summary>
        /// <param name="from"></param>
        /// <returns>Highest version available for migration or null if migrations unavailable</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "There is a lot of logic behid that.")]
        public static Version CanMigrateToAnything(Version from)
        {
            // Returns null when no migration starts at this version; the upgrade loop treats that
            // as the end of the chain.
            var migration = GetMigrationToAnything(from);
            return migration != null ? migration.To : null;
        }

        /// <summary>
        /// GetMigration returns null for an unknown pair and Execute is then called on null, so
        /// callers should check CanMigrate first.
        /// </summary>
        public bool Migrate(Version from, Version to)
        {
            return GetMigration(@from, to).Execute(this);
        }

        /// <summary>
        /// Returns false when the user cancels or when any step fails, and true only once the whole
        /// chain has run.
        /// </summary>
        public bool MigrateToLatestVersion()
        {
            Version oldVersion;
            using (var context = NormeRaEntities.ConstructContext(Provider, ConnectionString))
            {
                // The version is read once before any step runs; after that the loop keeps its own
                // copy and does not read it from the database again.
                oldVersion = context.Version;
            }
            var str1 = LanguageDictionary.Current.Translate<string>("Loc.Sales.Migration.DatabaseOutdatedButUpgradable", "Text", "Your database version is {0}, but Sales requires database version {1}. Would you like to upgrade your database? \r\n\r\nNB! It is highly recommended to take a database backup before upgrading the database!");
            var result = Services.Get<IMessage>().ShowDialog(str1.FormatEx(oldVersion, NormeRaEntities.RequiredDatabaseVersion), MessageType.Question, CommonButtonTypes.OKCancel);
            if (result != MessageWindowResult.OK) return false;

            var current = oldVersion;

            // Walks one step at a time, for example 4.8.0 to 4.8.1 to 4.8.2, until no migration
            // starts at the current version.
            while (true)
            {
                var next = CanMigrateToAnything(current);
                if (next == null) break; // no more upgrades to do
                // Stops at the first failing step, so the database is left at the last version
                // that finished, not at the version it started from.
                if (!Migrate(current, next))
                {
                    var message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabArchiving.ErrorDuringMigrating", "Text", "Error migrating from {0} to {1}");
                    Services.Get<IMessage>().ShowDialog(message.FormatEx(current, next), MessageType.Error);
                    return false;
                }
                current = next;
            }

            var message1 = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabArchiving.DatabaseMigrationDone", "Text", "Migrated to version {0}");
            Services.Get<IMessage>().ShowDialog(message1.FormatEx(current));
            return true;
        }

        /// <summary>
        /// Sets private static fields of TransactionManager through reflection so that transaction
        /// scopes may last up to two hours; if a field is not found, that part is skipped without
        /// any error.
        /// </summary>
        public static void OverrideTransactionScopeMaximumTimeout()
        {
            var type = typeof(TransactionManager);

            var timeoutField = type.GetField("_cachedMaxTimeout", BindingFlags.NonPublic | BindingFlags.Static);
            var methoutField = type.GetField("_maximumTimeout", BindingFlags.NonPublic | BindingFlags.Static);

            if (timeoutField != null)
            {
                // Marks the cached maximum as already loaded, so the value set below is used
                // instead of the configured limit.
                timeoutField.SetValue(null, true);
            }
            if (methoutField != null)
            {
                methoutField.SetValue(null, TimeSpan.FromHours(2));
            }
        }
    }
}
