/*
 * Moves the database from version 2.0 to 2.2; the only change is the db_version setting. Execute
 * runs UpgradeTask on a background task, shows the progress context, waits, and returns the
 * outcome the worker leaves in upgradeSucceeded. UpgradeTask does the update in its own
 * transaction scope, logs and shows any exception, and finishes the progress in every case.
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
	public class Migration20To22 : IMigration
	{
		public Version From => Version.Parse("2.0");
		public Version To => Version.Parse("2.2");

		/// <summary>
		/// The worker task writes this and Execute reads it after Wait. It is reset to false before
		/// each run, so a failed run reports false.
		/// </summary>
		private bool upgradeSucceeded;

		public bool Execute(MigrationHelper migrationHelper)
		{
			var progressContext = Services.Get<IProgress>().CreateNewProgress();
			progressContext.UpdateProgress(-1);
			// The task is waited on after the progress is shown, and its outcome is returned;
			// failures also surface in the log and a dialog.
			upgradeSucceeded = false;
			var upgrade = Task.Factory.StartNew(() => { UpgradeTask(progressContext, migrationHelper); });
			Services.Get<IProgress>().Show(progressContext);
			upgrade.Wait();
			return upgradeSucceeded;
		}

		private void UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
		{
			var logger = Services.Get<ILogWriter>();
			logger.Information("Starting database migration 2.0 -> 2.2");

			try {
				using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew)) {
					using (var connection = migrationHelper.GetConnection()) {
						connection.Open();

						connection.ExecuteScriptAsSeparateCommands(@"UPDATE [GlobalSettingSet] SET [Value]='2.2' WHERE [Key]='db_version';", logger);
						scope.Complete();

						connection.Close();

						logger.Information($"Migration 2.0 -> 2.2 executed successfully");
					}
				}
				// Reached only when the scope was disposed without an exception, which means the
				// update was completed.
				upgradeSucceeded = true;
			} catch (Exception ex) {
				logger.Error(ex);

				Services.Get<IMessage>().ShowDialog(ex);
			} finally {
				progressContext.Finish();
			}
		}
	}
}
