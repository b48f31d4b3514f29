/*
 * Defines log message type identifiers as string constants, each equal to its own field name,
 * grouped into transaction union events and sending events.
 */
namespace NormeRa.PelviVan.Data
{
    /// <summary>
    /// A set of log message types to represent what the log message stands for.
    /// </summary>
    public static class LogMessageType
    {
        /// <summary>
        /// Because these are const, their values are compiled into each calling assembly, so
        /// changing one means those callers must be rebuilt.
        /// </summary>
        public const string TransactionUnion_Created = "TransactionUnion_Created";
        public const string TransactionUnion_TransactionAdded = "TransactionUnion_TransactionAdded";
        public const string TransactionUnion_TransactionRemoved = "TransactionUnion_TransactionRemoved";
        public const string TransactionUnion_MainTransactionChanged = "TransactionUnion_MainTransactionChanged";

        public const string TransactionAttachmentSent = "TransactionAttachmentSent";

        public const string OfferSent = "OfferSent";
        public const string OrderAgreementSent = "OrderAgreementSent";
        public const string OrderInformationNoteSent = "OrderInformationNoteSent";
        public const string OrderSent = "OrderSent";
    }
}
