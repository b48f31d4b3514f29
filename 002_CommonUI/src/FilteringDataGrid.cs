/*
 * Adds per-column text filters and a set of boolean filters to a data grid, and either hides rows
 * that fail them or restyles rows to highlight or dim them. Filter text boxes in the column
 * headers are found through their TextChanged events and registered on first use. Later edits are
 * stored per column and trigger a debounced ApplyFilters. ApplyFilters either assigns
 * PassesColumnAndBooleanFilters as the collection view's Filter or walks the items and sets each
 * realized row's style. Tree items can pass through their children or their parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Common.UI.Helpers;
using Common.Utils;
using System.Collections.Specialized;
using System.Globalization;

namespace Common.UI
{
  /// <summary>
  /// A data grid with built-in filtering capabiltities.
  /// </summary>
  public class FilteringDataGrid : CustomDataGrid, IWeakEventListener
  {
    [Flags]
    public enum FilterType
    {
      Text = 0,
      Checkboxes = 1,
      Date = 2
    }

    /// <summary>
    /// RemoveNonMatches hides failing items by assigning the view's Filter. HighlightMatches keeps
    /// every item and only changes the style of realized rows.
    /// </summary>
    public enum MatchModes
    {
      RemoveNonMatches,
      HighlightMatches
    }

    /// <summary>
    /// Set when FocusFilters runs before any filter text box has registered, so the first box
    /// registered in OnTextChanged takes focus.
    /// </summary>
    private bool _needToSetFilterFocus;

    /// <summary>
    /// Maps a filter key (the column's FilterField, or the header's DataContext text) to the text
    /// typed in that column's filter box. Keys with empty text are removed in UpdateFilter.
    /// </summary>
    private readonly Dictionary<string, string> _columnFilters = new Dictionary<string, string>();

    private bool _filtersExist = false;
    /// <summary>
    /// Keyed by property name only, not by item type, so it is emptied whenever the DataContext
    /// changes.
    /// </summary>
    private readonly Dictionary<string, PropertyInfo> _propertyCache = new Dictionary<string, PropertyInfo>();
    /// <summary>
    /// Text form of the active filters from GetCurrentFilterHash, used to skip reassigning an
    /// unchanged Filter, because reassigning it cancels the user's current edit.
    /// </summary>
    private string _lastFilterHash;
    /// <summary>
    /// Header filter boxes in the order they were first seen; only these boxes feed UpdateFilter.
    /// </summary>
    private readonly List<TextBox> _textBoxFilters = new List<TextBox>();

    public static readonly DependencyProperty BooleanFiltersProperty = DependencyProperty.Register("BooleanFilters", typeof(BooleanFilterCollection), typeof(FilteringDataGrid), new UIPropertyMetadata(null, OnBooleanFiltersChanged));

    public static readonly DependencyProperty ShowChildrenIfParentPassesProperty = DependencyProperty.Register(nameof(ShowChildrenIfParentPasses), typeof(bool), typeof(FilteringDataGrid), new FrameworkPropertyMetadata());

    public static readonly DependencyProperty IgnoreChildrenInFilteringProperty = DependencyProperty.Register(nameof(IgnoreChildrenInFiltering), typeof(bool), typeof(FilteringDataGrid), new FrameworkPropertyMetadata());

    public static DependencyProperty IsFilteringCaseSensitiveProperty = DependencyProperty.Register("IsFilteringCaseSensitive", typeof(bool), typeof(FilteringDataGrid), new PropertyMetadata(false));

    public static readonly DependencyProperty FilterFieldProperty = DependencyProperty.RegisterAttached("FilterField", typeof(string), typeof(FilteringDataGrid), new UIPropertyMetadata(string.Empty));

    public static readonly DependencyProperty PossibleFilterValuesProperty = DependencyProperty.RegisterAttached("PossibleFilterValues", typeof(IEnumerable), typeof(FilteringDataGrid), new UIPropertyMetadata(null, PossibleFilterValuesPropertyChanged, CoerceValueCallback));

    public static readonly DependencyProperty PossibleFilterValuesPathProperty =
      DependencyProperty.RegisterAttached("PossibleFilterValuesPath", typeof(string), typeof(FilteringDataGrid), new UIPropertyMetadata("AUTO"));

    public static readonly DependencyProperty FilterTypeProperty = DependencyProperty.RegisterAttached("FilterType", typeof(FilterType), typeof(FilteringDataGrid), new UIPropertyMetadata(FilterType.Text));


    public static readonly DependencyProperty MatchModeProperty = DependencyProperty.Register(nameof(MatchMode), typeof(MatchModes), typeof(FilteringDataGrid), new UIPropertyMetadata(MatchModes.RemoveNonMatches));

    public static readonly DependencyProperty HighlightRowStyleProperty = DependencyProperty.Register(nameof(HighlightRowStyle), typeof(Style), typeof(FilteringDataGrid), new UIPropertyMetadata(null, HighlightRowStylePropertyChanged));

    public static readonly DependencyProperty DimRowStyleProperty = DependencyProperty.Register(nameof(DimRowStyle), typeof(Style), typeof(FilteringDataGrid), new UIPropertyMetadata(null, DimRowStylePropertyChanged));
    /// <summary>
    /// Stamp of the most recent delayed ApplyFilters request; only the timer whose stamp still
    /// matches does the work.
    /// </summary>
    private DateTime _lastTimerStarted = DateTime.MinValue;

    public FilteringDataGrid()
    {

      // Passing true for handledEventsToo makes the grid receive TextChanged from header filter
      // boxes even if something inside the header already handled it.
      AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged), true);
      DataContextChanged += FilteringDataGrid_DataContextChanged;

      if (BooleanFilters == null)
      {
        BooleanFilters = new BooleanFilterCollection();
        PrivateOnBooleanFiltersChanged();
        BooleanFilters.Changed += BooleanFilters_Changed;
      }
      // Hiding or showing the grid empties every filter box, which removes the column filters
      // through the normal TextChanged path.
      IsVisibleChanged += (s, e) => ClearFilters();

      // needed for performance
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        VirtualizingPanel.SetVirtualizationMode(this, VirtualizationMode.Standard);
      }

      // With virtualization, rows are created lazily and ContainerFromItem returns null for
      // unrealized items, so highlight styles are applied again whenever new containers are
      // generated.
      ItemContainerGenerator.StatusChanged += (sender, args) =>
              {
                if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                  ApplyFilters();
              };

      ShowChildrenIfParentPasses = false;
      IgnoreChildrenInFiltering = false;
      // Subscribed through a weak event manager so the Columns collection does not keep the grid
      // alive.
      WeakEventManager<ObservableCollection<DataGridColumn>, NotifyCollectionChangedEventArgs>.AddHandler(Columns, "CollectionChanged", Columns_CollectionChanged);
    }

    private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        default:
          break;
      }
    }

    private void BooleanFilters_Changed(object sender, EventArgs e)
    {
      PrivateOnBooleanFiltersChanged();
    }


    private void BooleanFilters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(this))
        return;
      if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Reset)
      {
        PrivateOnBooleanFiltersChanged();
      }
    }

    /// <summary>
    /// Adds each boolean filter to the grid's logical tree and then schedules a delayed re-filter.
    /// </summary>
    private void PrivateOnBooleanFiltersChanged()
    {
      if (BooleanFilters != null)
      {
        foreach (var filter in BooleanFilters)
          AddLogicalChild(filter); // needed for the code behind access to controls inside childs
      }
      ApplyFilters(true);
    }

    public BooleanFilterCollection BooleanFilters
    {
      get => (BooleanFilterCollection) GetValue(BooleanFiltersProperty);
      set => SetValue(BooleanFiltersProperty, value);
    }

    /// <summary>
    /// Runs when a whole BooleanFilters collection is assigned; it hands each filter its owning
    /// grid and re-filters.
    /// </summary>
    private static void OnBooleanFiltersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((FilteringDataGrid)d).OnBooleanFiltersChanged();
    }

    /// <summary>
    /// Returns the live dictionary, so entries changed here take effect the next time ApplyFilters
    /// runs and computes a different hash.
    /// </summary>
    public Dictionary<string, string> ColumnFilters => _columnFilters;

    /// <summary>
    /// If item A has children [B] and a filter is set to show only matching (via parent property)
    /// items and A does not pass the filter then B will be shown if it passes the filter.
    /// </summary>
    public bool ShowChildrenIfParentPasses
    {
      get => (bool)GetValue(ShowChildrenIfParentPassesProperty);
      set => SetValue(ShowChildrenIfParentPassesProperty, value);
    }

    /// <summary>
    /// If true do not take into account the results of filtering the children in the 
    /// determination of passing a filter.
    /// </summary>
    public bool IgnoreChildrenInFiltering
    {
      get => (bool)GetValue(IgnoreChildrenInFilteringProperty);
      set => SetValue(IgnoreChildrenInFilteringProperty, value);
    }

    

    private void OnBooleanFiltersChanged()
    {
      if (BooleanFilters != null)
      {
        foreach (var booleanFilter in BooleanFilters)
        {
          booleanFilter.OwnerGrid = this;
        }
      }
      ApplyFilters(true);
    }

    /// <summary>
    /// Hooks change notifications on the new source first. If any filter text or boolean filter
    /// exists, the stored hash is cleared so that the new view gets the Filter assigned even though
    /// the filters themselves are the same.
    /// </summary>
    protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
      WireNewValueEvent(newValue);

      if (!_textBoxFilters.All(o => string.IsNullOrEmpty(o.Text)) || BooleanFilters.Count > 0)
      {
        _lastFilterHash = null;
        ApplyFilters();
      }
      base.OnItemsSourceChanged(oldValue, newValue);
    }



    /// <summary>
    /// Any add, remove or reset in the underlying collection empties all filter boxes, and through
    /// TextChanged this drops every column filter.
    /// </summary>
    private void FilteringDataGrid_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      ClearFilters();
    }

    private void FilteringDataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      _propertyCache.Clear();
    }

    /// <summary>
    /// Only an ICollectionView whose SourceCollection raises change notifications is watched. The
    /// listener is weak, and events arrive through ReceiveWeakEvent.
    /// </summary>
    private void WireNewValueEvent(IEnumerable newValue)
    {
      if (newValue is ICollectionView view)
      {
        if (view.SourceCollection is INotifyCollectionChanged notifier)
        {
          CollectionChangedEventManager.AddListener(notifier, this);
        }
      }
    }

    /// <summary>
    /// Focuses the first registered filter box, or, if none has registered yet, sets a flag so
    /// focus is given as soon as one appears.
    /// </summary>
    public void FocusFilters()
    {
      if (_textBoxFilters.Count > 0)
      {
        _textBoxFilters.First().Focus();
        _needToSetFilterFocus = false;
      }
      else
        _needToSetFilterFocus = true;

    }

    /// <summary>
    /// The first TextChanged from a text box inside a column header registers it. The box is
    /// cleared, its TabIndex is bound one way to the column's DisplayIndex so tabbing follows the
    /// visible column order, and it is hidden and left unregistered if the column has no
    /// FilterField. Later changes from a registered box update the column filter.
    /// </summary>
    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
      var textBox = e.OriginalSource as TextBox;
      if (!_textBoxFilters.Contains(textBox))
      {
        // Text boxes outside a column header, such as cell editors, are ignored here.
        var header = UIHelper.TryFindParent<DataGridColumnHeader>(textBox);
        if (header == null)
          return;
        var col = header.Column;
        textBox.Text = "";
        if (col != null)
        {
          textBox.SetBinding(
            Control.TabIndexProperty,
            new Binding(nameof(DataGridColumn.DisplayIndex))
            {
              Source = col,
              Mode = BindingMode.OneWay
            });
          if (string.IsNullOrWhiteSpace(GetFilterField(col)))
          {
            // Shrinking as well as hiding keeps the unused box from taking header space.
            textBox.Width = 1;
            textBox.Visibility = Visibility.Hidden;
            return;
          }
          textBox.Visibility = Visibility.Visible;
          _textBoxFilters.Add(textBox);
          if (_needToSetFilterFocus)
          {
            _textBoxFilters[0].Focus();
            _needToSetFilterFocus = false;
          }
        }
        return;
      }



      var head = UIHelper.TryFindParent<DataGridColumnHeader>(textBox);
      if (head != null)
      {
        // Both UpdateFilter (through the FiltersExist setter) and this call request a delayed
        // ApplyFilters; the timer stamp merges them into one run.
        UpdateFilter(textBox, head);
        ApplyFilters();
      }
    }

    /// <summary>
    /// Stores the box's text under the column's filter key, or removes the key when the text is
    /// empty. Then it recomputes FiltersExist, which itself schedules a re-filter.
    /// </summary>
    private void UpdateFilter(TextBox textBox, DataGridColumnHeader header)
    {
      var col = header.Column;
      if (col != null)
      {

        string filterPropertyStr = string.Empty;
        var filterFieldVal = col.GetValue(FilterFieldProperty) as string;
        if (!string.IsNullOrEmpty(filterFieldVal))
        {
          filterPropertyStr = filterFieldVal;
        }
        else
        {
          // Without a FilterField, the key falls back to the header's DataContext text, which is
          // the path the filter uses for the property lookup.
          filterPropertyStr = header.DataContext != null ? header.DataContext.ToString() : "";
        }
        if (!string.IsNullOrEmpty(filterPropertyStr))
        {
          if (!string.IsNullOrEmpty(textBox.Text))
            _columnFilters[filterPropertyStr] = textBox.Text;
          else
            _columnFilters.Remove(filterPropertyStr);
        }

      }

      FiltersExist = !_columnFilters.All(o => string.IsNullOrWhiteSpace(o.Value));
    }

    /// <summary>
    /// The setter always schedules ApplyFilters, even when the value has not changed.
    /// </summary>
    private bool FiltersExist
    {
      get => _filtersExist;
      set
      {
        _filtersExist = value;
        ApplyFilters();
      }
    }

    /// <summary>
    /// Only non-empty boxes are assigned, so boxes that are already empty raise no TextChanged
    /// event.
    /// </summary>
    private void ClearFilters()
    {
      foreach (TextBox box in _textBoxFilters)
      {
        if (box.Text != String.Empty)
          box.Text = String.Empty;
      }
    }

    /// <summary>
    /// With delay true (the default), every call starts a 500 ms timer and records its start time.
    /// When a timer fires, it runs the real pass on the dispatcher only if no newer call has
    /// replaced the stamp. So typing quickly gives one pass, 500 ms after the last keystroke. The
    /// pass does nothing while the grid is not loaded.
    /// </summary>
    internal void ApplyFilters(bool delay = true)
    {
      if (!IsLoaded)
        return;
      if (delay == true)
      {
        var started = DateTime.Now;
        _lastTimerStarted = started;
        Timer t = new Timer(500);
        t.Start();
        t.Elapsed += (s, e) =>
        {
          t.Stop();
          if (_lastTimerStarted == started)
          {
            // Timer.Elapsed fires on a thread-pool thread, so the work is sent to the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
              {
                ApplyFilters(false);
              }));
          }
          t.Dispose();
        };
        return;
      }

      if (BooleanFilters != null)
      {
        foreach (var filter in BooleanFilters)
        {
          filter.OwnerGrid = this;
        }
      }

      var collectionView = CollectionViewSource.GetDefaultView(ItemsSource);

      // Highlight mode, or a view that cannot filter, falls back to styling rows. Only rows that
      // are currently realized are touched; the others are styled when the generator creates them.
      if (MatchMode == MatchModes.HighlightMatches ||collectionView != null && !collectionView.CanFilter)
      {
        if (ItemsSource == null)
          return;

        foreach (var item in ItemsSource)
        {
          if (AnyFiltersActive())
          {
            if (PassesColumnAndBooleanFilters(item))
            {
              var row = (DataGridRow)ItemContainerGenerator.ContainerFromItem(item);
              if (row != null)
                row.Style = HighlightRowStyle ?? RowStyle;
            }
            else
            {
              var row = (DataGridRow)ItemContainerGenerator.ContainerFromItem(item);
              if (row != null)
                row.Style = DimRowStyle ?? RowStyle;
            }
          }
          else
          {
            var row = (DataGridRow)ItemContainerGenerator.ContainerFromItem(item);
            if (row != null)
              row.Style = RowStyle;
          }
        }
      }
      else
      {
        // Remove mode needs a collection view to carry the Filter, so a null view leaves the rows
        // unfiltered.
        if (collectionView == null)
          return;

        // When no filter is active, the Filter is cleared (and any edit cancelled) only if one is
        // set, so an unfiltered view is left alone.
        if (!AnyFiltersActive())
        {
          if (collectionView.Filter != null)
          {
            CancelAddingOrEditingIfNeeded(collectionView); // must cancel or exception will be thrown when filter changed
            collectionView.Filter = null;
            _lastFilterHash = null;
          }
        }
        else
        {
          var filterHash = GetCurrentFilterHash();   // but if the filter is unchanged we will not reset (and have 
                                                     // throw away user's current edit)
          if (_lastFilterHash != filterHash)
          {
            _lastFilterHash = filterHash;
            CancelAddingOrEditingIfNeeded(collectionView); // must cancel or exception will be thrown when filter changed
            collectionView.Filter = PassesColumnAndBooleanFilters;
          }
        }
      }
    }


    /// <summary>
    /// An item must pass every enabled boolean filter and every column filter. If a column filter
    /// fails, the item can still pass when any child passes the whole test recursively (unless
    /// IgnoreChildrenInFiltering), or when ShowChildrenIfParentPasses is set and its parent passes
    /// all column filters. For example, a parent whose name fails "abc" still stays visible if one
    /// child's name contains "abc".
    /// </summary>
    public bool PassesColumnAndBooleanFilters(object item)
    {
      bool passes = true;
      bool overalBooleanPassed = true;

      if (BooleanFilters != null)
      {
        // Boolean filters are combined with AND. Because of the && short-circuit, later filters
        // are not evaluated once one has failed.
        var filters = BooleanFilters.Where(o => o.IsEnabled);
        foreach (var filter in filters)
          overalBooleanPassed = overalBooleanPassed && filter.PassesFilter(item);
      }
      // If user marked the item for exclusion, skip the other tests
      if (!overalBooleanPassed)
        return false;

      // Column filters are combined with AND; the loop stops at the first column that fails.
      foreach (var pair in _columnFilters)
      {
        passes = PassesColumnFilter(item, pair.Key, pair.Value, IsFilteringCaseSensitive, ShowChildrenIfParentPasses);

        if (!passes)
          break;
      }

      if (passes)
        return true; // we are done


      if (IgnoreChildrenInFiltering == false) // When true skip the below
      {
        var itemWithChildren = item as ITreeCollectionItem;
        if (itemWithChildren != null)
        {
          if (itemWithChildren.Children != null &&
            itemWithChildren.Children.Any())
          {
            // The recursion also applies the boolean filters to each child, and it goes down
            // through grandchildren.
            if (itemWithChildren.Children.Any(o => PassesColumnAndBooleanFilters(o)))
              return true;
          }
        }
      }

      if (ShowChildrenIfParentPasses && item is ITreeCollectionItem withChildren)
      {
        if (withChildren.ParentItem != null)
        {
          foreach (var pair in _columnFilters)
          {
            if (!PassesColumnFilter(withChildren.ParentItem, pair.Key, pair.Value, IsFilteringCaseSensitive, ShowChildrenIfParentPasses))
              return false;
          }
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Reads the possibly nested property with OldReflectionHelper and splits the filter on '|'
    /// into alternatives combined with OR. For example, "red|blue" passes a value containing either
    /// word. A collection value passes if any element matches any alternative. A null value passes
    /// only a blank filter. Failing all of these, a tree item with ShowChildrenIfParentPasses is
    /// tested again through its parent.
    /// </summary>
    public static bool PassesColumnFilter(object item, string property,
      string filterString, bool isCaseSensitive, bool showChildrenIfParentPasses)
    {
      object propVal = OldReflectionHelper.GetSubPropertyValue(item, property);
      if (propVal == null)
        return string.IsNullOrWhiteSpace(filterString);

      var filters = filterString.Split('|');

      // Strings are IEnumerable too, so without this check they would be matched character by
      // character.
      var isString = propVal is string;

      if (propVal is IEnumerable propValList && !isString)
      {
        // Elements are lowered here when matching is case-insensitive; PassesSingleFilter lowers
        // the filter text to match.
        var list = isCaseSensitive ?
          propValList.OfType<object>().Select(o => o.ToString()).ToList() :
          propValList.OfType<object>().Select(o => o.ToString().ToLower()).ToList();
        foreach (var filterValue in filters)
        {
          var passes = list.Any(o => PassesSingleFilter(o, filterValue, isCaseSensitive));
          if (passes)
            return true;
        }
      }
      else
      {
        foreach (var filterValue in filters)
        {
          {
            var passes = PassesSingleFilter(propVal, filterValue, isCaseSensitive);
            if (passes)
              return true;
          }
        }
      }

      if (showChildrenIfParentPasses && item is ITreeCollectionItem withChildren)
      {
        if (withChildren.ParentItem != null)
        {
          return PassesColumnFilter(withChildren.ParentItem, property, filterString,
            isCaseSensitive, showChildrenIfParentPasses);
        }
      }

      return false;
    }

    /// <summary>
    /// A filter starting with "!date:" (any case) compares whole days in d.M.yy form using the
    /// current culture. A single date must match exactly. "A-B" is an inclusive range, and a bound
    /// that fails to parse is not applied. For example, "!date:-B" keeps everything up to day B.
    /// Any other filter is a substring test, case-insensitive unless isCaseSensitive is set.
    /// </summary>
    private static bool PassesSingleFilter(object propertyValue, string filterString, bool isCaseSensitive)
    {
      if (filterString.ToLower().StartsWith("!date:"))
      {
        DateTime val;
        // A non-DateTime value is parsed from its text, and a value that cannot be parsed never
        // matches a date filter.
        if (propertyValue is DateTime time)
          val = time;
        else
        {
          if (propertyValue == null)
            return false;
          if (!DateTime.TryParse(propertyValue.ToString(), out val))
            return false;
        }

        var parts = filterString.ToLower().Split(new[] { ':' }, 2);
        if (parts.Length != 2)
          return false;
        // The limit of 2 splits only at the first '-', so a single date containing no '-' gives
        // one part.
        var rangeParts = parts[1].Split(new[] { '-' }, 2);
        if (rangeParts.Length == 1)
        {
          if (DateTime.TryParseExact(rangeParts[0], "d.M.yy", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out DateTime single))
            return val.Date == single.Date;
        }
        else if (rangeParts.Length == 2)
        {
          var res = true;
          if (DateTime.TryParseExact(rangeParts[0], "d.M.yy", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out DateTime rangeStart))
            res = res && val.Date >= rangeStart.Date;
          if (DateTime.TryParseExact(rangeParts[1], "d.M.yy", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out DateTime rangeEnd))
            res = res && val.Date <= rangeEnd.Date;
          return res;
        }
        // A single date that fails to parse also lands here and matches nothing.
        return false;
      }

      string propValStr = isCaseSensitive ? propertyValue.ToString() : propertyValue.ToString().ToLower();
      string filterStr = isCaseSensitive ? filterString : filterString.ToLower();

      return propValStr.Contains(filterStr);
    }

    /// <summary>
    /// The result has enabled boolean filter names, a newline, then "key=value" pairs joined by
    /// '|'. Two states with the same text are treated as the same filter, so the Filter is not
    /// reassigned.
    /// </summary>
    private string GetCurrentFilterHash()
    {
      string res = string.Empty;
      if (BooleanFilters != null)
      {
        var names = BooleanFilters.Where(o => o.IsEnabled).Select(o => o.PropertyName);
        res += string.Join("|", names);
      }
      if (_columnFilters != null)
      {
        res += Environment.NewLine;
        res += string.Join("|", _columnFilters.Select(o => o.Key + "=" + o.Value));
      }
      return res;
    }

    /// <summary>
    /// True when any boolean filter is enabled or any column filter has non-empty text.
    /// </summary>
    private bool AnyFiltersActive()
    {
      if (BooleanFilters != null)
      {
        if (BooleanFilters.Any(o => o.IsEnabled))
          return true;
      }
      if (_columnFilters != null)
      {
        if (_columnFilters.Any(o => !string.IsNullOrEmpty(o.Value)))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Changing a view's Filter during an add or edit throws, so pending edits are cancelled first.
    /// The grid's CancelEdit is called twice so that an open cell edit and then its row edit are
    /// both ended. After that, any pending add or edit still open on an editable view is cancelled
    /// as well.
    /// </summary>
    private void CancelAddingOrEditingIfNeeded(ICollectionView view)
    {
      if (this.IsEditing())
      {
        CancelEdit();
        CancelEdit();
      }
      if (view is IEditableCollectionView editable)
      {
        if (editable.IsAddingNew)
          editable.CancelNew();
        if (editable.IsEditingItem)
        {
          if (editable.CanCancelEdit)
            editable.CancelEdit();
        }
      }
    }

    /// <summary>
    /// Looks up the PropertyInfo once per property name and caches it, including a null result, so
    /// a missing property is not searched for again.
    /// </summary>
    private object GetPropertyValue(object item, string property)
    {
      object propVal = null;

      PropertyInfo propInfo;
      if (_propertyCache.ContainsKey(property))
      {
        propInfo = _propertyCache[property];
      }
      else
      {
        propInfo = item.GetType().GetProperty(property);
        _propertyCache.Add(property, propInfo);
      }
      if (propInfo != null)
      {
        propVal = propInfo.GetValue(item, null);
      }
      return propVal;
    }

    public bool IsFilteringCaseSensitive { get => (bool)GetValue(IsFilteringCaseSensitiveProperty); set => SetValue(IsFilteringCaseSensitiveProperty, value); }

    public static string GetFilterField(DependencyObject obj)
    {
      return (string)obj.GetValue(FilterFieldProperty);
    }

    public static void SetFilterField(DependencyObject obj, string value)
    {
      obj.SetValue(FilterFieldProperty, value);
    }

    public static IEnumerable GetPossibleFilterValues(DependencyObject obj)
    {
      return (IEnumerable)obj.GetValue(PossibleFilterValuesProperty);
    }

    public static void SetPossibleFilterValues(DependencyObject obj, IEnumerable value)
    {
      obj.SetValue(PossibleFilterValuesProperty, value);
    }

    private static object CoerceValueCallback(DependencyObject dependencyObject, object baseValue)
    {
      return baseValue;
    }

    private static void PossibleFilterValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    public static string GetPossibleFilterValuesPath(DependencyObject obj)
    {
      return (string)obj.GetValue(PossibleFilterValuesPathProperty);
    }

    public static void SetPossibleFilterValuesPath(DependencyObject obj, string value)
    {
      obj.SetValue(PossibleFilterValuesPathProperty, value);
    }

    public static FilterType GetFilterType(DependencyObject obj)
    {
      return (FilterType)obj.GetValue(FilterTypeProperty);
    }

    public static void SetFilterType(DependencyObject obj, FilterType value)
    {
      obj.SetValue(FilterTypeProperty, value);
    }

    public MatchModes MatchMode
    {
      get => (MatchModes)GetValue(MatchModeProperty);
      set => SetValue(MatchModeProperty, value);
    }

    public Style HighlightRowStyle
    {
      get => (Style)GetValue(HighlightRowStyleProperty);
      set => SetValue(HighlightRowStyleProperty, value);
    }

    /// <summary>
    /// Changing either row style re-runs the filter pass so that rows that are already shown pick
    /// up the new style.
    /// </summary>
    private static void HighlightRowStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FilteringDataGrid grid = (FilteringDataGrid)d;
      grid.ApplyFilters();
    }

    public Style DimRowStyle
    {
      get => (Style)GetValue(DimRowStyleProperty);
      set => SetValue(DimRowStyleProperty, value);
    }

    private static void DimRowStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FilteringDataGrid grid = (FilteringDataGrid)d;
      grid.ApplyFilters();
    }

    /// <summary>
    /// Implements IWeakEventListener. A collection change from the watched source clears the
    /// filters, and the return value tells the manager whether the event was handled.
    /// </summary>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (managerType == typeof(CollectionChangedEventManager))
      {
        FilteringDataGrid_CollectionChanged(sender, (NotifyCollectionChangedEventArgs)e);
        return true; // return true if event received successfully, else false
      }

      return false;
    }
  }
}
