namespace NormeRa.PelviVan.Data
{
    /// <summary>
    ///  Interface for sales data context factories.
    /// </summary>
    public interface ISalesDataContextFactory
    {
        /// <summary>
        /// Creates a sales data context.
        /// </summary>
        /// <returns>A sales data context.</returns>
        ISalesDataContext Create();
    }
}
