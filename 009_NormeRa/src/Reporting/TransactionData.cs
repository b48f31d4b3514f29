using System;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Holds data that is passed arround to reports for single lines
    /// </summary>
    public class TransactionData
    {
        public TransactionData(Transaction transaction, RoomRowProvider roomRowProvider)
        {
            // Only the transaction is checked; roomRowProvider may be null, so readers must allow
            // for a missing provider.
            if (transaction == null) throw new ArgumentNullException("transaction");
            Transaction = transaction;
            RoomRowProvider = roomRowProvider;
        }

        public Transaction Transaction { get; private set; }
        public RoomRowProvider RoomRowProvider { get; private set; }
    }

    /// <summary> 
    /// Holds data that is passed arround to reports for any level
    /// </summary> 
    public class TransactionUnionData
    {
        public TransactionUnionData(TransactionUnion transactionUnion, UnionRowProvider unionRowProvider)
        {
            // Only the union is checked; unionRowProvider may be null.
            if (transactionUnion == null) throw new ArgumentNullException("transactionUnion");
            TransactionUnion = transactionUnion;
            UnionRowProvider = unionRowProvider;
        }

        public TransactionUnion TransactionUnion { get; private set; }
        public UnionRowProvider UnionRowProvider { get; private set; }
    }
}
