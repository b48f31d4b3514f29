using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Common.UI.Helpers
{
    /// <summary>
    /// Visual tree walking, dependency property registration and focus helpers shared by the controls.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Returns the nearest ancestor of type <typeparamref name="T"/>, or null when there is none.
        /// Elements outside a visual tree (content elements) are followed through their logical parent.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = GetParentObject(child);
            while (parent != null)
            {
                if (parent is T found)
                    return found;
                parent = GetParentObject(parent);
            }
            return null;
        }

        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null)
                return null;

            // Content elements (Run, Hyperlink...) are not visuals, so they only have a logical parent.
            if (child is ContentElement contentElement)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                    return parent;
                return (contentElement as FrameworkContentElement)?.Parent;
            }

            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(child);
                if (parent != null)
                    return parent;
            }

            // Elements not (yet) in a visual tree, e.g. inside a popup, fall back to the logical tree.
            return (child as FrameworkElement)?.Parent;
        }

        /// <summary>
        /// Returns the first descendant of type <typeparamref name="T"/> (depth first), optionally the first one
        /// whose Name is <paramref name="childName"/>; null when there is none.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild
                    && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                {
                    return typedChild;
                }

                T found = FindChild<T>(child, childName);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Registers a dependency property for the calling class from a static field initializer or static
        /// constructor. The property is named after the field without its "Property" suffix, and its type is
        /// the type of the calling class's CLR property of that name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DependencyProperty RegisterDependencyProperty(PropertyMetadata metadata = null, [CallerMemberName] string fieldName = null)
        {
            if (string.IsNullOrEmpty(fieldName))
                throw new ArgumentNullException(nameof(fieldName));

            const string suffix = "Property";
            string name = fieldName.EndsWith(suffix, StringComparison.Ordinal)
                ? fieldName.Substring(0, fieldName.Length - suffix.Length)
                : fieldName;

            Type ownerType = new StackFrame(1, false).GetMethod().DeclaringType;
            var clrProperty = ownerType.GetProperty(name);
            if (clrProperty == null)
                throw new InvalidOperationException(string.Format("{0} has no property {1} for the dependency property field {2}.", ownerType.FullName, name, fieldName));

            return DependencyProperty.Register(name, clrProperty.PropertyType, ownerType, metadata);
        }

        /// <summary>
        /// Raises <paramref name="handler"/> for <paramref name="propertyName"/> on behalf of <paramref name="sender"/>.
        /// </summary>
        /// <param name="legacyMode">Set by view models of the older kind; the event is raised the same way in both modes.</param>
        public static void OnPropertyChanged(object sender, PropertyChangedEventHandler handler, string propertyName, bool legacyMode)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Moves keyboard focus from the focused element to the next one, so that a pending edit in the
        /// focused control (e.g. a TextBox binding updated on LostFocus) is committed.
        /// </summary>
        public static void MoveFocus()
        {
            if (Keyboard.FocusedElement is UIElement focused)
                focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }
}
