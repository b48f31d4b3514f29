/*
 * Attached properties that switch common input controls to read-only. IsReadOnly inherits down the
 * element tree, so setting it on a container reaches every descendant, and its change callback
 * runs for each element whose value changes. The callback applies the value at once if the element
 * is loaded and otherwise waits for its Loaded event. IgnoreReadOnly lets a single element opt
 * out.
 */
using System.Windows;
using System.Windows.Controls;

namespace NormeRa.Helpers
{
    public class ReadOnlyPanel
    {
        #region IgnoreReadOnly

        /// <summary>
        /// Not registered as inherited, so it exempts only the element it is set on, not its
        /// children.
        /// </summary>
        public static readonly DependencyProperty IgnoreReadOnlyProperty =
            DependencyProperty.RegisterAttached("IgnoreReadOnly", typeof(bool), typeof(ReadOnlyPanel), new UIPropertyMetadata(false));

        public static bool GetIgnoreReadOnly(DependencyObject obj)
        {
            return (bool)obj.GetValue(IgnoreReadOnlyProperty);
        }
        public static void SetIgnoreReadOnly(DependencyObject obj, bool value)
        {
            obj.SetValue(IgnoreReadOnlyProperty, value);
        }

        #endregion //IgnoreReadOnly

        #region IsReadOnly

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.RegisterAttached("IsReadOnly", typeof(bool), typeof(ReadOnlyPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, ReadOnlyPropertyChanged));

        public static bool GetIsReadOnly(DependencyObject o)
        {
            return (bool)o.GetValue(IsReadOnlyProperty);
        }
        public static void SetIsReadOnly(DependencyObject o, bool value)
        {
            o.SetValue(IsReadOnlyProperty, value);
        }

        private static void ReadOnlyPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = o as FrameworkElement;
            if (frameworkElement == null)
            {
                return;
            }

            // Elements not yet loaded are handled from their Loaded event, which unsubscribes
            // itself after applying the value.
            if (!frameworkElement.IsLoaded)
            {
                frameworkElement.Loaded += FrameworkElementOnLoaded;
                return;
            }

            HandleReadOnly(frameworkElement);
        }

        /// <summary>
        /// Reads IsReadOnly at load time, so only the latest value set before loading takes effect.
        /// </summary>
        private static void FrameworkElementOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement == null)
            {
                return;
            }

            HandleReadOnly(frameworkElement);
            frameworkElement.Loaded -= FrameworkElementOnLoaded;
        }

        private static void HandleReadOnly(FrameworkElement frameworkElement)
        {
            // Checked before the type tests, so an opted-out element keeps its own state whatever
            // IsReadOnly is.
            if (GetIgnoreReadOnly(frameworkElement))
            {
                return;
            }

            // TextBox and DataGrid get IsReadOnly; Button, ComboBox, CheckBox and RadioButton are
            // disabled instead, e.g. IsReadOnly true gives IsEnabled false. Any other element type
            // is left unchanged.
            var textBox = frameworkElement as TextBox;
            var isReadOnly = GetIsReadOnly(frameworkElement);

            if (textBox != null)
            {
                textBox.IsReadOnly = isReadOnly;
                return;
            }

            var dataGridView = frameworkElement as DataGrid;
            if (dataGridView != null)
            {
                dataGridView.IsReadOnly = isReadOnly;
                return;
            }

            var button = frameworkElement as Button;
            if (button != null)
            {
                button.IsEnabled = !isReadOnly;
                return;
            }

            var comboBox = frameworkElement as ComboBox;
            if (comboBox != null)
            {
                comboBox.IsEnabled = !isReadOnly;
                return;
            }

            var checkBox = frameworkElement as CheckBox;
            if (checkBox != null)
            {
                checkBox.IsEnabled = !isReadOnly;
                return;
            }

            var radioButton = frameworkElement as RadioButton;
            if (radioButton != null)
            {
                radioButton.IsEnabled = !isReadOnly;
                return;
            }
        }

        #endregion //IsReadOnly        
    }
}
