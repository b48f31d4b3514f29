using System;

namespace NormeRa.PelviVan.Data.Helpers
{
    /// <summary>
    /// A small projection of a transaction, loaded for every transaction when the repository picks
    /// which transactions to return. The caller's filter runs on these values.
    /// </summary>
    public class TransactionMetadata
    {
        public Guid Id { get; set; }

        public long TransactionNumber { get; set; }

        public DateTime DateAdded { get; set; }

        public string OwnerUsername { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// Null for a transaction that is not in a union.
        /// </summary>
        public Guid? TransactionUnionId { get; set; }

        public string FusionId { get; set; }

        /// <summary>
        /// Transaction.Status as stored (see Transaction.StatusEnum).
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Set after loading, when the transaction is the main transaction of its union.
        /// </summary>
        public bool IsMainInTransactionUnion { get; set; }
    }
}
