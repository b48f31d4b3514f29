/*
 * Turns a bound value into display text. A collection becomes its items joined by a separator, and
 * any other value its culture-formatted text. The conversion works one way only.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Common.UI.Converters
{
    /// <summary>
    /// Shows a collection as its items joined with ", " (the parameter, when a string, replaces the separator).
    /// </summary>
    public class EnumerableToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // A string is itself an IEnumerable of chars, so it is caught here first; otherwise
            // "abc" would be shown as "a, b, c".
            if (value is string || !(value is IEnumerable enumerable))
                return System.Convert.ToString(value, culture);

            string separator = parameter as string ?? ", ";
            return string.Join(separator, enumerable.Cast<object>().Select(o => System.Convert.ToString(o, culture)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
