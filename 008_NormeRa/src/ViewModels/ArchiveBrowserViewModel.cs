/*
 * Lets the user search one archive database, or all of them, for orders and then open a chosen
 * result. A search runs on a background task while a progress window is shown. For each usable
 * archive it builds an archive-mode OrderManagerViewModel, loads the orders for the owner allowed
 * to the user, and keeps those whose number, customer name or title contains the text. The matches
 * replace the Results collection as a whole. Open uses the command's parameter, or the selected
 * result when there is none, and calls that result's own Open with the services held here.
 */
namespace NormeRa.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Common.UI.MVVM;
    using Common.UI.ServiceLocator;
    using ZALRIRO.Common.Utils;
    using ZALRIRO.Common.Utils.Extensions;
    using NormeRa.PelviVan.Data;
    using NormeRa.Reporting;
    using NormeRa.UserManagement;
    using Tomers.WPF.Localization;

    /// <summary>
    /// Searches the archive databases for orders by number, customer or title and opens a found
    /// order read-only from its archive.
    /// </summary>
    public class ArchiveBrowserViewModel : ViewModelBase
    {
        private readonly ILoginService _loginService;
        private readonly IReportManager _reportManager;
        private readonly IProgress _progressService;
        private readonly ILogWriter _log;
        private string _searchText;
        private ArchiveDatabase _selectedArchiveDatabase;
        private ArchiveBrowserSearchResult _selectedResult;
        private ObservableCollection<ArchiveBrowserSearchResult> _results = new ObservableCollection<ArchiveBrowserSearchResult>();
        private ICommand _searchCommand;
        private ICommand _openCommand;

        public ArchiveBrowserViewModel(IEnumerable<ArchiveDatabase> archiveDatabases, ILoginService loginService, IReportManager reportManager, IProgress progressService, ILogWriter log)
        {
            if (archiveDatabases == null) throw new ArgumentNullException(nameof(archiveDatabases));
            if (loginService == null) throw new ArgumentNullException(nameof(loginService));
            if (reportManager == null) throw new ArgumentNullException(nameof(reportManager));
            if (progressService == null) throw new ArgumentNullException(nameof(progressService));
            if (log == null) throw new ArgumentNullException(nameof(log));

            // ToList makes this view model's own list, so later changes to the caller's sequence
            // do not alter which archives are searched.
            ArchiveDatabases = archiveDatabases.ToList();
            _loginService = loginService;
            _reportManager = reportManager;
            _progressService = progressService;
            _log = log;
        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Sales.ArchiveBrowser.Display", "Text", "Archive browser");

        public List<ArchiveDatabase> ArchiveDatabases { get; private set; }

        /// <summary>
        /// The archive to search; null searches every archive.
        /// </summary>
        public ArchiveDatabase SelectedArchiveDatabase
        {
            get => _selectedArchiveDatabase;
            set
            {
                _selectedArchiveDatabase = value;
                OnPropertyChanged(nameof(SelectedArchiveDatabase));
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public ObservableCollection<ArchiveBrowserSearchResult> Results
        {
            get => _results;
            private set
            {
                _results = value;
                OnPropertyChanged(nameof(Results));
            }
        }

        public ArchiveBrowserSearchResult SelectedResult
        {
            get => _selectedResult;
            set
            {
                _selectedResult = value;
                OnPropertyChanged(nameof(SelectedResult));
            }
        }

        public ICommand SearchCommand
        {
            get { return _searchCommand ?? (_searchCommand = new RelayCommand(SearchCommandExecuted)); }
        }

        public ICommand OpenCommand
        {
            // The command can run when its parameter is a search result or, failing that, when a
            // result is selected. OpenCommandExecuted uses the same fallback.
            get { return _openCommand ?? (_openCommand = new RelayCommand(OpenCommandExecuted, o => (o as ArchiveBrowserSearchResult ?? SelectedResult) != null)); }
        }

        private void SearchCommandExecuted(object param)
        {
            // With no archive selected, every archive is searched, in the order of
            // ArchiveDatabases.
            var databases = SelectedArchiveDatabase != null ? new List<ArchiveDatabase> { SelectedArchiveDatabase } : ArchiveDatabases;
            var progress = _progressService.CreateNewProgress();
            progress.UpdateProgress(-1);
            // Search runs off the UI thread. The progress is finished in the finally block, so the
            // progress window ends even when the search throws.
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    // SearchText is read inside the task, so the text used is the one current when
                    // the task runs.
                    return Search(databases, SearchText);
                }
                finally
                {
                    progress.Finish();
                }
            });
            _progressService.Show(progress);
            // task.Result waits for the search if it is still running. An exception thrown by
            // Search comes out here wrapped in an AggregateException, and the previous results are
            // then left unchanged.
            Results = new ObservableCollection<ArchiveBrowserSearchResult>(task.Result);
        }

        /// <summary>
        /// Orders of the archives whose number, customer name or title contains the text (any case);
        /// an empty text finds every order. Only the user's own orders are found unless the user may
        /// edit transaction owners. Archives that cannot be used are skipped and logged.
        /// </summary>
        internal List<ArchiveBrowserSearchResult> Search(IEnumerable<ArchiveDatabase> databases, string searchText)
        {
            var user = _loginService.LoggedInUser;
            // Users with the General_EditTransactionOwner privilege pass null as the owner name;
            // everyone else passes their own user name.
            var ownerUsername = user.HasPrivilege("General_EditTransactionOwner") ? null : user.Username;
            // A null text becomes empty and surrounding spaces are trimmed, so a text of only
            // spaces matches every order.
            var text = (searchText ?? string.Empty).Trim();
            var results = new List<ArchiveBrowserSearchResult>();

            foreach (var database in databases)
            {
                string message;
                // An archive that reports it cannot be used is logged with the reason it gives and
                // skipped. The search then continues with the remaining archives.
                if (!database.CanBeUsed(out message))
                {
                    _log.Warning("Archive database '{0}' skipped: {1}".FormatEx(database.Name, message));
                    continue;
                }

                // A separate order manager is created for each archive, so each one loads orders
                // only from that archive.
                var orderManager = new OrderManagerViewModel(database, _loginService, _reportManager, _progressService, _log, OrderViewMode.Archive)
                {
                    TransactionListFilters = null
                };
                foreach (var item in orderManager.LoadOrdersPrivate(ownerUsername))
                {
                    // The order number is turned into invariant digits and tested with an ordinal
                    // Contains, so 12 matches orders 1203 and 4120. Customer name and title use
                    // the case-insensitive test below, and a null name or title never matches.
                    if (text.Length == 0
                        || item.TransactionNumber.ToString(CultureInfo.InvariantCulture).Contains(text)
                        || Contains(item.CustomerName, text)
                        || Contains(item.Title, text))
                    {
                        // Each result keeps the archive it came from together with the order item.
                        results.Add(new ArchiveBrowserSearchResult(database, item));
                    }
                }
            }

            // Results come in archive order and, within each archive, in the order
            // LoadOrdersPrivate returns. The same order found in two archives appears twice.
            return results;
        }

        private static bool Contains(string value, string text)
        {
            // A null value never matches. Search handles the empty text before calling this, so
            // this check always runs with a non-empty text.
            return value != null && value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void OpenCommandExecuted(object param)
        {
            var result = param as ArchiveBrowserSearchResult ?? SelectedResult;
            // With no parameter and no selection, nothing happens. The dialog service is taken
            // from the service locator here, at the moment of opening.
            result?.Open(Services.Get<IDialog>(), _loginService, _reportManager, _progressService, _log);
        }
    }
}
