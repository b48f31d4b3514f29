/*
 * A user control that pairs a text box with a popup list box, filtering ItemsSource as the user
 * types and committing a chosen item to SelectedItem and Text. Text and SelectedItem are two-way
 * dependency properties kept in step with the inner text box by the silent update helpers, whose
 * guard flags stop the change callbacks from writing back and forth in a loop. OnApplyTemplate
 * binds the control's properties onto the list box and popup, attaches the key handler, and then
 * runs any actions queued before the template existed. Arrow keys move the highlight, and Return,
 * Tab, mouse clicks and focus loss all end in SelectItem, which decides what gets committed.
 * Window and application events close the popup or move it along with the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Common.UI.Helpers;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

namespace Common.UI
{
    public partial class AutoCompleteBox: UserControl
    {
        #region public enum SearchModeEnum
        public enum SearchModeEnum
        {
            /// <summary>
            /// The SearchMode property registers no default, so it starts as the enum's zero value,
            /// StartsWith.
            /// </summary>
            StartsWith, Contains, DamerauLevenshteinDistanceTo
        }
        #endregion


        #region dependency properties

        /// <summary>
        /// Binds two-way by default. OnTextChanged copies any change made from outside into the
        /// text box, but not changes made through UpdateTextSilent.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));
        
        /// <summary>
        /// A dotted property path that FollowPropertyPath resolves on each item. The resulting
        /// string is what the filter compares with the typed text and what is written into the text
        /// box when the item is selected.
        /// </summary>
        public static readonly DependencyProperty SearchFieldProperty =
        DependencyProperty.Register("SearchField", typeof(string), typeof(AutoCompleteBox));

        /// <summary>
        /// The filter applies only once the text box holds at least this many characters. With the
        /// default of 1 and an empty box, the filter is removed and the whole list shows.
        /// </summary>
        public static readonly DependencyProperty MinCharactersProperty =
            DependencyProperty.Register("MinCharacters", typeof(int), typeof(AutoCompleteBox), new UIPropertyMetadata(1));

        /// <summary>
        /// Defaults to true. When true and SelectItem commits no item, the text box reverts to Text
        /// instead of keeping the typed text.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AutoCompleteBox), new UIPropertyMetadata(true));

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath",
                typeof(string),
                typeof(AutoCompleteBox),
                new UIPropertyMetadata(OnDisplayMemberPathChanged));

        public static readonly DependencyProperty TextBoxTemplateProperty =
            DependencyProperty.Register("TextBoxTemplate",
                typeof(ControlTemplate),
                typeof(AutoCompleteBox));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate",
                typeof(DataTemplate),
                typeof(AutoCompleteBox));

        public static readonly DependencyProperty SearchModeProperty =
            DependencyProperty.Register("SearchMode",
                typeof(SearchModeEnum),
                typeof(AutoCompleteBox));

        /// <summary>
        /// Each change rebinds the list box to this property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
                typeof(IEnumerable),
                typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// At the default of 0, OnApplyTemplate makes the popup as wide as the text box. Any other
        /// value is used both as the popup width and as the list box MinWidth.
        /// </summary>
        public static readonly DependencyProperty DropDownMinWidthProperty =
            DependencyProperty.Register("DropDownMinWidth",
                typeof(double),
                typeof(AutoCompleteBox));

        /// <summary>
        /// OnSelectedItemChanged writes the item's SearchField text into Text and into the text
        /// box, and highlights the item in the list.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
                typeof(object),
                typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedItemChanged));

        /// <summary>
        /// Matters only when SelectItem is called with exactMatchRequired. It then commits the
        /// highlighted item only if its SearchField text equals the typed text exactly.
        /// </summary>
        public static readonly DependencyProperty UseExactMatchingProperty =
            DependencyProperty.Register("UseExactMatching",
                typeof(bool),
                typeof(AutoCompleteBox));
        #endregion


        #region dependency property wrappers

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double DropDownMinWidth
        {
            get { return (double)GetValue(DropDownMinWidthProperty); }
            set { SetValue(DropDownMinWidthProperty, value); }
        }

        public SearchModeEnum SearchMode
        {
            get { return (SearchModeEnum)GetValue(SearchModeProperty); }
            set { SetValue(SearchModeProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ControlTemplate TextBoxTemplate
        {
            get { return (ControlTemplate)GetValue(TextBoxTemplateProperty); }
            set { SetValue(TextBoxTemplateProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public int MinCharacters
        {
            get { return (int)GetValue(MinCharactersProperty); }
            set { SetValue(MinCharactersProperty, value); }
        }

        public string SearchField
        {
            get { return (string)GetValue(SearchFieldProperty); }
            set { SetValue(SearchFieldProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool UseExactMatching
        {
            get { return (bool)GetValue(UseExactMatchingProperty); }
            set { SetValue(UseExactMatchingProperty, value); }
        }
        #endregion


        #region properties and methods


        /// <summary>
        /// Set while UpdateTextBoxTextSilent writes the text box, so TB_TextChanged refreshes the
        /// filter without opening the popup.
        /// </summary>
        private bool _privateTextBoxTextUpdateOngoing = false;

        /// <summary>
        /// Set while UpdateTextSilent assigns Text, so OnTextChanged does not copy the value back
        /// into the text box.
        /// </summary>
        private bool _privateTextUpdateOngoing = false;

        /// <summary>
        /// Set when Up or Down moves the highlight. Return and Tab then commit the highlighted item
        /// without an exact match. SelectItem clears the flag at its end.
        /// </summary>
        private bool _listBoxOverride = false;

        /// <summary>
        /// Holds text passed to SetText before the template exists. OnApplyTemplate moves it into
        /// the text box and resets it to empty.
        /// </summary>
        public string InitialText { get; set; }
        /// <summary>
        /// newText carries the value of Text after the selection has been applied.
        /// </summary>
        public delegate void SelectedItemChangedHandler(object sender, object oldValue, object newValue, string newText);

        public event SelectedItemChangedHandler SelectedItemChanged;

        /// <summary>
        /// Actions deferred until OnApplyTemplate. OnSelectedItemChanged queues itself here when
        /// the item's SearchField does not yet resolve to a string.
        /// </summary>
        public Queue<Action> ExecuteAfterTemplateBinding { get; } = new Queue<Action>();

        public AutoCompleteBox()
        {
            InitializeComponent();

            Focusable = true;

            InitialText = string.Empty;

            IsVisibleChanged += AutoCompleteBox_IsVisibleChanged;
            Loaded += AutoCompleteBox_Loaded;
            Unloaded += AutoCompleteBox_Unloaded;

            // The data context is set on LayoutRoot rather than on the control, so inner bindings
            // resolve against this control while its own DataContext stays as inherited.
            LayoutRoot.DataContext = this;
        }

        private Window _window;

        private void AutoCompleteBox_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                AttachWindowHandlers(window);
            }
        }

        private void AutoCompleteBox_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachWindowHandlers();
        }

        /// <summary>
        /// Detaching first means the Loaded and OnApplyTemplate calls together never subscribe
        /// twice to the same window or to the application.
        /// </summary>
        private void AttachWindowHandlers(Window window)
        {
            DetachWindowHandlers();
            _window = window;
            _window.LocationChanged += Window_LocationChanged;
            _window.Closing += Window_Closing;
            Application.Current.Deactivated += CurrentOnDeactivated;
        }

        private void DetachWindowHandlers()
        {
            if (_window != null)
            {
                _window.LocationChanged -= Window_LocationChanged;
                _window.Closing -= Window_Closing;
                _window = null;
                Application.Current.Deactivated -= CurrentOnDeactivated;
            }
        }

        /// <summary>
        /// A Popup is a separate top-level window and does not move with its owner. Shifting
        /// VerticalOffset by +1 and then -1 forces it to reposition while leaving the net offset
        /// unchanged.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            _popup.VerticalOffset = _popup.VerticalOffset + 1;
            _popup.VerticalOffset = _popup.VerticalOffset - 1;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.Deactivated -= CurrentOnDeactivated;
        }

        /// <summary>
        /// Inside a DataGridCell that is being edited, showing the control moves focus straight
        /// into the text box so typing reaches it.
        /// </summary>
        private void AutoCompleteBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var parentDataGridCell = this.TryFindParent<DataGridCell>();
            if (IsVisible && parentDataGridCell != null && parentDataGridCell.IsEditing)
            {
                FocusTextBox();
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AutoCompleteBox autoCompleteBox)
            {
                autoCompleteBox.BindItemsSource();
            }
        }

        /// <summary>
        /// True only while OnApplyTemplate runs. OnSelectedItemChanged then applies the item's text
        /// at once instead of deferring it.
        /// </summary>
        public bool ApplyingTemplate { get; private set; } = false;

        /// <summary>
        /// Bindings are set before BindEvents, InitialText and the first UpdatePopup. Queued
        /// actions run last, once the list box has its items and bindings.
        /// </summary>
        public override void OnApplyTemplate()
        {
            ApplyingTemplate = true;
            base.OnApplyTemplate();
            var window = Window.GetWindow(this);
            if (window != null)
            {
                AttachWindowHandlers(window);
            }

            // Caps the list height so longer result sets scroll.
            _listBox.MaxHeight = 300;

            _listBox.MouseDoubleClick += ListBox_MouseDoubleClick;

            BindItemsSource();

            // The text box is bound to a template only when one is supplied; otherwise it keeps
            // its own template.
            if (TextBoxTemplate != null)
            {
                var templateBinding = new Binding
                {
                    Path = new PropertyPath("TextBoxTemplate"),
                    Source = this,
                    FallbackValue = null
                };
                _textBox.SetBinding(TemplateProperty, templateBinding);
            }
            
            var itemsTemplateBinding = new Binding
            {
                Path = new PropertyPath("ItemTemplate"),
                Source = this,
                FallbackValue = null
            };
            _listBox.SetBinding(ItemsControl.ItemTemplateProperty, itemsTemplateBinding);

            var minWidthBinding = new Binding
            {
                Path = new PropertyPath("DropDownMinWidth"),
                Source = this
            };
            _listBox.SetBinding(MinWidthProperty, minWidthBinding);
            
            if (DisplayMemberPath != null)
            {
                var dmpBinding = new Binding
                {
                    Path = new PropertyPath("DisplayMemberPath"),
                    Source = this
                };
                _listBox.SetBinding(ListBox.DisplayMemberPathProperty, dmpBinding);
            }

            _popup.StaysOpen = true;
            // With StaysOpen set to true, clicks outside do not close the popup. Escape, a commit,
            // focus loss and application deactivation close it instead.
            IsOpen = false;

            // When DropDownMinWidth is effectively zero (its default), the popup width follows the
            // text box's ActualWidth.
            if (DropDownMinWidth.AlmostEquals(0))
            {
                var tbBinding = new Binding
                {
                    Path = new PropertyPath("ActualWidth"),
                    Source = _textBox
                };
                _popup.SetBinding(WidthProperty, tbBinding);
            }
            else
            {
                _popup.SetBinding(WidthProperty, minWidthBinding);
            }

            _popup.Child = _listBox;
            _popup.PlacementTarget = this;

            BindEvents();

            if (InitialText != string.Empty)
            {
                _textBox.Text = InitialText;
                InitialText = string.Empty;
            }

            _textBox.Focus();

            // Applies the filter for any initial text without opening the popup.
            UpdatePopup(false, false, _textBox.Text);

            // The loop checks Count on every pass, so actions queued while draining also run.
            while (ExecuteAfterTemplateBinding.Count > 0)
            {
                ExecuteAfterTemplateBinding.Dequeue()();
            }

            ApplyingTemplate = false;
        }

        private void BindItemsSource()
        {
            var binding = new Binding
            {
                Path = new PropertyPath("ItemsSource"),
                Source = this
            };
            _listBox.SetBinding(ItemsControl.ItemsSourceProperty, binding);
        }

        private void CurrentOnDeactivated(object sender, EventArgs eventArgs)
        {
            IsOpen = false;
        }

        /// <summary>
        /// Walks a dotted path one public property at a time using reflection. A null path returns
        /// the value itself, and a missing property or null value at any step returns null.
        /// Example: "Customer.Name" reads item.Customer, then that object's Name.
        /// </summary>
        private static object FollowPropertyPath(object value, string path)
        {
            if (path != null)
            {
                var currentType = value.GetType();

                foreach (var propertyName in path.Split('.'))
                {
                    PropertyInfo property = currentType.GetProperty(propertyName);
                    if (property == null || value == null)
                    {
                        return null;
                    }
                    value = property.GetValue(value, null);
                    if (value == null)
                    {
                        return null;
                    }
                    currentType = value.GetType();
                }
            }
            return value;
        }

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectItem();
            e.Handled = true;
        }

        private void BindEvents()
        {
            // Registered with handledEventsToo, so the handler still runs for keys the text box
            // has already marked handled.
            _textBox.AddHandler(KeyDownEvent, new KeyEventHandler(KeyHandler), true);
        }

        private void KeyHandler(object sender, KeyEventArgs e)
        {
            var txt = sender as TextBox;
            var str = txt?.Text;
            // Refreshes the filter on every key press without opening the popup. KeyDown fires
            // before the key changes the text, so str is the text as it was before this key.
            UpdatePopup(false, searchString: str);

            switch (e.Key)
            {
                case Key.Up:
                    // Up stops at index 0 and Down stops at the last item. Both are marked handled
                    // so the text box caret does not move.
                    if (_listBox.SelectedIndex > 0)
                    {
                        --_listBox.SelectedIndex;
                        _listBox.ScrollIntoView(_listBox.SelectedItem);
                        _listBoxOverride = true;
                    }

                    e.Handled = true;
                    break;

                case Key.Down:
                    if (_listBox.SelectedIndex < _listBox.Items.Count - 1)
                    {
                        ++_listBox.SelectedIndex;
                        _listBox.ScrollIntoView(_listBox.SelectedItem);
                        _listBoxOverride = true;
                    }

                    e.Handled = true;
                    break;

                case Key.Return:
                    // Return and Tab commit. An exact match is required unless the user moved the
                    // highlight with the arrow keys. Tab is not marked handled, so focus still
                    // moves on.
                    SelectItem(alwaysChange: true, exactMatchRequired: !_listBoxOverride);
                    break;

                case Key.Tab:
                    SelectItem(alwaysChange: true, exactMatchRequired: !_listBoxOverride);
                    break;

                case Key.Escape:
                    IsOpen = false;
                    break;
            }
        }

        /// <summary>
        /// Highlights the item only if it is in the list's current, filtered Items; otherwise the
        /// highlight is cleared.
        /// </summary>
        internal void SelectPopupItem(object item)
        {
            if (item == null)
            {
                _listBox.SelectedItem = null;
            }

            if (_listBox.Items.Contains(item))
            {
                _listBox.SelectedItem = item;
            }
            else
            {
                _listBox.SelectedItem = null;
            }
        }

        /// <summary>
        /// Commits the highlighted item, or the typed text. Example: with UseExactMatching on,
        /// typing "abc" highlights "abcd" and Return is pressed without arrows. exactMatch is
        /// false, so nothing is selected. In an editable box, Text ends up as "abc" with
        /// SelectedItem null and the event is raised. In a read-only box, the text box reverts to
        /// Text.
        /// </summary>
        internal void SelectItem(bool alwaysChange = false, bool exactMatchRequired = false)
        {
            // A closed popup with an empty box means there is nothing to commit, so the
            // highlighted item is ignored.
            bool wasEmpty = !IsOpen && string.IsNullOrEmpty(_textBox.Text);
            bool isDirty = false;
            string oldSearch = Text;
            string origSearch = _textBox.Text;
            // True when the typed text differs from the committed Text; a selection change also
            // sets it. It decides later whether the typed text becomes Text.
            bool retVal = Text != _textBox.Text;
            object oldSelectedItem = SelectedItem;

            // Uses ordinal, case-sensitive string equality, unlike the filter, which ignores case.
            bool exactMatch = _listBox.SelectedItem != null && _textBox.Text.Equals(FollowPropertyPath(_listBox.SelectedItem, SearchField)?.ToString());
            object reallySelected = null;
            if (UseExactMatching && exactMatchRequired)
            {
                if (exactMatch)
                {
                    reallySelected = _listBox.SelectedItem;
                }
            }
            else if (!wasEmpty)
            {
                reallySelected = _listBox.SelectedItem;
            }

            // Compares by reference, since both operands are typed as object.
            bool selectionChanged = alwaysChange || !(oldSelectedItem == reallySelected);
            if (selectionChanged)
            {
                retVal = true;
            }
            
            // Commits the item: the text box gets the item's SearchField text and the caret moves
            // to the end.
            if ((!wasEmpty) && _listBox.SelectedIndex != -1 && reallySelected != null)
            {
                isDirty = true;

                _textBox.Text = FollowPropertyPath(reallySelected, SearchField)?.ToString();
                if (selectionChanged)
                {
                    SelectedItem = reallySelected;
                }

                _textBox.CaretIndex = _textBox.Text.Length;
            }
            
            // In an editable box with no item chosen, both values are cleared. Setting
            // SelectedItem to null also empties the text box through OnSelectedItemChanged, which
            // is why origSearch was captured above.
            if (!isDirty && !IsReadOnly && selectionChanged)
            {
                Text = null;
                SelectedItem = null;
            }
                
            if ((isDirty || !IsReadOnly))
            {
                // Assigning Text here, not silently, also lets OnTextChanged put the typed text
                // back into the text box that the cleared selection emptied.
                if (SelectedItem == null && retVal)
                {
                    Text = origSearch;
                }
                else
                {
                    UpdateTextSilent(_textBox.Text);
                }
                IsOpen = false;

                RaiseSelectionChanged(oldSelectedItem, SelectedItem, Text);
            }
            else
            {
                // Read-only with nothing committed: the text box reverts to the committed Text,
                // fully selected so the next keystroke replaces it.
                UpdateTextBoxTextSilent(Text);
                _textBox.SelectAll();
            }
            
            _listBoxOverride = false;
        }

        public bool IsOpen
        {
            get { return _popup.IsOpen; }
            set { _popup.IsOpen = value; }
        }

        /// <summary>
        /// Opens the popup only if the text already meets MinCharacters, since UpdatePopup opens it
        /// only when it applies the filter.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            UpdatePopup();
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Before the template exists, _textBox is null and the text is kept in InitialText.
        /// SetCurrentValue keeps any binding on the text box's Text property, and SelectAll lets
        /// the next keystroke replace the text.
        /// </summary>
        public void SetText(string text)
        {
            if (_textBox != null)
            {
                _textBox.SetCurrentValue(TextBox.TextProperty, text);
                _textBox.SelectAll();
            }
            else
            {
                InitialText = text;
            }
        }

        internal void SelectText(int start, int length)
        {
            _textBox.Select(start, length);
        }

        /// <summary>
        /// Does nothing while the list has no source. In DamerauLevenshteinDistanceTo mode, the
        /// list source is replaced by ItemsSource.CustomValueSort for the search text.
        /// SetCurrentValue leaves the ItemsSource binding from BindItemsSource in place.
        /// </summary>
        private void UpdatePopup(bool openPopup = true, bool ignoreFilter = false, string searchString = null)
        {
            if (_listBox.ItemsSource == null)
            {
                return;
            }
            
            if (!ignoreFilter && searchString != null && SearchMode == SearchModeEnum.DamerauLevenshteinDistanceTo)
            {
                _listBox.SetCurrentValue(ItemsControl.ItemsSourceProperty, ItemsSource.CustomValueSort(searchString, SearchField));
            }

            
            var collectionView = CollectionViewSource.GetDefaultView(_listBox.ItemsSource);
            // The filter is installed only if the view supports filtering and the text meets
            // MinCharacters.
            if (!ignoreFilter && _textBox.Text.Length >= MinCharacters && (collectionView.CanFilter))
            {
                collectionView.Filter = o =>
                {
                    if (FollowPropertyPath(o, SearchField) is string str)
                    {
                        switch (SearchMode)
                        {
                            case SearchModeEnum.Contains:
                                return str.IndexOf(_textBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;
                            case SearchModeEnum.DamerauLevenshteinDistanceTo:
                                // Keeps an item when max(len) minus the distance is at least
                                // min(len) minus 1, both sides upper-cased first. Example: typed
                                // "JON" against "JOHN" with a distance of 1 gives 4-1=3 >= 2, so
                                // it is kept. "ABC" against "XYZ" with a distance of 3 gives 0 >=
                                // 2, so it is dropped.
                                return Math.Max(_textBox.Text.Length, str.Length) - _textBox.Text.ToUpper().DamerauLevenshteinDistanceTo(str.ToUpper()) >=
                                       Math.Min(_textBox.Text.Length, str.Length) - 1;
                            default:
                                return str.StartsWith(_textBox.Text, StringComparison.OrdinalIgnoreCase);
                        }
                    }

                    // Items whose SearchField is missing or not a string never match.
                    return false;
                };
                collectionView.Refresh();
                // Highlights the first match when nothing is highlighted, so Return has something
                // to commit.
                if (_listBox.Items.Count > 0 && _listBox.SelectedIndex == -1)
                {
                    _listBox.SelectedIndex = 0;
                }

                if (!IsEnabled)
                {
                    IsOpen = false;
                    return;
                }

                if (openPopup && !IsOpen)
                {
                    IsOpen = true;
                }

            }
            else if (collectionView.Filter != null)
            {
                // Reached when the filter is skipped, for example from the toggle button or with
                // text shorter than MinCharacters. Clearing it shows every item.
                collectionView.Filter = null;
            }
        }

        /// <summary>
        /// A non-null DisplayMemberPath is bound onto the list box; null replaces that binding.
        /// </summary>
        private static void OnDisplayMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var autoCompleteBox = (AutoCompleteBox)d;
            if (autoCompleteBox.DisplayMemberPath != null)
            {
                var displayMemberBinding = new Binding
                {
                    Path = new PropertyPath("DisplayMemberPath"),
                    Source = autoCompleteBox
                };
                autoCompleteBox._listBox.SetBinding(ListBox.DisplayMemberPathProperty, displayMemberBinding);
            }
            else
            {
                autoCompleteBox._listBox.SetBinding(ListBox.DisplayMemberPathProperty, (string)null);
            }
        }

        /// <summary>
        /// A null item clears Text and the text box silently. Otherwise the item's SearchField text
        /// is applied, or the call is re-queued until OnApplyTemplate when that text is not a
        /// string outside template application.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AutoCompleteBox autoCompleteBox))
            {
                return;
            }

            if (autoCompleteBox.SelectedItem == null)
            {
                autoCompleteBox.UpdateTextSilent(string.Empty);
                autoCompleteBox.UpdateTextBoxTextSilent(string.Empty);
            }
            else
            {
                var o = FollowPropertyPath(autoCompleteBox.SelectedItem, autoCompleteBox.SearchField);
                if (autoCompleteBox.ApplyingTemplate || o is string)
                {
                    var newText = (string)o;
                    autoCompleteBox.UpdateTextSilent(newText);
                    autoCompleteBox.UpdateTextBoxTextSilent(newText);
                }
                else
                {
                    autoCompleteBox.ExecuteAfterTemplateBinding.Enqueue(() => OnSelectedItemChanged(d, e));
                    return;
                }
            }

            // Keeps the list highlight on the newly selected item.
            if (autoCompleteBox._listBox.SelectedItem != e.NewValue)
            {
                autoCompleteBox._listBox.SelectedItem = e.NewValue;
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AutoCompleteBox autoCompleteBox))
            {
                return;
            }

            if (!autoCompleteBox._privateTextUpdateOngoing)
            {
                autoCompleteBox.UpdateTextBoxTextSilent(e.NewValue as string);
            }
        }

        private void RaiseSelectionChanged(object oldValue, object newValue, string text)
        {
            SelectedItemChanged?.Invoke(this, oldValue, newValue, text);
        }

        /// <summary>
        /// Text follows each keystroke only when the control's Text binding uses
        /// UpdateSourceTrigger.PropertyChanged; otherwise Text changes on commit. The popup opens
        /// unless the change came from UpdateTextBoxTextSilent, and the highlight then goes back to
        /// the first item.
        /// </summary>
        private void TB_TextChanged(object sender, TextChangedEventArgs e)
        {
            string str = null;
            if (sender is TextBox txt)
            {
                var b = BindingOperations.GetBinding(this, TextProperty);
                if (b?.UpdateSourceTrigger == UpdateSourceTrigger.PropertyChanged)
                {
                    UpdateTextSilent(txt.Text);
                }

                str = txt.Text;
            }

            UpdatePopup(!_privateTextBoxTextUpdateOngoing, searchString: str);
            _listBox.SelectedIndex = 0;
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            FocusTextBox();
        }

        /// <summary>
        /// Focus is set through a task that invokes on the dispatcher, so it happens after the
        /// current handler returns. The call is skipped while the list holds keyboard focus, so
        /// clicking items does not pull focus back.
        /// </summary>
        private void FocusTextBox()
        {
            if (!_listBox.IsKeyboardFocusWithin)
            {
                Task.Factory.StartNew(() => this.Dispatcher.Invoke(() => _textBox.Focus()));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focus moving into the list or one of its items is ignored so a click can select. Any
        /// other focus loss commits an open popup and closes it, and the text box then shows the
        /// selected item's SearchField text.
        /// </summary>
        private void TB_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus == _listBox)
            {
                return;
            }

            var newFoucsItem = e.NewFocus as ListBoxItem;
            if (newFoucsItem != null && _listBox.ItemContainerGenerator.ItemFromContainer(newFoucsItem) != null)
            {
                return;
            }

            if (IsOpen)
            {
                SelectItem(alwaysChange: true);
                IsOpen = false;
            }

            if (SelectedItem != null)
            {
                UpdateTextBoxTextSilent((string)FollowPropertyPath(SelectedItem, SearchField));
            }
        }

        private void UpdateTextBoxTextSilent(string newText)
        {
            _privateTextBoxTextUpdateOngoing = true;
            _textBox.Text = newText;
            _privateTextBoxTextUpdateOngoing = false;
        }

        private void UpdateTextSilent(string newText)
        {
            _privateTextUpdateOngoing = true;
            Text = newText;
            _privateTextUpdateOngoing = false;
        }

        /// <summary>
        /// Clicks on the scrollbar pass through. A click on an item selects and commits it
        /// immediately, and marking the event handled stops the list box's own mouse handling.
        /// </summary>
        private void _listBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is DependencyObject d))
            {
                e.Handled = true;
                return;
            }

            var scrollbar = d.TryFindParent<ScrollBar>();
            if (scrollbar != null)
            {
                return;
            }

            var lbItem = d.TryFindParent<ListBoxItem>();
            if (lbItem == null)
            {
                return;
            }
            lbItem.IsSelected = true;
            SelectItem();
            e.Handled = true;
        }

        /// <summary>
        /// Swallows mouse-up everywhere except on the scrollbar.
        /// </summary>
        private void _listBox_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject d)
            {
                var scrollbar = d.TryFindParent<ScrollBar>();
                if (scrollbar != null)
                {
                    return;
                }
            }

            e.Handled = true;
        }

        private void _listBox_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectItem();
            e.Handled = true;
        }

        /// <summary>
        /// Clears the filter so the full list shows; the popup is not opened here.
        /// </summary>
        private void ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdatePopup(false, true);
        }

        /// <summary>
        /// Closes the popup only when focus has left the whole control, not just moved between its
        /// parts.
        /// </summary>
        private void AutoCompleteBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
            {
                IsOpen = false;
            }
        }
        #endregion

    }
}
