namespace Common.UITelerik.Classes
{
    using System.Collections.Generic;
    using Common.UI.Collections;

    /// <summary>
    /// Encapsulates the SelectedItem and SelectedItems properties of a Control 
    /// LIke a ListBox, ListView, DataGrid
    /// </summary>
    public interface ISelections
    {
        #region Public Properties

        /// <summary>
        /// Gets the SelectedItem property value of a Control
        /// </summary>
        object SelectedItem { get; }

        /// <summary>
        /// Gets the SelectedItems property value of a Control
        /// </summary>
        IEnumerable<object> SelectedItems { get; }

        #endregion
    }

    /// <summary>
    /// Encapsulates the SelectedItem and SelectedItems properties of a Control 
    /// LIke a ListBox, ListView, DataGrid
    /// </summary>
    /// <typeparam name="TRowViewModel">
    /// The object type of the Item sources of the Control
    /// Could be an unique row of the type of the collection
    /// </typeparam>
    public interface ISelections<TRowViewModel> : ISelections
        where TRowViewModel : class
    {
        #region Public Properties

        /// <summary>
        /// Gets the SelectedItem property value of a Control
        /// </summary>
        new TRowViewModel SelectedItem { get; }

        /// <summary>
        /// Gets the SelectedItems property value of a Control
        /// </summary>
        new ObservableCollectionEx<TRowViewModel> SelectedItems { get; }

        #endregion
    }
}
