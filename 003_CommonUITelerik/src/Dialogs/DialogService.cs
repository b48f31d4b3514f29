/*
 * Shows the application's Telerik RadWindow dialogs: confirm, error and notification boxes, open
 * and save file pickers, and windows that host view models. Most entry points run their UI work on
 * the WPF dispatcher, either with Dispatcher.Invoke or through ExecuteUI, so they can be called
 * from worker threads; ShowConfirmDialog does not, and it must run on the UI thread. Each dialog
 * picks its owner through GetActiveWindow. The confirm answer travels through the _dialogResult
 * field, which OnDialogClosedEvent writes and ShowConfirmDialog reads after RadWindow.Confirm
 * returns.
 */
using Common.UI;
using Common.UI.Helpers;
using Common.UITelerik.Interfaces;
using ZALRIRO.Common.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Tomers.WPF.Localization;
using Telerik.Windows.Controls;

namespace Common.UITelerik.Dialogs
{
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Two-valued answer of ShowConfirmDialog; any close that does not carry an explicit true
        /// DialogResult maps to No.
        /// </summary>
        public enum Result
        {
            Yes,
            No
        }

        /// <summary>
        /// Receives the detailed text in ShowCorrectErrorDialog; no other method writes to it.
        /// </summary>
        private ILogWriter _log;
        /// <summary>
        /// Holds the last answer stored by OnDialogClosedEvent and returned by ShowConfirmDialog;
        /// there is one field per instance, so overlapping confirm calls on the same service share
        /// it.
        /// </summary>
        private Result _dialogResult;

        public DialogService(ILogWriter log)
        {
            _log = log;
        }

        /// <summary>
        /// Null button captions fall back to localized texts, and rightButtonFocused applies the
        /// ConfirmFocusRight style. GetActiveWindow reads Application.Current.Windows without
        /// dispatching, so the caller has to be on the UI thread.
        /// </summary>
        public Result ShowConfirmDialog(string header, string content, string leftButtonContent = null, string rightButtonContent = null, bool rightButtonFocused = false)
        {
            if (leftButtonContent == null)
                leftButtonContent = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Text.Yes", "Text", "Kyllä");
            if (rightButtonContent == null)
                rightButtonContent = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Text.No", "Text", "Ei");
            
            // The left caption goes on the OK button and the right one on Cancel, so choosing the
            // left button yields a true DialogResult and therefore Result.Yes.
            DialogParameters dp = new DialogParameters()
            {
                DialogStartupLocation = WindowStartupLocation.CenterOwner,
                Header = header,
                Owner = GetActiveWindow(),
                OkButtonContent = leftButtonContent,
                CancelButtonContent = rightButtonContent
            };
            
            // A fixed width of 250 with wrapping keeps long messages from stretching the dialog
            // sideways.
            TextBlock tb = new TextBlock()
            {
                Width = 250,
                TextWrapping = TextWrapping.Wrap,
                Text = content
            };
            dp.Content = tb;
            
            if (rightButtonFocused)
            {
                // A missing resource key gives null through the as cast, and the default style
                // stays in place.
                dp.ContentStyle = Application.Current.Resources["ConfirmFocusRight"] as Style;
            }

            // This callback turns the button choice into _dialogResult; without it the method
            // would return whatever an earlier call left in the field.
            dp.Closed = OnDialogClosedEvent;

            RadWindow.Confirm(dp);

            // The method returns the field rather than a local, so the answer depends on the
            // Closed callback having run for this dialog by this point.
            return _dialogResult;
        }
        
