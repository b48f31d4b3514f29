namespace NormeRa.PelviVan.Data.Migrations
{
    using Common.UI.ServiceLocator;
    using ZALRIRO.Common.Utils;
    using Helpers;
    using System;
    using System.ComponentModel.Composition;
    using System.Data.Common;
    using System.Threading.Tasks;

    /// <summary>
    /// Migration from normera version 3.2 to 3.4
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration32To34 : IMigration
    {
        /// <summary>
        /// Whether the last upgrade task committed all changes
        /// </summary>
        private bool upgradeSucceeded;

        /// <summary>
        /// Version to upgrade from
        /// </summary>
        public Version From => Version.Parse("3.2");

        /// <summary>
        /// Version to upgrade to
        /// </summary>
        public Version To => Version.Parse("3.4");

        /// <summary>
        /// Execute the migration and update progress counter
        /// </summary>
        public bool Execute(MigrationHelper migrationHelper)
        {
            // Initialize progress context
            var progressContext = Services.Get<IProgress>().CreateNewProgress();
            // A negative value is passed before any work starts; the task never reports a later
            // value, so this is the only progress update.
            progressContext.UpdateProgress(-1);

            // Create upgrade task
            upgradeSucceeded = false;
            var upgrade = Task.Factory.StartNew(new Action(() =>
            {
                // The upgrade runs on a thread-pool thread so the progress display can be shown
                // from the calling thread without waiting for the database work.
                UpgradeTask(progressContext, migrationHelper);
            }));

            // Show progress
            Services.Get<IProgress>().Show(progressContext);

            // Returns whether the upgrade task committed all changes.
            upgrade.Wait();
            return upgradeSucceeded;
        }

        /// <summary>
        /// Upgrade task
        /// </summary>
        private void UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
        {
            // Get logger
            var log = Services.Get<ILogWriter>();

            // Log migration start
            log.Information("Starting database migration 3.2 -> 3.4");

            // Every failure is caught here, so nothing propagates to the caller of Execute and the
            // progress is always finished.
            try
            {
                // Open transaction
                using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    // Open connection
                    using (var connection = migrationHelper.GetConnection())
                    {
                        // Open connection
                        connection.Open();

                        // Create report template text tables
                        connection.ExecuteScriptAsSeparateCommands(Resources.Migration32To34_CreateReportTemplateTextTables);

                        // Create extra toolbar button tables
                        connection.ExecuteScriptAsSeparateCommands(Resources.Migration32To34_CreateExtraToolbarButtonTables);

                        // Add supplier name to log message
                        var alterSqlStatement = "ALTER TABLE [LogMessageSet] ADD [SupplierName] nvarchar(80) NULL;";
                        // The column allows NULL, so existing log messages need no supplier name.
                        connection.ExecuteScriptAsSeparateCommands(alterSqlStatement);

                        // Create default global settings
                        var createSettings = "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('import_ignore_units_by_name_regex','');";
                        // The four import filter settings start with an empty value. An insert
                        // fails if its key already exists, which rolls back the whole step.
                        connection.ExecuteScriptAsSeparateCommands(createSettings);
                        createSettings = "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('import_ignore_units_by_description_regex','');";
                        connection.ExecuteScriptAsSeparateCommands(createSettings);
                        createSettings = "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('import_ignore_units_by_order_code_regex','');";
                        connection.ExecuteScriptAsSeparateCommands(createSettings);
                        createSettings = "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('import_ignore_units_by_dlt_entry_regex','');";
                        connection.ExecuteScriptAsSeparateCommands(createSettings);

                        // Upgrade db version
                        var setNewDbVersion = "UPDATE [GlobalSettingSet] SET [Value]='3.4' WHERE [Key]='db_version';";
                        // The version is written last, inside the same transaction, so it only
                        // changes if the tables, the column and all four settings were created.
                        connection.ExecuteScriptAsSeparateCommands(setNewDbVersion, log);

                        // Commit all queries
                        scope.Complete();

                        // Close connection
                        connection.Close();

                        // Log migration success
                        log.Information("Migration 3.2 -> 3.4 executed successfully");
                    }
                }

                upgradeSucceeded = true;
            }
            catch (Exception ex)
            {
                // Log error
                log.Error(ex);

                // Show error
                Services.Get<IMessage>().ShowDialog(ex);
            }
            finally
            {
                // Close progress
                progressContext.Finish();
            }
        }
    }
}
