/*
 * Moves a database from version 3.6 to 3.6.1. A background task opens a connection inside a new
 * transaction scope, inserts one global setting, repairs transaction union links and then sets
 * db_version to 3.6.1, while the caller shows a progress display and waits. The repair reads all
 * unions and transactions into memory, builds UPDATE statements as strings and runs them one at a
 * time on the same open connection. It makes two passes in order: each union's main transaction
 * moves to the newest transaction with its number, and after a reload each number group gets one
 * union reference. Any exception is logged, shown in a dialog and reported as false.
 */
using Common.Licensing;
using Common.UI.ServiceLocator;
using Common.Utils;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;
using System.Transactions;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Migrations
{
    /// <summary>
    /// Exported to MEF under the IMigration contract; From and To state the 3.6 to 3.6.1 step this
    /// class performs.
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration36To361: IMigration
    {
        public Version From
        {
            get { return Version.Parse("3.6"); }
        }

        public Version To
        {
            get { return Version.Parse("3.6.1"); }
        }

        /// <summary>
        /// Returns whether the background upgrade succeeded once it has finished; failures also
        /// reach the log and an error dialog.
        /// </summary>
        public bool Execute(MigrationHelper migrationHelper)
        {
            var progressContext = Services.Get<IProgress>().CreateNewProgress();
            progressContext.UpdateProgress(-1);
            // The task is started before Show is called, so the upgrade runs while the progress
            // display is up; the finally block in UpgradeTask ends that display on success and
            // failure alike.
            var upgrade = System.Threading.Tasks.Task.Factory.StartNew(() => UpgradeTask(progressContext, migrationHelper));
            Services.Get<IProgress>().Show(progressContext);
            // Result blocks until UpgradeTask returns; exceptions inside its try block become
            // false there, so this normally yields the success flag.
            return upgrade.Result;
        }

        private bool UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
        {
            var log = Services.Get<ILogWriter>();
            log.Information("Starting database migration 3.6 -> 3.6.1");
            try
            {
                // RequiresNew opens a fresh transaction instead of joining an ambient one, and
                // MaximumTimeout keeps the long repair from running into the default timeout.
                using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew,
                                        new TransactionOptions
                                        {
                                            Timeout = TransactionManager.MaximumTimeout,
                                            IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
                                        })
                    )
                {
                    using (var connection = migrationHelper.GetConnection())
                    {
                        connection.Open();
                        connection.ExecuteScriptAsSeparateCommands(@"INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('adjust_seller_price_to_match_fusion_price','False')", null);

                        // The repair runs before db_version is changed, so if it throws, the
                        // version update is skipped.
                        FixFs941Problems(log, connection);
                        connection.ExecuteScriptAsSeparateCommands(
                        @"UPDATE [GlobalSettingSet] SET [Value]='3.6.1' WHERE [Key]='db_version';",
                            log);

                        // Reached only when every step above succeeded; if anything throws first,
                        // the scope is disposed without Complete and its transaction rolls back.
                        scope.Complete();
                        connection.Close();
                        log.Information("Migration 3.6 -> 3.6.1 executed successfully");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                log.Error(e);
                Services.Get<IMessage>().ShowDialog(e);
                return false;
            }
            finally
            {
                progressContext.Finish();
            }
        }

        /// <summary>
        /// ToList makes each generator finish reading the in-memory lists before any of its UPDATE
        /// statements is sent.
        /// </summary>
        private void FixFs941Problems(ILogWriter log, DbConnection conn)
        {
            List<TransactionObj> transactions = this.LoadTransactions(conn, log);
            List<TransactionUnionObj> unions = this.LoadTransactionUnions(conn, log);
            List<String> fixes = this.GenerateTransactionUnionMainTransactionFixes(unions, transactions, log).ToList();
            log.Information(string.Format("Generated {0} fixes for unions' main transactions", fixes.Count));

            foreach (var sql in fixes)
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            log.Information("Done fixing main transactions");

            // Reloaded because the first pass may have rewritten TransactionUnion_Id on some rows,
            // and the second pass must group on the values now stored.
            transactions = this.LoadTransactions(conn, log);
            fixes = this.GenerateTransactionHistoryFixes(transactions, log).ToList();
            log.Information(string.Format("Generated {0} fixes for transactions' union references", fixes.Count));
            foreach (var sql in fixes)
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            log.Information("Done fixing transactions' union references");
        }

        /// <summary>
        /// Yields two statements for each union whose main transaction is not the newest with the
        /// same transaction number. One points the union at that newest transaction, and the other
        /// points that transaction back at the union. Example: union U has main T1 with number 42,
        /// and T2 with number 42 was added later; T2 sorts last, so U gets main T2 and T2 gets
        /// union U. Unions whose main id matches no loaded transaction are skipped.
        /// </summary>
        private IEnumerable<string> GenerateTransactionUnionMainTransactionFixes(List<TransactionUnionObj> transactionUnions, List<TransactionObj> transactions, ILogWriter log)
        {
            foreach (var transactionUnion in transactionUnions)
            {
                var mainTransaction = transactions.FirstOrDefault(o => o.Id == transactionUnion.MainTransactionId);
                if (mainTransaction != null)
                {
                    var mainTransactionNumber = mainTransaction.TransactionNumber;
                    // The group always contains mainTransaction itself, so Last never runs on an
                    // empty sequence.
                    var groupMainTransaction = transactions.Where(o => o.TransactionNumber == mainTransactionNumber).OrderBy(o => o.DateAdded);
                    if (transactionUnion.MainTransactionId != groupMainTransaction.Last().Id)
                    {
                        var fixUnion = string.Format("UPDATE [TransactionUnionSet] SET [MainTransaction_Id]='{0}' WHERE [Id]='{1}'", 
                            groupMainTransaction.Last().Id, 
                            transactionUnion.Id);
                        var fixTransaction = string.Format("UPDATE [TransactionSet] SET [TransactionUnion_Id]='{0}' WHERE [Id]='{1}'", 
                            transactionUnion.Id, 
                            groupMainTransaction.Last().Id);
                        yield return fixUnion;
                        yield return fixTransaction;
                    }
                }
            }
        }

        /// <summary>
        /// For each transaction number whose rows hold more than one distinct TransactionUnionId,
        /// yields one UPDATE that gives every row the newest row's union, or NULL if that row has
        /// none. A null id counts as a distinct value: rows U, null, U with U on the newest row
        /// make two values, so all three are set to U. Groups that already agree yield nothing.
        /// </summary>
        private IEnumerable<String> GenerateTransactionHistoryFixes(List<TransactionObj> transactions, ILogWriter log)
        {
            var groups = transactions.GroupBy(o => o.TransactionNumber);
            foreach (var group in groups)
            {
                var transactionNumber = group.Key;
                var transactionUnionId = group.OrderBy(o => o.DateAdded).Last().TransactionUnionId;
                if (group.Select(o => o.TransactionUnionId).Distinct().ToList().Count > 1)
                {
                    var fix = string.Format("UPDATE [TransactionSet] SET [TransactionUnion_Id]={0} WHERE [TransactionNumber]='{1}'"
                                            , transactionUnionId.HasValue ? "'" + transactionUnionId.Value.ToString() + "'" : "NULL"
                                            , transactionNumber);
                    yield return fix;
                }
            }

        }

        /// <summary>
        /// MainTransaction_Id is read with GetGuid and no null check, so each union is expected to
        /// have a main transaction; Name may be null.
        /// </summary>
        private List<TransactionUnionObj> LoadTransactionUnions(DbConnection conn, ILogWriter log)
        {
            var list = new List<TransactionUnionObj>();

            var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT [Id],[DateCreated],[Name],[MainTransaction_Id] FROM [TransactionUnionSet]";
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                TransactionUnionObj transactionUnion = new TransactionUnionObj
                {
                    Id = reader.GetGuid(0),
                    DateCreated = reader.GetDateTime(1),
                    Name = reader.IsDBNull(2) ? null : reader.GetString(2),
                    MainTransactionId = reader.GetGuid(3)
                };
                list.Add(transactionUnion);
            }

            log.Information(string.Format("Loaded {0} transaction unions", list.Count));
            return list;
        }

        /// <summary>
        /// Name and Username are read without null checks, so each transaction needs a name and an
        /// owner that matches a user. TransactionNumber is cast from the raw value, so the column
        /// must come back as a 64-bit integer.
        /// </summary>
        private List<TransactionObj> LoadTransactions(DbConnection conn, ILogWriter log)
        {
            var list = new List<TransactionObj>();

            var cmd = conn.CreateCommand();
            cmd.CommandText = @"
SELECT t.Id, t.Name, t.TransactionNumber, t.Owner_Id, t.TransactionUnion_Id, u.Username, tu.Name, t.DateAdded 
FROM TransactionSet t 
LEFT JOIN UserSet u ON t.Owner_Id = u.Id
LEFT JOIN TransactionUnionSet tu ON t.TransactionUnion_Id = tu.Id
ORDER BY t.TransactionNumber";
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                TransactionObj transaction = new TransactionObj
                {
                    Id = reader.GetGuid(0),
                    Name = reader.GetString(1),
                    TransactionNumber = (Int64)reader.GetValue(2),
                    OwnerId = reader.GetGuid(3),
                    TransactionUnionId = !reader.IsDBNull(4) ? (Guid?)reader.GetGuid(4) : (Guid?)null,
                    OwnerUsername = reader.GetString(5),
                    TransactionUnionName = reader.IsDBNull(6) ? (string) null : reader.GetString(6),
                    DateAdded = reader.GetDateTime(7)
                };
                list.Add(transaction);
            }

            log.Information(string.Format("Loaded {0} transactions", list.Count));
            return list;
        }

        public class TransactionUnionObj
        {
            public Guid Id { get; set; }
            public DateTime DateCreated { get; set; }
            public string Name { get; set; }
            public Guid MainTransactionId { get; set; }
        }

        /// <summary>
        /// Of these fields, the fix generators use only Id, TransactionNumber, TransactionUnionId
        /// and DateAdded.
        /// </summary>
        public class TransactionObj
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public Int64 TransactionNumber { get; set; }
            public Guid OwnerId { get; set; }
            public Guid? TransactionUnionId { get; set; }
            public string TransactionUnionName { get; set; }
            public string OwnerUsername { get; set; }
            public DateTime DateAdded { get; set; }
        }


    }
}
