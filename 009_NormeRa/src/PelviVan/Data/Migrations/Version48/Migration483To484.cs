/*
 * Registers report permissions for 4.8.3 to 4.8.4 by inserting eight fixed rows into
 * TransactionStateReportSet. The rows pair each of four ReportGuid values with each of two
 * TransactionState_Id values (4 × 2 = 8), and every row has CanExecute set to '1'. Each row's Id
 * is a hard-coded literal rather than a generated value, so the same Ids appear in every database
 * this step runs on. Each INSERT is sent in its own call.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;

using NormeRa.PelviVan.Data.Helpers;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration483To484 : MigrationBase
    {
        public Migration483To484()
        {
        }

        public override Version From { get { return Version.Parse("4.8.3"); } }

        public override Version To { get { return Version.Parse("4.8.4"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // First ReportGuid, paired with both transaction states in turn; the next three pairs
            // of inserts repeat this pattern for the other report GUIDs, always in the same state
            // order.
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('cd6a1a3d-b549-419e-a5ca-d82e48b36c49', 'b5f06ad2-74e9-4da4-a2b1-85e4c70ddc0d', '1', 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');", log);
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('5d37cb1d-0e9b-476d-a3a2-a235099c6ece', 'b5f06ad2-74e9-4da4-a2b1-85e4c70ddc0d', '1', 'B9966E33-A11A-474C-BAC4-7A72600405BB');", log);
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('87fdffe0-b920-4de1-86d6-1566bfd1a0b5', '0f3a606b-256a-465a-83bc-600dd3287837', '1', 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');", log);
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('936e9bdb-1b9f-46a3-bccc-4be502989f8c', '0f3a606b-256a-465a-83bc-600dd3287837', '1', 'B9966E33-A11A-474C-BAC4-7A72600405BB');", log);
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('f29683f4-7eaf-4a19-a384-ffc624ff080f', '715fb80d-a07a-4417-a406-7117cf5789e7', '1', 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');", log);
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('4cc55e3c-3697-4e66-bef0-dff8d75adaf8', '715fb80d-a07a-4417-a406-7117cf5789e7', '1', 'B9966E33-A11A-474C-BAC4-7A72600405BB');", log);
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('f41f39e7-49d9-4a77-b961-c19a0a616162', 'e3cdd07b-6254-4424-9c94-ec017ad5dd6d', '1', 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');", log);
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('3e9bbc19-614e-410a-8130-74e85f1d282b', 'e3cdd07b-6254-4424-9c94-ec017ad5dd6d', '1', 'B9966E33-A11A-474C-BAC4-7A72600405BB');", log);
            // The method has no other return path, so it reports true once the eighth insert call
            // has returned.
            return true;
        }
    }
}
