/*
 * Adds a required CreatedOn datetime column to PriceRowBasicSet for 4.6.5 to 4.6.6. DEFAULT
 * GETDATE() fills existing rows with the time the migration runs, and fills new rows with their
 * insert time unless a value is given.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration465To466 : MigrationBase
    {
        public Migration465To466()
        {
        }

        public override Version From { get { return Version.Parse("4.6.5"); } }

        public override Version To { get { return Version.Parse("4.6.6"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [PriceRowBasicSet] ADD [CreatedOn] datetime NOT NULL DEFAULT GETDATE();", log);            
            return true;
        }
    }
}
