/*
 * Marks wheel input over the element as handled during the preview pass. It then raises a new
 * bubbling MouseWheel event from the element itself, so handlers on it and its ancestors get the
 * wheel instead of its descendants. The handler is hooked on attach and unhooked on detach.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Common.UI.Attached
{
    public sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) {RoutedEvent = UIElement.MouseWheelEvent};
            AssociatedObject.RaiseEvent(e2);
        }
    }
}
