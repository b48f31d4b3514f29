using Common.UI.Helpers;
using Common.UI.MVVM;
using Common.UI.ViewModels;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Common.UI.ServiceLocator.Impl
{
    /// <summary>
    /// Implementation of IDialog.
    /// </summary>
    public class Dialog : IDialog
    {
        #region IDialog

        /// <summary>
        /// Opens a new modal window. This means that the parent window is inactive until the new window is closed.
        /// </summary>
        /// <param name="title">The title of the window.</param>
        /// <param name="content">Content of the dialog. Can be a String, UserControl, ViewModel or any other object. This will be
        /// resolved to a view by XAML just as ordinary TreeView items or ComboBox items, so no textual data types should be
        /// used unless the XAML resolution code supports the type (which it does for example by default for DateTime). </param>
        /// <param name="callback">Provide a method to be called when the user closes the window.</param>
        /// <param name="width">The width of the dialog window.</param>
        /// <param name="height">The height of the dialog window.</param>
        public void ShowDialog(string title, object content, Action<bool?, ViewModelBase> callback = null, int? width = null, int? height = null, Action<bool?, ViewModelBase, CancelEventArgs> closingCallback = null)
        {
            // The untyped overload always forces resizing and remembered bounds on, and passes
            // ViewModelBase so the callback receives the content only when it derives from it.
            PrivateShowDialog<ViewModelBase>(title, content, callback, width, height, true, true, true, closingCallback);
        }

        /// <summary>
        /// Opens a new modal window. This means that the parent window is inactive until the new window is closed.
        /// </summary>
        /// <typeparam name="TViewModel">A viewmodel deriving from ViewModelBase.</typeparam>
        /// <param name="viewModel">The content of the dialog.</param>
        /// <param name="callback">Provide a method to be called when the user closes the window.</param>
        /// <param name="width">The width of the dialog window.</param>
        /// <param name="height">The height of the dialog window.</param>
        /// <param name="canResize">Indicates if the user can resize the window.</param>
        /// <param name="rememberWindowBounds">Indicates if the window should remember its bounds.</param>
        public void ShowDialog<TViewModel>(TViewModel viewModel, Action<bool?, TViewModel> callback = null, int? width = null, int? height = null, bool canResize = true, bool rememberWindowBounds = true, Action<bool?, TViewModel, CancelEventArgs> closingCallback = null) where TViewModel : ViewModelBase
        {
            // The window title comes from the view model's Display value, so a view model without
            // one opens an untitled window.
            PrivateShowDialog(viewModel.Display, viewModel, callback, width, height, canResize, rememberWindowBounds, true, closingCallback);
        }

        /// <summary>
        /// Opens a new unmodal window. This means that the parent window is not inactive.
        /// </summary>
        /// <param name="title">The title of the window.</param>
        /// <param name="content">Content of the dialog. Can be a String, UserControl, ViewModel or any other object. This will be
        /// resolved to a view by XAML just as ordinary TreeView items or ComboBox items, so no textual data types should be
        /// used unless the XAML resolution code supports the type (which it does for example by default for DateTime). </param>
        /// <param name="callback">Provide a method to be called when the user closes the window.</param>
        /// <param name="width">The width of the window.</param>
        /// <param name="height">The height of the window.</param>
        public void Show(string title, object content, Action<bool?, ViewModelBase> callback, int? width = null, int? height = null, Action<bool?, ViewModelBase, CancelEventArgs> closingCallback = null)
        {
            // Same path as the modal overload except modal is false, so no owner is assigned and
            // the method returns as soon as the window is shown.
            PrivateShowDialog(title, content, callback, width, height, true, true, false, closingCallback);
        }

        /// <summary>
        /// Opens a new unmodal window. This means that the parent window is not inactive.
        /// </summary>
        /// <typeparam name="TViewModel">A viewmodel deriving from ViewModelBase.</typeparam>
        /// <param name="viewModel">The content of the dialog.</param>
        /// <param name="width">The width of the window.</param>
        /// <param name="height">The height of the window.</param>
        /// <param name="canResize">Indicates if the user can resize the window.</param>
        /// <param name="rememberWindowBounds">Indicates if the window should remember its bounds.</param>
        /// <param name="callback">Provide a method to be called when the user closes the window.</param>
        public void Show<TViewModel>(TViewModel viewModel, int? width = null, int? height = null, bool canResize = true, bool rememberWindowBounds = true, Action<bool?, TViewModel> callback = null, Action<bool?, TViewModel, CancelEventArgs> closingCallback = null) where TViewModel : ViewModelBase
        {
            PrivateShowDialog(viewModel.Display, viewModel, callback, width, height, canResize, rememberWindowBounds, false, closingCallback);
        }

        /// <summary>
        /// Opens a new modal window. This means that the parent window is inactive until the new window is closed.
        /// </summary>
        /// <param name="viewModel">Content of the dialog. Can be a String, UserControl, ViewModel or any other object. This will be
        /// resolved to a view by XAML just as ordinary TreeView items or ComboBox items, so no textual data types should be
        /// used unless the XAML resolution code supports the type (which it does for example by default for DateTime).</param>
        /// <param name="width">The width of the window.</param>
        /// <param name="height">The height of the window.</param>
        public void ShowDialog(ViewModelBase viewModel, int? width, int? height = null)
        {
            // Goes through the public generic overload, which resolves to the service's own
            // ShowDialog when called on this instance.
            this.ShowDialog<ViewModelBase>(viewModel, null, width, height, true, true, null);
        }

        /// <summary>
        /// Shows an input dialog to the user and returns the entered text, or null if the user cancelled the dialog.
        /// </summary>
        /// <param name="question">The question to the user.</param>
        /// <param name="defaultText">Contents of the text box.</param>
        public string ShowPromptDialog(string question, string defaultText = "")
        {
            // The prompt relies on ShowDialog being modal: by the time it returns, the user has
            // closed the window and Cancelled and Text hold their final values.
            PromptViewModel vm = new PromptViewModel(question, defaultText);
            // Resolved through the service locator rather than this instance, so a replacement
            // IDialog registered in Services also handles prompts.
            Services.Get<IDialog>().ShowDialog(vm);

            // Cancelled is checked first so a cancelled prompt returns null even when the text box
            // still holds the default or typed text.
            if (vm.Cancelled)
                return null;

            return vm.Text;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Shared worker for all four public overloads; modal decides whether it blocks until close
        /// and whether the callback runs inline or on Closed.
        /// </summary>
        private void PrivateShowDialog<TViewModel>(string title, object content, Action<bool?, TViewModel> callback, int? width, int? height, bool canResize, bool rememberWindowBounds, bool modal, Action<bool?, TViewModel, CancelEventArgs> closingCallback) where TViewModel : ViewModelBase
        {
            // The override cursor is disposed only when the dispatcher call returns; for a modal
            // window that means after the user closes it.
            using (new OverrideCursor())
            {
                // Invoke runs synchronously on the UI thread, so callers on background threads can
                // open windows; on the UI thread it runs inline.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Prepare dialog window.
                    WindowDialog window = new WindowDialog();
                    // Set before SetSize so the window knows whether stored bounds apply when
                    // sizing.
                    window.RememberWindowBounds = rememberWindowBounds;

                    window.SetSize(width, height, canResize);
                    window.Title = title;
                    window.DialogContent = content;

                    // Add global shortcut keys bound to global commands defined in the viewmodel (all views of this viewmodel can then use those shortcuts).
                    if (content is IGlobalCommandProvider)
                        foreach (RelayCommand command in ((IGlobalCommandProvider)content).GlobalCommands)
                            window.InputBindings.Add(new InputBinding(command, command.InputGesture));

                    // Only content that is itself a ViewModelBase gets the Closing forwarding; a
                    // UserControl's data context below gets close and presenter wiring but not
                    // OnClosing.
                    ViewModelBase vmb = content as ViewModelBase;
                    if (vmb != null)
                    {
                        // Close handler (to close the window from viewmodel).
                        vmb.RequestClose += (o, e) => window.Close();

                        // Closing handler.
                        window.Closing += (o, e) => vmb.OnClosing(o, e);

                        // Assign presenter (so if will be possible to find it and close it from viewmodel: vm.CloseSelf()).
                        vmb.Presenter = window;
                    }
                    else if (content is UserControl)
                    {
                        // A UserControl without a ViewModelBase data context gets no close wiring,
                        // so only the user can close that window.
                        ViewModelBase dataContextVmb = (content as UserControl).DataContext as ViewModelBase;
                        if (dataContextVmb != null)
                        {
                            // Close handler.
                            dataContextVmb.RequestClose += (o, e) => window.Close();

                            // Assign presenter (so if will be possible to find it and close it from viewmodel: vm.CloseSelf()).
                            dataContextVmb.Presenter = window;
                        }
                    }

                    // If the dialog is modal, we need to give it an owner so it is placed at the center of the parent window.
                    if (modal)
                        window.Owner = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);

                    // If we don't have parent, place the window at the center of the screen (necessary for the dialogs that don't have any parent window).
                    // However, only do this if we are not remembering the position.
                    if (window.Owner == null && !window.RememberWindowBounds)
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                    // Registered after the view model's Closing handler, so OnClosing runs first
                    // and this callback sees any cancellation it set.
                    if (closingCallback != null)
                        window.Closing += (sender, args) => closingCallback(window.DialogResult, content as TViewModel, args);

                    // Invoke the window and return its result.
                    bool? result = null;
                    // Modal windows block here and call the callback inline; non-modal windows
                    // return at once and report through the Closed event.
                    if (modal)
                    {
                        // DialogResult is null when the window is closed without it being set, so
                        // callers must handle a null result.
                        result = window.ShowDialog();
                        // content as TViewModel gives null when the content is not of that type,
                        // such as a plain string.
                        if (callback != null)
                            callback(result, content as TViewModel);
                    }
                    else
                    {
                        // A non-modal window gets no owner, so it is only centred on screen when
                        // bounds are not remembered.
                        window.Show();

                        // Closed fires after the window is gone, so closing can no longer be
                        // cancelled from this callback.
                        if (callback != null)
                            window.Closed += (sender, args) => callback(window.DialogResult, content as TViewModel);
                    }
                }));
            }
        }
        #endregion

    }
}
