/*
 * Moves the database from 2.4 to 2.6. It creates tables for stored files and transaction
 * attachments, adds the show_transaction_erp_status setting with value False, and sets db_version
 * to 2.6. Execute runs UpgradeTask on a background task while the progress context is shown, then
 * returns its boolean result. UpgradeTask does these steps in order on one connection inside a new
 * transaction scope. An exception skips Complete, is logged and shown, and makes the result false.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Threading.Tasks;
using System.Transactions;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations
{
	[Export(typeof(IMigration))]
	class Migration24To26 : IMigration
	{
		public Version From => Version.Parse("2.4");
		public Version To => Version.Parse("2.6");

		public bool Execute(MigrationHelper migrationHelper)
		{
			var progressContext = Services.Get<IProgress>().CreateNewProgress();
			// Indeterminate progress (-1) while the worker task runs; its result is returned once
			// the work finishes.
			progressContext.UpdateProgress(-1);
			var upgrade = Task.Factory.StartNew(() => UpgradeTask(progressContext, migrationHelper));
			Services.Get<IProgress>().Show(progressContext);
			return upgrade.Result;
		}

		private bool UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
		{
			var logger = Services.Get<ILogWriter>();
			logger.Information("Starting database migration 2.4 -> 2.6");

			try {
				using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew)) {
					using (var connection = migrationHelper.GetConnection()) {
						connection.Open();

						// The tables come first; the setting insert and the version update run
						// only if this script did not throw.
						CreateDbFileTable(connection);

						connection.ExecuteScriptAsSeparateCommands(@"INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('show_transaction_erp_status','False');");
						connection.ExecuteScriptAsSeparateCommands(@"UPDATE [GlobalSettingSet] SET [Value]='2.6' WHERE [Key]='db_version';", logger);
						// Marks the scope to commit on disposal; without this call, disposing the
						// scope rolls the work back.
						scope.Complete();

						connection.Close();

						logger.Information($"Migration 2.4 -> 2.6 executed successfully");
					}
				}
				return true;
			} catch (Exception ex) {
				logger.Error(ex);

				Services.Get<IMessage>().ShowDialog(ex);
				return false;
			} finally {
				progressContext.Finish();
			}
		}

		/// <summary>
		/// Creates DbFileSet, which holds a hash and binary data per file, and
		/// TransactionAttachmentSet, which ties a filename to one DbFileSet row and one
		/// TransactionSet row. Nonclustered primary keys on Id are added before the foreign keys,
		/// because each foreign key references a key. TransactionSet must already have an Id key.
		/// Both foreign keys use NO ACTION, so a referenced file or transaction cannot be deleted,
		/// and each foreign key column gets its own index.
		/// </summary>
		private void CreateDbFileTable(DbConnection connection)
		{
			connection.ExecuteScriptAsSeparateCommands(@"
-- Creating table 'DbFileSet'
CREATE TABLE [DbFileSet] (
	[Id] uniqueidentifier   NOT NULL,
	[Hash] nvarchar(100)   NOT NULL,
	[Data] IMAGE   NOT NULL
);

-- Creating table 'TransactionAttachmentSet'
CREATE TABLE [TransactionAttachmentSet] (
	[Id] uniqueidentifier   NOT NULL,
	[Filename] nvarchar(4000)   NOT NULL,
	[DbFile_Id] uniqueidentifier   NOT NULL,
	[Transaction_Id] uniqueidentifier   NOT NULL
);

-- Creating primary key on [Id] in table 'DbFileSet'
ALTER TABLE [DbFileSet]
ADD CONSTRAINT [PK_DbFileSet]
    PRIMARY KEY NONCLUSTERED ([Id] );

-- Creating primary key on [Id] in table 'TransactionAttachmentSet'
ALTER TABLE [TransactionAttachmentSet]
ADD CONSTRAINT [PK_TransactionAttachmentSet]
    PRIMARY KEY NONCLUSTERED ([Id] );

-- Creating foreign key on [DbFile_Id] in table 'TransactionAttachmentSet'
ALTER TABLE [TransactionAttachmentSet]
ADD CONSTRAINT [FK_DbFileTransactionAttachment]
    FOREIGN KEY ([DbFile_Id])
    REFERENCES [DbFileSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_DbFileTransactionAttachment'
CREATE INDEX [IX_FK_DbFileTransactionAttachment]
ON [TransactionAttachmentSet]
    ([DbFile_Id]);

-- Creating foreign key on [Transaction_Id] in table 'TransactionAttachmentSet'
ALTER TABLE [TransactionAttachmentSet]
ADD CONSTRAINT [FK_Transaction_TransactionAttachment]
    FOREIGN KEY ([Transaction_Id])
    REFERENCES [TransactionSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_Transaction_TransactionAttachment'
CREATE INDEX [IX_FK_Transaction_TransactionAttachment]
ON [TransactionAttachmentSet]
    ([Transaction_Id]);
");
		}
	}
}
