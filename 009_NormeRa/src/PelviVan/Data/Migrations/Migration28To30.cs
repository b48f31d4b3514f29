namespace NormeRa.PelviVan.Data.Migrations
{
    using Common.UI.ServiceLocator;
    using ZALRIRO.Common.Utils;
    using Helpers;
    using System;
    using System.ComponentModel.Composition;
    using System.Data.Common;
    using System.Threading.Tasks;
    using ZALRIRO.Common.Utils.Extensions;

    /// <summary>
    /// Migration from normera version 2.8 to 3.0
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration28To30 : IMigration
    {
        /// <summary>
        /// Version to upgrade from
        /// </summary>
        public Version From => Version.Parse("2.8");

        /// <summary>
        /// Version to upgrade to
        /// </summary>
        public Version To => Version.Parse("3.0");

        /// <summary>
        /// Whether the last upgrade task committed successfully
        /// </summary>
        private bool upgradeSucceeded;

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
            upgradeSucceeded = false;

            // Create upgrade task
            var upgrade = Task.Factory.StartNew(new Action(() =>
            {
                // The upgrade runs on a thread-pool thread so the progress display can be shown
                // from the calling thread without waiting for the database work.
                UpgradeTask(progressContext, migrationHelper);
            }));

            // Show progress
            Services.Get<IProgress>().Show(progressContext);

            // Waits for the task and returns whether the upgrade committed; a failure inside the
            // task is logged and shown, and reported as false.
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
            log.Information("Starting database migration 2.8 -> 3.0");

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

                        // Create supplier table for fusioncatalogues
                        CreateSupplierTable(connection, log);

                        // Set supplier for fusioncatalogues
                        var serviceUrl = (string)connection.ExecuteScalar("SELECT [Value] FROM [GlobalSettingSet] WHERE [Key]='futuraplan_url'", log);
                        // The old setting is read before it is deleted, because its value becomes
                        // the supplier's service address.
                        connection.ExecuteScriptAsSeparateCommands("DELETE FROM [GlobalSettingSet] WHERE [Key]='futuraplan_url'");
                        // Single quotes in the address are doubled so it stays one SQL literal,
                        // e.g. a'b becomes a''b. If the setting was missing, serviceUrl is null
                        // and an empty string is stored, which satisfies the NOT NULL column. The
                        // new supplier is marked as the default.
                        connection.ExecuteScriptAsSeparateCommands($"INSERT INTO [SupplierSet] ([Id],[Name],[ServiceUrl],[UseCurrentUserCredentials],[IsDefault]) VALUES('{Guid.NewGuid()}','FuturaPlan','{serviceUrl?.Replace("'", "''")}','1','1')");

                        // The default lets existing colour rows receive -1 under the NOT NULL
                        // rule.
                        connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [ColorSet] ADD [FusionId] int NOT NULL DEFAULT '-1'");

                        // Upgrade db version
                        var setNewDbVersion = "UPDATE [GlobalSettingSet] SET [Value]='3.0' WHERE [Key]='db_version';";
                        // The version is written last, inside the same transaction, so it only
                        // changes if the supplier table, the supplier row and the colour column
                        // all succeeded.
                        connection.ExecuteScriptAsSeparateCommands(setNewDbVersion, log);

                        // Commit all queries
                        scope.Complete();

                        // Close connection
                        connection.Close();

                        // Log migration success
                        log.Information("Migration 2.8 -> 3.0 executed successfully");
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

        /// <summary>
        /// Create supplier table for fusioncatalogues
        /// </summary>
        private void CreateSupplierTable(DbConnection connection, ILogWriter log)
        {
            // The supplier table must exist and have its primary key before the foreign key from
            // FusionCatalogueSet can reference it, so these statements keep this order. SupplierId
            // stays nullable, so existing catalogues are linked to no supplier.
            var addSqlStatement = @"
ALTER TABLE [FusionCatalogueSet] ADD [SupplierId] uniqueidentifier NULL;

CREATE TABLE [SupplierSet] (
	[Id] uniqueidentifier   NOT NULL,
	[Name] nvarchar(100)   NOT NULL,
	[ServiceUrl] nvarchar(4000)   NOT NULL,
	[Username] nvarchar(4000)   NULL,
	[Password] nvarchar(4000)   NULL,
	[UseCurrentUserCredentials] bit   NOT NULL,
	[IsDefault] bit   NOT NULL
);

ALTER TABLE [SupplierSet]
ADD CONSTRAINT [PK_SupplierSet]
    PRIMARY KEY NONCLUSTERED ([Id] );

ALTER TABLE [FusionCatalogueSet]
ADD CONSTRAINT [FK_Supplier_FusionCatalogue]
    FOREIGN KEY ([SupplierId])
    REFERENCES [SupplierSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

CREATE INDEX [IX_FK_Supplier_FusionCatalogue]
ON [FusionCatalogueSet]
    ([SupplierId]);";
            // Each statement in the script is run as a separate command.
            connection.ExecuteScriptAsSeparateCommands(addSqlStatement, log);
        }
    }
}
