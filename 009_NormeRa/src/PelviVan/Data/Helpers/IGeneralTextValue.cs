namespace NormeRa.PelviVan.Data.Helpers
{
    /// <summary>
    /// Holds a navigation property to the general text object used
    /// </summary>
    public interface IGeneralTextValue
    {
        /// <summary>
        /// The general text this value was taken from.
        /// </summary>
        GeneralText GeneralText { get; }
        string Value { get; }
    }
}
