/*
 * Lets a PasswordBox's Password be bound through the BoundPassword attached property, since
 * Password itself is not a dependency property. Setting BindPassword to true subscribes
 * HandlePasswordChanged, which copies what the user types into BoundPassword. A change to
 * BoundPassword from its source is written back into the box by OnBoundPasswordChanged. The
 * private UpdatingPassword flag marks the first direction so that the second does not write the
 * same text back into the box. BoundPassword changes made while BindPassword is false are not
 * copied into the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.UI
{
    public static class AttachedPasswordBox
    {
        public static readonly DependencyProperty BoundPassword =
                    DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(AttachedPasswordBox),
                    new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword",
            typeof(bool), typeof(AttachedPasswordBox), new PropertyMetadata(false, OnBindPasswordChanged));

        private static readonly DependencyProperty UpdatingPassword = DependencyProperty.RegisterAttached("UpdatingPassword",
            typeof(bool), typeof(AttachedPasswordBox), new PropertyMetadata(false));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;

            if (box == null || !GetBindPassword(d))
            {
                return;
            }

            // Detaching first means that setting Password below, which raises PasswordChanged,
            // does not run HandlePasswordChanged and push the value straight back into
            // BoundPassword; the handler is reattached afterwards.
            box.PasswordChanged -= HandlePasswordChanged;

            string newPassword = (string)e.NewValue;

            // True only while HandlePasswordChanged is copying the box's own text outward, so the
            // box already holds newPassword and is left as it is.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;

            // The flag is set around the write so that OnBoundPasswordChanged, which runs
            // synchronously inside SetBoundPassword, skips writing back to the box.
            SetUpdatingPassword(box, true);
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
