using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Common.Utils;

namespace Common.UI
{
    /// <summary>
    /// A filter of a <see cref="FilteringDataGrid"/>: while enabled, only items whose bool property
    /// <see cref="PropertyName"/> (a dotted path) is true pass.
    /// </summary>
    public class BooleanFilter : DependencyObject
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(BooleanFilter), new PropertyMetadata(false, OnIsEnabledChanged));

        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(nameof(PropertyName), typeof(string), typeof(BooleanFilter), new PropertyMetadata(null));

        internal event EventHandler IsEnabledChanged;

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public string PropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        /// <summary>
        /// The grid this filter belongs to; set by the grid.
        /// </summary>
        public FilteringDataGrid OwnerGrid { get; set; }

        public bool PassesFilter(object item)
        {
            return OldReflectionHelper.GetSubPropertyValue(item, PropertyName) is bool value && value;
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var filter = (BooleanFilter)d;
            filter.IsEnabledChanged?.Invoke(filter, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The boolean filters of a <see cref="FilteringDataGrid"/>. <see cref="Changed"/> is raised when filters are
    /// added or removed and when one is switched on or off.
    /// </summary>
    public class BooleanFilterCollection : ObservableCollection<BooleanFilter>
    {
        public event EventHandler Changed;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (BooleanFilter filter in e.OldItems)
                    filter.IsEnabledChanged -= Filter_IsEnabledChanged;
            }
            if (e.NewItems != null)
            {
                foreach (BooleanFilter filter in e.NewItems)
                    filter.IsEnabledChanged += Filter_IsEnabledChanged;
            }
            base.OnCollectionChanged(e);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            foreach (var filter in this)
                filter.IsEnabledChanged -= Filter_IsEnabledChanged;
            base.ClearItems();
        }

        private void Filter_IsEnabledChanged(object sender, EventArgs e)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
