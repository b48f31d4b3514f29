using System;
using Common.UI.Helpers;

namespace NormeRa.ViewModels
{
    /// <summary>
    /// A row of the order list: a transaction or a transaction union.
    /// </summary>
    public interface IOrderDataGridItem : ITreeCollectionItem
    {
        long TransactionNumber { get; }

        string CustomerName { get; }

        string Title { get; }

        DateTime DateCreated { get; }

        DateTime? LastOpened { get; }

        /// <summary>
        /// Called when the row becomes the selected order.
        /// </summary>
        void OnSelected();

        /// <summary>
        /// Called when another row (or none) becomes the selected order.
        /// </summary>
        void OnDeselected();

        void UpdateLastOpened(DateTime dateTime);
    }
}
