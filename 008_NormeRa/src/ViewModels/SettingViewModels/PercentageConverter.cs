/*
 * Formats a double as a two-decimal percentage string for display and parses edited text back into
 * a double, accepting a comma or a dot as the decimal mark.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            double? doubleValue = value as double?;
            if (doubleValue != null)
            {
                // For example, 12.5 with an en-US culture gives "12.50%"; the value is not
                // multiplied by 100.
                return doubleValue.Value.ToString("N2", culture) + "%";
            }
            
            if (value.GetType() == typeof(double))
            {
                return ((double)value).ToString("N2") + "%";
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Binding.DoNothing leaves the source property unchanged.
                return Binding.DoNothing;
            }

            // For example, "12,5%" becomes "12.5", which parses as 12.5 under the invariant
            // culture.
            string doubleString = ((string)value).Replace("%", "").Replace(',', '.');
            try
            {
                return System.Convert.ChangeType(doubleString, TypeCode.Double, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Unparseable text such as "abc" writes 0 to the source instead of throwing.
                return 0D;
            }
        }
    }
}
