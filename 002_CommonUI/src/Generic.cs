/*
 * Declares a Uid attached property that stores a string, null by default, on any dependency
 * object; no change callback is registered, so setting it has no side effect here.
 */
using System.Windows;

namespace Common.UI
{
    public static class Generic
    {
        #region UidProperty

        public static readonly DependencyProperty UidProperty
            = DependencyProperty.RegisterAttached("Uid", typeof(string), typeof(Generic),
              new UIPropertyMetadata(null));

        public static string GetUid(DependencyObject obj)
        {
            return (string)obj.GetValue(UidProperty);
        }

        public static void SetUid(DependencyObject obj, string value)
        {
            obj.SetValue(UidProperty, value);
        }

        #endregion
    }
}
