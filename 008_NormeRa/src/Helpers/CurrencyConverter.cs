/*
 * Formats a bound double as a two-decimal number followed by the configured currency text, passes
 * any other value through unchanged, and does not convert back.
 */
using System;
using System.Windows.Data;
using ZALRIRO.Common.Utils;

// ReSharper disable once CheckNamespace
namespace NormeRa.Helpers
{
    public class CurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value is double)
            {
                var currency = Services.Get<IPublicSettings>().Currency;
                // Example: 1234.5 with an en-US culture and currency "EUR" gives "1,234.50 EUR".
                // The culture chooses the group and decimal separators, and the currency is read
                // again on every call.
                return string.Format(culture, "{0:N2} {1}", (double)value, currency);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //do not support validation backwards
            return Binding.DoNothing;
        }
    }
}
