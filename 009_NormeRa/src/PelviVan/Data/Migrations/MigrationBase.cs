/*
 * Provides the shared run logic for database migrations: a subclass supplies its From and To
 * versions and an Upgrade that runs its schema statements. Execute maps the provider name to a
 * ConnectionType, opens a progress display, runs UpgradeTask on a background task and blocks on
 * its result. UpgradeTask opens the connection inside a new transaction scope and calls Upgrade.
 * Only when Upgrade returns true does it write To into the db_version setting and complete the
 * scope, so the schema changes and the version number commit together.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using System.Transactions;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data.Helpers;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Migrations
{
    public abstract class MigrationBase : IMigration
    {
        public abstract Version From { get; }
        public abstract Version To { get; }

        /// <summary>
        /// Set by Execute before the upgrade starts; UpgradeTask reads it to decide whether the
        /// version statement needs MySQL quoting.
        /// </summary>
        public ConnectionType ConnectionType { get; set; }

        protected abstract bool Upgrade(DbConnection connection, ILogWriter log);

        public bool Execute(MigrationHelper migrationHelper)
        {
            // odkaz na typ konkrétní databáze DbExt.ExecuteScriptAsSeparateCommands
            switch (migrationHelper.Provider)
            {
                // Provider invariant names are matched exactly, and any other value, including
                // null, falls through to Undefined.
                case "System.Data.SqlServerCe.4.0":
                    ConnectionType = ConnectionType.CE;
                    break;
                case "System.Data.SqlClient":
                    ConnectionType = ConnectionType.MsSql;
                    break;
                case "MySql.Data.MySqlClient":
                    ConnectionType = ConnectionType.MySql;
                    break;
                default:
                    ConnectionType = ConnectionType.Undefined;
                    break;
            }

            var progressMessage =
                LanguageDictionary.Current.Translate("Loc.NormeRa.MigrateDatabaseMessage", "Text",
                    "Migrating database from {0} to {1}");

            var context = Services.Get<IProgress>().CreateNewProgress(
                progressMessage.FormatEx(From, To), false);
            context.UpdateProgress(-1);

            // Execute waits on task.Result, so it returns only after UpgradeTask has finished;
            // true means the migration was committed.
            var task = Task.Factory.StartNew(() => UpgradeTask(context, migrationHelper));

            Services.Get<IProgress>().Show(context);

            return task.Result;
        }

        private bool UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
        {
            var fromString = From.ToString();
            var toString = To.ToString();

            var log = Services.Get<ILogWriter>();
            var result = true;

            log.Information(string.Format("Starting database migration {0} -> {1}", fromString, toString));

            try
            {
                // The maximum timeout keeps long schema changes from being aborted by the scope's
                // default time limit.
                var transactionOptions = new TransactionOptions
                {
                    Timeout = TransactionManager.MaximumTimeout,
                    IsolationLevel = IsolationLevel.ReadCommitted //(MS SQL) serializable
                };
                using (var transaction = new TransactionScope(TransactionScopeOption.RequiresNew, transactionOptions))
                {
                    // The connection is opened inside the scope so it can enlist in the ambient
                    // transaction that Complete later commits.
                    using (var connection = migrationHelper.GetConnection())
                    {
                        connection.Open();

                        result = Upgrade(connection, log);
                        if (result)
                        {
                            // For To = 4.4 this yields UPDATE [GlobalSettingSet] SET [Value]='4.4'
                            // WHERE [Key]='db_version'; on MySQL the brackets are then turned into
                            // backticks.
                            var script =
                                $@"UPDATE [GlobalSettingSet] SET [Value]='{toString}' WHERE [Key]='db_version';";

                            if (ConnectionType == ConnectionType.MySql)
                            {
                                script = script.Replace('[', '`').Replace(']', '`');
                            }

                            DbExt.ExecuteScriptAsSeparateCommands(connection, script, log);

                            // Complete comes after the version update, so the upgrade and the new
                            // version are committed together when the scope is disposed.
                            transaction.Complete();
                            connection.Close();
                            log.Information(string.Format("Migration {0} -> {1} executed successfully", fromString,
                                toString));
                        }
                        else
                        {
                            // Disposing the scope without Complete rolls back everything Upgrade
                            // did, and the method then returns false.
                            transaction.Dispose();
                            connection.Close();
                            log.Information(string.Format("Migration {0} -> {1} failed", fromString, toString));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from Upgrade or from the version update leaves the scope
                // uncompleted. It is logged and shown to the user, and the migration reports
                // false.
                log.Error(ex);
                Services.Get<IMessage>().ShowDialog(ex);
                return false;
            }
            finally
            {
                // Runs on every path, so the progress display opened by Execute is finished
                // whether the migration succeeds, fails or throws.
                progressContext.Finish();
            }
            return result;
        }
    }
}
