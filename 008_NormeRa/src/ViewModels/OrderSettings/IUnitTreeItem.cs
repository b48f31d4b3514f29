using Common.UI.Helpers;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.OrderSettings
{
    /// <summary>
    /// A node of the unit tree: one unit (UnitTreeItem) or a group of similar units
    /// (UnitGroupTreeItem). A group's cells follow and set the cells of its units.
    /// </summary>
    public interface IUnitTreeItem : ITreeCollectionItem
    {
        Cell2<bool?> IsRemoved { get; }

        Cell2<bool?> Printed { get; }

        Cell2<PricingType?> PricingType { get; }

        Cell2<Group> Group { get; }

        int? CalculatedQty { get; }

        void UpdateCalculatedQty();
    }
}
