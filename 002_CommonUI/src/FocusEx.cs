/*
 * Attached focus behaviours for WPF elements. SelectAllOnFocus selects a TextBox's whole text
 * whenever it gets focus, FocusOnVisible moves logical and keyboard focus to an element when it is
 * loaded or becomes visible, and IsFocused focuses an element when set to true. The two
 * event-based behaviours keep static lists of weak references to the elements they have already
 * hooked, so turning a property on again for the same element does not add a second handler.
 * IsFocused needs no list because it acts only inside its change callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;

namespace Common.UI
{
    public class FocusEx
    {
        /// <summary>
        /// Elements whose GotFocus is already hooked by SelectAllOnFocus, held as weak references
        /// so the list itself does not keep a TextBox alive.
        /// </summary>
        private static List<WeakReference> s_SelectOnFocusElements = new List<WeakReference>();

        #region SelectAllOnFocus property

        public static readonly DependencyProperty SelectAllOnFocusProperty =
            DependencyProperty.RegisterAttached("SelectAllOnFocus",
                                                typeof(bool),
                                                typeof(FocusEx),
                                                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                                                                              OnSelectAllOnFocusChanged));

        public static bool GetSelectAllOnFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(SelectAllOnFocusProperty);
        }

        public static void SetSelectAllOnFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(SelectAllOnFocusProperty, value);
        }

        private static void OnSelectAllOnFocusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast means the property may only be attached to a TextBox; any other
            // element throws InvalidCastException.
            TextBox textBox = (TextBox)obj;
            if ((bool)e.NewValue && s_SelectOnFocusElements.SingleOrDefault(o => o.Target == textBox) == null)
            {
                textBox.GotFocus += TextBox_GotFocus;
                s_SelectOnFocusElements.Add(new WeakReference(textBox));
                // GotFocus will not fire for a box that already has focus, so its text is selected
                // right away.
                if (textBox.IsFocused)
                {
                    textBox.SelectAll();
                }
            }
        }

        private static void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.SelectAll();
        }

        #endregion

        #region FocusOnVisible property

        public static readonly DependencyProperty FocusOnVisibleProperty =
            DependencyProperty.RegisterAttached("FocusOnVisible",
                                                typeof(bool),
                                                typeof(FocusEx),
                                                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                                                                              OnFocusOnVisibleChanged));

        public static bool GetFocusOnVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusOnVisibleProperty);
        }

        public static void SetFocusOnVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusOnVisibleProperty, value);
        }

        /// <summary>
        /// Elements already hooked by FocusOnVisible, kept as weak references and checked before
        /// subscribing to IsVisibleChanged.
        /// </summary>
        private static List<WeakReference> s_BoundElements = new List<WeakReference>();

        #endregion
        #region IsFocused property

        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusEx),
                                                new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        #endregion

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement uie = (UIElement)d;

            // Only a change to true acts, and change callbacks run only when the value actually
            // changes, so a binding must set false before a second true will focus the element
            // again.
            if ((bool)e.NewValue)
            {
                uie.Focus();
            }
        }

        public static void OnFocusOnVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement el = (FrameworkElement)d;
            if ((bool)e.NewValue && s_BoundElements.SingleOrDefault(o => o.Target == el) == null)
            {
                el.IsVisibleChanged += Element_IsVisibleChanged;
                s_BoundElements.Add(new WeakReference(el));
                // An element that is not loaded yet gets a one-shot Loaded handler instead, which
                // detaches itself after its first run.
                if (el.IsLoaded)
                {
                    if (el.Visibility == Visibility.Visible)
                    {
                        el.Focus();
                        Keyboard.Focus(el);
                    }
                }
                else
                {
                    el.Loaded += FocusOnVisible_ElementLoaded;
                }

                if (el.Visibility == Visibility.Visible && el.IsLoaded)
                {
                    el.Focus();
                    Keyboard.Focus(el);
                }
            }
        }

        private static void FocusOnVisible_ElementLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;
            if (fe.Visibility == Visibility.Visible)
            {
                fe.Focus();
                Keyboard.Focus(fe);
            }
            fe.Loaded -= FocusOnVisible_ElementLoaded;
        }

        private static void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is moved only when the element turns visible; exceptions from Focus or
            // Keyboard.Focus are swallowed so a failed focus attempt does not escape the event.
            if ((bool)e.NewValue)
            {
                try
                {
                    ((FrameworkElement)sender).Focus();
                    if (sender is IInputElement)
                        Keyboard.Focus((IInputElement)sender);
                }
                catch { }
            }
        }
    }
}
