/*
 * Describes one pricing row whose figures are each a notifying cell, plus display flags, colours,
 * ordering and a settable link to its provider.
 */
namespace Common.Utils.Pricing
{
    public interface IPriceRow
    {
        IPriceRowProvider PriceRowProvider { get; set; }
        IPriceCellValue<string> Header { get; }
        /// <summary>
        /// Figures use double? so that a cell can be empty. Cells without a setter cannot be
        /// replaced through this interface, but their Value stays settable.
        /// </summary>
        IPriceCellValue<double?> InitialPrice { get; set; }
        IPriceCellValue<double?> CostPrice { get; }
        IPriceCellValue<double?> DiscountMoney { get; }
        IPriceCellValue<double?> DiscountPercent { get; }
        IPriceCellValue<double?> ProfitMultiplier { get; }
        IPriceCellValue<double?> ProfitPercent { get; }
        IPriceCellValue<double?> ProfitMoney { get; }
        IPriceCellValue<double?> Multiplier1 { get; set; }
        IPriceCellValue<double?> FactoryDiscount { get; set; }
        IPriceCellValue<double?> FactoryMoney { get; set; }
        IPriceCellValue<double?> DiscountedPrice { get; set; }
        IPriceCellValue<double?> PriceWithProfit { get; set; }
        IPriceCellValue<double?> Subtotal { get; set; }
        IPriceCellValue<double?> Multiplier2 { get; set; }
        IPriceCellValue<double?> Total { get; set; }
        IPriceCellValue<double?> DisplayTotal { get; set; }
        /// <summary>
        /// Editability is queried per property, by its name as a string, rather than per cell.
        /// </summary>
        bool IsPropertyEditable(string propertyName);
        bool IsBold { get; set; }
        bool IsItalic { get; set; }
        bool IsIndented { get; set; }
        bool IsEditable { get; set; }
        bool IsSelected { get; set; }
        bool IsPartOfMultiplier { get; set; }
        bool IsAdjustable { get; set; }
        bool IsReadOnly { get; set; }
        string TotalGroupScope { get; set; }
        string Tag { get; set; }
        int Id { get; set; }
        bool IsVisible { get; set; }
        int RefreshOrder { get; set; }
        double FontSize { get; set; }
        /// <summary>
        /// Colours are plain strings, with separate variants for the read-only and selected states.
        /// </summary>
        string BackgroundColor { get; set; }
        string ReadOnlyBackgroundColor { get; set; }
        string SelectedBackgroundColor { get; set; }
        string SelectedReadOnlyBackgroundColor { get; set; }
        bool IsBorderless { get; set; }
        void Refresh();
    }
}
