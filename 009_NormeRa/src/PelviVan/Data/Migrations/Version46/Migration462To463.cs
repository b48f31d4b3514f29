/*
 * Adds a Quantity column to TransactionSet for 4.6.2 to 4.6.3. Because the column is NOT NULL, the
 * DEFAULT 1 lets the ALTER succeed on a table that already has rows, and each existing transaction
 * gets Quantity 1.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;

using NormeRa.PelviVan.Data.Helpers;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration462To463 : MigrationBase
    {
        public Migration462To463()
        {
        }

        public override Version From { get { return Version.Parse("4.6.2"); } }

        public override Version To { get { return Version.Parse("4.6.3"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {            
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [TransactionSet] ADD [Quantity] smallint NOT NULL DEFAULT 1;", log);
            return true;
        }
    }
}
