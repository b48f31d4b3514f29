namespace NormeRa.PelviVan.Data.Migrations
{
    using Common.UI.ServiceLocator;
    using ZALRIRO.Common.Utils;
    using ZALRIRO.Common.Utils.Extensions;
    using Helpers;
    using System;
    using System.ComponentModel.Composition;
    using System.Data.Common;
    using System.Threading.Tasks;

    /// <summary>
    /// Migration from normera version 2.6 to 2.6.1
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration26To261 : IMigration
    {
        /// <summary>
        /// Version to upgrade from
        /// </summary>
        public Version From => Version.Parse("2.6");

        /// <summary>
        /// Version to upgrade to
        /// </summary>
        public Version To => Version.Parse("2.6.1");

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

            // Returns true only when the upgrade task has finished without a failure.
            return upgradeTask.ContinueWith(t => t.Exception == null).Result;
        }

        /// <summary>
        /// Upgrade task
        /// </summary>
        private void UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
        {
            // Get logger
            var log = Services.Get<ILogWriter>();

            // Log migration start
            log.Information("Starting database migration 2.6 -> 2.6.1");

            // Every failure is logged and shown here, then passed on so Execute can report it; the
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

                        // Create settings for attached email sending
                        var createAttachmentSettingsRow = "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('send_attachments_with_transactions','0');";
                        // This insert is not passed the logger, unlike the other statements; if
                        // the key already exists the whole step fails and nothing is committed.
                        connection.ExecuteScriptAsSeparateCommands(createAttachmentSettingsRow);

                        // Alter transaction attachment set
                        var alterTransactionAttachmentSetQuery = "ALTER TABLE [TransactionAttachmentSet] ADD [SentDate] datetime NULL;";
                        // The new column allows NULL, so existing attachment rows need no value.
                        connection.ExecuteScriptAsSeparateCommands(alterTransactionAttachmentSetQuery, log);

                        // Upgrade db version
                        var setNewDbVersion = "UPDATE [GlobalSettingSet] SET [Value]='2.6.1' WHERE [Key]='db_version';";
                        // The version is written last, inside the same transaction, so it only
                        // changes if every earlier statement succeeded.
                        connection.ExecuteScriptAsSeparateCommands(setNewDbVersion, log);

                        // Commit all queries
                        scope.Complete();

                        // Close connection
                        connection.Close();

                        // Log migration success
                        log.Information("Migration 2.6 -> 2.6.1 executed successfully");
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
