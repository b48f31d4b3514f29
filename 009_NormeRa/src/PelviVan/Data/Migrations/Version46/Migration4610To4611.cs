/*
 * Changes UnitSet.InstallUnits to a non-nullable FLOAT column when moving from 4.6.10 to 4.6.11.
 */
using System;
using System.Data.Common;
using System.ComponentModel.Composition;

using NormeRa.PelviVan.Data.Helpers;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration4610To4611 : MigrationBase
    {
        public Migration4610To4611() { }

        /// <summary>
        /// Version compares each part as an integer, so 4.6.10 follows 4.6.9 even though the string
        /// "4.6.10" sorts before "4.6.9".
        /// </summary>
        public override Version From { get { return Version.Parse("4.6.10"); } }

        public override Version To { get { return Version.Parse("4.6.11"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {            
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UnitSet] ALTER COLUMN [InstallUnits] FLOAT NOT NULL", log);                                               
            return true;
        }
    }
}
