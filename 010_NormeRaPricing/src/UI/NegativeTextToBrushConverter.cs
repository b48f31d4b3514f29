/*
 * Chooses a background brush from a cell's text: text that parses as a negative number gets
 * NegativeValueBrush, and any other text gets transparent. Non-string values leave the binding
 * target unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using ZALRIRO.Common.Utils.Extensions;

namespace NormeRa.Pricing.UI {
  internal class NegativeTextToBrushConverter : IValueConverter {
    private readonly Brush _defaultBrush;

    public NegativeTextToBrushConverter() {
      _defaultBrush = Brushes.Transparent;
      // The default negative brush is opaque light red and can be replaced through the property.
      NegativeValueBrush = new SolidColorBrush(Color.FromArgb(255, 255, 204, 204));
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      string content = value as string;
      return content == null ? Binding.DoNothing : GetNegativeOrDefaultBrush(content, _defaultBrush);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return Binding.DoNothing;
    }

    public Brush NegativeValueBrush { get; set; }

    private Brush GetNegativeOrDefaultBrush(string value, Brush defaultBrush) {
      double decValue;
      // The text is filtered through RemoveAllButNumbersAndDash and parsed in the current culture,
      // so zero, positive or unparseable text falls through to the default.
      if(double.TryParse(value.RemoveAllButNumbersAndDash(), NumberStyles.Any, CultureInfo.CurrentCulture, out decValue)
         && decValue < 0)
        return NegativeValueBrush;

      return defaultBrush;
    }
  }
}
