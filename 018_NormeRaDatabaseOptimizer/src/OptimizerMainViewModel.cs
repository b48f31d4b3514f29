/*
 * Backs the main window: it holds the provider name and connection string bound from the view,
 * persists them to application settings, and exposes two commands that run a two-step process on
 * the database. Analyze writes its results to an XML file the user names; Optimize later reads
 * such a file back. Each command saves settings, configures NormeRaEntities with the current
 * values, opens a context and hands it to SnapshotSimplifier. A shared busy flag disables both
 * commands while either one runs.
 */
using System;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.DatabaseOptimizer.Properties;
using NormeRa.DatabaseOptimizer.Utils;
using NormeRa.PelviVan.Data;

namespace NormeRa.DatabaseOptimizer
{
    public class OptimizerMainViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only while a simplifier call runs; both CanExecute methods return its negation, so
        /// neither command can start during the other.
        /// </summary>
        private bool _isDoingStuff = false;
        private string _connectionString;
        private string _selectedProvider;

        public string SelectedProvider
        {
            get
            {
                return _selectedProvider;
            }
            set
            {
                _selectedProvider = value;
                // Raising the change lets LoadSettings push stored values into the bound controls.
                OnPropertyChanged(nameof(SelectedProvider));
            }
        }

        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                _connectionString = value;
                OnPropertyChanged(nameof(ConnectionString));
            }
        }
        #region AnalyzeCommand

        private ICommand _analyzeCommand;

        public ICommand AnalyzeCommand
        {
            // Created on first access and cached, so the view always binds to the same command
            // instance.
            get { return _analyzeCommand ?? (_analyzeCommand = new RelayCommand(AnalyzeCommandExecuted, AnalyzeCommandCanExecute)); }
        }

        private void AnalyzeCommandExecuted(object param)
        {
            // Saving first persists the provider and connection string actually used, even if the
            // run then fails.
            SaveSettings();
            NormeRaEntities.Setup(SelectedProvider, ConnectionString);
            // The using block disposes the context on every exit, including the early return when
            // no file is chosen.
            using (var db = NormeRaEntities.GetContext())
            {
                var simplifier = new SnapshotSimplifier(db);
                Services.Get<IMessage>().ShowDialog(
                    "This operation can be quite long, so do not worry. And just a precaution - this will probably eat a lot of memory depending on the size of your database. \r\n\r\nAnd now, please choose a file where to save the analysis results (you will need it when you press the Optimize button).");
                string file = Services.Get<IFileChooser>().SaveAs("XML Files|*.xml");
                // An empty or whitespace path, as from a cancelled dialog, returns before the busy
                // flag is set.
                if (string.IsNullOrWhiteSpace(file))
                {
                    return;
                }

                _isDoingStuff = true;
                try
                {
                    simplifier.AnalyzeWithLessMemoryUsage(file);
                }
                catch (Exception e)
                {
                    Services.Get<IMessage>().ShowDialog(e);
                }

                _isDoingStuff = false;
                Services.Get<IMessage>().ShowDialog("All done. Now to optimize - restart (optional, but strongly recommended) and click optimize (and choose the file with analysis results).");
            }
        }

        private bool AnalyzeCommandCanExecute(object param)
        {
            return !_isDoingStuff;
        }

        #endregion

        #region OptimizeCommand

        private ICommand _optimizeCommand;

        public ICommand OptimizeCommand
        {
            get { return _optimizeCommand ?? (_optimizeCommand = new RelayCommand(OptimizeCommandExecuted, OptimizeCommandCanExecute)); }
        }

        private void OptimizeCommandExecuted(object param)
        {
            SaveSettings();
            NormeRaEntities.Setup(SelectedProvider, ConnectionString);
            using (var db = NormeRaEntities.GetContext())
            {
                var simplifier = new SnapshotSimplifier(db);
                Services.Get<IMessage>().ShowDialog(
                    "This operation can be quite long, so do not worry. And just a precaution - this will probably eat a lot of memory depending on the size of your database. \r\n\r\nAnother thing - you can cancel the optimization process at any time and restart it later - the progress will not be lost and next time the optimization will start where it ended previously.\r\n\r\nAnd now, please choose the where you saved the analysis results.");
                // Unlike Analyze, the user picks an existing file here, which is meant to be the
                // output of an earlier analysis.
                string file = Services.Get<IFileChooser>().ChooseFile("XML Files|*.xml");
                if (string.IsNullOrWhiteSpace(file))
                {
                    return;
                }

                _isDoingStuff = true;
                try
                {
                    simplifier.Optimize(file);
                }
                catch (Exception e)
                {
                    Services.Get<IMessage>().ShowDialog(e);
                }

                // Cleared whether Optimize finished or its exception was shown above.
                _isDoingStuff = false;
            }
        }

        private bool OptimizeCommandCanExecute(object param)
        {
            return !_isDoingStuff;
        }

        #endregion
        /// <summary>
        /// Called before each command and on window closing; a failed save is shown in a dialog
        /// instead of propagating to the caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                Settings.Default.ConnectionString = ConnectionString;
                Settings.Default.Provider = SelectedProvider;
                Settings.Default.Save();
            }
            catch (Exception e)
            {
                Services.Get<IMessage>().ShowDialog(e);
            }
        }

        public void LoadSettings()
        {
            // Values go through the property setters so that bound controls refresh.
            ConnectionString = Settings.Default.ConnectionString;
            SelectedProvider = Settings.Default.Provider;
        }
    }
}
