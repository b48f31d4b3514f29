/*
 * Moves the database from 4.8.1 to 4.8.2 by inserting four fixed rows into
 * TransactionStateReportSet. They pair two report GUIDs with two transaction-state GUIDs, each
 * combination once, all with CanExecute set to 1.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration481To482 : MigrationBase
    {
        public override Version From { get { return Version.Parse("4.8.1"); } }

        public override Version To { get { return Version.Parse("4.8.2"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            string scriptText;

            // Each insert goes through its own ExecuteScriptAsSeparateCommands call with the same
            // log writer.
            scriptText = "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('209D5753-4730-406A-85A3-1D9A1C358798', '2E3550E4-743B-479E-A1DF-42806D9FA77F', '1', 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('6962DCBA-7E41-493C-9C3D-55D775FFA265', '2E3550E4-743B-479E-A1DF-42806D9FA77F', '1', 'B9966E33-A11A-474C-BAC4-7A72600405BB');";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // This row pairs the second report GUID with the first transaction state.
            scriptText = "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('1F232B6F-C583-47AC-8FE9-C4CB7D2B0cCEE', '23BA5394-6B33-4DDC-A7CD-45959BEDA728', '1', 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('D6458503-2C0A-44DC-8CB2-6AB6F5ACB0D1', '23BA5394-6B33-4DDC-A7CD-45959BEDA728', '1', 'B9966E33-A11A-474C-BAC4-7A72600405BB');";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // True comes back whenever no insert throws.
            return true;
        }

    }
}
