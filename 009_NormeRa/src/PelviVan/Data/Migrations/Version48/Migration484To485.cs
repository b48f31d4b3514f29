/*
 * Adds a required PartOfPriceTable bit column to DLTTypeSet for 4.8.4 to 4.8.5. The default '0' is
 * a string literal that SQL converts to the bit value 0, so existing rows become false.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration484To485 : MigrationBase
    {
        public Migration484To485()
        {
        }

        public override Version From { get { return Version.Parse("4.8.4"); } }

        public override Version To { get { return Version.Parse("4.8.5"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [DLTTypeSet] ADD [PartOfPriceTable] BIT NOT NULL DEFAULT '0';", log);
            return true;
        }
    }
}
