/*
 * Moves the database from 4.8.2 to 4.8.3 by adding install and manufacturing pricing columns. For
 * each of the two kinds it adds two per-user visibility flags, three global settings (header,
 * enabled, visible) and a units column on price rows. Manufacturing units also get a column on
 * units. It ends with two report rows that link one report GUID to two transaction states.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration482To483 : MigrationBase
    {
        public override Version From { get { return Version.Parse("4.8.2"); } }

        public override Version To { get { return Version.Parse("4.8.3"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            string scriptText;
            // NOT NULL with DEFAULT 0 lets the flag be added while users exist; those users get 0.
            scriptText = "ALTER TABLE [UserSet] ADD [PricingColumnVisibility_InstallUnitsVisible] bit NOT NULL DEFAULT 0;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "ALTER TABLE [UserSet] ADD [PricingColumnVisibility_InstallPriceVisible] bit NOT NULL DEFAULT 0;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // NEWID() gives each setting row a fresh Id on the server. Value is text, so the
            // header starts as an empty string and the flags as the string 'False'.
            scriptText = "INSERT INTO [GlobalSettingSet] ([Id],[Key],[Value]) VALUES (NEWID(),'pricing_columns_install_units_header','')";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "INSERT INTO [GlobalSettingSet] ([Id],[Key],[Value]) VALUES (NEWID(),'pricing_columns_install_units_enabled','False')";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "INSERT INTO [GlobalSettingSet] ([Id],[Key],[Value]) VALUES (NEWID(),'pricing_columns_install_units_visible','False')";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // On SQL Server, adding a nullable column with a default but without WITH VALUES
            // leaves existing rows NULL; only rows inserted later take 0.
            scriptText = "ALTER TABLE [PriceRowBasicSet] ADD [InstallUnits] FLOAT NULL DEFAULT 0;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // The manufacturing block repeats the install block step for step, with its own flag,
            // setting and column names.
            scriptText = "ALTER TABLE [UserSet] ADD [PricingColumnVisibility_ManufacturingUnitsVisible] bit NOT NULL DEFAULT 0;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "ALTER TABLE [UserSet] ADD [PricingColumnVisibility_ManufacturingPriceVisible] bit NOT NULL DEFAULT 0;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "INSERT INTO [GlobalSettingSet] ([Id],[Key],[Value]) VALUES (NEWID(),'pricing_columns_manufacturing_units_header','')";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "INSERT INTO [GlobalSettingSet] ([Id],[Key],[Value]) VALUES (NEWID(),'pricing_columns_manufacturing_units_enabled','False')";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "INSERT INTO [GlobalSettingSet] ([Id],[Key],[Value]) VALUES (NEWID(),'pricing_columns_manufacturing_units_visible','False')";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "ALTER TABLE [PriceRowBasicSet] ADD [ManufacturingUnits] FLOAT NULL DEFAULT 0;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // Unlike the price row column, this one is NOT NULL, so every existing unit gets 0.
            scriptText = "ALTER TABLE [UnitSet] ADD [ManufacturingUnits] FLOAT NOT NULL DEFAULT 0;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // The same report GUID is paired with the two transaction-state GUIDs used in the
            // 4.8.2 step, one row each.
            scriptText = "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('FF88AD9F-26FB-460D-95E8-588FF5BF6100', '14C1524F-A249-4639-9689-F301F4D22513', '1', 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('2F607A77-E465-46E2-B765-783CCB046C36', '14C1524F-A249-4639-9689-F301F4D22513', '1', 'B9966E33-A11A-474C-BAC4-7A72600405BB');";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // True comes back whenever no script throws.
            return true;
        }

    }
}
