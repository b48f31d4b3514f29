/*
 * Finds the row and cell of a WPF DataGrid that are in edit mode by probing generated item
 * containers. GetEditingRow checks the selected row first and then every other row. IsEditing and
 * GetEditingCell build on it, and GetEditingCell then walks that row's cells column by column.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Common.UI
{
    public static class DataGridIsEditingExtension
    {
        /// <summary>
        /// Returns null when the index has no generated container; a container of another type
        /// makes the cast throw.
        /// </summary>
        public static TContainer GetContainerFromIndex<TContainer>(this ItemsControl itemsControl, int index)
        where TContainer : DependencyObject
        {
            return (TContainer)itemsControl.ItemContainerGenerator.ContainerFromIndex(index);
        }

        public static bool IsEditing(this DataGrid dataGrid)
        {
            return GetEditingRow(dataGrid) != null;
        }

        public static DataGridCell GetEditingCell(this DataGrid dataGrid)
        {
            var row = GetEditingRow(dataGrid);
            if (row == null)
            {
                return null;
            }

            // Cells are tried in column order, so the first editing cell by column index is
            // returned.
            for (var i = 0; i < dataGrid.Columns.Count; i++)
            {
                var presenter = UI.Helpers.UIHelper.FindChild<DataGridCellsPresenter>(row);
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(i);
                if (cell == null)
                {
                    // now try to bring into view and retrieve the cell
                    dataGrid.ScrollIntoView(row, dataGrid.Columns[i]);
                    // Scrolling the column into view can make the generator create the cell, so
                    // the lookup is repeated once.
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(i);
                }
                if (cell != null && cell.IsEditing)
                {
                    return cell;
                }
            }
            return null;
        }

        public static DataGridRow GetEditingRow(this DataGrid dataGrid)
        {
            var index = dataGrid.SelectedIndex;
            if (index >= 0)
            {
                var row = dataGrid.GetContainerFromIndex<DataGridRow>(index);
                if (row != null && row.IsEditing)
                {
                    return row;
                }
            }
            // Only rows with generated containers can be found here, and the selected index is
            // skipped since it was already tested.
            for (var i = 0; i < dataGrid.Items.Count; i++)
            {
                if (i != index)
                {
                    var row = dataGrid.GetContainerFromIndex<DataGridRow>(i);
                    if (row != null && row.IsEditing)
                    {
                        return row;
                    }
                }

            }
            return null;
        }
    }
}
