/*
 * Turns an integer binding value into a left-only margin, so 40 gives Thickness(40, 0, 0, 0).
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.Pricing.ViewModels;

namespace NormeRa.Pricing.UI {
  public class LeftPaddingConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // A non-int value makes the cast throw, and DoNothing leaves the target unchanged.
      try {
        return new Thickness((int)value, 0, 0, 0);
      } catch {
        return Binding.DoNothing;
      }
    }

    public object ConvertBack(object value , Type targetType, object parameter, CultureInfo culture) {
      return Binding.DoNothing;
    }
  }
}
