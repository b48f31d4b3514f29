/*
 * Moves the database from 4.8.0 to 4.8.1 by adding two columns to GeneralTextSet: a non-null
 * integer Location defaulting to 0 and a nullable text Title. Each column is added by its own
 * script call.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration480To481 : MigrationBase
    {
        public override Version From { get { return Version.Parse("4.8.0"); } }

        public override Version To { get { return Version.Parse("4.8.1"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            string scriptText;

            // NOT NULL with DEFAULT 0 lets the column be added while rows exist; those rows get 0.
            scriptText = "ALTER TABLE [GeneralTextSet] ADD [Location] INT NOT NULL DEFAULT 0;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            scriptText = "ALTER TABLE [GeneralTextSet] ADD [Title] NVARCHAR(255) NULL;";
            connection.ExecuteScriptAsSeparateCommands(scriptText, log);

            // True comes back whenever neither script throws.
            return true;
        }

    }
}
