using System.Windows;
using Common.UI.MVVM;
using Common.UI.Windows;

namespace NormeRa.Views
{
    /// <summary>
    /// The main window: shows a view model through its DataTemplate (NormeRaMainViewModel gets the
    /// ribbon view from App.xaml), closes when the view model asks and becomes the application's
    /// main window.
    /// </summary>
    public class WindowRibbonDialog : WindowDialog
    {
        public void Show(ViewModelBase viewModel, int width, int height, bool canResize, bool rememberWindowBounds)
        {
            RememberWindowBounds = rememberWindowBounds;
            SetSize(width, height, canResize);
            Title = viewModel.Display;
            DialogContent = viewModel;
            ShowInTaskbar = true;
            if (!rememberWindowBounds)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

            viewModel.RequestClose += (o, e) => Close();
            Closing += (o, e) => viewModel.OnClosing(o, e);
            viewModel.Presenter = this;

            Application.Current.MainWindow = this;
            Show();
        }
    }
}
