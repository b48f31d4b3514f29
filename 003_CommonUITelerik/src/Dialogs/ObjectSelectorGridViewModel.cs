using System.Collections.Generic;
using System.Linq;
using Common.UI.Collections;
using Common.UITelerik.Classes;

namespace Common.UITelerik.Dialogs
{
    /// <summary>
    /// OK/Cancel dialog view model over a grid of rows with one column per ObjectSelectorGridColumn.
    /// SelectedItems holds the rows whose IsSelected is true; the rows keep it up to date themselves.
    /// </summary>
    public class ObjectSelectorGridViewModel : TextSelectorViewModel, ISelections<ObjectSelectorGridRow>
    {
        public List<ObjectSelectorGridRow> Rows { get; }

        public ObjectSelectorGridColumnList Columns { get; }

        public ObservableCollectionEx<ObjectSelectorGridRow> SelectedItems { get; }

        /// <summary>
        /// The first selected row, or null when none is selected.
        /// </summary>
        public ObjectSelectorGridRow SelectedItem => SelectedItems.FirstOrDefault();

        object ISelections.SelectedItem => SelectedItem;

        IEnumerable<object> ISelections.SelectedItems => SelectedItems;

        /// <summary>
        /// Initializes every row against these columns; rows created with IsSelected true start
        /// selected.
        /// </summary>
        public ObjectSelectorGridViewModel(string dialogHeader, List<ObjectSelectorGridRow> rows, ObjectSelectorGridColumnList columns) :
            base(dialogHeader)
        {
            Rows = rows;
            Columns = columns;
            SelectedItems = new ObservableCollectionEx<ObjectSelectorGridRow>();

            foreach (ObjectSelectorGridRow row in rows)
            {
                row.Initialize(this);
                if (row.IsSelected == true)
                {
                    SelectedItems.Add(row);
                }
            }
        }
    }
}
