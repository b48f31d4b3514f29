/*
 * Moves the database from 2.2 to 2.4. It re-creates TransactionSet.TransactionId as a nullable
 * uniqueidentifier, adds a nullable ErpState column and sets db_version to 2.4. Execute runs
 * UpgradeTask on a background task while the progress context is shown, then returns the task's
 * result. The worker does all steps on one connection in a new transaction scope. An exception
 * raised there becomes a logged error, a dialog and false.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Transactions;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations
{
	[Export(typeof(IMigration))]
	public class Migration22To24: IMigration
	{
		public Version From => Version.Parse("2.2");
		public Version To => Version.Parse("2.4");

		public bool Execute(MigrationHelper migrationHelper)
		{
			var progressContext = Services.Get<IProgress>().CreateNewProgress();
			// Indeterminate progress (-1) while the worker task runs; its result is returned.
			progressContext.UpdateProgress(-1);
			var upgrade = Task.Factory.StartNew(() => UpgradeTask(progressContext, migrationHelper));
			Services.Get<IProgress>().Show(progressContext);
			// Result blocks until the worker returns. Exceptions caught inside its try arrive here
			// as false, not as a thrown error.
			return upgrade.Result;
		}

		private bool UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
		{
			var logger = Services.Get<ILogWriter>();
			logger.Information("Starting database migration 2.2 -> 2.4");

			try {
				using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew)) {
					using (var connection = migrationHelper.GetConnection()) {
						connection.Open();

						// Runs before the ADD of the same column name, so the following statement
						// creates the column fresh.
						connection.SmartDropColumn("TransactionSet", "TransactionId", logger);
						connection.ExecuteScriptAsSeparateCommands(@"ALTER TABLE [TransactionSet] ADD [TransactionId] uniqueidentifier NULL;", logger);
						connection.ExecuteScriptAsSeparateCommands(@"ALTER TABLE [TransactionSet] ADD [ErpState] nvarchar(40) NULL;", logger);
						connection.ExecuteScriptAsSeparateCommands(@"UPDATE [GlobalSettingSet] SET [Value]='2.4' WHERE [Key]='db_version';", logger);
						scope.Complete();

						connection.Close();

						logger.Information($"Migration 2.2 -> 2.4 executed successfully");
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
	}
}
