/*
 * Creates the SupplierMetadataSet table for 4.6.3 to 4.6.4 as a key/value store. Each row belongs
 * to one supplier and may also point to a transaction. The DDL is passed as one script string:
 * create the table, then its primary key, then each foreign key followed by an index on that key's
 * column.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version46
{
    [Export(typeof(IMigration))]
    public class Migration463To464 : MigrationBase
    {
        public Migration463To464()
        {
        }

        public override Version From { get { return Version.Parse("4.6.3"); } }

        public override Version To { get { return Version.Parse("4.6.4"); } }

        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // The table must exist before the constraints that alter it. TransactionId is
            // nullable, so metadata can exist without a transaction, while SupplierId is required.
            // Both keys use NO ACTION, so a referenced supplier or transaction cannot be deleted
            // while metadata rows point at it.
            connection.ExecuteScriptAsSeparateCommands(
                @"
-- Creating table 'SupplierMetadataSet'
CREATE TABLE [SupplierMetadataSet] (
	[Id] uniqueidentifier   NOT NULL,
	[Value] NTEXT   NOT NULL,
	[Key] nvarchar(100)   NOT NULL,
	[TransactionId] uniqueidentifier   NULL,
	[SupplierId] uniqueidentifier   NOT NULL
);

-- Creating primary key on [Id] in table 'SupplierMetadataSet'
ALTER TABLE [SupplierMetadataSet]
ADD CONSTRAINT [PK_SupplierMetadataSet]
    PRIMARY KEY NONCLUSTERED ([Id] );

-- Creating foreign key on [TransactionId] in table 'SupplierMetadataSet'
ALTER TABLE [SupplierMetadataSet]
ADD CONSTRAINT [FK_TransactionSupplierMetadata]
    FOREIGN KEY ([TransactionId])
    REFERENCES [TransactionSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_TransactionSupplierMetadata'
CREATE INDEX [IX_FK_TransactionSupplierMetadata]
ON [SupplierMetadataSet]
    ([TransactionId]);

-- Creating foreign key on [SupplierId] in table 'SupplierMetadataSet'
ALTER TABLE [SupplierMetadataSet]
ADD CONSTRAINT [FK_Supplier_SupplierMetadata]
    FOREIGN KEY ([SupplierId])
    REFERENCES [SupplierSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_Supplier_SupplierMetadata'
CREATE INDEX [IX_FK_Supplier_SupplierMetadata]
ON [SupplierMetadataSet]
    ([SupplierId]);",log);

            return true;
        }
    }
}
