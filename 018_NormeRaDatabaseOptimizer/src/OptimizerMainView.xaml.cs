/*
 * Main window that creates its own view model and uses it as DataContext. Loading fills the bound
 * fields from stored settings and closing writes them back, so the values carry over to the next
 * run.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NormeRa.DatabaseOptimizer
{
    /// <summary>
    /// Interaction logic for OptimizerMainView.xaml
    /// </summary>
    public partial class OptimizerMainView : Window
    {
        private readonly OptimizerMainViewModel _optimizerMainViewModel;

        public OptimizerMainView()
        {
            InitializeComponent();
            _optimizerMainViewModel = new OptimizerMainViewModel();
            this.DataContext = _optimizerMainViewModel;
        }

        private void MainView_OnClosing(object sender, CancelEventArgs e)
        {
            // A failed save is reported inside SaveSettings, so closing continues.
            _optimizerMainViewModel.SaveSettings();
        }

        private void MainView_OnLoaded(object sender, RoutedEventArgs e)
        {
            _optimizerMainViewModel.LoadSettings();
        }
    }
}
