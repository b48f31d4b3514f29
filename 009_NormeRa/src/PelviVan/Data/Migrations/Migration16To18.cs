/*
 * Moves the database from 1.6 to 1.8 on a background task while a progress display is shown, and
 * returns that task's true or false. The nested upgrader works on a plain ADO.NET connection
 * inside one transaction scope. It reads the old price rows into a DataTable, runs the resource
 * script, writes the rows back as inserts, then runs the constraint and alteration scripts and
 * stamps the version. The adapter and table it holds in fields link the read step to the write
 * step, so reading must come first.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.Common;
using Common.UI.ServiceLocator;
using Common.Utils;
using ZALRIRO.Common.Utils;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Migrations
{
    [Export(typeof(IMigration))]
    public class Migration16To18 : IMigration
    {
        public Version From { get { return new Version("1.6"); } }

        public Version To { get { return new Version("1.8"); } }

        /// <summary>
        /// The upgrade runs on a background task; once it has finished, whether it succeeded is
        /// returned. A failure is shown in an error dialog.
        /// </summary>
        public bool Execute(MigrationHelper migrationHelper)
        {
            // The context and the translated text are made before the task starts, so the task
            // reports into the same context that is shown below.
            var progressContext = Services.Get<IProgress>().CreateNewProgress();
            var upgradingDatabase = LanguageDictionary.Current.Translate<string>("Loc.Sales.Migration.UpgradingDatabase", "Text", "Please wait, upgrading database...");

            var upgrade = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    progressContext.UpdateProgress(-1);
                    progressContext.UpdateStatus(upgradingDatabase);

                    var upgrader = new DatabaseUpgrader(migrationHelper.Provider, migrationHelper.ConnectionString);
                    upgrader.UpgradeDatabase();
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception is shown in a dialog and turned into false, so the caller gets
                    // a failed result rather than an exception.
                    Services.Get<IMessage>().ShowDialog(ex);
                    return false;
                }
                finally
                {
                    // Finish runs on both the success and the failure path.
                    progressContext.Finish();
                }
            });

            Services.Get<IProgress>().Show(progressContext);

            // Result blocks the calling thread until the task ends, then yields its true or false.
            return upgrade.Result;
        }

        /// <summary>
        /// Holds one connection plus the adapter and DataTable filled by GetOldPriceRows, which
        /// InsertOldPriceRowsIntoUpgradedPriceRowTable later reuses. An instance is built for one
        /// UpgradeDatabase call.
        /// </summary>
        class DatabaseUpgrader
        {
            private readonly string _provider;
            private readonly string _connectionString;
            private DbConnection _connection;
            private DbDataAdapter _adapter;
            private DataTable _dataTable;

            public DatabaseUpgrader(string provider, string connectionString)
            {
                _provider = provider;
                _connectionString = connectionString;
            }

            public void UpgradeDatabase()
            {
                // The connection is opened inside the scope so its work belongs to the scope's
                // transaction. If any step throws, Complete is never reached and disposing the
                // scope does not commit.
                using (var scope = new System.Transactions.TransactionScope())
                using (_connection = NormeRaEntities.GetDbConnection(_provider, _connectionString))
                {
                    _connection.Open();
                    // The old rows must be read before the creation script runs, because the
                    // insert step writes back exactly the rows read here.
                    GetOldPriceRows();
                    Common.Utils.DbHelper.RunScriptAsSeparateCommands(_connection, Resources.Migration16To18_CreatePriceRowBasicSet, null, false);
                    InsertOldPriceRowsIntoUpgradedPriceRowTable();
                    // Constraints are added only after the old rows are back in the table.
                    Common.Utils.DbHelper.RunScriptAsSeparateCommands(_connection, Resources.Migration16To18_AddContraintsToPriceRowBasicSet, null, false);
                    Common.Utils.DbHelper.RunScriptAsSeparateCommands(_connection, Resources.Migration16To18_AlterTables_UnitAndTransaction, null, false);
                    Common.Utils.DbHelper.RunScriptAsSeparateCommands(_connection, "ALTER TABLE [UserSet] ADD [OverrideFusionResellerData] bit NOT NULL DEFAULT 1;", null, false);
                    Common.Utils.DbHelper.RunScriptAsSeparateCommands(_connection, "UPDATE [GlobalSettingSet] SET [Value]='1.8' WHERE [Key]='db_version';", null, false);

                    scope.Complete();
                    _connection.Close();
                }
            }

            /// <summary>
            /// Builds insert, update and delete commands from the current PriceRowBasicSet schema.
            /// It then marks every row read earlier as Added, so Update sends one INSERT per row.
            /// Columns are matched by name between the stored DataTable and the new table.
            /// </summary>
            private void InsertOldPriceRowsIntoUpgradedPriceRowTable()
            {
                using (var commandBuilder = CreateCommandBuilder(_adapter))
                using (var selectCommand = _connection.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT * FROM PriceRowBasicSet";
                    _adapter.SelectCommand = selectCommand;
                    _adapter.InsertCommand = commandBuilder.GetInsertCommand();
                    _adapter.UpdateCommand = commandBuilder.GetUpdateCommand();
                    _adapter.DeleteCommand = commandBuilder.GetDeleteCommand();

                    for (int i = 0; i < _dataTable.Rows.Count; i++)
                    {
                        // Fill leaves rows Unchanged, which SetAdded requires; without this step
                        // Update would find nothing to insert.
                        _dataTable.Rows[i].SetAdded();
                    }
                    _adapter.Update(_dataTable);
                }
            }

            private void GetOldPriceRows()
            {
                var selectCommandText = Resources.Migration16To18_SelectAllPriceRowData;
                var dt = new DataTable("PriceRowBasicSet");
                using (var selectCommand = _connection.CreateCommand())
                {
                    selectCommand.CommandText = selectCommandText;
                    var adapter = CreateAdapter(_connection);
                    adapter.SelectCommand = selectCommand;
                    adapter.Fill(dt);
                    // The adapter and table are kept in fields for the insert step, which gives
                    // this adapter new commands.
                    _adapter = adapter;
                    _dataTable = dt;
                }
            }

            /// <summary>
            /// Only SQL Server Compact and SQL Server connections are handled. Any other type
            /// throws, which ends the upgrade inside the uncommitted scope.
            /// </summary>
            private static DbDataAdapter CreateAdapter(DbConnection connection)
            {
                if (connection is System.Data.SqlServerCe.SqlCeConnection)
                    return new System.Data.SqlServerCe.SqlCeDataAdapter();
                if (connection is System.Data.SqlClient.SqlConnection)
                    return new System.Data.SqlClient.SqlDataAdapter();

                throw new InvalidOperationException("Cannot create adapter - unknown db connection type");
            }

            /// <summary>
            /// The builder type must match the adapter type; an unknown adapter throws in the same
            /// way.
            /// </summary>
            private static DbCommandBuilder CreateCommandBuilder(DbDataAdapter adapter)
            {
                if (adapter is System.Data.SqlServerCe.SqlCeDataAdapter)
                    return new System.Data.SqlServerCe.SqlCeCommandBuilder((System.Data.SqlServerCe.SqlCeDataAdapter)adapter);
                if (adapter is System.Data.SqlClient.SqlDataAdapter)
                    return new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);

                throw new InvalidOperationException("Cannot create command builder - unknown db connection type");
            }
        }
    }
}
