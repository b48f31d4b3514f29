/*
 * Defines an attached Margin for panels that, once the panel has loaded, copies the value onto
 * each FrameworkElement child as its own Margin. Setting it only subscribes to Loaded, and the
 * copy runs in the Loaded handler, which reads the panel's current attached value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.UI.Helpers
{
    public class MarginSetter
    {
        public static readonly DependencyProperty MarginProperty = DependencyProperty.RegisterAttached("Margin",
                                                                                                        typeof(Thickness),
                                                                                                        typeof(MarginSetter),
                                                                                                        new UIPropertyMetadata(new Thickness(0), MarginChangedCallback));

        public static Thickness GetMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(MarginProperty);
        }

        public static void SetMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(MarginProperty, value);
        }

        /// <summary>
        /// Runs only when the value actually changes, so setting it to the default Thickness(0)
        /// does nothing; objects that are not panels are ignored. Each change adds one more Loaded
        /// subscription.
        /// </summary>
        public static void MarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            var o = sender as Panel;
            if (o == null)
            {
                return;
            }

            o.Loaded += panel_Loaded;
        }

        /// <summary>
        /// Children added after Loaded, or a margin changed after the panel has loaded, are not
        /// applied until Loaded fires again.
        /// </summary>
        private static void panel_Loaded(object sender, RoutedEventArgs e)
        {
            var context = sender as Panel;
            foreach (var item in context.Children)
            {
                var obj = item as FrameworkElement;
                if (obj != null)
                {
                    obj.Margin = GetMargin(context);
                }
            }
        }
    }
}
