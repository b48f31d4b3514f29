/*
 * Upgrades the schema from 4.2 to 4.2.1 by adding a ResellerNumber column to SupplierSet, whose
 * DEFAULT '' fills existing suppliers; returning true lets MigrationBase write the new db_version.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations
{
    [Export(typeof (IMigration))]
    public class Migration42To421 : MigrationBase
    {
        public override Version From => Version.Parse("4.2");
        public override Version To => Version.Parse("4.2.1");

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            DbExt.ExecuteScriptAsSeparateCommands(connection,
                @"ALTER TABLE [SupplierSet] ADD [ResellerNumber] nvarchar(30) NOT NULL DEFAULT '';", log);

            return true;
        }
    }
}
