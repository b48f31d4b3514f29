/*
 * Describes one DataGrid column as a bindable view model and builds real WPF columns from it on
 * demand. GenerateColumn picks a text, combo-box or template column by Type, copies the header,
 * width, style, filter and flag settings onto it, and records a weak reference to each result.
 * IsGeneratorFor and GetLastGeneratedColumn consult those references, so the view model can
 * recognise or hand back its columns without keeping them alive. Setters notify through
 * ViewModelBase, which stays silent during a full refresh, and changing a property here does not
 * alter columns already generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common.UI.MVVM;
using Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

namespace Common.UI.Helpers
{
    public class DataGridColumnViewModel : ViewModelBase, IDataGridColumn
    {
        /// <summary>
        /// DataTemplate shares Template's underlying value, so a switch on Type can list only one
        /// of them, and both reach the Template case in GenerateColumn.
        /// </summary>
        public enum ColumnType
        {
            Text,
            Combo,
            Template,
            // The name callers also use for Template.
            DataTemplate = Template
        }

        #region Single column creation properties
        /// <summary>
        /// Used only when WidthBinding is null; Auto lets the column size to its content and
        /// header.
        /// </summary>
        private DataGridLength _width = DataGridLength.Auto;
        private string _header = string.Empty;
        private string _headerStringFormat = string.Empty;
        private string _uid = string.Empty;
        /// <summary>
        /// Sorting is on by default, while resizing and reordering start off because their fields
        /// default to false.
        /// </summary>
        private bool _canUserSort = true;
        private bool _canUserResize;
        private bool _canUserReorder;
        private double _minWidth;
        private Style _elementStyle;
        private Style _cellStyle;
        /// <summary>
        /// When set, this wins over _header in both GenerateColumn and GetActualHeader.
        /// </summary>
        private Binding _headerBinding;
        private Binding _binding;
        private Binding _widthBinding;
        private Binding _clipboardContentBinding;
        /// <summary>
        /// Resource key of a DataTemplate, looked up only for Template columns, first from the grid
        /// and then from its window.
        /// </summary>
        private string _cellTemplateKey;
        private ColumnType _type;
        /// <summary>
        /// When set, this wins over _itemsSource for Combo columns.
        /// </summary>
        private Binding _itemsSourceBinding;
        private IEnumerable _itemsSource;
        private bool _isColumnHidable;
        private bool _isReadOnly;
        #endregion

        /// <summary>
        /// Weak references let generated columns be collected once their grid drops them. Entries
        /// are only ever appended; dead ones stay in the list and drop out of the lookups because
        /// their Target is null.
        /// </summary>
        private readonly List<WeakReference> _generatedColumns = new List<WeakReference>();
        /// <summary>
        /// Applied to Combo columns only when it is not null.
        /// </summary>
        private string _comboDisplayMemberPath;

        public bool IsColumnHidable
        {
            get { return _isColumnHidable; }
            set
            {
                _isColumnHidable = value;
                OnPropertyChanged("IsColumnHidable");
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        public Binding ItemsSourceBinding
        {
            get { return _itemsSourceBinding; }
            set
            {
                _itemsSourceBinding = value;
                OnPropertyChanged("ItemsSourceBinding");
            }
        }

        public string ComboDisplayMemberPath
        {
            get { return _comboDisplayMemberPath; }
            set
            {
                _comboDisplayMemberPath = value;
                OnPropertyChanged("ComboDisplayMemberPath");
            }
        }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                OnPropertyChanged("ItemsSource");
            }
        }

        public string CellTemplateKey
        {
            get { return _cellTemplateKey; }
            set
            {
                _cellTemplateKey = value;
                OnPropertyChanged("CellTemplateKey");
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; copied to the column only when it is
        /// neither null nor empty.
        /// </summary>
        public string FilterField { get; set; }

        /// <summary>
        /// Null means no filter type is set on the column; any value is copied as is.
        /// </summary>
        public FilteringDataGrid.FilterType? FilterType { get; set; }

        public ColumnType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        public DataGridLength Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public Binding Binding
        {
            get { return _binding; }
            set
            {
                _binding = value;
                OnPropertyChanged("Binding");
            }
        }

        public Binding ClipboardContentBinding
        {
            get { return _clipboardContentBinding; }
            set
            {
                _clipboardContentBinding = value;
                OnPropertyChanged("ClipboardContentBinding");
            }
        }

        /// <summary>
        /// With a HeaderBinding, the header text is read by reflection from the binding's Source
        /// along its path, and Header is ignored. The cast throws InvalidCastException if that
        /// value is not a string.
        /// </summary>
        public string GetActualHeader()
        {
            if (HeaderBinding != null)
            {
                return (string)OldReflectionHelper.GetSubPropertyValue(HeaderBinding.Source, HeaderBinding.Path.Path);
            }
            else
            {
                return Header;
            }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public Binding HeaderBinding
        {
            get { return _headerBinding; }
            set
            {
                _headerBinding = value;
                OnPropertyChanged("HeaderBinding");
            }
        }

        public Binding WidthBinding
        {
            get { return _widthBinding; }
            set
            {
                _widthBinding = value;
                OnPropertyChanged("WidthBinding");
            }
        }

        public Style ElementStyle
        {
            get { return _elementStyle; }
            set
            {
                _elementStyle = value;
                OnPropertyChanged("ElementStyle");
            }
        }

        public Style CellStyle
        {
            get { return _cellStyle; }
            set
            {
                _cellStyle = value;
                OnPropertyChanged("CellStyle");
            }
        }

        public double MinWidth
        {
            get { return _minWidth; }
            set
            {
                _minWidth = value;
                OnPropertyChanged("MinWidth");
            }
        }

        public bool CanUserReorder
        {
            get { return _canUserReorder; }
            set
            {
                _canUserReorder = value;
                OnPropertyChanged("CanUserReorder");
            }
        }
        public bool CanUserSort
        {
            get { return _canUserSort; }
            set
            {
                _canUserSort = value;
                OnPropertyChanged("CanUserSort");
            }
        }

        public bool CanUserResize
        {
            get { return _canUserResize; }
            set
            {
                _canUserResize = value;
                OnPropertyChanged("CanUserResize");
            }
        }

        public string HeaderStringFormat
        {
            get { return _headerStringFormat; }
            set
            {
                _headerStringFormat = value;
                OnPropertyChanged("HeaderStringFormat");
            }
        }

        public string Uid
        {
            get { return _uid; }
            set
            {
                _uid = value;
                OnPropertyChanged("Uid");
            }
        }

        /// <summary>
        /// Compares by reference against each weak target; a collected column has a null Target, so
        /// it never matches a live column.
        /// </summary>
        public bool IsGeneratorFor(DataGridColumn column)
        {
            return _generatedColumns.Any(o => o.Target == column);
        }

        /// <summary>
        /// Builds a new column each call, so one view model can serve several grids; each result is
        /// also recorded for IsGeneratorFor and GetLastGeneratedColumn.
        /// </summary>
        public DataGridColumn GenerateColumn(DataGrid dataGrid)
        {
            // Every listed case assigns column and the default throws, so the shared code after
            // the switch never sees null here.
            DataGridColumn column = null;
            switch (Type)
            {
                case ColumnType.Text:
                    {
                        var tmp = new DataGridTextColumn();
                        column = tmp;
                        // Binding is the cell's display binding for text columns; ElementStyle is
                        // applied only when set, so the column's default style is kept otherwise.
                        tmp.Binding = Binding;
                        if (ElementStyle != null)
                        {
                            tmp.ElementStyle = ElementStyle;
                        }
                    }
                    break;
                case ColumnType.Combo:
                    {
                        var tmp = new DataGridComboBoxColumn();
                        column = tmp;
                        // For combo columns Binding drives the selected item, so the bound
                        // property holds the item object itself rather than a value picked by
                        // path.
                        tmp.SelectedItemBinding = Binding;
                        if (ElementStyle != null)
                        {
                            tmp.ElementStyle = ElementStyle;
                        }
                        // A binding on ItemsSource lets the list follow its source; the fixed
                        // ItemsSource is used only when there is no binding.
                        if (ItemsSourceBinding != null)
                        {
                            BindingOperations.SetBinding(tmp, DataGridComboBoxColumn.ItemsSourceProperty, ItemsSourceBinding);
                        }
                        else
                        {
                            tmp.ItemsSource = ItemsSource;
                        }

                        if (ComboDisplayMemberPath != null)
                        {
                            tmp.DisplayMemberPath = ComboDisplayMemberPath;
                        }
                    }
                    break;
                case ColumnType.Template:
                    {
                        var tmp = new DataGridTemplateColumn();
                        column = tmp;
                        // Binding and ElementStyle are not used for template columns. If the key
                        // is null or no matching DataTemplate is found, the column is returned
                        // without a CellTemplate and no error is raised.
                        if (CellTemplateKey != null)
                        {
                            // TryFindResource walks the grid's resource chain and returns null
                            // when nothing is found; "as" also turns a non-template resource into
                            // null, which triggers the window lookup.
                            var resource = dataGrid.TryFindResource(CellTemplateKey) as DataTemplate;
                            if (resource == null)
                            {
                                var win = Window.GetWindow(dataGrid);
                                if (win != null)
                                {
                                    resource = win.TryFindResource(CellTemplateKey) as DataTemplate;
                                }
                            }

                            if (resource != null)
                            {
                                tmp.CellTemplate = resource;
                            }
                        }
                    }
                    break;
                default:
                    // Reached only by values outside the enum, such as (ColumnType)3 cast from an
                    // int.
                    throw new InvalidOperationException("Unknown column type: ".FormatEx(Type));
            }

            // A header binding keeps the header live, while the plain Header string is a one-time
            // copy.
            if (HeaderBinding != null)
            {
                BindingOperations.SetBinding(column, DataGridColumn.HeaderProperty, HeaderBinding);
            }
            else
            {
                column.Header = Header;
            }

            if (ClipboardContentBinding != null)
            {
                column.ClipboardContentBinding = ClipboardContentBinding;
            }

            // These values are copied even when they are at their defaults, so, for example, an
            // untouched CanUserResize (false) turns resizing off on every generated column.
            column.IsReadOnly = IsReadOnly;
            column.HeaderStringFormat = HeaderStringFormat;
            column.CanUserResize = CanUserResize;
            column.CanUserReorder = CanUserReorder;
            column.CanUserSort = CanUserSort;
            column.MinWidth = MinWidth;
            DataGridEx.SetIsColumnHidable(column, IsColumnHidable);
            if (CellStyle != null)
            {
                column.CellStyle = CellStyle;
            }
            // Null and empty both leave the filter field unset on the column.
            if (!string.IsNullOrEmpty(FilterField))
            {
                column.SetValue(FilteringDataGrid.FilterFieldProperty, FilterField);
            }
            if (FilterType.HasValue)
            {
                column.SetValue(FilteringDataGrid.FilterTypeProperty, FilterType);
            }
            if (!string.IsNullOrEmpty(Uid))
            {
                column.SetValue(Generic.UidProperty, Uid);
            }

            // should be done last to make sure column doesn't blow up
            if (WidthBinding != null)
            {
                BindingOperations.SetBinding(column, DataGridColumn.WidthProperty, WidthBinding);
            }
            else
            {
                // Used only without a WidthBinding; Auto is the default here.
                column.Width = Width;
            }

            // Recorded only after the column is fully configured; each call adds one more entry.
            _generatedColumns.Add(new WeakReference(column));

            return column;
        }

        /// <summary>
        /// Returns the most recently generated column that has not been collected, or null when
        /// none was generated or all are gone.
        /// </summary>
        public DataGridColumn GetLastGeneratedColumn()
        {
            if (!_generatedColumns.Any())
            {
                // signal no column available
                return null;
            }

            // Skips collected entries, so it can fall back to an earlier column when the latest
            // one is gone. Target can still turn null after the IsAlive check, and "as" then
            // yields null.
            var last = _generatedColumns.LastOrDefault(o => o.IsAlive);
            if (last != null)
            {
                return last.Target as DataGridColumn;
            }

            return null;
        }
    }
}
