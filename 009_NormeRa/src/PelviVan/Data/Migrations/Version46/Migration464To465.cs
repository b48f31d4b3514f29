/*
 * Links SupplierMetadataSet rows to TransactionUnionSet for 4.6.4 to 4.6.5 through a new nullable
 * TransactionUnionId column, a NO ACTION foreign key and an index on that column.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration464To465 : MigrationBase
    {
        public Migration464To465()
        {
        }

        public override Version From { get { return Version.Parse("4.6.4"); } }

        public override Version To { get { return Version.Parse("4.6.5"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // The column is added in its own call first, because the foreign key and index in the
            // next script refer to it. Being nullable, existing metadata rows get NULL, which
            // satisfies the key.
            connection.ExecuteScriptAsSeparateCommands(
                "ALTER TABLE [SupplierMetadataSet] ADD [TransactionUnionId] uniqueidentifier NULL;", log);

            connection.ExecuteScriptAsSeparateCommands(
                @"
-- Creating foreign key on [TransactionUnionId] in table 'SupplierMetadataSet'
ALTER TABLE [SupplierMetadataSet]
ADD CONSTRAINT [FK_TransactionUnionSupplierMetadata]
    FOREIGN KEY ([TransactionUnionId])
    REFERENCES [TransactionUnionSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_TransactionUnionSupplierMetadata'
CREATE INDEX [IX_FK_TransactionUnionSupplierMetadata]
ON [SupplierMetadataSet]
    ([TransactionUnionId]);", log);

            return true;
        }
    }
}
