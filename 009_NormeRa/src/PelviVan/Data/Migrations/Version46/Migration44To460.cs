/*
 * Adds a nullable smallint DeliveryTimeDays column to UnitSet, leaving NULL in existing rows, and
 * is exported through MEF as an IMigration that moves the schema from version 4.4 to 4.6.0.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;

using NormeRa.PelviVan.Data.Helpers;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration44To460 : MigrationBase
    {
        public Migration44To460()
        {
        }

        /// <summary>
        /// Version.Parse("4.4") has no build part (Build is -1), so it is not equal to a parsed
        /// "4.4.0".
        /// </summary>
        public override Version From { get { return Version.Parse("4.4"); } }

        public override Version To { get { return Version.Parse("4.6.0"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [UnitSet] ADD [DeliveryTimeDays] smallint NULL;", log);
            return true;
        }
    }
}
