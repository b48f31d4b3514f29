/*
 * Seeds GlobalSettingSet with the key own_delivery_time_days at value '0' when moving from 4.6.0
 * to 4.6.1. The insert names only the Key and Value columns, and the method always returns true.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;

using NormeRa.PelviVan.Data.Helpers;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration460To461 : MigrationBase
    {
        public Migration460To461()
        {
        }

        public override Version From { get { return Version.Parse("4.6.0"); } }

        public override Version To { get { return Version.Parse("4.6.1"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            connection.ExecuteScriptAsSeparateCommands(
                "INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('own_delivery_time_days','0');", log);
            return true;
        }
    }
}
