/*
 * Moves the database from 4.6.6 to 4.6.7 by inserting the global setting
 * show_delivery_time_days_as_weeks_in_reports with value False. It is exported through MEF as an
 * IMigration and returns true once the insert has run.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Data.Entity.Infrastructure.DependencyResolution;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
	[Export(typeof(IMigration))]
	public class Migration466To467 : MigrationBase
	{
		public override Version From => Version.Parse("4.6.6");

		public override Version To => Version.Parse("4.6.7");

		protected override bool Upgrade(DbConnection connection, ILogWriter log)
		{
			connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('show_delivery_time_days_as_weeks_in_reports','False');", log);

			return true;
		}
	}
}
