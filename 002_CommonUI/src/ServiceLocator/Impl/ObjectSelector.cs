/*
 * Turns a list of property paths into grid columns and shows the items in a modal selection
 * dialog, returning what the user picked. The generic overloads call the Type-based overload. That
 * overload builds one star-width, one-time-bound column per path and passes them to the last
 * overload. The last overload wraps everything in an ObjectSelectorViewModel, blocks on the dialog
 * service and then reads the selection back from the view model.
 */
using Common.UI.Converters;
using Common.UI.ViewModels;
using ZALRIRO.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using static Common.UI.FilteringDataGrid;
using Common.UI.Helpers;

namespace Common.UI.ServiceLocator.Impl
{
    public class ObjectSelector : IObjectSelector
    {
        #region IObjectSelector
        /// <summary>
        /// Shows a control of multiple objects the user can choose from.
        /// </summary>
        public List<TItem> Show<TItem>(IEnumerable<TItem> collection, string[] columns, string[] columnNames = null, bool readOnly = false, bool allowMultipleSelection = false, string header = null, string message = null, FilterType[] checkboxFilters = null)
        {
            return Show<TItem, TItem>(collection, columns, columnNames, readOnly, allowMultipleSelection, header, message, checkboxFilters);
        }

        public List<TReturn> Show<TReturn, TItem>(IEnumerable<TItem> collection, string[] columns, string[] columnNames = null, bool readOnly = false, bool allowMultipleSelection = false, string header = null, string message = null, FilterType[] checkboxFilters = null) where TItem : TReturn
        {
            // The property lookup uses the declared element type typeof(TItem), not each item's
            // runtime type. canUserResize is not passed, so it stays false.
            List<object> objects = Show(typeof(TItem), collection, columns, columnNames, readOnly, allowMultipleSelection, header, message, checkboxFilters);

            if (objects == null)
                return null;

            // The constraint makes every TItem a TReturn, so this cast succeeds for items taken
            // from the collection.
            return objects.Cast<TReturn>().ToList();
        }

        public List<object> Show(Type type, IEnumerable collection, string[] columns, string[] columnNames = null, bool readOnly = false, bool allowMultipleSelection = false, string header = null, string message = null, FilterType[] checkboxFilters = null, bool canUserResize = false)
        {
            List<DataGridColumnViewModel> gridCols = new List<DataGridColumnViewModel>();
            // columns must not be null. columnNames and checkboxFilters may be null or shorter
            // than columns, and a missing entry falls back for that index only.
            for (int i = 0; i < columns.Length; i++)
            {
                // Example: columns {"Name","Age"} with columnNames {"Full name"} gives the headers
                // "Full name" and "Age".
                string name = (columnNames != null && columnNames.Length > i) ? columnNames[i] : columns[i];

                Binding binding = new Binding(columns[i])
                {
                    Mode = BindingMode.OneTime
                };

                // Any exception thrown during the lookup leaves the binding without a converter,
                // and the column is still added.
                try
                {
                    if (type != null)
                    {
                        PropertyInfo property = type.GetProperty(columns[i]);
                        if (property != null)
                        {
                            // Collection-typed properties, except string (which is also
                            // IEnumerable), get a converter so the cell shows text. A dotted path
                            // is not found by GetProperty and gets no converter.
                            if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType)
                                && property.PropertyType != typeof(string))
                            {
                                binding.Converter = new EnumerableToStringConverter();
                            }
                        }
                    }
                }
                catch { }

                FilterType? checkbox = null;
                if (checkboxFilters != null && checkboxFilters.Length > i)
                    checkbox = checkboxFilters[i];

                // A star width of 1 gives every column an equal share of the grid. FilterField
                // reuses the binding path.
                gridCols.Add(new DataGridColumnViewModel()
                {
                    Binding = binding,
                    Header = name,
                    FilterField = columns[i],
                    FilterType = checkbox,
                    Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star)
                });
            }

            return Show(type, collection, gridCols, readOnly, allowMultipleSelection, header, message, canUserResize);
        }

        public List<object> Show(Type type, IEnumerable collection, IEnumerable<DataGridColumnViewModel> columns, bool readOnly = false, bool allowMultipleSelection = false, string header = null, string message = null, bool canUserResize = false)
        {
            // Prepare ViewModel.
            ObjectSelectorViewModel vm = new ObjectSelectorViewModel(type, collection, columns, readOnly, allowMultipleSelection, header, message, canUserResize);

            // Open new modal window to show the message.
            Services.Get<IDialog>().ShowDialog(vm, 500, 400);

            // Show the message window, return its result.
            return vm.SelectedItems;
        }
        #endregion
    }
}
