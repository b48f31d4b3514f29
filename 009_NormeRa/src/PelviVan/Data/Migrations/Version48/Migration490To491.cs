/*
 * Adds a required NoNotificationsForReports bit to SupplierSet, with existing suppliers defaulting
 * to 0. It also seeds the global setting hide_delivery_time_days_in_reports with the text 'False',
 * for 4.9.0 to 4.9.1.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration490To491 : MigrationBase
    {
        public Migration490To491()
        {
        }

        public override Version From { get { return Version.Parse("4.9.0"); } }

        public override Version To { get { return Version.Parse("4.9.1"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE SupplierSet ADD NoNotificationsForReports BIT NOT NULL DEFAULT 0;", log);

            // This insert supplies the row Id itself with NEWID(), a fresh GUID on each run.
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [GlobalSettingSet] ([Id],[Key],[Value]) VALUES (NEWID(),'hide_delivery_time_days_in_reports','False');", log);

            return true;
        }
    }
}
