/*
 * Makes an element swallow mouse wheel input over itself and its descendants, then pass it on as a
 * MouseWheel event raised from the element itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Common.UI
{
    public sealed class IgnoreMouseWheel
    {
        #region IgnoreMouseWheel

        public static readonly DependencyProperty IgnoreMouseWheelProperty =
            DependencyProperty.RegisterAttached("IgnoreMouseWheel", typeof(bool), typeof(UIElement),
                new UIPropertyMetadata(false, OnIgnoreMouseWheelChanged));

        public static bool GetIgnoreMouseWheel(DependencyObject obj)
        {
            return (bool)obj.GetValue(IgnoreMouseWheelProperty);
        }

        public static void SetIgnoreMouseWheel(DependencyObject obj, bool value)
        {
            obj.SetValue(IgnoreMouseWheelProperty, value);
        }

        private static void OnIgnoreMouseWheelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement uie = d as UIElement;

            if (uie == null)
                return;

            // Change callbacks run only on a real change, so setting true twice does not add the
            // handler twice.
            if ((bool)e.NewValue)
            {
                uie.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
            }
            else
            {
                uie.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            }
        }

        private static void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handling the tunnelling preview stops descendants, such as an inner scroll viewer,
            // from receiving the wheel. The copied event then starts bubbling at this element and
            // goes on to its ancestors.
            e.Handled = true;
            MouseWheelEventArgs mew = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            mew.RoutedEvent = UIElement.MouseWheelEvent;
            (sender as UIElement).RaiseEvent(mew);

        }
        #endregion
    }
}
