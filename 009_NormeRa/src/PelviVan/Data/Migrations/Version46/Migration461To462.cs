/*
 * Adds a nullable smallint DeliveryTimeDays column to TransactionSet when moving from 4.6.1 to
 * 4.6.2, leaving NULL in existing rows. Upgrade is a single ALTER and always returns true.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;

using NormeRa.PelviVan.Data.Helpers;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration461To462 : MigrationBase
    {
        public Migration461To462()
        {
        }

        public override Version From { get { return Version.Parse("4.6.1"); } }

        public override Version To { get { return Version.Parse("4.6.2"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [TransactionSet] ADD [DeliveryTimeDays] smallint  NULL;", log);
            return true;
        }
    }
}
