/*
 * Points suppliers from one fixed service address to another for 4.8.9 to 4.9.0, using two UPDATEs
 * that differ only in the http or https scheme.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration489To490 : MigrationBase
    {
        public Migration489To490()
        {
        }

        public override Version From { get { return Version.Parse("4.8.9"); } }

        public override Version To { get { return Version.Parse("4.9.0"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // The WHERE clause compares the whole address, so one that differs in any part, such
            // as a trailing slash or another path, is left alone. A supplier on the https form is
            // changed only by the second statement.
            connection.ExecuteScriptAsSeparateCommands(
                "UPDATE SupplierSet SET ServiceUrl = 'http://salesservice.supplier-one.example/NormeRaServiceV3/NormeRaService.svc' WHERE ServiceUrl = 'http://legacy-service.hosting-one.example/NormeRaServiceV3/NormeRaService.svc';", log);

            connection.ExecuteScriptAsSeparateCommands(
                "UPDATE SupplierSet SET ServiceUrl = 'https://salesservice.supplier-one.example/NormeRaServiceV3/NormeRaService.svc' WHERE ServiceUrl = 'https://legacy-service.hosting-one.example/NormeRaServiceV3/NormeRaService.svc';", log);

            return true;
        }
    }
}
