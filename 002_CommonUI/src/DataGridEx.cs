/*
 * Adds attached behaviours to the WPF DataGrid. Each column's display index and visibility are
 * saved to user settings and restored, keyed by the static scope and the column's Uid. A header
 * context menu toggles hidable columns. A grid's selection stays in step with a bound list, which
 * several grids may share. A single selected item binds two ways, focus in a cell can be
 * redirected, the first row can be auto-selected, and pending row edits are committed or cancelled
 * when focus leaves the grid. Static tables keyed by list hash code, plus weak-reference lists,
 * hold the shared state, and busy flags stop the grid and list from echoing each other's changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

namespace Common.UI
{
    public static class DataGridEx
    {
        #region Dependency properties

        /// <summary>
        /// Column order and hidden state refers to DataGridColumn.Name.
        /// </summary>
        public static readonly DependencyProperty SaveColumnOrderProperty =
            DependencyProperty.RegisterAttached("SaveColumnOrder", typeof(bool), typeof(DataGridEx),
                                                new UIPropertyMetadata(false, SaveColumnOrder_Changed));

        /// <summary>
        /// Rightclick toggles visibility.
        /// </summary>
        public static readonly DependencyProperty CanUserHideColumnsProperty =
            DependencyProperty.RegisterAttached("CanUserHideColumns", typeof(bool), typeof(DataGridEx),
                                                new UIPropertyMetadata(false, CanUserHideColumns_Changed));

        /// <summary>
        /// Toggling visibility is remembered, is visibility = hidden.
        /// </summary>
        public static readonly DependencyProperty RememberColumnVisibilityProperty =
            DependencyProperty.RegisterAttached("RememberColumnVisibility", typeof(bool), typeof(DataGridEx),
                                                new UIPropertyMetadata(true));

        /// <summary>
        /// Set column is hidable.
        /// </summary>
        public static readonly DependencyProperty IsColumnHidableProperty =
            DependencyProperty.RegisterAttached("IsColumnHidable", typeof(bool), typeof(DataGridEx),
                                                new UIPropertyMetadata(false, IsColumnHidable_Changed));

        /// <summary>
        /// Holds the handler that rebuilds the header menu when the grid's columns change, so it is
        /// attached only once per grid.
        /// </summary>
        private static readonly DependencyProperty ColumnsChangedHandlerProperty =
            DependencyProperty.RegisterAttached("ColumnsChangedHandler", typeof(NotifyCollectionChangedEventHandler), typeof(DataGridEx),
                                                new PropertyMetadata(null));

        #endregion

        #region SaveColumnOrderProperty

        /// <summary>
        /// Read each time a settings key is built, so it fills the first placeholder and the column
        /// Uid fills the second. Change it before grids restore their layout, or they read and
        /// write under the old scope.
        /// </summary>
        public static string UiSettingsScope = "GLOBAL"; //use to save column display order per user/profile/...
        public static bool GetSaveColumnOrder(DependencyObject obj)
        {
            return (bool)obj.GetValue(SaveColumnOrderProperty);
        }

        public static void SetSaveColumnOrder(DependencyObject obj, bool value)
        {
            obj.SetValue(SaveColumnOrderProperty, value);
        }

        /// <summary>
        /// Acts only when the value becomes true. It restores the order now if the grid is loaded,
        /// otherwise on Loaded. It then saves every column's index after each user reorder.
        /// </summary>
        private static void SaveColumnOrder_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid = (DataGrid)d;

            if ((bool)e.NewValue)
            {
                if (dataGrid.IsLoaded)
                {
                    RestoreColumnOrder(dataGrid);
                }
                else
                {
                    // This lambda stays attached, so the stored order is applied again on every
                    // later Loaded, such as when the grid re-enters the visual tree.
                    dataGrid.Loaded += (sender, args) => RestoreColumnOrder(dataGrid);
                }

                dataGrid.ColumnReordered += (sender, args) =>
                {
                    if ((sender as DataGrid) == null) return;

                    // All columns are saved, not just the moved one, because moving one column
                    // shifts the display index of the columns between its old and new slots.
                    foreach (DataGridColumn column in ((DataGrid)sender).Columns.ToList())
                    {
                        SaveColumnDisplayIndex(column);
                    }
                };
            }
        }


        /// <summary>
        /// Pairs each column with its stored index and assigns the indices in ascending order, so
        /// each assignment lands in a slot the later ones leave alone. Example: A, B, C stored as
        /// C=0, A=1, B=2. Setting C to 0 gives C, A, B, then A=1 and B=2 change nothing.
        /// </summary>
        private static void RestoreColumnOrder(DataGrid dataGrid)
        {
            //restore order
            var orderedColumns = dataGrid.Columns.ToDictionary(o => o, o => GetColumnDisplayIndex(o)).OrderBy(o => o.Value);

            // Iterate through all the column indexes in the saved order
            foreach (var orderPosition in orderedColumns)
            {
                int orderIndex = orderPosition.Value;
                DataGridColumn col = orderPosition.Key;

                // DisplayIndex can only be set to columns within the
                // number of columns available, so there is no way to move the columns
                // to the end of the collection if they are added out of order – they will
                // be added to the end in the order they are created.  This is really an
                // uncommon enough case, however, that it is best to just ignore it
                if (orderIndex >= 0 && orderIndex < dataGrid.Columns.Count)
                {
                    // Otherwise, set the column's DisplayIndex to the ordinal
                    // currently stored in the settings file.
                    col.DisplayIndex = GetColumnDisplayIndex(col);
                }
            }
        }

        /// <summary>
        /// Saves nothing in the designer or for a column without a Uid. The index is written with
        /// the invariant culture so the read side can parse it back.
        /// </summary>
        private static void SaveColumnDisplayIndex(DataGridColumn column)
        {
            if (DesignerProperties.GetIsInDesignMode(column)) return;

            var columnName = column.GetValue(Generic.UidProperty) as string; //persistent even after restarts

            if (!String.IsNullOrWhiteSpace(columnName))
            {
                Services.Get<Utils.IUserSettings>().Set("Common.UI.DataGridEx.ColumnDisplayIndex", "{0}_{1}".FormatEx(UiSettingsScope, columnName), column.DisplayIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Falls back to the column's current DisplayIndex in the designer, when there is no Uid,
        /// when nothing is stored, or when the stored text is not an integer.
        /// </summary>
        private static int GetColumnDisplayIndex(DataGridColumn column)
        {
            if (DesignerProperties.GetIsInDesignMode(column)) return column.DisplayIndex;

            // Fetches the value to use for the column display index

            var columnName = column.GetValue(Generic.UidProperty) as string; //persistent even after restarts
            var displayIndex = column.DisplayIndex;

            if (!String.IsNullOrWhiteSpace(columnName))
            {
                var storedValue = Services.Get<Utils.IUserSettings>().Get("Common.UI.DataGridEx.ColumnDisplayIndex", "{0}_{1}".FormatEx(UiSettingsScope, columnName));

                if (storedValue != null && !String.IsNullOrWhiteSpace(storedValue) && int.TryParse(storedValue, out var dIndex))
                {
                    displayIndex = dIndex;
                }
            }

            return displayIndex;
        }

        #endregion

        #region CanUserHideColumnsProperty

        public static bool GetCanUserHideColumns(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanUserHideColumnsProperty);
        }

        public static void SetCanUserHideColumns(DependencyObject obj, bool value)
        {
            obj.SetValue(CanUserHideColumnsProperty, value);
        }

        /// <summary>
        /// Any change runs the setup, but it returns at once when the new value is false, so
        /// clearing the property does not remove an existing menu.
        /// </summary>
        private static void CanUserHideColumns_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InitHidableColumns((DataGrid)d);
        }

        /// <summary>
        /// The menu needs realized columns, so it waits for Loaded on an unloaded grid.
        /// </summary>
        private static void InitHidableColumns(DataGrid dataGrid)
        {
            if (!GetCanUserHideColumns(dataGrid)) return;

            if (dataGrid.IsLoaded)
            {
                ApplyContextMenu(dataGrid);

                HookColumnsChanged(dataGrid);
            }
            else
            {
                // The handler removes itself on its first run, so a grid that loads again does not
                // rebuild its menu on each load.
                RoutedEventHandler onLoaded = null;
                onLoaded =
                    delegate
                        {
                            dataGrid.Loaded -= onLoaded;
                            ApplyContextMenu(dataGrid);

                            HookColumnsChanged(dataGrid);
                        };
                dataGrid.Loaded += onLoaded;
            }
        }

        /// <summary>
        /// The stored handler doubles as a once-only flag. A second call for the same grid returns,
        /// and any later add, remove or move of columns rebuilds the menu.
        /// </summary>
        private static void HookColumnsChanged(DataGrid dataGrid)
        {
            if (dataGrid.GetValue(ColumnsChangedHandlerProperty) != null) return;

            NotifyCollectionChangedEventHandler handler = delegate { ApplyContextMenu(dataGrid); };
            dataGrid.SetValue(ColumnsChangedHandlerProperty, handler);
            dataGrid.Columns.CollectionChanged += handler;
        }

        /// <summary>
        /// When columns are not hidden due to column visibility, but due to programmatically adding/removing columns.
        /// InitHidableColumns does not fire if the columns objects are added programatically, 
        /// while CanUserHideColumns=True in xaml and a bound collection is supplied in xaml.
        /// </summary>
        public static void ColumnsChangedExternally(DataGrid dataGrid)
        {
            // Re-runs menu setup, which the columns-changed hook makes idempotent, and re-applies
            // the saved order to the new column set when order saving is on.
            InitHidableColumns(dataGrid);
            if (GetSaveColumnOrder(dataGrid)) RestoreColumnOrder(dataGrid); //reorder
        }

        /// <summary>
        /// Puts the menu on the column headers through a fresh style rather than replacing the
        /// grid's header style.
        /// </summary>
        private static void ApplyContextMenu(DataGrid dataGrid)
        {
            Style columnHeaderStyle = new Style();

            ContextMenu contextMenu = CreateColumnHideContextMenu(dataGrid);
            columnHeaderStyle.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, contextMenu));

            // The existing style becomes BasedOn, so its setters still apply. Its TargetType is
            // copied because WPF rejects a BasedOn style whose target type does not fit the
            // derived style. Each rebuild bases the new style on the current one, so styles stack
            // up on every rebuild.
            if (dataGrid.ColumnHeaderStyle != null)
            {
                columnHeaderStyle.TargetType = dataGrid.ColumnHeaderStyle.TargetType;
                columnHeaderStyle.BasedOn = dataGrid.ColumnHeaderStyle;
            }

            dataGrid.ColumnHeaderStyle = columnHeaderStyle;
        }

        /// <summary>
        /// Builds one checkable item per column marked hidable, in column order. Tag carries the
        /// column for the check handlers.
        /// </summary>
        private static ContextMenu CreateColumnHideContextMenu(DataGrid dataGrid)
        {
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Items.Clear();

            foreach (DataGridColumn column in dataGrid.Columns)
            {
                if (GetIsColumnHidable(column))
                {
                    MenuItem item = new MenuItem
                    {
                        Header = column.Header,
                        IsCheckable = true,
                        Tag = column
                    };
                    item.Checked += MenuItem_Checked;
                    item.Unchecked += MenuItem_Unchecked;

                    contextMenu.Items.Add(item);

                    // restore state of column visibility
                    if (GetRememberColumnVisibility(column))
                    {
                        column.Visibility = GetColumnVisibility(column);
                    }
                    // The handlers are already attached, so checking an item raises Checked, which
                    // sets the column Visible and saves it again. A Hidden or Collapsed column
                    // leaves the item unchecked and raises nothing.
                    item.IsChecked = column.Visibility == Visibility.Visible;
                }
            }
            return contextMenu;
        }

        /// <summary>
        /// Unchecking hides the column with Hidden and stores that name, which GetColumnVisibility
        /// later parses back.
        /// </summary>
        private static void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            DataGridColumn column = (DataGridColumn)((MenuItem)sender).Tag;
            column.Visibility = Visibility.Hidden;

            // save state of column visibility
            SaveColumnVisibility(column);
        }

        private static void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            DataGridColumn column = (DataGridColumn)((MenuItem)sender).Tag;
            column.Visibility = Visibility.Visible;

            // save state of column visibility
            SaveColumnVisibility(column);
        }


        /// <summary>
        /// When stored text is present but not a Visibility name, Enum.TryParse resets the out
        /// value to its default, Visible, rather than keeping the current visibility. Example:
        /// stored "Hidden" gives Hidden, while stored "abc" gives Visible.
        /// </summary>
        private static Visibility GetColumnVisibility(DataGridColumn column)
        {
            if (DesignerProperties.GetIsInDesignMode(column)) return column.Visibility;

            var columnName = column.GetValue(Generic.UidProperty) as string; //persistent even after restarts
            Visibility visibility = column.Visibility;

            if (!String.IsNullOrWhiteSpace(columnName))

            {
                var storedValue = Services.Get<Utils.IUserSettings>().Get("Common.UI.DataGridEx.ColumnVisibility", "{0}_{1}".FormatEx(UiSettingsScope, columnName));

                if (storedValue != null && !String.IsNullOrWhiteSpace(storedValue))
                {
                    Enum.TryParse(storedValue, out visibility);
                }

            }

            return visibility;
        }

        /// <summary>
        /// Stores the enum's name, such as "Hidden". As with the index, nothing is saved in the
        /// designer or without a Uid.
        /// </summary>
        private static void SaveColumnVisibility(DataGridColumn column)
        {
            if (DesignerProperties.GetIsInDesignMode(column)) return;

            var columnName = column.GetValue(Generic.UidProperty) as string; //persistent even after restarts

            if (!String.IsNullOrWhiteSpace(columnName))
            {
                Services.Get<Utils.IUserSettings>().Set("Common.UI.DataGridEx.ColumnVisibility", "{0}_{1}".FormatEx(UiSettingsScope, columnName), column.Visibility.ToString());
            }
        }

        #endregion

        #region RememberColumnVisibilityProperty

        public static bool GetRememberColumnVisibility(DependencyObject obj)
        {
            return (bool)obj.GetValue(RememberColumnVisibilityProperty);
        }

        public static void SetRememberColumnVisibility(DependencyObject obj, bool value)
        {
            obj.SetValue(RememberColumnVisibilityProperty, value);
        }

        #endregion

        #region IsColumnHidableProperty

        /// <summary>
        /// Read only while the context menu is built, so a change shows up at the next rebuild.
        /// </summary>
        public static bool GetIsColumnHidable(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsColumnHidableProperty);
        }

        public static void SetIsColumnHidable(DependencyObject obj, bool value)
        {
            obj.SetValue(IsColumnHidableProperty, value);
        }

        private static void IsColumnHidable_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion


        #region SelectedItemsProperty

        /// <summary>
        /// Maps a source list's hash code to the grids bound to it and a flag set while the list
        /// pushes changes into them. Every lookup must use the same list instance's GetHashCode, or
        /// the entry is not found.
        /// </summary>
        private static Dictionary<int, DataGridsAndInitiatedSelectionChange> selectedItemsSources = new Dictionary<int, DataGridsAndInitiatedSelectionChange>();

        /// <summary>
        /// The list holds weak references so that binding a list does not keep its grids alive, and
        /// dead entries are skipped when changes are pushed.
        /// </summary>
        private class DataGridsAndInitiatedSelectionChange
        {
            public bool InitiatedSelectionChange { get; set; }

            public readonly List<WeakReference> BoundDataGridReferences = new List<WeakReference>();
        }

        /// <summary>
        /// Set on a grid while it writes its own selection into the list, so the list's resulting
        /// change is not applied back to that same grid.
        /// </summary>
        private static readonly DependencyProperty InitiatedSelectionChangeProperty =
            DependencyProperty.RegisterAttached("InitiatedSelectionChange", typeof(bool), typeof(DataGridEx), new PropertyMetadata(false));

        private static bool GetInitiatedSelectionChange(DataGrid element)
        {
            return (bool)element.GetValue(InitiatedSelectionChangeProperty);
        }

        private static void SetInitiatedSelectionChange(DataGrid element, bool value)
        {
            element.SetValue(InitiatedSelectionChangeProperty, value);
        }

        /// <summary>
        /// Get or sets if a source list should be syncronized with the selection of a datagrid, can be observed collection, see attached AttachedRangeCollection.SuppressCollectionChanged
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(INotifyCollectionChanged),
            typeof(DataGridEx), new PropertyMetadata(null, SelectedItemsSourceChanged));

        public static INotifyCollectionChanged GetSelectedItems(DataGrid element)
        {
            return element.GetValue(SelectedItemsProperty) as INotifyCollectionChanged;
        }

        public static void SetSelectedItems(DataGrid element, INotifyCollectionChanged value)
        {
            element.SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Validates the new list, registers the grid under it, and copies the list's contents into
        /// the grid's selection. It then unregisters the grid from the old list. When the last grid
        /// leaves a list, the list's change subscription is dropped and the list is cleared.
        /// </summary>
        private static void SelectedItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            DataGrid me = sender as DataGrid;
            IList sourceItems = null;

            if (args.NewValue != null)
            {
                sourceItems = args.NewValue as IList;

                // Force the INotifyCollectionChanged property values to be ILists.
                if (sourceItems == null)
                {
                    // Both interfaces are required: IList to read and write items, and
                    // INotifyCollectionChanged to hear changes.
                    throw new ArgumentException("The value for SelectedItems must implement IList.");
                }

                var dataGridSource = args.NewValue as INotifyCollectionChanged;

                if (dataGridSource == null)
                {
                    throw new ArgumentException("The value for SelectedItems must implement INotifyCollectionChanged.");
                }

                // SelectionChanged is hooked only when coming from null, so switching straight
                // from one list to another keeps a single subscription.
                if (args.OldValue == null)
                {
                    me.SelectionChanged += new SelectionChangedEventHandler(UpdateSourceListOnDataGridSelectionChanged);
                }

                DataGridsAndInitiatedSelectionChange pair;
                if (selectedItemsSources.TryGetValue(sourceItems.GetHashCode(), out pair))
                {
                    pair.BoundDataGridReferences.Add(new WeakReference(me));
                }
                else
                {
                    pair = new DataGridsAndInitiatedSelectionChange
                    {
                        InitiatedSelectionChange = false
                    };

                    pair.BoundDataGridReferences.Add(new WeakReference(me));
                    selectedItemsSources.Add(sourceItems.GetHashCode(), pair);

                    // Only the first grid bound to a list subscribes to it. A list that implements
                    // IObservableCollectionEx gets the handler through its own registration
                    // method, along with this grid.
                    if (dataGridSource as IObservableCollectionEx != null)
                    {
                        (dataGridSource as IObservableCollectionEx).AddCollectionChangedEvent(UpdateDataGridsOnSourceCollectionChanged, me);
                    }
                    else
                    {
                        dataGridSource.CollectionChanged += new NotifyCollectionChangedEventHandler(UpdateDataGridsOnSourceCollectionChanged);
                    }
                }

                // The flag makes the grid's SelectionChanged, raised by this initial fill, skip
                // writing the same items back into the list.
                pair.InitiatedSelectionChange = true;
                UpdateDataGrid(me, sourceItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                pair.InitiatedSelectionChange = false;
            }
            else
            {
                // With no list bound, the grid stops reporting changes and its selection is
                // emptied.
                me.SelectionChanged -= UpdateSourceListOnDataGridSelectionChanged;
                me.SelectedItems.Clear();
            }

            if (args.OldValue != null)
            {
                DataGridsAndInitiatedSelectionChange pair = selectedItemsSources[args.OldValue.GetHashCode()];

                WeakReference referenceToRemove = null;
                foreach (WeakReference dataGridRef in pair.BoundDataGridReferences)
                {
                    if (dataGridRef.IsAlive && dataGridRef.Target == me)
                    {
                        referenceToRemove = dataGridRef;
                        break;
                    }
                }

                // If the grid was not found, or its reference was already dead, the reference is
                // null and List.Remove simply returns false.
                pair.BoundDataGridReferences.Remove(referenceToRemove);

                if (pair.BoundDataGridReferences.Count == 0)
                {
                    selectedItemsSources.Remove(args.OldValue.GetHashCode());
                    INotifyCollectionChanged observableCollection = args.OldValue as INotifyCollectionChanged;

                    if (observableCollection != null)
                    {
                        if (observableCollection as IObservableCollectionEx != null)
                        {
                            (observableCollection as IObservableCollectionEx).RemoveCollectionChangedEvent(UpdateDataGridsOnSourceCollectionChanged);
                        }
                        else
                        {
                            observableCollection.CollectionChanged -= UpdateDataGridsOnSourceCollectionChanged;
                        }
                    }

                    sourceItems = args.OldValue as IList;
                    // Clearing the old list once no grid uses it leaves no selection behind in it.
                    if (sourceItems != null) sourceItems.Clear();
                }
            }
        }

        /// <summary>
        /// Applies a list change to every live grid bound to it, except a grid whose own flag shows
        /// it caused the change. The list flag stays set throughout so those grids'
        /// SelectionChanged events do not write back.
        /// </summary>
        private static void UpdateDataGridsOnSourceCollectionChanged(object source, NotifyCollectionChangedEventArgs collectionChangedArgs)
        {
            DataGridsAndInitiatedSelectionChange pair = selectedItemsSources[source.GetHashCode()];
            pair.InitiatedSelectionChange = true;

            IList list = source as IList;
            foreach (WeakReference dataGridRef in pair.BoundDataGridReferences)
            {
                if (dataGridRef.IsAlive && !GetInitiatedSelectionChange(dataGridRef.Target as DataGrid))
                {
                    UpdateDataGrid(dataGridRef.Target as DataGrid, list, collectionChangedArgs);
                }
            }

            pair.InitiatedSelectionChange = false;
        }

        /// <summary>
        /// Maps list actions onto the grid's SelectedItems. Example: adding items x and y to the
        /// list selects both, and a Reset clears the selection and reselects every item still in
        /// the list. Replace is ignored, and Move falls to the default branch and throws.
        /// </summary>
        private static void UpdateDataGrid(DataGrid dataGrid, IList sourceList, NotifyCollectionChangedEventArgs collectionChangedArgs)
        {
            switch (collectionChangedArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object addedItem in collectionChangedArgs.NewItems)
                    {
                        dataGrid.SelectedItems.Add(addedItem);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (object removedItem in collectionChangedArgs.OldItems)
                    {
                        dataGrid.SelectedItems.Remove(removedItem);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    dataGrid.SelectedItems.Clear();
                    foreach (object item in sourceList)
                    {
                        dataGrid.SelectedItems.Add(item);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    break;

                default:
                    throw new NotImplementedException("Only Add, Remove, and Reset actions are implemented.");
            }
        }

        /// <summary>
        /// Copies a user selection change from the grid into the bound list, unless the list itself
        /// caused the change.
        /// </summary>
        private static void UpdateSourceListOnDataGridSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedArgs)
        {
            // SelectionChanged is a routed event, so one bubbling up from a child selector, such
            // as a ComboBox in a cell, is filtered out here.
            if (!(selectionChangedArgs.OriginalSource is DataGrid))
            {
                return;
            }

            DataGrid dataGrid = sender as DataGrid;
            IList list = GetSelectedItems(dataGrid) as IList;

            bool initiatedSelectionChange = selectedItemsSources[list.GetHashCode()].InitiatedSelectionChange;

            if (!initiatedSelectionChange)
            {
                // The flag is set for the length of the list update, so
                // UpdateDataGridsOnSourceCollectionChanged skips this grid.
                SetInitiatedSelectionChange(dataGrid, true);

                if (list as IRangeCollection != null)
                {
                    // A range collection gets one combined call when items are both removed and
                    // added, and separate range calls otherwise.
                    if ((selectionChangedArgs.RemovedItems.Count > 0 && selectionChangedArgs.AddedItems.Count > 0))
                    {
                        (list as IRangeCollection).AddRemoveRange(selectionChangedArgs.RemovedItems, selectionChangedArgs.AddedItems);
                    }
                    else
                    {
                        if (selectionChangedArgs.RemovedItems.Count > 0) (list as IRangeCollection).RemoveRange(selectionChangedArgs.RemovedItems);
                        if (selectionChangedArgs.AddedItems.Count > 0) (list as IRangeCollection).AddRange(selectionChangedArgs.AddedItems);
                    }
                }
                else
                {

                    // A plain IList is updated item by item, with removals first. Added items
                    // already present are skipped so the list holds no duplicates.
                    foreach (object removedItem in selectionChangedArgs.RemovedItems)
                    {
                        list.Remove(removedItem);
                    }

                    foreach (object addedItem in selectionChangedArgs.AddedItems)
                    {
                        if (!list.Contains(addedItem))
                        {
                            list.Add(addedItem);
                        }
                    }
                }
                SetInitiatedSelectionChange(dataGrid, false);
            }
        }

        #endregion

        #region auto focus when loaded in grid if column/cell GotFocus occurs

        public static readonly DependencyProperty AutofocusProperty =
            DependencyProperty.RegisterAttached("Autofocus", typeof(bool), typeof(DataGridEx), new UIPropertyMetadata(false, OnAutofocusChanged));

        public static bool GetAutofocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutofocusProperty);
        }

        public static void SetAutofocus(DependencyObject obj, bool value)
        {
            obj.SetValue(AutofocusProperty, value);
        }

        /// <summary>
        /// The value is captured when it changes, and a Loaded handler is added on every change,
        /// including a change to false, where the handler does nothing.
        /// </summary>
        static void OnAutofocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //http://stackoverflow.com/questions/4501610/is-there-a-way-to-set-focus-to-next-cell-in-a-wpf-datagrid
            bool autofocus = GetAutofocus(d);

            //do it when loaded
            ((FrameworkElement)d).Loaded += (sender, args) =>
                                             {
                                                 FrameworkElement el = (FrameworkElement)sender;
                                                 if (autofocus)
                                                 {
                                                     // The element must sit inside a DataGridCell. When
                                                     // the cell gets logical or keyboard focus, it passes
                                                     // the focus on to this element, for example so the
                                                     // editor inside it receives key input directly.
                                                     var hostCell = Helpers.UIHelper.TryFindParent<DataGridCell>(el);
                                                     if (hostCell != null)
                                                     {
                                                         hostCell.GotFocus += (a, c) =>
                                                                               {
                                                                                   el.Focus();
                                                                                   Keyboard.Focus(el);
                                                                               };
                                                         hostCell.GotKeyboardFocus += (a, c) =>
                                                                                       {
                                                                                           el.Focus();
                                                                                           Keyboard.Focus(el);
                                                                                       };
                                                     }
                                                     else
                                                     {
                                                         // Without an enclosing cell the setting cannot work,
                                                         // so loading fails loudly.
                                                         throw new InvalidOperationException("Cannot find parent DataGridCell");
                                                     }
                                                 }
                                             };
        }

        #endregion

        #region SelectedItem

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(DataGridEx), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static object GetSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemProperty);
        }

        public static void SetSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Hooks the selector's SelectionChanged the first time, tracked through weak references,
        /// then pushes the new value into the selector. The callback fires only on a real change,
        /// so a binding that stays null never hooks the selector.
        /// </summary>
        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //using the following concept:
            //http://stackoverflow.com/questions/5940352/two-way-bind-datagrid-selecteditem
            Selector selector = (Selector)d;

            if (SelectedItemSelectors.SingleOrDefault(o => o.Target == selector) == null)
            {
                // Selector_SelectionChanged sets the property back to the same value that was just
                // pushed in. Since the value does not change, the callback is not raised again and
                // the round trip ends.
                selector.SelectionChanged += Selector_SelectionChanged;
                //store weak reference to originalsource
                SelectedItemSelectors.Add(new WeakReference(selector));
            }
            selector.SelectedItem = e.NewValue;
        }

        private static readonly List<WeakReference> SelectedItemSelectors = new List<WeakReference>();

        /// <summary>
        /// Only the first added item is reported, so a multi-select change that adds x and y
        /// reports x. A change that only removes items reports null. The two-way default carries
        /// the value to the bound source.
        /// </summary>
        private static void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //something was selected or deselected, but selected 
            SetSelectedItem((DependencyObject)sender, e.AddedItems.Count > 0 ? e.AddedItems[0] : null);
        }

        #endregion

        #region AutoSelectFirstItem (after newitem placholder creation)

        public static readonly DependencyProperty AutoSelectFirstItemProperty =
            DependencyProperty.RegisterAttached("AutoSelectFirstItem", typeof(bool), typeof(DataGridEx), new UIPropertyMetadata(false, OnAutoSelectFirstItemChanged));

        public static bool GetAutoSelectFirstItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoSelectFirstItemProperty);
        }

        public static void SetAutoSelectFirstItem(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoSelectFirstItemProperty, value);
        }

        /// <summary>
        /// Subscribes to the grid's container generator when the value turns true and removes the
        /// subscription when it turns false. The weak list lets the shared handler map a generator
        /// back to its grid.
        /// </summary>
        static void OnAutoSelectFirstItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //http://stackoverflow.com/questions/14883198/wpf-datagrid-initial-focus-not-on-first-cell
            var datagrid = d as System.Windows.Controls.DataGrid;
            if (datagrid == null) return;

            bool autoSelectFirstItem = (bool)e.NewValue;

            var dataGridContainer = AutoSelectFirstItemDataGrids.SingleOrDefault(wr => wr.Target == datagrid);


            //add to dictionary
            if (autoSelectFirstItem && dataGridContainer == null)
            {
                datagrid.ItemContainerGenerator.StatusChanged += AutoSelectFirstItem_ItemContainerGenerator_StatusChanged;
                AutoSelectFirstItemDataGrids.Add(new WeakReference(datagrid));
            }
            else if (dataGridContainer != null)
            {
                datagrid.ItemContainerGenerator.StatusChanged -= AutoSelectFirstItem_ItemContainerGenerator_StatusChanged;
                AutoSelectFirstItemDataGrids.Remove(dataGridContainer);
            }
        }

        static readonly List<WeakReference> AutoSelectFirstItemDataGrids = new List<WeakReference>();

        /// <summary>
        /// Finds the grid that owns the sender's generator. When its row containers are generated,
        /// nothing is selected and there are items, it selects the first row.
        /// </summary>
        private static void AutoSelectFirstItem_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            //find correct datagrids for object
            var generator = sender as ItemContainerGenerator;
            var status = generator.Status;

            var dataGrid = AutoSelectFirstItemDataGrids.SingleOrDefault(wr => wr.IsAlive && ((System.Windows.Controls.DataGrid)wr.Target).ItemContainerGenerator == generator).Target as System.Windows.Controls.DataGrid;

            if (dataGrid != null && dataGrid.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && dataGrid.SelectedItem == null && dataGrid.Items.Count > 0)
            {
                dataGrid.SelectedIndex = 0;
                // The scroll is queued at Background priority so it runs after the pending layout
                // pass, once the row can be brought into view.
                dataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => dataGrid.ScrollIntoView(dataGrid.Items[0])));
            }
        }

        #endregion

        #region Fix defer refresh problem when datagrid is inside tabcontrol
        /// <summary>
        /// A keyboard-focus-changed handler to attach to a DataGrid. When focus moves to an element
        /// outside this grid, it commits the current row edit. If the commit fails, it makes the
        /// editing cell current and cancels the row edit, and the cell edit if that fails too.
        /// </summary>
        public static void FixDeferRefreshProblemWhenDataGridIsInsideTabControl(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {
            //copy logic from:
            //http://stackoverflow.com/questions/4348510/wpf-datagrid-problem-with-focus-between-datagrid-and-tabctrl-child-and-tabitem

            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                var newFocusDependecyObj = keyboardFocusChangedEventArgs.NewFocus as DependencyObject;

                if (keyboardFocusChangedEventArgs.OldFocus is DependencyObject && newFocusDependecyObj != null)
                {
                    var parentDataGridOfNewFocusInDependencyObj = Helpers.UIHelper.TryFindParent<DataGrid>(newFocusDependecyObj);

                    // A ComboBox drop-down lives in a popup with its own visual tree, so an item's
                    // parent grid is found through the ComboBox that templates the items
                    // presenter.
                    if (newFocusDependecyObj is ComboBoxItem)
                    {
                        //Special case if combobox in dataframe - this should be considered enough
                        parentDataGridOfNewFocusInDependencyObj = Helpers.UIHelper.TryFindParent<DataGrid>(Helpers.UIHelper.TryFindParent<ItemsPresenter>(newFocusDependecyObj as ComboBoxItem).TemplatedParent as ComboBox);
                    }


                    // Focus that stays inside this grid leaves any edit alone. CommitEdit is asked
                    // to leave editing mode, and only a refused commit leads to cancelling.
                    if (parentDataGridOfNewFocusInDependencyObj != dataGrid
                        && !dataGrid.CommitEdit(DataGridEditingUnit.Row, true))
                    {
                        //In some cases, the column did not cancel the edit.
                        //This is a work around to cancel the edit.
                        var cell = dataGrid.GetEditingCell();
                        if (cell != null)
                        {
                            DataGridCellInfo cellInfo = new DataGridCellInfo(cell);
                            dataGrid.CurrentCell = cellInfo;
                            // A failed row cancel falls back to cancelling just the cell, so the
                            // edit does not stay open while focus is elsewhere.
                            if (!dataGrid.CancelEdit(DataGridEditingUnit.Row))
                            {
                                dataGrid.CancelEdit(DataGridEditingUnit.Cell);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
