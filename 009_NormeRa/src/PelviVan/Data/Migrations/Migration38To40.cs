/*
 * Moves the schema from 3.8 to 4.0 through one Upgrade override that passes each statement to the
 * connection's script helper in turn. It adds LastOpened columns to transactions and unions, a set
 * of pricing column header settings with empty values and four nullable date filter columns on
 * users. It also replaces two include flags with inverted removed flags. Each flag conversion
 * keeps a strict order: add the new column, fill it from the old one, and only then drop the old
 * one, because the old values are gone after the drop.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Data.Entity;
using System.Transactions;
using Common.Utils;
using NormeRa.PelviVan.Data.Helpers;
using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations
{
    /// <summary>
    /// Exported to MEF as an IMigration; From and To state the 3.8 to 4.0 step.
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration38To40 : MigrationBase
    {

        public override Version From
        {
            get { return Version.Parse("3.8"); }
        }

        public override Version To
        {
            get { return Version.Parse("4.0"); }
        }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // Both LastOpened columns are nullable with no default, so existing transactions and
            // unions start with NULL.
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionSet] ADD [LastOpened] datetime NULL;", log);
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionUnionSet] ADD [LastOpened] datetime NULL;", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_fusion_price_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_factory_discount_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_factory_discount_2_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_factory_discount_3_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_factory_total_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_seller_multiplier_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_seller_total_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_customer_discount_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_vat_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_profit_euro_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_profit_percent_header','');", log);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_cargo_units_header','');", log);
            // From here on the helper is given null instead of the log writer; the four filter
            // columns are nullable, so existing users need no value.
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] ADD [FilterTransactionLastOpenedStart] datetime NULL;", null);
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] ADD [FilterTransactionLastOpenedEnd] datetime NULL;", null);
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] ADD [FilterTransactionAddedStart] datetime NULL;", null);
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] ADD [FilterTransactionAddedEnd] datetime NULL;", null);
            // Existing units get 0 through the default; units that were not included are then
            // marked as removed before the drop below.
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UnitSet] ADD [IsRemoved] bit NOT NULL DEFAULT '0';", null);
            // Only rows with Included equal to 0 are flagged; any other value, NULL included,
            // keeps the default 0.
            connection.ExecuteScriptAsSeparateCommands("UPDATE [UnitSet] SET [IsRemoved] = 1 WHERE [Included] = 0;", null);
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UnitSet] DROP COLUMN [Included];", null);
            // Added as nullable with no default; existing rows then take the inverse of
            // DefaultIncluded before the drop below.
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [StructureNumberSettingsSet] ADD [DefaultRemoved] BIT NULL", null);
            // Rows whose DefaultIncluded is NULL match neither update and keep DefaultRemoved NULL
            // when the old column is dropped.
            connection.ExecuteScriptAsSeparateCommands("UPDATE [StructureNumberSettingsSet] SET [DefaultRemoved] = 0 WHERE [DefaultIncluded] = 1", null);
            connection.ExecuteScriptAsSeparateCommands("UPDATE [StructureNumberSettingsSet] SET [DefaultRemoved] = 1 WHERE [DefaultIncluded] = 0", null);
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [StructureNumberSettingsSet] DROP COLUMN [DefaultIncluded]", null);
            // Returns true once every statement above has been sent.
            return true;
        }
    }
}
