/*
 * Moves the database from 1.2 to 1.4. A line-by-line SQL script adds a privilege, a VAT column on
 * transactions and the version stamp. Every existing transaction then gets its new column filled
 * from the current VAT setting, and the changes are saved.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

namespace NormeRa.PelviVan.Data.Migrations
{
    [Export(typeof(IMigration))]
    public class Migration12To14 : IMigration
    {
        private const string SqlScript12To14 =
@"-- Migrate DB 1.2 -> 1.4
-- Add new privilege
INSERT INTO [UserPrivilegeSet] ([Name],[Key]) VALUES ('Edit unit amounts','General_EditUnitAmounts');

-- Add VAT to transaction table
ALTER TABLE [TransactionSet] ADD [Vat] float NOT NULL DEFAULT 0;

-- Set DB version to 1.4
UPDATE [GlobalSettingSet] SET [Value]='1.4' WHERE [Key]='db_version';";

        public Version From { get { return new Version("1.2"); } }

        public Version To { get { return new Version("1.4"); } }

        public bool Execute(MigrationHelper migrationHelper)
        {
            using (var context = NormeRaEntities.ConstructContext(migrationHelper.Provider, migrationHelper.ConnectionString))
            {
                // The same rule applies as in the other script runners: one statement per line,
                // and blank or -- lines are skipped.
                foreach (var f in SqlScript12To14.Split('\n').Select(g => g.Trim()))
                {
                    if (string.IsNullOrWhiteSpace(f)) continue;
                    if (f.StartsWith("--")) continue;
                    context.ExecuteStoreCommand(f);
                }

                // Every transaction receives the same setting value, and the setting is fetched
                // again on each pass through the loop.
                foreach (var transaction in ((ISalesDataContext)context).GetQuery<Transaction>())
                {
                    transaction.Vat = Services.Get<IPublicSettings>().Vat;
                }

                context.SaveChanges();
            }

            return true;
        }
    }
}
