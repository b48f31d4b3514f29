/*
 * Upgrades a database schema from version 4.2.1 to 4.4 by running a fixed sequence of DDL and data
 * statements through DbExt, on the connection that MigrationBase opens inside its transaction. The
 * class also offers a standalone consistency check over stored transactions. Upgrade adds columns,
 * tables, keys and indexes, inserts one currency setting row and updates suppliers, then returns
 * true so the base class records the new version. CheckSomeStuff loads every transaction ID and
 * walks them in batches of 50 on a background task. For each transaction it builds a row provider
 * and passes it to CheckRowProviderForGroupErrors, which reports groups whose unit rows disagree
 * on discounts or multipliers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Pricing;
using NormeRa.Pricing.ViewModels;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Migrations
{
    /// <summary>
    /// Exported under the IMigration contract so a MEF container can discover this class by
    /// composition; it needs no constructor arguments.
    /// </summary>
    [Export(typeof (IMigration))]
    public class Migration421To44 : MigrationBase
    {
        /// <summary>
        /// From and To feed the base class's progress message and log lines, and after Upgrade
        /// succeeds the string form of To ("4.4") is written to the db_version setting.
        /// </summary>
        public override Version From => Version.Parse("4.2.1");
        public override Version To => Version.Parse("4.4");

        /// <summary>
        /// Runs each statement in sequence on the open connection, and any exception propagates to
        /// UpgradeTask, where the transaction scope is left uncompleted. Order matters because
        /// later statements depend on earlier ones: a column or table must exist before it is
        /// updated or given a constraint.
        /// </summary>
        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // adding currency setting
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('currency','€');", log);

            // adding supplier type to supplier
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [SupplierSet] ADD [SupplierTypeCode] smallint NOT NULL DEFAULT 0;", log);
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [SupplierSet] ADD [DeliveryAddressCode] smallint NOT NULL DEFAULT 0;", log);
            // Must follow the ADD of SupplierTypeCode. Every existing supplier first gets 0 from
            // the default, and only suppliers whose ServiceUrl is '-' or empty are then switched
            // to 2.
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"UPDATE [SupplierSet] SET [SupplierTypeCode]=2 WHERE ([ServiceUrl]='-' OR [ServiceUrl]='')", log);

            // adding supplier to structure number (to filter by assigned suppliers)
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [StructureNumberSettingsSet] ADD [SupplierId] uniqueidentifier NULL;", log);

            // archives
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"CREATE TABLE [ArchiveDatabaseSet] (
	[Id] uniqueidentifier   NOT NULL,
	[Provider] nvarchar(200)   NOT NULL,
	[ConnectionString] nvarchar(200)   NOT NULL,
	[Name] nvarchar(200)   NOT NULL,
    [IsActive] bit   NOT NULL
);", log);
            // The primary key is added in its own statement after the table exists;
            // ArchiveDatabaseSet gets no foreign keys.
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [ArchiveDatabaseSet] ADD CONSTRAINT [PK_ArchiveDatabaseSet] PRIMARY KEY NONCLUSTERED ([Id] );",
                log);

            // group discount
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [PriceRowBasicSet] ADD [GroupDiscount] float NULL;", log);
            // All the group modifier columns are nullable floats without a default, so existing
            // price rows keep NULL in them.
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [PriceRowBasicSet] ADD [GroupPriceModifiers_FactoryDiscount1] float NULL;", log);
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [PriceRowBasicSet] ADD [GroupPriceModifiers_FactoryDiscount2] float NULL;", log);
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [PriceRowBasicSet] ADD [GroupPriceModifiers_FactoryDiscount3] float NULL;", log);
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [PriceRowBasicSet] ADD [GroupPriceModifiers_SellerMultiplier] float NULL;", log);
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [PriceRowBasicSet] ADD [GroupPriceModifiers_BuyingTerm1] float NULL;", log);
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [PriceRowBasicSet] ADD [GroupPriceModifiers_BuyingTerm2] float NULL;", log);

            // adding is_company to customer
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [CustomerSet] ADD [IsCompany] bit NOT NULL DEFAULT 0;", log);
            // Like IsCompany, these NOT NULL columns carry DEFAULT '' so that existing customer
            // rows can be filled when the column is added.
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [CustomerSet] ADD [CompanyName] nvarchar(150) NOT NULL DEFAULT '';", log);
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [CustomerSet] ADD [BusinessId] nvarchar(150) NOT NULL DEFAULT '';", log);

            // Creating table 'UnitParameterReplacementSet'
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"CREATE TABLE [UnitParameterReplacementSet] (
	[Id] uniqueidentifier   NOT NULL,
	[ParameterId] int   NOT NULL,
	[Value] float   NOT NULL,
	[UnitId] uniqueidentifier   NOT NULL
);", log);

            // Creating foreign key on [UnitId] in table 'UnitParameterReplacementSet'
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [UnitParameterReplacementSet]
ADD CONSTRAINT [FK_Unit_UnitParameterReplacement]
    FOREIGN KEY ([UnitId])
    REFERENCES [UnitSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;", log);

            // Creating primary key on [Id] in table 'UnitParameterReplacementSet'
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [UnitParameterReplacementSet]
ADD CONSTRAINT [PK_UnitParameterReplacementSet]
    PRIMARY KEY NONCLUSTERED ([Id] );", log);

            // Creating non-clustered index for FOREIGN KEY 'FK_Unit_UnitParameterReplacement'
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"CREATE INDEX [IX_FK_Unit_UnitParameterReplacement]
ON [UnitParameterReplacementSet]
    ([UnitId]);", log);

            // order
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [TransactionSet] ADD [Order] int   NOT NULL DEFAULT 0;", log);

            // linked type
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [UnitSet] ADD [LinkType] smallint   NOT NULL DEFAULT 0;", log);

            // dynamic prices
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"
-- Creating table 'PriceListSet'
CREATE TABLE [PriceListSet] (
	[Id] uniqueidentifier   NOT NULL,
	[Name] nvarchar(255)   NOT NULL,
	[IsActive] bit   NOT NULL
);

-- Creating table 'PriceSet'
CREATE TABLE [PriceSet] (
	[Id] uniqueidentifier   NOT NULL,
	[PriceNoVat] float   NOT NULL,
	[PriceListId] uniqueidentifier   NOT NULL,
	[OrderCode] nvarchar(255)   NOT NULL,
	[PriceUnitCode] tinyint   NOT NULL
);

-- Creating primary key on [Id] in table 'PriceListSet'
ALTER TABLE [PriceListSet]
ADD CONSTRAINT [PK_PriceListSet]
    PRIMARY KEY NONCLUSTERED ([Id] );

-- Creating primary key on [Id] in table 'PriceSet'
ALTER TABLE [PriceSet]
ADD CONSTRAINT [PK_PriceSet]
    PRIMARY KEY NONCLUSTERED ([Id] );

-- Creating foreign key on [PriceListId] in table 'PriceSet'
ALTER TABLE [PriceSet]
ADD CONSTRAINT [FK_PriceList_Price]
    FOREIGN KEY ([PriceListId])
    REFERENCES [PriceListSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_PriceList_Price'
CREATE INDEX [IX_FK_PriceList_Price]
ON [PriceSet]
    ([PriceListId]);", log);

            // Always reports success, because a failing statement surfaces as an exception
            // instead. The base class therefore writes the version and completes the transaction
            // only after every statement above has run.
            return true;
        }

        /// <summary>
        /// Returns right after starting the background task and showing the progress, so the check
        /// runs asynchronously and the issues it finds stay inside the task.
        /// </summary>
        public static void CheckSomeStuff()
        {
            var progress = Services.Get<IProgress>().CreateNewProgress();

            // Number of transactions loaded per data context; each batch gets its own context,
            // which is disposed before the next one opens.
            var batchSize = 50;

            Task.Factory.StartNew(() =>
            {
                List<Guid> ids;
                // A short-lived context is used only to read the IDs, which are sorted so that the
                // Skip/Take below yields disjoint, stable slices of the list.
                using (var dataContext = Services.Get<ISalesDataContext>())
                {
                    progress.UpdateStatus("Getting all transaction IDs");
                    ids = dataContext.GetQuery<Transaction>().Select(o => o.Id).OrderBy(o => o).ToList();
                }

                // The cast to double keeps the division from truncating: 120 transactions give
                // Math.Ceiling(120/50.0) = 3 batches of 50, 50 and 20 IDs. With no transactions,
                // batches is 0, the loop never runs and progress finishes at once.
                var batches = Math.Ceiling((double) ids.Count/batchSize);
                var counter = 0;
                var totalCount = ids.Count;
                for (var i = 0; i < batches; i++)
                {
                    using (var dataContext = Services.Get<ISalesDataContext>())
                    {
                        // Takes IDs i*50 through i*50+49 from the sorted list; the last slice may
                        // be shorter.
                        var batchIds = ids.Skip(i*batchSize).Take(batchSize).ToList();
                        // Loads the whole batch with one query over the ID list and materialises
                        // it with ToList before iterating.
                        foreach (var transaction in dataContext.GetQuery<Transaction>().Where(o => batchIds.Contains(o.Id)).ToList())
                        {
                            progress.UpdateStatus(
                                "Processing transaction {0} / {1}".FormatEx(transaction.TransactionNumber, transaction.Id));
                            // counter holds the number of transactions already processed, so for
                            // example the 61st of 120 reports 100.0*60/120 = 50. The 100.0 makes
                            // the division floating point.
                            progress.UpdateProgress(100.0*counter/totalCount);
                            // get source data
                            IRowProvider rowProvider = null;
                            // A new PricingDatabase is built on the batch's context for every
                            // transaction.
                            var database = new PricingDatabase(dataContext);

                            // A transaction without a TransactionUnion is treated as a room and
                            // gets a RoomRowProvider; otherwise the rows come from its union
                            // through UnionRowProvider.
                            if (transaction.TransactionUnion == null)
                            {
                                // room
                                rowProvider = new RoomRowProvider(transaction, database);
                            }
                            else
                            {
                                // union
                                rowProvider = new UnionRowProvider(transaction.TransactionUnion, database);
                            }

                            var issues = CheckRowProviderForGroupErrors(rowProvider);
                            var anyIssues = issues.Any();
                            // Incremented after the check, so the progress reported for the next
                            // transaction includes this one.
                            counter++;
                        }
                    }
                }
                // Called after the last batch so that the progress object is marked finished.
                progress.Finish();
            });

            // Shown on the calling thread after the task has started; the task's status and
            // progress updates go to this same progress object.
            Services.Get<IProgress>().Show(progress);
        }

        /// <summary>
        /// Returns one message for each group and each value kind that differs. An empty list means
        /// the grouped unit rows of every multiple-units row agree on all five values.
        /// </summary>
        public static List<string> CheckRowProviderForGroupErrors(IRowProvider rowProvider)
        {
            var result = new List<string>();
            //Check group price row for inconsistences in group discount
            if (rowProvider.PriceRows == null)
                rowProvider.ProvideRows();
            // Only PriceRowMultipleUnits rows are checked; rows of any other type in PriceRows are
            // ignored.
            var groupedRows = rowProvider.PriceRows.OfType<PriceRowMultipleUnits>().ToList();
            foreach (var groupedRow in groupedRows)
            {
                var group = groupedRow.Parent as PriceRowGroupViewModel;
                // Every multiple-units row must sit under a PriceRowGroupViewModel, and a row that
                // doesn't aborts the whole check with an exception rather than a message.
                if (group == null)
                    throw new InvalidOperationException("Found multiple units row without a group parent!");
                //check customerdiscount
                var customerDiscountList =
                    groupedRow.GroupedUnitRows.Select(o => o.CustomerDiscount)
                        .Distinct()
                        .ToList();
                // Distinct collapses equal values, so more than one entry means the unit rows
                // disagree. Customer discounts of 5, 5 and 10 give [5, 10], and the message lists
                // "5, 10" followed by the grouped row's own CustomerDiscount as the real value.
                if (customerDiscountList.Count > 1)
                {
                    result.Add("Different customer discounts in group {0}: {1} / real: {2}"
                        .FormatEx(group.Header, string.Join(", ", customerDiscountList), groupedRow.CustomerDiscount));
                }
                //check factorydiscount1
                var factoryDiscount1List =
                    groupedRow.GroupedUnitRows.Select(o => o.FactoryDiscount1)
                        .Distinct()
                        .ToList();
                // Same rule as the customer discount check, applied to FactoryDiscount1.
                if (factoryDiscount1List.Count > 1)
                {
                    result.Add("Different factory discounts 1 in group {0}: {1} / real: {2}"
                        .FormatEx(group.Header, string.Join(", ", factoryDiscount1List), groupedRow.FactoryDiscount1));
                }
                //check factorydiscount2
                var factoryDiscount2List =
                    groupedRow.GroupedUnitRows.Select(o => o.FactoryDiscount2)
                        .Distinct()
                        .ToList();
                // Same rule, applied to FactoryDiscount2.
                if (factoryDiscount2List.Count > 1)
                {
                    result.Add("Different factory discounts 2 in group {0}: {1} / real: {2}"
                        .FormatEx(group.Header, string.Join(", ", factoryDiscount2List), groupedRow.FactoryDiscount2));
                }
                //check factorydiscount3
                var factoryDiscount3List =
                    groupedRow.GroupedUnitRows.Select(o => o.FactoryDiscount3)
                        .Distinct()
                        .ToList();
                // Same rule, applied to FactoryDiscount3.
                if (factoryDiscount3List.Count > 1)
                {
                    result.Add("Different factory discounts 3 in group {0}: {1} / real: {2}"
                        .FormatEx(group.Header, string.Join(", ", factoryDiscount3List), groupedRow.FactoryDiscount3));
                }
                //check SellerMultiplier
                var sellerMultiplierList =
                    groupedRow.GroupedUnitRows.Select(o => o.SellerMultiplier)
                        .Distinct()
                        .ToList();
                // Same rule, applied to SellerMultiplier.
                if (sellerMultiplierList.Count > 1)
                {
                    result.Add("Different seller multipliers in group {0}: {1} / real: {2}"
                        .FormatEx(group.Header, string.Join(", ", sellerMultiplierList), groupedRow.SellerMultiplier));
                }
            }
            // Messages follow the row order. Within a row they follow the fixed order customer
            // discount, factory discounts 1 to 3, seller multiplier.
            return result;
        }
    }
}
