namespace NormeRa.PelviVan.Data.Helpers
{
    /// <summary>
    /// Communication link for metadata to be used when sending.
    /// </summary>
    public interface ISendableOrder
    {
        /// <summary>
        /// Adds a given key and value, updates if the given key already exists.
        /// </summary>
        /// <param name="context">sales data context</param>
        /// <param name="supplier">supplier object</param>
        /// <param name="metadataKey">metadata key</param>
        /// <param name="metadataValue">metadata value</param>
        void AddOrUpdateSupplierMetadata(ISalesDataContext context, Supplier supplier, string metadataKey, string metadataValue);
    }
}
