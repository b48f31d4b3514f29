/*
 * Adds three float coordinate columns and an int AnnotationNumber to UnitSet for 4.8.7 to 4.8.8.
 * It also adds a DefaultShowCode bit to StructureNumberSettingsSet, sending one ALTER per call.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration487To488 : MigrationBase
    {
        public Migration487To488()
        {
        }

        public override Version From { get { return Version.Parse("4.8.7"); } }

        public override Version To { get { return Version.Parse("4.8.8"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // Each UnitSet column is NOT NULL with DEFAULT 0, so existing units start at the
            // origin (0, 0, 0) with annotation number 0.
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [UnitSet] ADD Coordinates_X float NOT NULL DEFAULT 0;", log);
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [UnitSet] ADD Coordinates_Y float NOT NULL DEFAULT 0;", log);
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [UnitSet] ADD Coordinates_Z float NOT NULL DEFAULT 0;", log);
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [UnitSet] ADD AnnotationNumber int NOT NULL DEFAULT 0;", log);

            // Unlike the UnitSet columns, DefaultShowCode is nullable; the 4.8.8 to 4.8.9
            // migration assigns it from the structure number.
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [StructureNumberSettingsSet] ADD DefaultShowCode BIT NULL DEFAULT 0;", log);

             return true;
        }
    }
}
