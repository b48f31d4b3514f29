/*
 * Creates progress windows on the UI dispatcher and shows them modally. The factory overloads
 * build a WindowProgress on the dispatcher thread and, where they can, make the active window its
 * owner. Show then calls ShowDialog through the dispatcher, which blocks until the window closes.
 */
using ZALRIRO.Common.Utils;
using System;
using System.Linq;
using Common.UI.Helpers;
using System.Windows;
using System.Windows.Input;

namespace Common.UI.ServiceLocator.Impl
{
    public class Progress : IProgress
    {
        public IProgressContext CreateNewProgress()
        {
            WindowProgress window = (WindowProgress)Application.Current.Dispatcher.Invoke(new System.Func<object>(() =>
            {
                return new WindowProgress();
            }));

            // Owner is set only when the caller is on the window's thread, because WPF rejects
            // cross-thread access. Called from a background thread, the window stays unowned.
            if (window.CheckAccess())
            {
                Window parent = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
                window.Owner = parent;
            }

            return window;
        }

        public IProgressContext CreateNewProgress(string title, bool isCancelButtonVisible = false)
        {
            // Here the owner is assigned inside the dispatcher call, so it is set whichever thread
            // calls this overload.
            return (WindowProgress)Application.Current.Dispatcher.Invoke(new System.Func<object>(() =>
            {
                WindowProgress window = new WindowProgress(title: title, isCancelButtonVisible: isCancelButtonVisible);
                Window parent = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
                window.Owner = parent;
                return window;
            }));
        }

        public IProgressContext CreateNewProgress(string title, string caption, bool isCancelButtonVisible = false, TimeSpan? forceCancelTime = default)
        {
            WindowProgress cancelControl = (WindowProgress)Application.Current.Dispatcher.Invoke(new Func<object>(() =>
            {
                return new WindowProgress(title: title, caption: caption, isCancelButtonVisible: isCancelButtonVisible, forceCancelTime: forceCancelTime);
            }));

            if (cancelControl.CheckAccess())
            {
                Window parent = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
                cancelControl.Owner = parent;
            }

            return cancelControl;
        }

        public void Show(IProgressContext progressContext)
        {
            // progressContext must be a WindowProgress or the cast throws. ShowDialog blocks the
            // caller until the window closes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (progressContext.IsCancelButtonVisible)
                {
                    ((WindowProgress)progressContext).ShowDialog();
                }
                else
                {
                    // Without a cancel button, the wait cursor stays for as long as the dialog is
                    // open.
                    using (new OverrideCursor(Cursors.Wait))
                    {
                        ((WindowProgress)progressContext).ShowDialog();
                    }
                }
            });
        }
    }
}
