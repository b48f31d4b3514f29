/*
 * Attached properties that set rendering options and copy input and command bindings onto elements
 * from markup. UseLayoutRounding switches on pixel snapping, layout rounding, display text
 * formatting and ClearType together. InputBindings and CommandBindings let a whole collection be
 * assigned at once and copy its items into the element's own collection.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;

namespace Common.UI
{
    public static class FrameworkHelper
    {
        /// <summary>
        /// Version of the assembly that defines Window, read once when the class is first used.
        /// </summary>
        public static readonly Version PresentationFrameworkVersion = Assembly.GetAssembly(typeof(Window)).GetName().Version;

        #region Property LayoutRounding
        public static readonly DependencyProperty UseLayoutRoundingProperty = DependencyProperty.RegisterAttached("UseLayoutRounding",
            typeof(bool), typeof(FrameworkHelper), new UIPropertyMetadata(false, OnUseLayoutRoundingChanged));

        public static bool GetUseLayoutRounding(DependencyObject obj)
        {
            return (bool)obj.GetValue(UseLayoutRoundingProperty);
        }
        public static void SetUseLayoutRounding(DependencyObject obj, bool value)
        {
            obj.SetValue(UseLayoutRoundingProperty, value);
        }

        /// <summary>
        /// The new value is not read: any change, including a change back to false, sets all four
        /// options to the values below.
        /// </summary>
        private static void OnUseLayoutRoundingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
            d.SetValue(FrameworkElement.UseLayoutRoundingProperty, true);
            TextOptions.SetTextFormattingMode(d, TextFormattingMode.Display);
            RenderOptions.SetClearTypeHint(d, ClearTypeHint.Enabled);
        }
        #endregion
        #region InputBindings
        /// <summary>
        /// The default collection is created once in the metadata, so every element without its own
        /// value reports that same instance from GetInputBindings.
        /// </summary>
        public static readonly DependencyProperty InputBindingsProperty = DependencyProperty.RegisterAttached("InputBindings",
        typeof(InputBindingCollection), typeof(FrameworkHelper), new FrameworkPropertyMetadata(new InputBindingCollection(), OnInputBindingsChanged));
        public static InputBindingCollection GetInputBindings(UIElement element)
        {
            return (InputBindingCollection)element.GetValue(InputBindingsProperty);
        }
        public static void SetInputBindings(UIElement element, InputBindingCollection inputBindings)
        {
            element.SetValue(InputBindingsProperty, inputBindings);
        }
        private static void OnInputBindingsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement uie = sender as UIElement;
            if (uie == null)
                return;

            // The element's existing bindings are cleared and replaced by the items of the new
            // collection. Because the handler runs only when the property value is replaced, items
            // added to the attached collection later are not copied.
            uie.InputBindings.Clear();
            uie.InputBindings.AddRange((InputBindingCollection)e.NewValue);
        }
        #endregion

        #region CommandBindings
        public static readonly DependencyProperty CommandBindingsProperty =
            DependencyProperty.RegisterAttached("CommandBindings", 
                    typeof(CommandBindingCollection),
                    typeof(FrameworkHelper), 
                    new FrameworkPropertyMetadata(new CommandBindingCollection(), OnCommandBindingsChanged));
        public static CommandBindingCollection GetCommandBindings(UIElement element)
        {
            return (CommandBindingCollection)element.GetValue(CommandBindingsProperty);
        }
        public static void SetCommandBindings(UIElement element, CommandBindingCollection commandBindings)
        {
            element.SetValue(CommandBindingsProperty, commandBindings);
        }
        private static void OnCommandBindingsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement uie = sender as UIElement;

            if (uie == null)
                return;

            // Same replace-on-assignment rule as InputBindings: existing command bindings are
            // removed before the new collection's items are added.
            uie.CommandBindings.Clear();
            uie.CommandBindings.AddRange((CommandBindingCollection)e.NewValue);
        }
        #endregion
    }
}
