/*
 * Declares an attached boolean IsReadOnly property that any dependency object, such as a grid
 * cell, can carry, read and written through the static accessors.
 */
using System.Windows;

namespace NormeRa.Pricing.UI
{
  public static class DataGridCellPricingExtension
  {
    /// <summary>
    /// RegisterAttached lets XAML set it on elements of other types; unset elements report false.
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty =
      DependencyProperty.RegisterAttached("IsReadOnly",
                                          typeof(bool),
                                          typeof(DataGridCellPricingExtension),
                                          new UIPropertyMetadata(false));

    public static bool GetIsReadOnly(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsReadOnlyProperty);
    }

    public static void SetIsReadOnly(DependencyObject obj, bool value)
    {
      obj.SetValue(IsReadOnlyProperty, value);
    }
  }
}
