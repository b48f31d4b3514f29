/*
 * Applies a sort to an ItemsControl's collection view from a DefaultSorting string of the form
 * "PropertyName" or "PropertyName DESC". The change handler replaces every existing sort
 * description with the single parsed one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Common.UI
{
    public class FPData
    {
        #region DefaultSorting

        public static readonly DependencyProperty 
            DefaultSortingProperty = DependencyProperty.RegisterAttached("DefaultSorting", typeof(string), typeof(FPData),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDefaultSortingChanged));
        public static string GetDefaultSorting(DependencyObject obj)
        {
            return (string)obj.GetValue(DefaultSortingProperty);
        }

        public static void SetDefaultSorting(DependencyObject obj, string value)
        {
            obj.SetValue(DefaultSortingProperty, value);
        }

        private static void OnDefaultSortingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl))
            {
                throw new InvalidOperationException("Default sorting property can be only applied to ItemsControls");
            }

            // Sorting happens only when ItemsSource is already an ICollectionView at the moment
            // the value changes; otherwise the value is stored, nothing is sorted, and this code
            // does not reapply it later.
            ICollectionView collectionView = (d as ItemsControl).ItemsSource as ICollectionView;
            if (collectionView == null)
                return;

            string value = e.NewValue as string;

            if (value == null) return;

            string[] sortParams = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            SortDescription sortDesc = new SortDescription();
            if (sortParams.Length >= 1)
                sortDesc.PropertyName = sortParams[0];
            // Only an exact, case-sensitive "DESC" sorts descending, so "Name desc" and "Name ASC"
            // both sort ascending, and any third token is ignored.
            if (sortParams.Length >= 2)
                sortDesc.Direction = sortParams[1] == "DESC" ? ListSortDirection.Descending : ListSortDirection.Ascending;
            collectionView.SortDescriptions.Clear();
            collectionView.SortDescriptions.Add(sortDesc);
        }
        #endregion
    }
}
