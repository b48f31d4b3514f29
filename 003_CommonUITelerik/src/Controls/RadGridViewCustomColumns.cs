/*
 * A RadGridView that appends generated columns, described by CustomColumns, after the columns it
 * had when first loaded. Each generated column binds to an indexed element of a per-row
 * collection. It also keeps AllSelectedItems, a list of selected rows that survives filtering:
 * rows hidden by a filter drop out of the grid's selection but stay in AllSelectedItems, and are
 * reselected when they become visible again. Grid selection and AllSelectedItems update each other
 * through UpdateAllSelectedItems and UpdateSelectedItems. Two flags keep each direction from
 * echoing back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using Common.UI.Converters;
using Common.UI.Helpers;

using Common.UITelerik.Classes;

using ZALRIRO.Common.Utils;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using ValueTuple = System.ValueTuple;
using Stretch = System.Windows.Media.Stretch;
using Image = System.Windows.Controls.Image;
using UIHelper = Common.UI.Helpers.UIHelper;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Common.UITelerik.Controls
{
  public class RadGridViewCustomColumns : RadGridView
  {
    #region Dependency Properties

    public static readonly DependencyProperty CustomColumnsProperty = UIHelper.RegisterDependencyProperty(
      new FrameworkPropertyMetadata(null, ParametersChanged));

    public IEnumerable<RadGridViewCustomColumn> CustomColumns
    {
      get => (IEnumerable<RadGridViewCustomColumn>) GetValue(CustomColumnsProperty);
      set => SetValue(CustomColumnsProperty, value);
    }

    public static readonly DependencyProperty CustomFieldValuesPathProperty = UIHelper.RegisterDependencyProperty(
      new FrameworkPropertyMetadata(null, ParametersChanged));

    public string CustomFieldValuesPath
    {
      get => (string) GetValue(CustomFieldValuesPathProperty);
      set => SetValue(CustomFieldValuesPathProperty, value);
    }

    public static readonly DependencyProperty CustomFieldDisplayMembersPathProperty = UIHelper.RegisterDependencyProperty(
      new FrameworkPropertyMetadata(null, ParametersChanged));

    public string CustomFieldDisplayMembersPath
    {
      get => (string) GetValue(CustomFieldDisplayMembersPathProperty);
      set => SetValue(CustomFieldDisplayMembersPathProperty, value);
    }

    public static readonly DependencyProperty OkImageSourceProperty = UIHelper.RegisterDependencyProperty(
      new FrameworkPropertyMetadata(null, ParametersChanged));

    public ImageSource OkImageSource
    {
      get => (ImageSource) GetValue(OkImageSourceProperty);
      set => SetValue(OkImageSourceProperty, value);
    }

    public static readonly DependencyProperty AllSelectedItemsProperty = UIHelper.RegisterDependencyProperty(
      new FrameworkPropertyMetadata(null, AllSelectedItemsSourceChanged)
      {
        BindsTwoWayByDefault = true
      }
    );

    public IList AllSelectedItems
    {
      get => (IList) GetValue(AllSelectedItemsProperty);
      set => SetValue(AllSelectedItemsProperty, value);
    }

    #endregion

    /// <summary>
    /// Column count at the first Loaded. The value -1 means not yet known. ReCreateColumns removes
    /// only columns at or beyond this index, so columns declared in XAML are kept.
    /// </summary>
    private int _staticColumnCount = -1;
    /// <summary>
    /// Rows that were selected when filtering started and are not yet visible again. Their removal
    /// from the grid's selection is not passed on to AllSelectedItems.
    /// </summary>
    private List<object> _selectedItemsBackup;
    /// <summary>
    /// The AllSelectedItems collection currently listened to, kept so its handler can be detached
    /// when AllSelectedItems is replaced.
    /// </summary>
    private INotifyCollectionChanged _observableCollection;
    /// <summary>
    /// Raised while the grid's selection is being rebuilt from AllSelectedItems. The grid's
    /// SelectionChanged handler then does nothing.
    /// </summary>
    private bool _updatingSelectedItems;
    /// <summary>
    /// Raised while AllSelectedItems is being updated from a grid selection change, so nested
    /// SelectionChanged events are ignored.
    /// </summary>
    private bool _updatingAllSelectedItems;
    public RadGridViewCustomColumns()
    {
      _selectedItemsBackup = new List<object>();
      Loaded += ObjectSelectorGridView_Loaded;
      DataLoaded += RadGridViewCustomColumns_DataLoaded;
      Filtering += RadGrid_Filtering;
      Filtered += RadGrid_Filtered;
      SelectionChanged += UpdateAllSelectedItems;
    }

    ~RadGridViewCustomColumns()
    {
      Loaded -= ObjectSelectorGridView_Loaded;
      DataLoaded -= RadGridViewCustomColumns_DataLoaded;
      Filtering -= RadGrid_Filtering;
      Filtered -= RadGrid_Filtered;
      SelectionChanged -= UpdateAllSelectedItems;
    }

    private void ObjectSelectorGridView_Loaded(object sender, RoutedEventArgs e)
    {
      ResetTheme();

      // Recorded only once, so later Loaded events, after generated columns were added, do not
      // count those columns as static.
      if (_staticColumnCount == -1)
      {
        _staticColumnCount = Columns.Count;
      }

      if (CustomColumns != null)
      {
        ReCreateColumns();
      }
    }

    private void RadGridViewCustomColumns_DataLoaded(object sender, EventArgs e)
    {
      // If loading cleared the grid's selection while AllSelectedItems still has items, the grid's
      // selection is restored from AllSelectedItems.
      if (SelectedItems.Count == 0 && AllSelectedItems != null && AllSelectedItems.Count > 0)
      {
        UpdateSelectedItems();
      }
    }

    private static void AllSelectedItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is RadGridViewCustomColumns grid)
      {
        grid.AllSelectedItemsChanged();
      }
    }

    /// <summary>
    /// Detaches from the previous collection and attaches to the new one. If the new value is not
    /// INotifyCollectionChanged, nothing is attached and the grid selection is not synced here.
    /// </summary>
    public void AllSelectedItemsChanged()
    {
      if (_observableCollection != null)
      {
        _observableCollection.CollectionChanged -= AllSelectedItems_CollectionChanged;
        _observableCollection = null;
      }

      if (AllSelectedItems is INotifyCollectionChanged notifyCollection)
      {
        _observableCollection = notifyCollection;
        _observableCollection.CollectionChanged += AllSelectedItems_CollectionChanged;
        UpdateSelectedItems();
      }
    }

    private void AllSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      UpdateSelectedItems();
    }
    /// <summary>
    /// Makes the grid's selection match AllSelectedItems. Missing items are added first. The
    /// selection is then walked from the end, so RemoveAt does not shift indices not yet visited.
    /// </summary>
    private void UpdateSelectedItems()
    {
      if (_updatingSelectedItems)
      {
        return;
      }

      _updatingSelectedItems = true;
      foreach (object item in AllSelectedItems)
      {
        if (!SelectedItems.Contains(item))
        {
          SelectedItems.Add(item);
        }
      }

      for (int i = SelectedItems.Count - 1; i >= 0; i--)
      {
        object item = SelectedItems[i];
        if (!AllSelectedItems.Contains(item))
        {
          SelectedItems.RemoveAt(i);
        }
      }
      _updatingSelectedItems = false;
    }

    /// <summary>
    /// Copies a grid selection change into AllSelectedItems. Removed rows that are still in
    /// _selectedItemsBackup were deselected by a filter, not by the user, so they stay selected.
    /// </summary>
    private void UpdateAllSelectedItems(object sender, SelectionChangeEventArgs e)
    {
      if (_updatingSelectedItems || _updatingAllSelectedItems)
      {
        return;
      }

      _updatingAllSelectedItems = true;
      List<object> removedItemFromOtherFilter = e.RemovedItems.ToList();
      removedItemFromOtherFilter.RemoveAll(x => _selectedItemsBackup.Contains(x));
      // Assigning a new collection goes through AllSelectedItemsChanged, which subscribes to it
      // before any item is added.
      if (AllSelectedItems == null)
      {
        AllSelectedItems = new Common.UI.Collections.ObservableCollectionEx<object>();
      }

      // A range collection receives a change that both removes and adds in one AddRemoveRange
      // call. A plain list is changed item by item, and items it already holds are not added
      // again.
      if (AllSelectedItems is IRangeCollection rangeCollection)
      {
        if (removedItemFromOtherFilter.Count > 0 && e.AddedItems.Count > 0)
        {
          rangeCollection.AddRemoveRange(removedItemFromOtherFilter, e.AddedItems);
        }
        else
        {
          if (removedItemFromOtherFilter.Count > 0)
          {
            rangeCollection.RemoveRange(removedItemFromOtherFilter);
          }

          if (e.AddedItems.Count > 0)
          {
            rangeCollection.AddRange(e.AddedItems);
          }
        }
      }
      else
      {
        foreach (object o in removedItemFromOtherFilter)
        {
          AllSelectedItems.Remove(o);
        }

        foreach (object o in e.AddedItems)
        {
          if (!AllSelectedItems.Contains(o))
          {
            AllSelectedItems.Add(o);
          }
        }
      }

      _updatingAllSelectedItems = false;
    }

    private static void ParametersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((RadGridViewCustomColumns) d).ReCreateColumns();
    }

    /// <summary>
    /// Does nothing until the grid is loaded, because the static column count is only known then.
    /// The Loaded handler calls this again. Generated columns are removed from the end down to
    /// _staticColumnCount and rebuilt, one for each custom column, in order.
    /// </summary>
    private void ReCreateColumns()
    {
      if (!IsLoaded)
      {
        return;
      }

      for (int i = Columns.Count - 1; _staticColumnCount <= i; i--)
      {
        Columns.RemoveAt(i);
      }

      if (CustomColumns != null)
      {
        int customColumnIndex = 0;

        foreach (RadGridViewCustomColumn customColumn in CustomColumns)
        {
          // The value path indexes the per-row collection by the column's position. For example,
          // CustomFieldValuesPath "Values", index 2 and ValuePath "Amount" give
          // "Values[2].Amount".
          string valueBindingPath = $"{CustomFieldValuesPath}[{customColumnIndex}]";
          if (customColumn.ValuePath != null)
          {
            valueBindingPath += "." + customColumn.ValuePath;
          }

          Binding valueBinding = new Binding(valueBindingPath);
          GridViewDataColumn column = new GridViewDataColumn
                                      {
                                        Header          = customColumn.Header,
                                        DataType        = customColumn.Type,
                                        IsFilterable    = true,
                                        IsReadOnly      = customColumn.IsReadOnly,
                                        DataMemberBinding = valueBinding
                                      };

          // Bool columns show OkImageSource only for true values, through a visibility converter
          // on the same path. The column's data member binding is turned into text with
          // BooleanToTextConverter.
          if (customColumn.Type == typeof(bool) && OkImageSource != null)
          {
            Binding visibilityValueBinding = new Binding(valueBindingPath) {Converter = new BooleanToVisibilityConverter()};
            
            FrameworkElementFactory imageFactory = new FrameworkElementFactory(typeof(Image));
            imageFactory.SetValue(Image.StretchProperty, Stretch.None);
            imageFactory.SetValue(Image.SourceProperty,  OkImageSource);
            imageFactory.SetBinding(VisibilityProperty,  visibilityValueBinding);
            
            DataTemplate cellTemplate = new DataTemplate {VisualTree = imageFactory};
            cellTemplate.Seal();
            // The localized words for true and false are lower-cased and put in brackets, then
            // passed as the converter parameter.
            string trueText = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.True", "Text", "True").ToLower();
            string falseText = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.False", "Text", "False").ToLower();
            trueText = "["+trueText+"]";
            falseText = "["+falseText+"]";

            column.CellTemplate           = cellTemplate;
            valueBinding.Converter        = new BooleanToTextConverter();
            valueBinding.ConverterParameter = new ValueTuple<string, string>(trueText, falseText);
          }

          // A display member path gives the cell a TextBlock template. It replaces the image
          // template if both apply, while the value binding stays the column's data member.
          if (customColumn.HasDisplayMember)
          {
            string displayMemberBindingPath = $"{CustomFieldDisplayMembersPath}[{customColumnIndex}]";
            if (customColumn.DisplayMemberPath != null)
            {
              displayMemberBindingPath += "." + customColumn.DisplayMemberPath;
            }

            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding(displayMemberBindingPath));
            DataTemplate cellTemplate = new DataTemplate {VisualTree = textBlockFactory};
            cellTemplate.Seal();
            column.CellTemplate = cellTemplate;
          }

          Columns.Add(column);
          customColumnIndex++;
        }
      }
    }

    /// <summary>
    /// Copies the current selection before the filter runs, so Filtered can tell which rows were
    /// selected before.
    /// </summary>
    private void RadGrid_Filtering(object sender, GridViewFilteringEventArgs e)
    {
      foreach (var item in SelectedItems)
      {
        _selectedItemsBackup.Add(item);
      }
    }

    private void RadGrid_Filtered(object sender, GridViewFilteredEventArgs e)
    {
      // Clearing the selection raises SelectionChanged. The removed rows are all in the backup, so
      // AllSelectedItems keeps them.
      SelectedItems.Clear();
      // Walks the backup from the end so RemoveAt is safe. Rows no longer in AllSelectedItems are
      // dropped. Rows visible after the filter are reselected and leave the backup. Rows still
      // hidden stay in the backup.
      for (int i = _selectedItemsBackup.Count - 1; i >= 0 ; i--)
      {
        object item = _selectedItemsBackup[i];
        if (AllSelectedItems != null && !AllSelectedItems.Contains(item))
        {
          _selectedItemsBackup.RemoveAt(i);
        }
        else if (Items.Contains(item))
        {
          _selectedItemsBackup.Remove(item);
          SelectedItems.Add(item);
        }
      }
    }
  }
}
