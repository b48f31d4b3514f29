/*
 * Widens UnitSet.Description to NVARCHAR(4000) NOT NULL for 4.8.6 to 4.8.7, choosing the statement
 * by ConnectionType.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration486To487 : MigrationBase
    {
        public Migration486To487()
        {
        }

        public override Version From { get { return Version.Parse("4.8.6"); } }

        public override Version To { get { return Version.Parse("4.8.7"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            switch (ConnectionType)
            {
                // CE falls through to the MsSql case, so both use ALTER COLUMN, while MySql uses
                // MODIFY COLUMN. Any other connection type runs nothing, and the method still
                // returns true.
                case ConnectionType.CE:                    
                case ConnectionType.MsSql:
                    connection.ExecuteScriptAsSeparateCommands(
                        "ALTER TABLE [UnitSet] ALTER COLUMN Description NVARCHAR(4000) NOT NULL;", log);
                    break;
                case ConnectionType.MySql:
                    connection.ExecuteScriptAsSeparateCommands(
                        "ALTER TABLE [UnitSet] MODIFY COLUMN Description NVARCHAR(4000) NOT NULL;", log);
                    break;
            }        

            return true;
        }
    }
}
