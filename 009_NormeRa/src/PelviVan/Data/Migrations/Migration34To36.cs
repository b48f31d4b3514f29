namespace NormeRa.PelviVan.Data.Migrations
{
    using Common.UI.ServiceLocator;
    using ZALRIRO.Common.Utils;
    using Helpers;
    using System;
    using System.ComponentModel.Composition;
    using System.Data.Common;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Migration from normera version 3.4 to 3.6
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration34To36 : IMigration
    {
        /// <summary>
        /// Version to upgrade from
        /// </summary>
        public Version From => Version.Parse("3.4");

        /// <summary>
        /// Version to upgrade to
        /// </summary>
        public Version To => Version.Parse("3.6");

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
            var upgrade = Task.Factory.StartNew(new Func<bool>(() =>
            {
                // The upgrade runs on a thread-pool thread so the progress display can be shown
                // from the calling thread without waiting for the database work.
                return UpgradeTask(progressContext, migrationHelper);
            }));

            // Show progress
            Services.Get<IProgress>().Show(progressContext);

            // Returns whether the upgrade succeeded, once the task has finished.
            return upgrade.Result;
        }

        /// <summary>
        /// Upgrade task
        /// </summary>
        private bool UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
        {
            // Get logger
            var log = Services.Get<ILogWriter>();

            // Log migration start
            log.Information("Starting database migration 3.4 -> 3.6");

            // The transaction uses the longest timeout the transaction manager allows, so a long
            // run of statements is not stopped by the transaction timeout.
            try
            {
                // Open transaction
                using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.RequiresNew,
                    new System.Transactions.TransactionOptions()
                    {
                        Timeout = System.Transactions.TransactionManager.MaximumTimeout,
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
                    }))
                {
                    // Open connection
                    using (var connection = migrationHelper.GetConnection())
                    {
                        // Open connection
                        connection.Open();

                        // Add new columns to UserSet Table
                        var alterQuery = "ALTER TABLE [UserSet] ADD [IsDeactivated] bit NOT NULL DEFAULT '0';";
                        // The default gives existing users 0 under the NOT NULL rule.
                        connection.ExecuteScriptAsSeparateCommands(alterQuery, log);

                        alterQuery = "ALTER TABLE [UserSet] ADD [ReactivationCount] int NOT NULL DEFAULT '0';";
                        // Existing users start with a reactivation count of 0.
                        connection.ExecuteScriptAsSeparateCommands(alterQuery, log);

                        // Add new column to ColorSet Table
                        alterQuery = "ALTER TABLE [ColorSet] ADD [Index] int NOT NULL DEFAULT '0';";
                        // Index is bracketed because it is a reserved word; existing colours all
                        // get 0.
                        connection.ExecuteScriptAsSeparateCommands(alterQuery, log);

                        // Upgrade db version
                        var setNewDbVersion = "UPDATE [GlobalSettingSet] SET [Value]='3.6' WHERE [Key]='db_version';";
                        // The version is written last, inside the same transaction, so it only
                        // changes if all three columns were added.
                        connection.ExecuteScriptAsSeparateCommands(setNewDbVersion, log);

                        // Commit all queries
                        scope.Complete();

                        // Close connection
                        connection.Close();

                        // Log migration success
                        log.Information("Migration 3.4 -> 3.6 executed successfully");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Log error
                log.Error(ex);

                // Show error
                Services.Get<IMessage>().ShowDialog(ex);
                return false;
            }
            finally
            {
                // Close progress
                progressContext.Finish();
            }
        }
    }
}
