using System;
using System.Globalization;
using System.Windows.Data;

namespace Common.UI.Converters
{
    /// <summary>
    /// Converts a bool to one of two texts given as the parameter, a ValueTuple&lt;string, string&gt;
    /// (true text, false text). Without a parameter the bool's own text is used.
    /// </summary>
    public class BooleanToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool flag))
                return null;
            if (parameter is ValueTuple<string, string> texts)
                return flag ? texts.Item1 : texts.Item2;
            return flag.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text && parameter is ValueTuple<string, string> texts)
            {
                if (text == texts.Item1)
                    return true;
                if (text == texts.Item2)
                    return false;
            }
            return bool.TryParse(value as string, out bool result) ? (object)result : Binding.DoNothing;
        }
    }
}
