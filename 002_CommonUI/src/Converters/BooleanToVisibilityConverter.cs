/*
 * Maps a bool to a WPF Visibility and back. Only a boxed true shows the element; false, null or
 * any non-bool value collapses it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Common.UI.Converters
{
    /// <summary>
    /// True gives Visible, false or null gives Collapsed.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both convert back to false, so the round trip is exact only for
            // Visible and Collapsed.
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
