/*
 * Upgrades the database from version 2.6.1 to 2.8 inside one transaction while a background task
 * does the work and a progress display is shown. The task first moves the single discount columns
 * into three factory discount columns and adds CachedTotal columns. It then reads every unit's and
 * transaction's old DLT type and color rows page by page and reduces each owner's rows to a
 * SHA-256 hash. Owners with equal hashes are merged, one new DltTypeDefaults row is inserted per
 * distinct hash, and every owner sharing that hash is linked to it. Unlinked DLT types are then
 * deleted and db_version is set to 2.8, and a failure before the scope completes leaves the
 * transaction uncommitted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Transactions;
using Common.Utils;
using Common.Utils.Progress;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data.Helpers;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace NormeRa.PelviVan.Data.Migrations {
    /// <summary>
    /// Exported through MEF as an IMigration so a composition container can discover it alongside
    /// other migrations, each selected by its From and To versions.
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration261To28 : IMigration {

        #region Private fields

        /// <summary>
        /// Set at the start of UpgradeTask and shared with the paging and insert routines, so their
        /// UpdateProgress calls report inside whichever step UpgradeTask has advanced to.
        /// </summary>
        ProgressContextWithMultipleStepsHelper _progressHelper;

        /// <summary>
        /// Returns one row per unit, DLT type and color combination for the units whose ids are
        /// spliced into {0} as a comma-separated list of quoted GUIDs. The LEFT JOINs keep a unit
        /// with no DLT types, or a DLT type with no colors, as a row whose missing columns are
        /// NULL. The ORDER BY fixes the row order, so grouping yields the same order for the same
        /// data.
        /// </summary>
        private const string QueryUnitPage =
            "SELECT\r\n" +
            "\t   u.Id AS UnitId\r\n" +
            "\t  ,d.Id AS DltTypeGuidId\r\n" +
            "      ,d.[DLTTypeId]\r\n" +
            "      ,d.[Description]\r\n" +
            "      ,d.[DLTEntry_Id]\r\n" +
            "      ,d.[DLTEntry_Name]\r\n" +
            "      ,c.[Name] AS ColorName\r\n" +
            "      ,c.[Type] AS ColorType\r\n" +
            "FROM [UnitSet] u\r\n" +
            "LEFT JOIN [DLTTypeSet] d ON d.UnitId = u.Id\r\n" +
            "LEFT JOIN [ColorSet] c ON c.DLTType_Id = d.Id\r\n" +
            "WHERE u.Id IN ({0})\r\n" +
            "ORDER BY u.Id, d.[DLTTypeId], d.[Description], d.[DLTEntry_Id], d.[DLTEntry_Name], ColorName, ColorType";

        /// <summary>
        /// Same shape and column order as QueryUnitPage, keyed by transaction id through
        /// DLTTypeSet.TransactionId, so the same reader lambda and hashing serve both.
        /// </summary>
        private const string QueryTransactionPage =
            "SELECT\r\n" +
            "\t   t.Id AS TransactionId\r\n" +
            "\t  ,d.Id AS DltTypeGuidId\r\n" +
            "      ,d.[DLTTypeId]\r\n" +
            "      ,d.[Description]\r\n" +
            "      ,d.[DLTEntry_Id]\r\n" +
            "      ,d.[DLTEntry_Name]\r\n" +
            "      ,c.[Name] AS ColorName\r\n" +
            "      ,c.[Type] AS ColorType\r\n" +
            "FROM [TransactionSet] t\r\n" +
            "LEFT JOIN [DLTTypeSet] d ON d.TransactionId = t.Id\r\n" +
            "LEFT JOIN [ColorSet] c ON c.DLTType_Id = d.Id\r\n" +
            "WHERE t.Id IN ({0})\r\n" +
            "ORDER BY t.Id, d.[DLTTypeId], d.[Description], d.[DLTEntry_Id], d.[DLTEntry_Name], ColorName, ColorType";

        /// <summary>
        /// Each UPDATE copies the old percentage or multiplier into its new column before the DROP
        /// COLUMN that follows it; reversing those two lines would lose the old values. The last
        /// four inserts add the visibility and enabled settings for discounts 2 and 3, all set to
        /// False.
        /// </summary>
        private const string UpgradeFactoryPercentStuffQuery =
            "ALTER TABLE [GroupSet] ADD [PriceModifiers_FactoryDiscount1] FLOAT NULL DEFAULT 0;\r\n" +
            "ALTER TABLE [GroupSet] ADD [PriceModifiers_FactoryDiscount2] FLOAT NULL DEFAULT 0;\r\n" +
            "ALTER TABLE [GroupSet] ADD [PriceModifiers_FactoryDiscount3] FLOAT NULL DEFAULT 0;\r\n" +
            "UPDATE [GroupSet] SET [PriceModifiers_FactoryDiscount1] = [PriceModifiers_DiscountPercent];\r\n" +
            "ALTER TABLE [GroupSet] DROP COLUMN [PriceModifiers_DiscountPercent];\r\n" +
            "\r\n" +
            "ALTER TABLE [PriceRowBasicSet] ADD [PriceModifiers_FactoryDiscount1] FLOAT NULL DEFAULT 0;\r\n" +
            "ALTER TABLE [PriceRowBasicSet] ADD [PriceModifiers_FactoryDiscount2] FLOAT NULL DEFAULT 0;\r\n" +
            "ALTER TABLE [PriceRowBasicSet] ADD [PriceModifiers_FactoryDiscount3] FLOAT NULL DEFAULT 0;\r\n" +
            "UPDATE [PriceRowBasicSet] SET [PriceModifiers_FactoryDiscount1] = [PriceModifiers_DiscountPercent];\r\n" +
            "ALTER TABLE [PriceRowBasicSet] DROP COLUMN [PriceModifiers_DiscountPercent];\r\n" +
            "\r\n" +
            "ALTER TABLE [StructureNumberSettingsSet] ADD [PriceModifiers_FactoryDiscount1] FLOAT NULL DEFAULT 0;\r\n" +
            "ALTER TABLE [StructureNumberSettingsSet] ADD [PriceModifiers_FactoryDiscount2] FLOAT NULL DEFAULT 0;\r\n" +
            "ALTER TABLE [StructureNumberSettingsSet] ADD [PriceModifiers_FactoryDiscount3] FLOAT NULL DEFAULT 0;\r\n" +
            "ALTER TABLE [StructureNumberSettingsSet] ADD [PriceModifiers_SellerMultiplier] FLOAT NULL DEFAULT 0;\r\n" +
            "UPDATE [StructureNumberSettingsSet] SET [PriceModifiers_FactoryDiscount1] = [FactoryDiscountPercent];\r\n" +
            "ALTER TABLE [StructureNumberSettingsSet] DROP COLUMN [FactoryDiscountPercent];\r\n" +
            "UPDATE [StructureNumberSettingsSet] SET [PriceModifiers_SellerMultiplier] = [SellerMultiplier];\r\n" +
            "ALTER TABLE [StructureNumberSettingsSet] DROP COLUMN [SellerMultiplier];\r\n" +
            "\r\n" +
            "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_factory_discount_2_visible','False');\r\n" +
            "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_factory_discount_3_visible','False');\r\n" +
            "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_factory_discount_2_enabled','False');\r\n" +
            "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_factory_discount_3_enabled','False');";
        
        #endregion

        #region Properties

        /// <summary>
        /// Versions this migration upgrades from and to; UpgradeTask writes the To value, 2.8, into
        /// db_version as its last statement.
        /// </summary>
        public Version From { get { return Version.Parse("2.6.1"); } }
        public Version To { get { return Version.Parse("2.8"); } }

        #endregion

        #region Methods
        
        /// <summary>
        /// The migration runs on a background task and this method returns its result once it
        /// finishes. Failures are logged and shown in a dialog from UpgradeTask, and returned as
        /// false.
        /// </summary>
        public bool Execute(MigrationHelper migrationHelper) {
            // Called before the background task builds its TransactionScope with
            // TransactionManager.MaximumTimeout.
            MigrationHelper.OverrideTransactionScopeMaximumTimeout();

            var progressContext = Services.Get<IProgress>().CreateNewProgress();
            // Reported before the task starts and before any step weights exist.
            progressContext.UpdateProgress(-1);
            var upgrade = Task.Factory.StartNew(() => {
                return UpgradeTask(progressContext, migrationHelper);
            });
            // The progress display is shown on the calling thread while UpgradeTask runs on the
            // task started above.
            Services.Get<IProgress>().Show(progressContext);
            
            // Result blocks until UpgradeTask returns; because UpgradeTask catches its own
            // exceptions inside the try, a failure there arrives here as false.
            return upgrade.Result;
        }

        private bool UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper) {
            // Six weights for the six phases separated by the five CurStep++ calls below:
            // structure scripts, unit hashing, transaction hashing and merge, the DLT architecture
            // script, DoInsertScript and the version update. The largest weight, 100, falls on the
            // DoInsertScript phase.
            _progressHelper = new ProgressContextWithMultipleStepsHelper(
                progressContext,
                new double[] { 5, 20, 5, 5, 100, 10 });
            var log = Services.Get<ILogWriter>();
            log.Information("Starting database migration 2.6.1 -> 2.8");

            try {
                // RequiresNew gives the migration its own transaction rather than joining an
                // ambient one, so every statement below commits or rolls back together.
                var transactionScope = new TransactionScope(
                    TransactionScopeOption.RequiresNew,
                    new TransactionOptions {
                        Timeout = TransactionManager.MaximumTimeout,
                        IsolationLevel = IsolationLevel.ReadCommitted,
                    }
                     );
                using (transactionScope) {
                    using (var connection = migrationHelper.GetConnection()) {
                        connection.Open();
                        log.Information("Connected to database");
                        
                        log.Information("Executing script (upgrading database structure - factory discount percentages)");
                        
                        connection.ExecuteScriptAsSeparateCommands(UpgradeFactoryPercentStuffQuery);
                        
                        log.Information("Finished executing script (upgrading database structure - factory discount percentages)");

                        log.Information("Executing script (adding CachedTotal to transaction and union tables)");
                        connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionSet] ADD [CachedTotal] FLOAT NULL;");
                        connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionUnionSet] ADD [CachedTotal] FLOAT NULL;");
                        log.Information("Finished executing script (adding CachedTotal to transaction and union tables)");

                        _progressHelper.CurStep++;
                        _progressHelper.UpdateProgress(0);

                        // All ids are loaded up front so PipaPupaGenerateOldDltTypeDefaultsInfos
                        // can page through them by Skip and Take.
                        var allUnitIds =
                            connection.ExecuteReader(
                                    "SELECT Id FROM [UnitSet]",
                                    reader => reader.GetGuid(0))
                                .ToList();
                        var allTransactionIds =
                            connection.ExecuteReader(
                                    "SELECT Id FROM [TransactionSet]",
                                    reader => reader.GetGuid(0))
                                .ToList();
                        log.Information("Got transaction and unit IDs");

                        // The units list is passed first to Merge, and Merge keeps the first info
                        // of each hash group, so when a unit and a transaction share a hash the
                        // unit becomes the representative whose DLT types get linked.
                        var oldUnitDltTypeDefaultsInfos = PipaPupaGenerateOldDltTypeDefaultsInfos(allUnitIds, QueryUnitPage, connection, false, log);
                        _progressHelper.CurStep++;
                        _progressHelper.UpdateProgress(0);
                        var oldTransactionDltTypeDefaultsInfos = PipaPupaGenerateOldDltTypeDefaultsInfos(allTransactionIds, QueryTransactionPage, connection, true, log);
                        // Units and transactions are merged by hash across both lists, so a unit
                        // and a transaction with identical DLT contents end up pointing at the
                        // same new DltTypeDefaults row.
                        var oldDltTypeDefaultsInfos = OldDltTypeDefaultsInfo.Merge(oldUnitDltTypeDefaultsInfos, oldTransactionDltTypeDefaultsInfos);
                        log.Information("Finished processing old DLT Type defaults. Total unique sets found: {0}".FormatEx(oldDltTypeDefaultsInfos.Count));
                        _progressHelper.CurStep++;
                        _progressHelper.UpdateProgress(0);

                        log.Information("Executing script (upgrading database structure - DLT type defaults)");
                        
                        // The old DLT rows have already been read into memory above.
                        // DoInsertScript, which follows, writes into DltTypeDefaultsSet and the
                        // DltTypeDefaults link columns, so it has to run after this script.
                        connection.ExecuteScriptAsSeparateCommands(Resources.Migration26To28_UpgradeDltTypeDefaultsArchitecture);
                        
                        log.Information("Finished processing old DLT Type defaults. Total unique sets found: {0}".FormatEx(oldDltTypeDefaultsInfos.Count));
                        _progressHelper.CurStep++;
                        _progressHelper.UpdateProgress(0);

                        DoInsertScript(oldDltTypeDefaultsInfos, connection, log);
                        _progressHelper.CurStep++;
                        _progressHelper.UpdateProgress(0);

                        log.Information("Updating DB version");
                        connection.ExecuteScriptAsSeparateCommands("UPDATE [GlobalSettingSet] SET [Value]='2.8' WHERE [Key]='db_version';", log);

                        // Commits only when every step above has succeeded; an exception skips
                        // this call, and disposing the scope without Complete rolls the
                        // transaction back.
                        transactionScope.Complete();
                        connection.Close();
                        
                        log.Information("Migration 2.6.1 -> 2.8 executed successfully");
                    }
                }
                return true;
            }
            catch (Exception ex) {
                log.Error(ex);
                // After logging, the exception is shown to the user, and the method returns false
                // instead of rethrowing, which is the value Execute hands back.
                Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(ex);
                return false;
            }
            finally {
                // Runs on success and failure alike, so the progress display shown by Execute is
                // always finished.
                progressContext.Finish();
            }
        }

        /// <summary>
        /// The version before DLT type defaults architecture was unclear. The same set of color could have had different ID's.
        /// This made any attempts of rows comparison very unreliable (how comparison should we do: if both sets have matching counts only?
        /// Or do all rows even have to fully match: all 5 fields [DLTType ID, description, entry ID, entry name, color])?
        /// This subroutine solves this problem by structure simplification. It recognizes and deletes all old unused or similar rows and keeps only the unique ones.
        /// Input: GUID's of all units, a SQL query to get rows by GUID's.
        /// Output: unique DLT Types and colors, where each GUID has a possible duplicate DLT Type or color in list of its duplicates.
        /// </summary>
        private List<OldDltTypeDefaultsInfo> PipaPupaGenerateOldDltTypeDefaultsInfos(
            List<Guid> allIds,
            string queryPage,
            DbConnection connection,
            bool isTransactionQuery,
            ILogWriter log) {
            // With no ids, pagesCnt is zero, the loop never runs and an empty list is returned.
            log.Information("Processing old DLT Type defaults; type: {0}; total IDs to process: {1}".FormatEx(isTransactionQuery ? "Transactions" : "Units", allIds.Count));
            var oldDltTypeDefaultsInfos = new List<OldDltTypeDefaultsInfo>();

            // Caps how many GUIDs go into one IN list: 1000 on SQL Server CE, 10000 on other
            // connections. For example, 2500 ids on SQL CE give pagesCnt = ceil(2500 / 1000) = 3,
            // with pages of 1000, 1000 and 500.
            var pageSize = connection is SqlCeConnection ? 1000 : 10000;
            var pagesCnt = (int)Math.Ceiling((double)allIds.Count / pageSize);
            for (var curPage = 0; curPage < pagesCnt; curPage++) {
                var curPageIds = allIds.Skip(curPage * pageSize).Take(pageSize).ToList();
                // The page's GUIDs are written into the query text as quoted literals, which fills
                // the {0} placeholder of QueryUnitPage or QueryTransactionPage.
                var idsString = string.Join(",", curPageIds.Select(o => "'{0}'".FormatEx(o)));
                var query = queryPage.FormatEx(idsString);

                log.Information("  Processing page {0}/{1}".FormatEx(curPage + 1, pagesCnt));

                // Columns are read by position in the order of the SELECT list. Every column
                // except the owner id can be NULL because of the LEFT JOINs.
                var queryResultRows =
                    connection.ExecuteReader(
                        query,
                        reader => new QueryResultRow {
                            Guid = reader.GetGuid(0),
                            DltTypeGuid = reader.IsDBNull(1) ? (Guid?)null : reader.GetGuid(1),
                            DltTypeId = reader.IsDBNull(2) ? (int?)null : reader.GetInt32(2),
                            DltTypeDescription = reader.IsDBNull(3) ? null : reader.GetString(3),
                            DltEntryId = reader.IsDBNull(4) ? (int?)null : reader.GetInt32(4),
                            DltEntryName = reader.IsDBNull(5) ? null : reader.GetString(5),
                            ColorName = reader.IsDBNull(6) ? null : reader.GetString(6),
                            ColorType = reader.IsDBNull(7) ? null : reader.GetString(7),
                        })
                    .ToList();

                log.Information("  Query result count: {0}".FormatEx(queryResultRows.Count));

                var oldDltTypeDefaultsInfosForCurPage = new List<OldDltTypeDefaultsInfo>();
                // Each owner's rows form one group, and each group becomes its own info with
                // itself as its only duplicate. Equal hashes are combined by Merge below, both
                // within this page and with earlier pages.
                foreach (var queryResultRowsForList in queryResultRows.GroupBy(o => o.Guid)) {
                    var hash = GetHash(queryResultRowsForList);
                    var guid = new UnitOrTransactionGuid(
                        queryResultRowsForList.First().Guid,
                        isTransactionQuery,
                        queryResultRowsForList.Select(o => o.DltTypeGuid).Where(o => o.HasValue).Cast<Guid>());

                    oldDltTypeDefaultsInfosForCurPage.Add(new OldDltTypeDefaultsInfo(guid, new[] { guid }, hash));
                }

                // Folding each page into the running result keeps only one info per hash, so
                // memory grows with distinct hashes rather than with owners.
                oldDltTypeDefaultsInfos = OldDltTypeDefaultsInfo.Merge(oldDltTypeDefaultsInfos, oldDltTypeDefaultsInfosForCurPage);

                // Reported after each page as the fraction of pages done before it, so three pages
                // report 0, 33.3 and 66.7; the caller's next UpdateProgress(0) follows the last
                // page.
                _progressHelper.UpdateProgress(100.0 * curPage / pagesCnt);

                log.Information("  Done processing page {0}; results count: {1}".FormatEx(curPage + 1, oldDltTypeDefaultsInfos.Count));
            }

            return oldDltTypeDefaultsInfos;
        }

        /// <summary>
        /// Builds a canonical text of one owner's DLT types and colors and returns its SHA-256
        /// digest as 64 uppercase hex characters. Owner and DLT type GUIDs are left out of the
        /// text, so owners whose rows differ only in ids get the same hash.
        /// </summary>
        internal static string GetHash(IEnumerable<QueryResultRow> dltTypeDefaults) {
            var stringsPerDltTypeDefaults = new Dictionary<IGrouping<Guid?, QueryResultRow>, string>();
            // Grouping by DLT type GUID collects that type's color rows. An owner with no DLT
            // types forms one group keyed by null, whose description string is "|||" because
            // string.Join writes null elements as empty strings.
            foreach (var queryResultRows in dltTypeDefaults.GroupBy(o => o.DltTypeGuid)) {
                var firstRow = queryResultRows.First();
                stringsPerDltTypeDefaults.Add(queryResultRows, string.Join("|", new object[] { firstRow.DltTypeId, firstRow.DltTypeDescription, firstRow.DltEntryId, firstRow.DltEntryName }));
            }
            var list = new List<string>();
            // Sorting the type strings, and the color strings within each type, makes the text
            // independent of row order. Each type line is followed by its own sorted color lines.
            foreach (var kvp in stringsPerDltTypeDefaults.OrderBy(o => o.Value)) {
                list.Add(kvp.Value);
                var colors = kvp.Key.Select(resultRow => "{0}|{1}".FormatEx(resultRow.ColorName, resultRow.ColorType)).ToList();
                list.AddRange(colors.OrderBy(o => o));
            }
            var sortedStr = string.Join(Environment.NewLine, list);

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(sortedStr))) {
                var shaM = new SHA256Managed();
                // BitConverter writes each byte as two hex digits joined by dashes; removing the
                // dashes leaves the 64-character hex string stored as the Hash value.
                return BitConverter.ToString(shaM.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// SQLCE has silly limitations:
        /// 1) 1000+ SQL statements in a query
        /// 2) Slow 
        /// Hence we generate inserts as heavy as we can given these 2 restrictions.
        /// </summary>
        private void DoInsertScript(List<OldDltTypeDefaultsInfo> oldDltTypeDefaultsInfos, DbConnection connection, ILogWriter log) {
            log.Information("Starting the data upgrade script, old DLT type defaults sets to go through: {0}".FormatEx(oldDltTypeDefaultsInfos.Count));
            // Turned off for the bulk statements below and turned back on at the end of the
            // method.
            DbHelper.PrintInfoToDebug = false;             
            
            var totalRowsCount = oldDltTypeDefaultsInfos.Count;
            var rowsDoneCnt = 0;

            foreach (var info in oldDltTypeDefaultsInfos) {
                // Each distinct hash gets one fresh DltTypeDefaults id, which every owner sharing
                // that hash will reference.
                var newDltTypeDefaultsGuid = Guid.NewGuid();
                var hash = info.HashString;

                //Create new DltTypeDefaults
                connection.ExecuteScriptAsSeparateCommands(
                    "INSERT INTO [DltTypeDefaultsSet] ([Id],[Hash]) VALUES ('{0}','{1}');"
                        .FormatEx(
                            newDltTypeDefaultsGuid,
                            hash));

                //Update old DLT Types with link to DltTypeDefaults
                var dltTypeGuids = string.Join(",", info.Guid.DltTypeGuids.Select(o => "'{0}'".FormatEx(o)));
                if (!string.IsNullOrWhiteSpace(dltTypeGuids))
                    connection.ExecuteScriptAsSeparateCommands(
                        "UPDATE [DLTTypeSet] SET [DltTypeDefaults_Id] = '{0}' WHERE [Id] IN ({1});"
                            .FormatEx(
                                newDltTypeDefaultsGuid,
                                dltTypeGuids));

                // Transactions and units are split because the link column is named
                // DltTypeDefaultsId in TransactionSet and DltTypeDefaults_Id in UnitSet.
                var firstTransactionGuids =
                    info.AllDuplicateGuids
                        .Where(o => o.IsTransaction)
                        .Select(o => "'{0}'".FormatEx(o.Guid))
                        .ToList();
                var firstUnitGuids =
                    info.AllDuplicateGuids
                        .Where(o => !o.IsTransaction)
                        .Select(o => "'{0}'".FormatEx(o.Guid))
                        .ToList();

                //Make old duplicate transactions (by hashString) refer to one DltTypeDefaults
                if (firstTransactionGuids.Any()) {
                    // Batches keep each IN list to at most 1000 GUIDs; 2500 transactions give
                    // batches starting at 0, 1000 and 2000 with 1000, 1000 and 500 ids.
                    for (var index = 0; index < firstTransactionGuids.Count; index += 1000) {
                        var firstTransactionGuidsBatchess = string.Join(",", firstTransactionGuids.Skip(index).Take(1000));
                        var updateTransactionScript = "UPDATE [TransactionSet] SET [DltTypeDefaultsId] = '{0}' WHERE Id IN ({1});".FormatEx(newDltTypeDefaultsGuid, firstTransactionGuidsBatchess);

                        connection.ExecuteScriptAsSeparateCommands(updateTransactionScript);
                    }
                }
                //Make old duplicate units (by hashString) refer to one DltTypeDefaults
                if (firstUnitGuids.Any()) {
                    // Same 1000-id batching as for transactions, applied to UnitSet.
                    for (var index = 0; index < firstUnitGuids.Count; index += 1000) {
                        var firstUnitGuidsBatchess = string.Join(",", firstUnitGuids.Skip(index).Take(1000));
                        var updateUnitScript = "UPDATE [UnitSet] SET [DltTypeDefaults_Id] = '{0}' WHERE Id IN ({1});"
                            .FormatEx(
                                newDltTypeDefaultsGuid,
                                firstUnitGuidsBatchess);

                        connection.ExecuteScriptAsSeparateCommands(updateUnitScript);
                    }
                }

                rowsDoneCnt++;
                
                // Logs every hundredth info, and the check after the loop logs the final count
                // when it is not a multiple of 100.
                if (rowsDoneCnt % 100 == 0) {
                    log.Information("  Processed {0}".FormatEx(rowsDoneCnt));
                }

                // Runs once per info, so totalRowsCount is at least 1 whenever this division
                // happens.
                _progressHelper.UpdateProgress(100.0 * rowsDoneCnt / totalRowsCount);
            }

            if (rowsDoneCnt % 100 != 0) {
                log.Information("  Processed {0}".FormatEx(oldDltTypeDefaultsInfos.Count));
            }

            log.Information("Deleting old/excessive DLTTypes and Colors");
            // Removes DLT types left without a DltTypeDefaults link, which includes the
            // non-representative duplicates, while keeping any still referenced by a unit's
            // DLTType_Id.
            connection.ExecuteScriptAsSeparateCommands("DELETE FROM [DLTTypeSet] WHERE DltTypeDefaults_Id IS NULL AND NOT EXISTS (SELECT 1 FROM [UnitSet] WHERE [DLTTypeSet].Id=[UnitSet].DLTType_Id);");
            log.Information("Done deleting old/excessive DLTTypes and Colors");

            DbHelper.PrintInfoToDebug = true;
        }

        #endregion

        #region Classes

        /// <summary>
        /// One row of the page queries: the owner id followed by the DLT type and color columns,
        /// nullable where the LEFT JOINs can produce NULL.
        /// </summary>
        internal class QueryResultRow {
            public Guid Guid { get; set; }
            public Guid? DltTypeGuid { get; set; }
            public int? DltTypeId { get; set; }
            public string DltTypeDescription{ get; set; }
            public int? DltEntryId { get; set; }
            public string DltEntryName{ get; set; }
            public string ColorName{ get; set; }
            public string ColorType{ get; set; }
        }

        /// <summary>
        /// One distinct hash with its representative owner, whose DLT types get linked, and every
        /// owner that shares the hash.
        /// </summary>
        internal class OldDltTypeDefaultsInfo {

            public OldDltTypeDefaultsInfo(UnitOrTransactionGuid guid, IEnumerable<UnitOrTransactionGuid> allDuplicateGuids, string hashString) {
                if (guid == null) {
                    throw new ArgumentNullException("guid");
                }

                if (allDuplicateGuids == null) {
                    throw new ArgumentNullException("allDuplicateGuids");
                }

                if (hashString == null) {
                    throw new ArgumentNullException("hashString");
                }

                Guid = guid;
                HashString = hashString;
                // The duplicates are copied into a new list, so later changes to the sequence
                // passed in do not affect this info.
                AllDuplicateGuids = new List<UnitOrTransactionGuid>(allDuplicateGuids);
            }

            public UnitOrTransactionGuid Guid { get; set; }
            public List<UnitOrTransactionGuid> AllDuplicateGuids { get; private set; }
            public string HashString { get; set; }

            /// <summary>
            /// Union here compares infos by reference, since this class has no equality of its own,
            /// so grouping by HashString does the real merging. The first info of each group, taken
            /// from list1 before list2, stays the representative, and Distinct removes repeated
            /// owners using UnitOrTransactionGuid equality.
            /// </summary>
            public static List<OldDltTypeDefaultsInfo> Merge(IList<OldDltTypeDefaultsInfo> list1, IList<OldDltTypeDefaultsInfo> list2) {
                var dltTypeDefaultsInfos = new List<OldDltTypeDefaultsInfo>();
                foreach (var oldDltTypeDefaultsInfos in list1.Union(list2).ToList().GroupBy(o => o.HashString)) {
                    var firstOldDltTypeDefaultsInfo = oldDltTypeDefaultsInfos.First();
                    var allDuplicateGuids = oldDltTypeDefaultsInfos.SelectMany(o => o.AllDuplicateGuids).Distinct();

                    var x = new OldDltTypeDefaultsInfo(firstOldDltTypeDefaultsInfo.Guid,
                                                       allDuplicateGuids,
                                                       firstOldDltTypeDefaultsInfo.HashString);
                    dltTypeDefaultsInfos.Add(x);
                }
                return dltTypeDefaultsInfos;
            }
        }

        /// <summary>
        /// Owner id tagged as unit or transaction. Equality and hashing use only Guid and
        /// IsTransaction, so a unit and a transaction with the same GUID stay distinct, and
        /// DltTypeGuids does not affect equality.
        /// </summary>
        internal sealed class UnitOrTransactionGuid {
            private bool Equals(UnitOrTransactionGuid other) {
                return Guid.Equals(other.Guid) && IsTransaction.Equals(other.IsTransaction);
            }

            public override int GetHashCode() {
                // The multiply may overflow; unchecked lets it wrap instead of throwing in a
                // checked build.
                unchecked {
                    return (Guid.GetHashCode() * 397) ^ IsTransaction.GetHashCode();
                }
            }

            /// <summary>
            /// The DLT type ids are copied into a list at construction, so the sequence passed in
            /// is enumerated once, here.
            /// </summary>
            public UnitOrTransactionGuid(Guid guid, bool isTransaction, IEnumerable<Guid> dltTypeGuids) {
                Guid = guid;
                IsTransaction = isTransaction;
                DltTypeGuids = dltTypeGuids.ToList();
            }

            public Guid? Guid { get; set; }
            public bool IsTransaction { get; set; }
            public List<Guid> DltTypeGuids { get; private set; }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false;
                }
                if (ReferenceEquals(this, obj)) {
                    return true;
                }
                // The exact type has to match, which keeps Equals symmetric with the private typed
                // overload.
                if (obj.GetType() != GetType()) {
                    return false;
                }
                return Equals((UnitOrTransactionGuid)obj);
            }
        }
        #endregion
    }
}
