/*
 * Rewrites supplier service addresses for 4.6.9 to 4.6.10. It reads Id and ServiceUrl from
 * SupplierSet, computes a replacement, and runs an UPDATE only for suppliers whose address
 * changed. GetUpdatedSupplierUrl maps two groups of hashes to two different replacements for the
 * /NormeRaService/ segment.
 */
using System;
using System.Data.Common;
using System.ComponentModel.Composition;

using NormeRa.PelviVan.Data.Helpers;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration469To4610 : MigrationBase
    {
        public Migration469To4610() { }

        public override Version From { get { return Version.Parse("4.6.9"); } }

        public override Version To { get { return Version.Parse("4.6.10"); } }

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

                // Doubling single quotes keeps the address inside one SQL literal.
                string updateString = string.Format("UPDATE [SupplierSet] " +
                                                    "                         SET [ServiceUrl] = '{0}' " +
                                                    "                       WHERE [Id] = '{1}'", newUrl.Replace("'", "''"), supplier.Id);
                connection.ExecuteScriptAsSeparateCommands(updateString, log);
            }                                       
            return true;
        }

        /// <summary>
        /// Null in gives null out. A hash that matches no case, or an address without
        /// /NormeRaService/, yields the input unchanged, which Upgrade skips because newUrl ==
        /// currUrl.
        /// </summary>
        internal string GetUpdatedSupplierUrl(string oldUrl)
        {
            if (oldUrl == null) return null;
            string newUrl = oldUrl;
            // Matching uses the SHA-1 of the trimmed address. The first two hashes get
            // /NormeRaServiceV2/ and the next two get /NormeRaServiceV20/; Replace changes every
            // occurrence of the segment in the untrimmed original.
            switch (SHA1Calculator.CalculateHash(oldUrl.Trim()))
            {
                case "77A936E108BE44E7B1E80AC542B51E09AC144382":
                case "F3CAA1D32953AAAB51733219A102E3DC74D75C5B":
                    newUrl = oldUrl.Replace("/NormeRaService/", "/NormeRaServiceV2/");
                    break;
                case "57C4CE8195374F90281EABA0DF5D8CE79CB27C16":
                case "10EC2A87181213FD887D0EACF155D7E0C58BEDE2":

                    newUrl = oldUrl.Replace("/NormeRaService/", "/NormeRaServiceV20/");
                    break;
            }


            return newUrl;
        }
    }
}
