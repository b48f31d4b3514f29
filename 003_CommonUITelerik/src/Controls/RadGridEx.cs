/*
 * Attached SelectedItems property that keeps the selection of one or more RadGridViews in step
 * with a shared list that implements both IList and INotifyCollectionChanged. Each source list is
 * registered in a static table with weak references to the grids bound to it. Grid selection
 * changes flow into the list through UpdateSourceList. List changes flow into every other bound
 * grid through UpdateDataGridsOnSourceCollectionChanged. Two flags stop echoes: one per source
 * list, set while the library itself is writing into grids, and one attached to each grid, set
 * while that grid writes into the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using ZALRIRO.Common.Utils;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using Visibility = System.Windows.Visibility;
using System.Windows;

using WeakReference = System.WeakReference;

namespace Common.UITelerik.Controls
{
  public static class RadGridEx
  {
    /// <summary>
    /// Contains the DataGrids that are bound to the same source IList and we remember if this DataGrid triggered
    /// the selection change because on SelectionChanged the selected items of all source bound
    /// data grids are updated and we need to know in UpdateSourceList from which data grid the selection
    /// change originated.
    /// </summary>
    private class DataGridsAndInitiatedSelectionChange
    {
      /// <summary>
      /// True while this code is pushing the list's contents into grids. UpdateSourceList checks
      /// it, so the SelectionChanged events those pushes raise are not written back into the list.
      /// </summary>
      public bool                   InitiatedSelectionChange { get;            set; }
      /// <summary>
      /// Holds weak references, so this static table does not by itself keep grids alive. Dead
      /// entries are skipped when the list changes.
      /// </summary>
      public readonly List<WeakReference> BoundDataGridReferences = new List<WeakReference>();
    }

    /// <summary>Key = HashCode of source IList</summary>
    private static Dictionary<int, DataGridsAndInitiatedSelectionChange> selectedItemsSources = new Dictionary<int, DataGridsAndInitiatedSelectionChange>();

    /// <summary>
    /// Set on the grid whose own selection change is being written into the source list. The
    /// resulting CollectionChanged then skips that grid, because it already has the change.
    /// </summary>
    private static readonly DependencyProperty InitiatedSelectionChangeProperty = DependencyProperty.RegisterAttached("InitiatedSelectionChange", typeof(bool),
                                                                                                                       typeof(RadGridEx), new PropertyMetadata(false));

    /// <summary>Set this property to a collections that implements IList to set the SelectedItems of this RadGrid.
    /// Set this proeprty to a custom class that implements the IRangeCollection interface to use
    /// the performance optimized method AddRange, AddRemoveRange and RemoveRange instead of single Add orRemove calls
    /// (in case the source IList is e.g. an observable collection that raises array changes, too).</summary>
    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached("SelectedItems", typeof(INotifyCollectionChanged),
                                                                                                              typeof(RadGridEx), new PropertyMetadata(null, SelectedItemsSourceChanged));

    private static bool GetInitiatedSelectionChange(RadGridView element)
    {
      return (bool)element.GetValue(InitiatedSelectionChangeProperty);
    }

    private static void SetInitiatedSelectionChange(RadGridView element, bool value)
    {
      element.SetValue(InitiatedSelectionChangeProperty, value);
    }

    /// <summary>
    /// Handles setting and removing of a data bound source of SelectedItems of the RadGrid.
    /// </summary>
    public static INotifyCollectionChanged GetSelectedItems(RadGridView element)
    {
      return element.GetValue(SelectedItemsProperty) as INotifyCollectionChanged;
    }

    public static void SetSelectedItems(RadGridView element, INotifyCollectionChanged value)
    {
      element.SetValue(SelectedItemsProperty, value);
    }

    /// <summary>
    /// Setting a non-null value requires both IList and INotifyCollectionChanged, and throws
    /// ArgumentException otherwise. The grid is added to the entry for that list, and its selection
    /// is replaced by the list's contents. Setting null detaches the grid. In either case the grid
    /// is then removed from the old list's entry.
    /// </summary>
    private static void SelectedItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      RadGridView grid = sender as RadGridView;

      IList newCollection = null;

      if (args.NewValue != null)
      {
        newCollection = args.NewValue as IList;
        if (newCollection == null)
        {
          throw new ArgumentException("The value for SelectedItems must implement IList.");
        }

        INotifyCollectionChanged notifyCollection = args.NewValue as INotifyCollectionChanged;
        if (notifyCollection == null)
        {
          throw new ArgumentException("The value for SelectedItems must implement INotifyCollectionChanged.");
        }

        // Grid events are hooked only when the grid had no source before, so moving from one list
        // to another does not subscribe the handlers twice.
        if (args.OldValue == null)
        {
          grid.SelectionChanged += UpdateSourceListOnDataGridSelectionChanged;
          grid.DataLoaded += DataGrid_DataLoaded;
        }

        DataGridsAndInitiatedSelectionChange dataGridsAndInitiatedSelectionChange;
        // Lists are keyed by GetHashCode. A second grid bound to the same list joins the existing
        // entry, and the list's CollectionChanged stays subscribed once.
        if (selectedItemsSources.TryGetValue(newCollection.GetHashCode(), out dataGridsAndInitiatedSelectionChange))
        {
          // the source list is already bound by another data grid, thus we only need to hook up this data grid listener
          dataGridsAndInitiatedSelectionChange.BoundDataGridReferences.Add(new WeakReference(grid));
        }
        else
        {
          dataGridsAndInitiatedSelectionChange = new DataGridsAndInitiatedSelectionChange{ InitiatedSelectionChange = false };
          dataGridsAndInitiatedSelectionChange.BoundDataGridReferences.Add(new WeakReference(grid));
          selectedItemsSources.Add(newCollection.GetHashCode(), dataGridsAndInitiatedSelectionChange);
          notifyCollection.CollectionChanged += UpdateDataGridsOnSourceCollectionChanged;
        }

        // The flag stays raised while the grid is filled from the list, so the SelectionChanged
        // events from that fill are not copied back into the list.
        dataGridsAndInitiatedSelectionChange.InitiatedSelectionChange = true;
        UpdateDataGrid(grid, newCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        dataGridsAndInitiatedSelectionChange.InitiatedSelectionChange = false;
      }
      else
      {
        // The handlers are removed before the selection is cleared, so the clear does not remove
        // items from the old list.
        grid.SelectionChanged -= UpdateSourceListOnDataGridSelectionChanged;
        grid.DataLoaded -= DataGrid_DataLoaded;
        grid.SelectedItems.Clear();
      }

      // remove old collection
      if (args.OldValue != null)
      {
        // The old list is expected to be registered, because it was added when it was set. The
        // indexer throws if it is not.
        DataGridsAndInitiatedSelectionChange dataGridsAndInitiatedSelectionChange = selectedItemsSources[args.OldValue.GetHashCode()];
        WeakReference dataGridReference = null;
        foreach (WeakReference wr in dataGridsAndInitiatedSelectionChange.BoundDataGridReferences)
        {
          if (wr.IsAlive && wr.Target == grid)
          {
            dataGridReference = wr;
            break;
          }
        }
        dataGridsAndInitiatedSelectionChange.BoundDataGridReferences.Remove(dataGridReference);

        // When the last grid leaves a list, the entry is dropped, the list is no longer listened
        // to, and the list itself is cleared.
        if (dataGridsAndInitiatedSelectionChange.BoundDataGridReferences.Count == 0)
        {
          selectedItemsSources.Remove(args.OldValue.GetHashCode());
          INotifyCollectionChanged notifyCollection = args.OldValue as INotifyCollectionChanged;
          if (notifyCollection != null)
          {
            notifyCollection.CollectionChanged -= UpdateDataGridsOnSourceCollectionChanged;
          }

          newCollection = args.OldValue as IList;
          if (newCollection != null)
          {
            newCollection.Clear();
          }
        }
      }
    }

    private static void DataGrid_DataLoaded(object sender, EventArgs e)
    {
      RadGridView gridView = sender as RadGridView;
      IList sourceList = GetSelectedItems(gridView) as IList;

      // After a data load the grid may have dropped its selection. The grid is then reselected
      // from the source list, so both hold the same items.
      if (gridView.SelectedItems.Count == 0)
      {
        DataGridsAndInitiatedSelectionChange dataGridsAndInitiatedSelectionChange = selectedItemsSources[sourceList.GetHashCode()];
        dataGridsAndInitiatedSelectionChange.InitiatedSelectionChange = true;
        UpdateDataGrid(gridView, sourceList, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        dataGridsAndInitiatedSelectionChange.InitiatedSelectionChange = false;
      }
    }

    /// <summary>
    /// Runs when the source list changes. With grids A and B bound to list L, a user selecting X in
    /// A adds X to L through UpdateSourceList. Here A is skipped because its attached flag is set.
    /// B gets X added, and B's own SelectionChanged is ignored because this entry's flag is true.
    /// </summary>
    private static void UpdateDataGridsOnSourceCollectionChanged(object source, NotifyCollectionChangedEventArgs collectionChangedArgs)
    {
      DataGridsAndInitiatedSelectionChange dataGridsAndInitiatedSelectionChange = selectedItemsSources[source.GetHashCode()];
      dataGridsAndInitiatedSelectionChange.InitiatedSelectionChange = true;

      IList sourceList = source as IList;

      foreach (WeakReference dataGridReference in dataGridsAndInitiatedSelectionChange.BoundDataGridReferences)
      {
        // Grids that have been collected are skipped. So is the grid that started the change,
        // since its selection already matches.
        if (dataGridReference.IsAlive && !GetInitiatedSelectionChange(dataGridReference.Target as RadGridView))
        {
          UpdateDataGrid(dataGridReference.Target as RadGridView, sourceList, collectionChangedArgs);
        }
      }

      dataGridsAndInitiatedSelectionChange.InitiatedSelectionChange = false;
    }

    /// <summary>
    /// Applies one change to the grid's selection: Add and Remove apply the changed items, and
    /// Reset rebuilds the selection from the whole list. Replace leaves the grid unchanged, and any
    /// other action, such as Move, throws NotImplementedException.
    /// </summary>
    private static void UpdateDataGrid(RadGridView dataGrid, IList sourceList, NotifyCollectionChangedEventArgs collectionChangedArgs)
    {
      NotifyCollectionChangedAction action = collectionChangedArgs.Action;
      switch (action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (object o in collectionChangedArgs.NewItems)
          {
            dataGrid.SelectedItems.Add(o);
          }
          break;

        case NotifyCollectionChangedAction.Remove:
          foreach (object o in collectionChangedArgs.OldItems)
          {
            dataGrid.SelectedItems.Remove(o);
          }
          break;

        case NotifyCollectionChangedAction.Reset:
          dataGrid.SelectedItems.Clear();
          foreach (object o in sourceList)
          {
            dataGrid.SelectedItems.Add(o);
          }
          break;

        case NotifyCollectionChangedAction.Replace:
          break;

        default:
          throw new NotImplementedException("Only Add, Remove, and Reset actions are implemented.");
      }
    }

    /// <summary>
    /// Update source list when collection in the selected items property of the data grid changes.
    /// </summary>
    private static void UpdateSourceListOnDataGridSelectionChanged(object sender, SelectionChangeEventArgs selectionChangedArgs)
    {
      // SelectionChanged events whose OriginalSource is not a RadGridView are ignored.
      if( ! (selectionChangedArgs.OriginalSource is RadGridView))
        return;
      UpdateSourceList(sender, selectionChangedArgs);
    }

    private static void UpdateSourceList(object sender, SelectionChangeEventArgs selectionChangedArgs)
    {
      RadGridView gridView = sender as RadGridView;
      IList sourceList = GetSelectedItems(gridView) as IList;

      // Skipped while this code is filling grids from the list, so the fill does not echo back
      // into the list.
      if (!selectedItemsSources[sourceList.GetHashCode()].InitiatedSelectionChange)
      {
        SetInitiatedSelectionChange(gridView, true);

        IRangeCollection rangeCollection = sourceList as IRangeCollection;
        if (rangeCollection != null)
        {
          // A range collection receives a change that both removes and adds in a single
          // AddRemoveRange call. Otherwise it gets only the non-empty RemoveRange or AddRange
          // call.
          if (selectionChangedArgs.RemovedItems.Count > 0 && selectionChangedArgs.AddedItems.Count > 0)
          {
            rangeCollection.AddRemoveRange(selectionChangedArgs.RemovedItems, selectionChangedArgs.AddedItems);
          }
          else
          {
            if (selectionChangedArgs.RemovedItems.Count > 0)
            {
              rangeCollection.RemoveRange(selectionChangedArgs.RemovedItems);
            }

            if (selectionChangedArgs.AddedItems.Count > 0)
            {
              rangeCollection.AddRange(selectionChangedArgs.AddedItems);
            }
          }
        }
        else
        {
          // A plain IList is changed item by item. Removals come first, and adds are skipped for
          // items the list already holds, so no item appears twice.
          foreach (object o in selectionChangedArgs.RemovedItems)
          {
            sourceList.Remove(o);
          }

          foreach (object o in selectionChangedArgs.AddedItems)
          {
            if (!sourceList.Contains(o))
            {
              sourceList.Add(o);
            }
          }
        }

        SetInitiatedSelectionChange(gridView, false);
      }
    }
  }
}
