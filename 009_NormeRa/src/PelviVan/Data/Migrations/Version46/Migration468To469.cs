/*
 * Adds a required EditableInUnions bit column to GeneralTextSet for 4.6.8 to 4.6.9, with existing
 * and new rows defaulting to 0 (false). The step runs one ALTER and always returns true.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;

using NormeRa.PelviVan.Data.Helpers;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration468To469 : MigrationBase
    {
        public Migration468To469()
        {
        }

        public override Version From { get { return Version.Parse("4.6.8"); } }

        public override Version To { get { return Version.Parse("4.6.9"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {            
             connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [GeneralTextSet] ADD [EditableInUnions] bit NOT NULL DEFAULT 0;", log);
             return true;
        }
    }
}
