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
    /// Migration from normera version 3.0 to 3.2
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration30To32 : IMigration
    {
        /// <summary>
        /// Version to upgrade from
        /// </summary>
        public Version From => Version.Parse("3.0");

        /// <summary>
        /// Version to upgrade to
        /// </summary>
        public Version To => Version.Parse("3.2");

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
            var upgradeTask = Task.Factory.StartNew(new Action(() =>
            {
                // The upgrade runs on a thread-pool thread so the progress display can be shown
                // from the calling thread without waiting for the database work.
                UpgradeTask(progressContext, migrationHelper);
            }));

            // Show progress
            Services.Get<IProgress>().Show(progressContext);

            // Returns whether the upgrade completed without an error.
            try
            {
                upgradeTask.Wait();
            }
            catch (AggregateException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Upgrade task
        /// </summary>
        private void UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
        {
            // Get logger
            var log = Services.Get<ILogWriter>();

            // Log migration start
            log.Information("Starting database migration 3.0 -> 3.2");

            // Every failure is logged and shown here before it is passed on to Execute, and the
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

                        // The default fills existing supplier rows with 0 so the NOT NULL column
                        // can be added.
                        connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [SupplierSet] ADD [EnableSecurity] bit NOT NULL DEFAULT '0'");

                        // Create default global settings
                        var createSendingDoesNotLockTransactions = "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('sending_does_not_lock_transactions','False')";
                        // Each of these inserts fails if the key is already present, which rolls
                        // back the whole step, including the new column.
                        connection.ExecuteScriptAsSeparateCommands(createSendingDoesNotLockTransactions);

                        var createOfferValidUntilDays = "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('offer_valid_until_days','14');";
                        // The day count is stored as text, like every value in the settings table.
                        connection.ExecuteScriptAsSeparateCommands(createOfferValidUntilDays);

                        var createSendButtonText = "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('send_button_text','Lähetä');";
                        connection.ExecuteScriptAsSeparateCommands(createSendButtonText);

                        // Upgrade db version
                        var setNewDbVersion = "UPDATE [GlobalSettingSet] SET [Value]='3.2' WHERE [Key]='db_version';";
                        // The version is written last, inside the same transaction, so it only
                        // changes if every earlier statement succeeded.
                        connection.ExecuteScriptAsSeparateCommands(setNewDbVersion, log);

                        // Commit all queries
                        scope.Complete();

                        // Close connection
                        connection.Close();

                        // Log migration success
                        log.Information("Migration 3.0 -> 3.2 executed successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                // Log error
                log.Error(ex);

                // Show error
                Services.Get<IMessage>().ShowDialog(ex);

                throw;
            }
            finally
            {
                // Close progress
                progressContext.Finish();
            }
        }
    }
}
