/*
 * Rewrites stored supplier service addresses for 4.6.11 to 4.6.12. Upgrade reads each Id and
 * ServiceUrl from SupplierSet and asks GetUpdatedSupplierUrl for a replacement. It issues one
 * UPDATE for each supplier whose address changed. GetUpdatedSupplierUrl picks addresses by the
 * SHA-1 hash of the trimmed text and swaps the /SalesService/ path segment for /NormeRaServiceV2/.
 */
using System;
using System.Data.Common;
using System.ComponentModel.Composition;
using NormeRa.PelviVan.Data.Helpers;
using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration4611To4612 : MigrationBase
    {
        public Migration4611To4612() { }

        public override Version From { get { return Version.Parse("4.6.11"); } }

        public override Version To { get { return Version.Parse("4.6.12"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            var suppliers = connection.ExecuteReader("SELECT [Id], [ServiceUrl] FROM [SupplierSet]",
                reader => new Supplier { Id = reader.GetGuid(0), ServiceUrl = reader.GetString(1) });

            foreach (var supplier in suppliers)
            {
                var currUrl = supplier.ServiceUrl;
                var newUrl = GetUpdatedSupplierUrl(supplier.ServiceUrl);
                //if we haven't actually updated url, we ignore this supplier
                if (newUrl == currUrl) continue;

                // Single quotes in the new address are doubled so the value stays one SQL string
                // literal; the Guid Id is formatted into the WHERE clause as text.
                string updateString = string.Format("UPDATE [SupplierSet] " +
                                                    "                         SET [ServiceUrl] = '{0}' " +
                                                    "                       WHERE [Id] = '{1}'", newUrl.Replace("'", "''"), supplier.Id);
                connection.ExecuteScriptAsSeparateCommands(updateString, log);
            }
            return true;
        }

        /// <summary>
        /// Returns null for null input, and the unchanged string for any address whose hash is not
        /// listed or whose text lacks /SalesService/; Upgrade treats both as no update, because
        /// newUrl then equals currUrl.
        /// </summary>
        internal string GetUpdatedSupplierUrl(string oldUrl)
        {
            if (oldUrl == null) return null;
            string newUrl = oldUrl;
            // The hash is taken of the trimmed address, so surrounding whitespace does not affect
            // the match, but the replacement works on the untrimmed original and keeps that
            // whitespace.
            switch (SHA1Calculator.CalculateHash(oldUrl.Trim()))
            {
                case "2417171763A2530AE7B07A2887AC94489BA54B9A":
                case "CBEECA69624DACA792AF881AA82D23BA884ACC3B":
                    newUrl = oldUrl.Replace("/SalesService/", "/NormeRaServiceV2/");
                    break;
            }
            
            return newUrl;
        }
    }
}