        public void ShowErrorDialog(string content)
        {
            // Invoke runs the body synchronously on the UI thread, so a worker-thread caller waits
            // until RadWindow.Alert returns; on the UI thread the body runs inline.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogParameters dp = new DialogParameters()
                {
                    Header = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Header.Error", "Header", "Virhe"),
                    Owner = GetActiveWindow(),
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    OkButtonContent = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Text.Close", "Text", "Sulje"),
                };
                TextBlock tb = new TextBlock()
                {
                    Width = 250,
                    TextWrapping = TextWrapping.Wrap,
                    Text = content
                };

                dp.Content = tb;
                RadWindow.Alert(dp);
            });
        }

        /// <summary>
        /// Splits one error between two audiences: debugContent goes only to the log, and the user
        /// sees releaseContent.
        /// </summary>
        public void ShowCorrectErrorDialog(string debugContent, string releaseContent)
        {
            _log.Error(debugContent);
            ShowErrorDialog(releaseContent);
        }

        /// <summary>
        /// Shows the full ex.ToString() text, including the stack trace and inner exceptions. ex
        /// must not be null, because ToString is called on it inside the dispatched body.
        /// </summary>
        public void ShowErrorDialog(Exception ex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogParameters dp = new DialogParameters()
                {
                    Header = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Header.Error", "Header", "Virhe"),
                    Owner = GetActiveWindow(),
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    OkButtonContent = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Text.Close", "Text", "Sulje"),
                };
                // The read-only TextBox lets the user select and copy the text, and a MaxHeight of
                // 800 with automatic vertical scrolling keeps a long trace scrollable instead of
                // growing the dialog.
                TextBox tb = new TextBox()
                {
                    IsReadOnly = true,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    MaxHeight = 800,
                    Width = 400,
                    TextWrapping = TextWrapping.Wrap,
                    Text = ex.ToString()
                };

                dp.Content = tb;
                RadWindow.Alert(dp);
            });
        }

        /// <summary>
        /// Has the same layout as the string error dialog and differs only in the localized header
        /// key.
        /// </summary>
        public void ShowAlertDialog(string content)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogParameters dp = new DialogParameters()
                {
                    Header = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Header.Notification", "Header", "Ilmoitus"),
                    Owner = GetActiveWindow(),
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    OkButtonContent = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Text.Close", "Text", "Sulje"),
                };
                TextBlock tb = new TextBlock()
                {
                    Width = 250,
                    TextWrapping = TextWrapping.Wrap,
                    Text = content
                };

                dp.Content = tb;
                RadWindow.Alert(dp);
            });
        }

        /// <summary>
        /// The caller supplies a factory, so the OpenFileDialog is created and configured on the UI
        /// thread inside ExecuteUI. The method returns null when the user cancels or when the
        /// chosen path does not exist; in the second case it shows an error dialog first.
        /// </summary>
        public string ShowOpenFileDialog(Func<OpenFileDialog> getOfd)
        {
            return ExecuteUI(() =>
            {
                OpenFileDialog ofd = getOfd();
                string file = null;
                // ShowDialog returns bool?, so comparing with true treats both false and null as a
                // cancel.
                if (ofd.ShowDialog() == true)
                {
                    file = ofd.FileName;
                    if (!File.Exists(file))
                    {
                        file = null;
                        // The code is already on the UI thread here, so the Dispatcher.Invoke
                        // inside ShowErrorDialog runs inline.
                        ShowErrorDialog(LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.OpenFileFailed", "Text", "Tiedoston avaaminen epäonnistui"));
                    }
                }

                return file;
            });
        }

        /// <summary>
        /// Works like ShowOpenFileDialog but skips the File.Exists check, because a save target may
        /// not exist yet; null means the user cancelled.
        /// </summary>
        public string ShowSaveFileDialog(Func<SaveFileDialog> getSfd)
        {
            return ExecuteUI(() =>
            {
                SaveFileDialog sfd = getSfd();
                string file = null;
                if (sfd.ShowDialog() == true)
                {
                    file = sfd.FileName;
                }

                return file;
            });
        }

        /// <summary>
        /// A null width or height keeps the RadWindow's own size in that dimension.
        /// </summary>
        public bool? ShowModalDialog(object vm, string header, double? width, double? height)
        {
            return ShowDialogImpl(header, vm, width, height, true);
        }

        /// <summary>
        /// Hosts the view model in a RadRibbonWindow instead of a RadWindow and takes no header.
        /// </summary>
        public bool? ShowModalRibbonDialog(object vm, double? initialWidth, double? initialHeight)
        {
            return ShowRibbonDialogImpl(vm, initialWidth, initialHeight, true);
        }

        /// <summary>
        /// Builds and shows a RadWindow on the UI thread; the captured result local carries
        /// DialogResult out of the dispatched lambda.
        /// </summary>
        private bool? ShowDialogImpl(string header, object content, double? width, double? height, bool modal)
        {
            bool? result = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Owner starts as the main window. For modal windows it is replaced below by
                // GetActiveWindow, so a dialog opened from another dialog centers on that dialog.
                RadWindow window = new RadWindow()
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow,
                    Header = header,
                    Content = content
                };
                if (width != null)
                {
                    window.Width = width.Value;
                }

                if (height != null)
                {
                    window.Height = height.Value;
                }

                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.HideMinimizeButton = true;
                window.HideMaximizeButton = true;

                // The close link is looked for on the content itself or on a UserControl's
                // DataContext. Content that matches neither gets no RequestClose hook, and the
                // window then closes only through its own controls.
                IViewModelBaseExtension vm = content as IViewModelBaseExtension;
                if (vm != null)
                {
                    // Raising RequestClose from the view model closes this particular window, and
                    // RadWindowPresenter gives the view model a reference to the window that hosts
                    // it.
                    vm.RequestClose += (o, e) => CloseWindow(window);
                    vm.RadWindowPresenter = window;
                }
                else
                {
                    UserControl uc = content as UserControl;
                    if (uc != null)
                    {
                        IViewModelBaseExtension vm2 = uc.DataContext as IViewModelBaseExtension;
                        if (vm2 != null)
                        {
                            vm2.RequestClose += (o, e) => CloseWindow(window);
                            vm2.RadWindowPresenter = window;
                        }
                    }
                }
                
                if (modal)
                {
                    window.Owner = GetActiveWindow();
                }
                // GetActiveWindow returns null when no window is visible; with no owner to center
                // on, the window is centered on the screen.
                if (window.Owner == null)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                if (modal)
                {
                    // ShowDialog blocks until the window closes, so DialogResult here is the final
                    // value set for the dialog.
                    window.ShowDialog();
                    result = window.DialogResult;
                }
                else
                {
                    // Show returns at once, so the DialogResult read next is the window's state
                    // when it opens, not a later answer.
                    window.Show();
                    result = window.DialogResult;
                }
            });
            return result;
        }

        /// <summary>
        /// Follows the same flow as ShowDialogImpl for a RadRibbonWindow, but it does not hide the
        /// minimize and maximize buttons and it stores the window in RadRibbonWindowPresenter.
        /// </summary>
        private bool? ShowRibbonDialogImpl(object content, double? width, double? height, bool modal)
        {
            bool? result = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                RadRibbonWindow window = new RadRibbonWindow()
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow,
                    Content = content
                };
                if (width != null)
                {
                    window.Width = width.Value;
                }

                if (height != null)
                {
                    window.Height = height.Value;
                }

                window.ResizeMode = ResizeMode.CanResizeWithGrip;

                IViewModelBaseExtension vm = content as IViewModelBaseExtension;
                if (vm != null)
                {
                    vm.RequestClose += (o, e) => CloseWindow(window);
                    vm.RadRibbonWindowPresenter = window;
                }
                else
                {
                    UserControl uc = content as UserControl;
                    if (uc != null)
                    {
                        IViewModelBaseExtension vm2 = uc.DataContext as IViewModelBaseExtension;
                        if (vm2 != null)
                        {
                            vm2.RequestClose += (o, e) => CloseWindow(window);
                            vm2.RadRibbonWindowPresenter = window;
                        }
                    }
                }

                if (modal)
                {
                    window.Owner = GetActiveWindow();
                }
                if (window.Owner == null)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                if (modal)
                {
                    window.ShowDialog();
                    result = window.DialogResult;
                }
                else
                {
                    window.Show();
                    result = window.DialogResult;
                }
            });
            return result;
        }
        
        /// <summary>
        /// Shared close path for the RequestClose handlers: UIHelper.MoveFocus runs first, then
        /// Close.
        /// </summary>
        private void CloseWindow(RadWindow window)
        {
            UIHelper.MoveFocus();
            window.Close();
        }

        private void CloseWindow(RadRibbonWindow window)
        {
            UIHelper.MoveFocus();
            window.Close();
        }

        /// <summary>
        /// Delegates to an IDialog resolved from the service registry under the ShowPromptDialog
        /// key and returns whatever string that service gives back.
        /// </summary>
        public string ShowPromptDialog(string question, string defaultText = null)
        {
            var svc = ZALRIRO.Common.Utils.Services.Get<Common.UI.ServiceLocator.IDialog>("ShowPromptDialog");
            return svc.ShowPromptDialog(question, defaultText);
        }

        /// <summary>
        /// Runs operation on the UI thread and returns its value. Off that thread it queues the
        /// delegate with BeginInvoke and blocks on the operation's task; op.Result is typed object,
        /// hence the cast. For example, a worker-thread call to ShowSaveFileDialog waits until the
        /// picker closes and then receives the chosen path or null.
        /// </summary>
        private TResult ExecuteUI<TResult>(Func<TResult> operation)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                DispatcherOperation op = Application.Current.Dispatcher.BeginInvoke(operation);
                op.Task.Wait();
                return (TResult)op.Result;
            }

            return operation();
        }

        /// <summary>
        /// Chooses the owner for new dialogs from visible windows only: no visible window gives
        /// null, exactly one gives that window, and otherwise the active window is used, falling
        /// back to the first visible one in Application.Current.Windows. For example, with the main
        /// window and a focused dialog both visible, the dialog is returned.
        /// </summary>
        private Window GetActiveWindow()
        {
            List<Window> visibleWindows = Application.Current.Windows.Cast<Window>().Where(x => x.Visibility == Visibility.Visible).ToList();
            if (visibleWindows.Count == 0)
            {
                return null;
            }
            if (visibleWindows.Count == 1)
            {
                return visibleWindows[0];
            }

            Window window = visibleWindows.FirstOrDefault(x => x.IsActive);
            if (window != null)
            {
                return window;
            }

            window = visibleWindows[0];
            return window;
        }

        /// <summary>
        /// Maps RadWindow's bool? DialogResult onto Result: only true becomes Yes, and false and
        /// null both become No.
        /// </summary>
        private void OnDialogClosedEvent(object sender, WindowClosedEventArgs e)
        {
            // Actions to take when dialog closed
            if (!e.DialogResult.HasValue || !e.DialogResult.Value)
            {
                _dialogResult = Result.No;
                return;
            }

            _dialogResult = Result.Yes;
        }
    }
}
