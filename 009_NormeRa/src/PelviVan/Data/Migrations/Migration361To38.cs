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
    /// Migration from normera version 3.6.1 to 3.8
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration361To38 : IMigration
    {
        /// <summary>
        /// Version to upgrade from
        /// </summary>
        public Version From => Version.Parse("3.6.1");

        /// <summary>
        /// Version to upgrade to
        /// </summary>
        public Version To => Version.Parse("3.8");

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
            log.Information("Starting database migration 3.6.1 -> 3.8");

            // The transaction uses the longest timeout the transaction manager allows, so it is
            // not stopped by the transaction timeout.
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

                        // Upgrade db version
                        var setNewDbVersion = "UPDATE [GlobalSettingSet] SET [Value]='3.8' WHERE [Key]='db_version';";
                        // This step makes no schema change; it only moves the stored version from
                        // 3.6.1 to 3.8, and the update is committed only when scope.Complete runs.
                        connection.ExecuteScriptAsSeparateCommands(setNewDbVersion, log);

                        // Commit all queries
                        scope.Complete();

                        // Close connection
                        connection.Close();

                        // Log migration success
                        log.Information("Migration 3.6.1 -> 3.8 executed successfully");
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
