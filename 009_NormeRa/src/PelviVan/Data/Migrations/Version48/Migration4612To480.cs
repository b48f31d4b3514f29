/*
 * Moves the database from 4.6.12 to 4.8.0 by rewriting supplier service URLs. Each supplier's Id
 * and URL are read, the URL is passed through GetUpdatedSupplierUrl, and an UPDATE is sent only
 * when the result differs. Upgrade receives an open connection and a log writer and returns true
 * when nothing throws.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration4612To480 : MigrationBase
    {
        public override Version From { get { return Version.Parse("4.6.12"); } }

        public override Version To { get { return Version.Parse("4.8.0"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // Columns are read by position, Id first and then ServiceUrl, so the SELECT column
            // order must stay as written.
            foreach (var supplier in connection.ExecuteReader<Supplier>("SELECT [Id], [ServiceUrl] FROM [SupplierSet]", reader => new Supplier
            {
                Id = reader.GetGuid(0),
                ServiceUrl = reader.GetString(1)
            }))
            {
                var oldUrl = supplier.ServiceUrl;
                var newUrl = GetUpdatedSupplierUrl(supplier.ServiceUrl);

                if (newUrl != oldUrl)
                {
                    // Single quotes in the new URL are doubled, so the value stays a valid SQL
                    // string literal; the Guid is formatted into the WHERE clause.
                    var scriptText = string.Format(@"UPDATE [SupplierSet] 
                                                         SET [ServiceUrl] = '{0}' 
                                                       WHERE [Id] = '{1}'", newUrl.Replace("'", "''"), supplier.Id);
                    connection.ExecuteScriptAsSeparateCommands(scriptText, log);
                }
            }
            return true;
        }

        /// <summary>
        /// Null gives null. The trimmed URL is hashed and compared with a fixed set of hash values,
        /// and only a match gets one path segment replaced, on the untrimmed URL. Any other URL
        /// comes back unchanged, so the caller skips its update.
        /// </summary>
        internal string GetUpdatedSupplierUrl(string oldUrl)
        {
            if (oldUrl == null) return null;
            var newUrl = oldUrl;
            switch (SHA1Calculator.CalculateHash(oldUrl.Trim()))
            {
                case "B93274AA0A058891C73913998F370F4B35647D45":
                case "A5DC96C720E832AEDDD159FA58AAAF95E9C70FE9":
                    newUrl = oldUrl.Replace("/NormeRaServiceV2/", "/NormeRaServiceV3/");
                    break;
                case "892D40FF064D3D26AC6F36735A1496ED59660B75":
                case "DEA85C6D75AE4B5E2F27727AABC5CA7E6044F4D1":
                    newUrl = oldUrl.Replace("/NormeRaServiceV20/", "/NormeRaServiceV30/");
                    break;
            }
            return newUrl;
        }

    }
}
