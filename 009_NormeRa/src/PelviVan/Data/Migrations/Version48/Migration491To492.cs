/*
 * Creates the PriceList_FusionCatalogue join table for 4.9.1 to 4.9.2, linking price lists and
 * fusion catalogues many to many. Four separate calls run in order: create the table, add its
 * primary key, then add one foreign key per column. The table must exist before any constraint is
 * added to it.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration491To492 : MigrationBase
    {
        public Migration491To492()
        {
        }

        public override Version From { get { return Version.Parse("4.9.1"); } }

        public override Version To { get { return Version.Parse("4.9.2"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            connection.ExecuteScriptAsSeparateCommands(@"
            -- Creating table 'PriceList_FusionCatalogue'
            CREATE TABLE [PriceList_FusionCatalogue] (
	            [PriceLists_Id] uniqueidentifier NOT NULL,
	            [FusionCatalogues_Id] uniqueidentifier NOT NULL);", log);

            // The composite primary key over both columns lets a price list link to many
            // catalogues and a catalogue to many price lists, but forbids storing the same pair
            // twice.
            connection.ExecuteScriptAsSeparateCommands(@"
            --Creating primary key on[PriceLists_Id], [FusionCatalogues_Id] in table 'PriceList_FusionCatalogue'
            ALTER TABLE[PriceList_FusionCatalogue] ADD CONSTRAINT[PK_PriceList_FusionCatalogue] PRIMARY KEY NONCLUSTERED([PriceLists_Id], [FusionCatalogues_Id]);", log);

            // NO ACTION means a price list or catalogue cannot be deleted while a row here still
            // references it. Unlike SupplierMetadataSet, no separate index is created for these
            // keys.
            connection.ExecuteScriptAsSeparateCommands(@"
            -- Creating foreign key on [PriceLists_Id] in table 'PriceList_FusionCatalogue'
            ALTER TABLE [PriceList_FusionCatalogue]
            ADD CONSTRAINT [FK_PriceList_FusionCatalogue_PriceList]
                FOREIGN KEY ([PriceLists_Id])
                REFERENCES [PriceListSet]
                    ([Id])
                ON DELETE NO ACTION ON UPDATE NO ACTION;", log);

            connection.ExecuteScriptAsSeparateCommands(@"
            -- Creating foreign key on [FusionCatalogues_Id] in table 'PriceList_FusionCatalogue'
            ALTER TABLE [PriceList_FusionCatalogue]
            ADD CONSTRAINT [FK_PriceList_FusionCatalogue_FusionCatalogue]
                FOREIGN KEY ([FusionCatalogues_Id])
                REFERENCES [FusionCatalogueSet]
                    ([Id])
                ON DELETE NO ACTION ON UPDATE NO ACTION;", log);

            return true;
        }
    }
}
