/*
 * Moves the database from 4.6.7 to 4.6.8. It adds a nullable SupplierId column to
 * TransactionAttachmentSet, then a foreign key to SupplierSet.Id with no cascading actions, plus
 * an index on that column. The column is added in a separate call before the constraint script,
 * because the key and index need it to exist. Existing attachments get NULL, so no supplier is
 * required.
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
	public class Migration467To468 : MigrationBase
	{
		public override Version From => Version.Parse("4.6.7");

		public override Version To => Version.Parse("4.6.8");

		protected override bool Upgrade(DbConnection connection, ILogWriter log)
		{
			connection.ExecuteScriptAsSeparateCommands(@"ALTER TABLE [TransactionAttachmentSet] ADD [SupplierId] uniqueidentifier NULL;", log);
			connection.ExecuteScriptAsSeparateCommands(@"
-- Creating foreign key on [SupplierId] in table 'TransactionAttachmentSet'
ALTER TABLE [TransactionAttachmentSet]
ADD CONSTRAINT [FK_SupplierTransactionAttachment]
    FOREIGN KEY ([SupplierId])
    REFERENCES [SupplierSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_SupplierTransactionAttachment'
CREATE INDEX [IX_FK_SupplierTransactionAttachment]
ON [TransactionAttachmentSet]
    ([SupplierId]);", log);

			return true;
		}
	}
}
