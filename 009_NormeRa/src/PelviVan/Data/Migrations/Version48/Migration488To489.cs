/*
 * Sets StructureNumberSettingsSet.DefaultShowCode for 4.8.8 to 4.8.9 from the Number of the linked
 * StructureNumberSet row.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration488To489 : MigrationBase
    {
        public Migration488To489()
        {
        }

        public override Version From { get { return Version.Parse("4.8.8"); } }

        public override Version To { get { return Version.Parse("4.8.9"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // Settings linked to Number 3, 7, 20, 33, 77 or 248 get '1', and the second UPDATE
            // sets '0' for every other linked number. For example, Number 7 gives 1 and Number 8
            // gives 0. A setting whose StructureNumber_Id matches no row keeps its value.
            connection.ExecuteScriptAsSeparateCommands(
                "UPDATE StructureNumberSettingsSet SET DefaultShowCode = '1' WHERE EXISTS (SELECT * FROM StructureNumberSet sn WHERE StructureNumber_Id = sn.Id AND sn.Number IN (3, 7, 20, 33, 77, 248));", log);

            connection.ExecuteScriptAsSeparateCommands(
                "UPDATE StructureNumberSettingsSet SET DefaultShowCode = '0' WHERE EXISTS (SELECT * FROM StructureNumberSet sn WHERE StructureNumber_Id = sn.Id AND sn.Number NOT IN (3, 7, 20, 33, 77, 248));", log);

             return true;
        }
    }
}
