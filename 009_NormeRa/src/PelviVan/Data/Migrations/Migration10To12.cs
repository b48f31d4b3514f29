/*
 * Moves a database from version 1.0 to 1.2. A SQL script is sent line by line through an entity
 * context. Two entity passes then rework price rows on that same context, and each pass saves its
 * own changes. The script runs first, so the renamed table, the new columns and the version stamp
 * are in place before the passes load any data.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using NormeRa.PelviVan;

namespace NormeRa.PelviVan.Data.Migrations
{
    [Export(typeof(IMigration))]
    public class Migration10To12 : IMigration
    {
        /// <summary>
        /// Each line that is not blank and does not start with -- is sent as its own command, so
        /// every statement must fit on one line. A statement split over several lines would be sent
        /// in broken pieces.
        /// </summary>
        private const string SqlScript10To12 =
@"-- Migrate DB 1.0 -> 1.2
-- Rename table first
sp_rename 'IgnoredUnitSet', 'IgnoredDltEntrySet';

-- Rename column Unit to Name
ALTER TABLE [IgnoredDltEntrySet] ADD [Name] NVARCHAR(255) NOT NULL DEFAULT '';
UPDATE [IgnoredDltEntrySet] SET [Name] = [Unit];
ALTER TABLE [IgnoredDltEntrySet] DROP COLUMN [Unit];

-- Delete table as its no longer in use
DROP TABLE [IgnoredDLTTypeSet];

-- Add ReportsStraightToPdf column to UserSet table
ALTER TABLE [UserSet] ADD [ReportsStraightToPdf] bit NOT NULL DEFAULT '0';

-- Add GroupScope to [AdditionalPricingRowSet] table
ALTER TABLE [AdditionalPricingRowSet] ADD [GroupScope] nvarchar(70) NULL;

-- Reset all user passwords to default 'admin' (because of the change in SHA1 calculator
UPDATE [UserSet] SET [PasswordHash] = 'D033E22AE348AEB5660FC2140AEC35850C4DA997'

-- Set DB version to 1.2
UPDATE [GlobalSettingSet] SET [Value]='1.2' WHERE [Key]='db_version';";

        public Version From { get { return new Version("1.0"); } }

        public Version To { get { return new Version("1.2"); } }

        public bool Execute(MigrationHelper migrationHelper)
        {
            using (var context = NormeRaEntities.ConstructContext(migrationHelper.Provider, migrationHelper.ConnectionString))
            {
                // Trimming after the split on '\n' also strips a trailing '\r', so CRLF text still
                // gives clean commands.
                foreach (var f in SqlScript10To12.Split('\n').Select(g => g.Trim()))
                {
                    if (string.IsNullOrWhiteSpace(f)) continue;
                    // Only whole lines starting with -- are skipped. A statement followed by a
                    // trailing comment on the same line is sent as it stands.
                    if (f.StartsWith("--")) continue;
                    context.ExecuteStoreCommand(f);
                }

                // The union pass saves its deletions before the misc-row pass runs its own query.
                UpdateTransactionUnions(context);
                UpdateTransactionMiscRows(context);
            }

            // True comes back whenever nothing throws; a failing command raises an exception out
            // of Execute instead of returning false.
            return true;
        }

        /// <summary>
        /// Replaces each standard row that has no Unit, is not user added and sits under a
        /// PriceRowWithGroup. It becomes one new row per unit of its transaction whose calculated
        /// group equals the parent's group and which needs no separate pricing row. For example, a
        /// misc row under group G with three such units becomes three rows, and the misc row is
        /// deleted. Rows whose parent is of another type are left as they are.
        /// </summary>
        private void UpdateTransactionMiscRows(NormeRaEntities context)
        {
            // ToList materialises the rows first, so adding and deleting objects inside the loop
            // does not disturb the query.
            var allMiscRows = context.PriceRowBasicSet.OfType<PriceRowStandard>().Where(o => o.Unit == null && o.IsUserAdded == false).ToList();

            foreach (var miscRow in allMiscRows)
            {
                var transaction = miscRow.Transaction;
                var parentRow = miscRow.Parent as PriceRowWithGroup;

                if (parentRow != null)
                {
                    var units = transaction.Unit.Where(o => o.CalculatedGroup == parentRow.Group && !o.CalculatedNeedsSeparatePricingRow);

                    foreach (var unit in units)
                    {
                        var newPriceRow = PriceRowStandard.CreatePriceRowStandard(Guid.NewGuid(), unit.Name, true, DateTime.Now, new PriceModifiers
                            {
                                FactoryDiscount1 = miscRow.PriceModifiers.FactoryDiscount1,
                                SellerMultiplier = miscRow.PriceModifiers.SellerMultiplier
                            });

                        // Price, amount and cargo units come from the unit, while discount, VAT,
                        // the two modifiers and all links are copied from the row being replaced.
                        newPriceRow.OnePiecePrice = unit.Price.RetailEur;
                        newPriceRow.Discount = miscRow.Discount;
                        newPriceRow.Amount = unit.Qty;
                        newPriceRow.CargoUnits = unit.CargoUnits;
                        newPriceRow.IsUserAdded = false;
                        newPriceRow.Transaction = miscRow.Transaction;
                        newPriceRow.TransactionUnion = miscRow.TransactionUnion;
                        newPriceRow.Parent = miscRow.Parent;
                        newPriceRow.Unit = unit;
                        newPriceRow.Vat = miscRow.Vat;

                        context.PriceRowBasicSet.AddObject(newPriceRow);
                    }

                    // The old row is deleted even when no unit matched, so such a row vanishes
                    // without a replacement.
                    context.DeleteObject(miscRow);
                }
            }

            context.SaveChanges();
        }

        /// <summary>
        /// For every union, deletes each price row that has a Transaction but no Parent; rows
        /// without a transaction, or with a parent, are kept.
        /// </summary>
        private void UpdateTransactionUnions(NormeRaEntities context)
        {
            var transactions = context.TransactionUnionSet.ToList();

            foreach (var union in transactions)
            {
                // Copied to a list before deleting, so the PriceRows collection is not enumerated
                // while it changes.
                var routeRows = union.PriceRows.Where(o => o.Transaction != null && o.Parent == null).ToList();
                foreach (var row in routeRows) context.DeleteObject(row);
            }

            context.SaveChanges();
        }
    }
}
