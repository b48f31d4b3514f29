using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Common.Licensing;
using Common.UI;
using Common.UI.Helpers;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.FusionDecoder;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.PelviVan.Data.Models;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.Helpers;
using NormeRa.Licencing;
using NormeRa.Pricing;
using NormeRa.Reporting;
using NormeRa.UserManagement;
using NormeRa.ViewModels.OrderSettings;
using NormeRa.ViewModels.Ribbon;
using NormeRa.ViewModels.SettingViewModels;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels
{
    public partial class NormeRaMainViewModel : ViewModelBase, IListener
    {
        private RibbonCommand _settingsCommand;
        private RibbonCommand _importOrderCommand;
        private RibbonCommand _sendSelectedOrderCommand;
        private RibbonCommand _deleteOrderCommand;
        private RibbonCommand _removeTransactionFromUnionCommand;
        private RibbonCommand _addTransactionToUnionCommand;
        private RibbonCommand _breakTransactionUnionCommand;
        private RibbonCommand _newTransactionUnionCommand;
        private ICommand _showReportCommand;
        private ICommand _reportSettingsCommand;
        private ICommand _openRecentItemCommand;
        private ICommand _exitCommand;
        private ICommand _logoutCommand;
        private ICommand _archiveTransactionsCommand;
        private ICommand _browseArchiveCommand;
        private ICommand _aboutCommand;
        private ReportSpecificSettingsViewModel _reportSpecificSettingsViewModel;
        private readonly ILogWriter _log;
        private readonly ISalesDataContextFactory _dataContextFactory;
        private ObservableCollection<RibbonGroup> _homeTabGroups;
        private RibbonGroup _generalTabGroup;
        private readonly IDialog _dialogService;
        private readonly IMessage _messageService;
        private readonly IFileChooser _fileChooserService;
        private readonly ILoginService _loginService;
        private readonly IProgress _progressService;
        private readonly IObjectSelector _objectSelectorService;
        private readonly ILicenseService _licenseService;
        NormeRaDataProvider _normeRaDataProvider;
        private Dictionary<Guid, TransactionState> TransactionStates { get; set; }
        private OrderManagerViewModel _orderManager;
        private Process _externalReportProcess;
        private IReportManager _reportManager;
        private readonly IPublicSettings _publicSettings;
        private readonly ITransactionSender _transactionSender;
        private bool sendSelectedOrderRunning = false;
        private StateUpdater _stateUpdater;
        private RibbonCommand _toggleTransactionListFiltersCommand;
        private ICommand _helpCommand;

        public NormeRaMainViewModel(IDialog dialogService,
            IMessage messageService,
            IFileChooser fileChooserService,
            ILoginService loginService,
            IProgress progressService,
            IObjectSelector objectSelectorService,
            ILicenseService licenseService,
            ILogWriter logWriter,
            ISalesDataContextFactory dataContextFactory,
            IReportManager reportManager,
            IPublicSettings publicSettings,
            ITransactionSender transactionSender)
        {
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (messageService == null) throw new ArgumentNullException(nameof(messageService));
            if (fileChooserService == null) throw new ArgumentNullException(nameof(fileChooserService));
            if (loginService == null) throw new ArgumentNullException(nameof(loginService));
            if (progressService == null) throw new ArgumentNullException(nameof(progressService));
            if (objectSelectorService == null) throw new ArgumentNullException(nameof(objectSelectorService));
            if (logWriter == null) throw new ArgumentNullException(nameof(logWriter));
            if (dataContextFactory == null) throw new ArgumentNullException(nameof(dataContextFactory));
            if (reportManager == null) throw new ArgumentNullException(nameof(reportManager));
            if (publicSettings == null) throw new ArgumentNullException(nameof(publicSettings));
            if (transactionSender == null) throw new ArgumentNullException(nameof(transactionSender));

            _log = logWriter;
            _dataContextFactory = dataContextFactory;
            _dialogService = dialogService;
            _messageService = messageService;
            _fileChooserService = fileChooserService;
            _loginService = loginService;
            _progressService = progressService;
            _objectSelectorService = objectSelectorService;
            _licenseService = licenseService;
            _reportManager = reportManager;
            _publicSettings = publicSettings;
            _transactionSender = transactionSender;

            Messenger.Register(this, PublicMessages.RefreshOrders);
            Messenger.Register(this, PublicMessages.SettingsSavedMessage);

            ExtraToolbarButtons = new ObservableCollection<ExtraToolbarButton>();

            OrderManager = new OrderManagerViewModel(_dataContextFactory,
                _loginService,
                _reportManager,
                _progressService,
                _log,
                OrderViewMode.Normal);
        }

        public void Init()
        {
            _log.Verbose("NormeRaMainViewModel: Init started");

            using (var context = _dataContextFactory.Create())
            {
                _log.Verbose("Initializing reports");
                var normeRaDataProvider = new NormeRaDataProvider(
                    this,
                    _reportManager,
                    _messageService,
                    context);

                foreach (var report in _reportManager.Reports)
                {
                    report.Initialize(normeRaDataProvider);
                }

                // Keyed by state id so that CanReportExecute can look up a state's report rules
                // without opening a new context; the reports are loaded eagerly because this
                // context is disposed at the end of Init.
                TransactionStates = context.GetQuery<TransactionState>().Include("TransactionStateReports").ToDictionary(o => o.Id, o => o);
                _log.Verbose("Creating report settings view model");
                ReportSpecificSettingsViewModel =
                    new ReportSpecificSettingsViewModel(context, (User)_loginService.LoggedInUser, _reportManager);
                ReportSpecificSettingsViewModel.Init();

                _log.Verbose("Creating ribbon elements");
                CreateTabGroupsAndExtraButtons();

                _log.Verbose("Loading orders");
                OrderManager.LoadOrders(context);

                _log.Verbose("Creating state updater");
                // Polls every 20000 ms (20 s). The callback re-seeds the id list on each update,
                // so the polled set follows status changes.
                _stateUpdater = new StateUpdater(20000,
                    OnTransactionStatesUpdated,
                    _messageService,
                    _loginService);
                // The id list is seeded after the orders are loaded, because it is built from the
                // order tree.
                RefreshStateUpdater();
                _stateUpdater.Start();
            }

            _log.Verbose("NormeRaMainViewModel: Init finished");
        }

        private void CreateTabGroupsAndExtraButtons()
        {
            _log.Verbose("NormeRaMainViewModel: CreateTabGroupsAndExtraButtons started");
            // A new collection replaces the old one, so repeated calls after saving settings
            // rebuild the ribbon instead of appending to it.
            HomeTabGroups = new ObservableCollection<RibbonGroup>();
            _log.Verbose("Creating general tab group");
            _generalTabGroup = new RibbonGroup
            {
                Header = LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupGeneral", "Header", "General"),
                Items = new ObservableCollection<object>
                {
                    SettingsCommand,
                    DeleteOrderCommand,
                    ToggleTransactionListFiltersCommand
                }
            };
            // Must run after _generalTabGroup is assigned, because it adds to or removes from that
            // group's items.
            AddOrRemoveSendButton();

            HomeTabGroups.Add(_generalTabGroup);
            if (_licenseService.IsFeatureEnabled(Features.Archiving))
            {
                _log.Verbose("  Creating archiving buttons");
                HomeTabGroups.Add(new RibbonGroup
                {
                    Header = LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupArchiving", "Header", "Archiving"),
                    Items = new ObservableCollection<object>
                    {
                        ArchiveTransactionsCommand,
                        BrowseArchiveCommand
                    }
                });
            }

            _log.Verbose("Creating unions tab group");
            HomeTabGroups.Add(new RibbonGroup()
            {
                Header = LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupUnions", "Header", "Unions"),
                Items = new ObservableCollection<object>
                {
                    NewTransactionUnionCommand,
                    BreakTransactionUnionCommand,
                    AddTransactionToUnionCommand,
                    RemoveTransactionFromUnionCommand,
                },
            });

            _log.Verbose("Creating unions report groups");
            var reports = ReportSpecificSettingsViewModel.AllReportsSettings.Where(o => o.Report.ShowInUserInterface);
            // One ribbon group per report group, ordered by OrderHint. Only reports flagged
            // ShowInUserInterface appear.
            foreach (var group in reports.GroupBy(o => o.Report.Group).OrderBy(o => o.Key.OrderHint))
            {
                _log.Verbose("  Creating report group '{0}'".FormatEx(group.Key.Name));
                HomeTabGroups.Add(new RibbonGroup
                {
                    Header = group.Key.Name,
                    Items = new ObservableCollection<object>(group)
                });
            }

            if (_licenseService.IsFeatureEnabled(Features.ExtraToolbarButtons))
            {
                _log.Verbose("  Creating extra pricing buttons");
                using (var context = _dataContextFactory.Create())
                {
                    // Cleared first because this method runs again after settings are saved;
                    // otherwise buttons would be duplicated.
                    ExtraToolbarButtons.Clear();
                    var buttons = context.GetQuery<ExtraToolbarButton>().ToList();
                    foreach (var button in buttons)
                    {
                        // Enumerates the button's variables while the context is still open, so
                        // they are loaded before the buttons outlive it.
                        var settings = button.ExtraToolbarButtonVariables.ToList();
                        ExtraToolbarButtons.Add(button);
                    }
                    _log.Verbose("    Extra buttons amount: {0}".FormatEx(buttons.Count));
                }
            }

            _log.Verbose("NormeRaMainViewModel: CreateTabGroupsAndExtraButtons finished");
        }

        public ObservableCollection<RibbonGroup> HomeTabGroups
        {
            get { return _homeTabGroups; }
            set
            {
                _homeTabGroups = value;
                OnPropertyChanged("HomeTabGroups");
            }
        }

        public ObservableCollection<ExtraToolbarButton> ExtraToolbarButtons { get; private set; }

        public ReportSpecificSettingsViewModel ReportSpecificSettingsViewModel
        {
            get { return _reportSpecificSettingsViewModel; }
            set
            {
                _reportSpecificSettingsViewModel = value;
                OnPropertyChanged("ReportSpecificSettingsViewModel");
            }
        }

        public override string Display => "NormeRa";

        public string LoggedInAsText => string.Format(
            CultureInfo.CurrentCulture,
            LanguageDictionary.Current.Translate("Loc.Sales.LoggedInAs", "Text", "Logged in as: {0}"),
            _loginService.LoggedInUser.Username);

        public OrderManagerViewModel OrderManager
        {
            get { return _orderManager; }
            set
            {
                _orderManager = value;
                OnPropertyChanged("OrderManager");
            }
        }

        #region DeleteOrderCommand

        public RibbonCommand DeleteOrderCommand
        {
            get
            {
                return _deleteOrderCommand ??
                       (_deleteOrderCommand = new RibbonCommand(DeleteOrderCommandExecuted,
                           DeleteOrderCommandCanExecute,
                           LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupGeneral.ButtonDelete", "Label", "Delete"),
                           "..\\Images\\Delete32.png",
                           "..\\Images\\Delete16.png",
                           innerText: "ButtonDelete"));
            }
        }

        private void DeleteOrderCommandExecuted(object param)
        {
            // A union is checked before a plain transaction, so a union never reaches
            // DeleteTransaction.
            if (OrderManager.SelectedOrder is TransactionUnionDataGridItem transactionUnionItem)
            {
                DeleteTransactionUnion(transactionUnionItem);
                return;
            }
            if (OrderManager.SelectedOrder is TransactionDataGridItem transactionItem)
            {
                DeleteTransaction(transactionItem);
            }
        }

        /// <summary>
        /// Rows with Level &gt; 0 are union children. A child can't be deleted on its own here,
        /// only through its union or by removing it from the union. Unless
        /// SendingDoesNotLockTransactions is set, only Open items can be deleted.
        /// </summary>
        private bool DeleteOrderCommandCanExecute(object param)
        {
            if (OrderManager.SelectedOrder == null) return false;
            if (OrderManager.SelectedOrder is TransactionUnionDataGridItem transactionUnionItem)
            {
                if (_publicSettings.SendingDoesNotLockTransactions) return true;
                return transactionUnionItem.Status == Transaction.StatusEnum.NotSent;
            }
            if (OrderManager.SelectedOrder is TransactionDataGridItem transactionItem)
            {
                if (transactionItem.Level > 0) return false;

                if (_publicSettings.SendingDoesNotLockTransactions) return true;
                return transactionItem.Status == Transaction.StatusEnum.NotSent;
            }
            return false;
        }

        private void DeleteTransaction(TransactionDataGridItem transactionDataGridItem)
        {
            // The warning is shown before the confirmation, so the user reads it before agreeing
            // to delete.
            if (Properties.Settings.Default.DeleteCrmCheck)
            {
                using (var context = _dataContextFactory.Create())
                {
                    ShowWarningIfNeeded(context, transactionDataGridItem.TransactionId);
                }
            }

            var result = _messageService.ShowDialog(
                string.Format(CultureInfo.CurrentCulture, LanguageDictionary.Current.Translate("Loc.Sales.NormeRaMainViewModel.DeleteTransactionQuestion", "Text", "Are you sure you want to delete transaction '{0}'?"),
                    transactionDataGridItem.Title),
                MessageType.Question,
                CommonButtonTypes.YesNo);
            if (result != MessageWindowResult.Yes) return;

            IProgressContext progress = _progressService.CreateNewProgress();
            // -1 is passed as the progress value for an open-ended operation with no known
            // percentage.
            progress.UpdateProgress(-1);

            // Set inside the task and read after task.Wait(), so the value is visible once the
            // wait returns.
            Guid? parentId = null;
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var context = _dataContextFactory.Create())
                    {
                        var transaction = context.GetQuery<Transaction>()
                            .SingleOrDefault(o => o.Id == transactionDataGridItem.TransactionId);
                        // The error surfaces through the catch below as a dialog, and the progress
                        // is still finished.
                        if (transaction == null)
                        {
                            throw new Exception("Cannot find transaction!");
                        }

                        parentId = transaction.TransactionUnion?.Id;
                        Transaction.DeleteWithHistory(transaction, progress, context, false);
                        progress.Finish();
                    }
                }
                catch (Exception ex)
                {
                    _messageService.ShowDialog(ex);
                    progress.Finish();
                }
            });
            _progressService.Show(progress);
            // Blocks until the delete completes, so the reload below sees the deleted state.
            task.Wait();
            OrderManager.LoadOrdersWithProgressBar();

            // After a child is deleted, its union is reopened and selected so the user stays in
            // context.
            if (parentId != null)
            {
                var parentItem = OrderManager.OrderTree.Collection.OfType<TransactionUnionDataGridItem>()
                    .Single(o => o.TransactionUnionId == parentId || false);
                if (parentItem != null)
                {
                    parentItem.IsExpanded = true;
                    OrderManager.SelectedOrder = parentItem;
                }
            }
        }

        private void DeleteTransactionUnion(TransactionUnionDataGridItem transactionUnionDataGridItem)
        {
            if (Properties.Settings.Default.DeleteCrmCheck)
            {
                Guid transactionId;
                using (var context = _dataContextFactory.Create())
                {
                    // Uses the union's main transaction. Every child is cast to
                    // TransactionDataGridItem, and First throws if no child is marked as main.
                    transactionId = ((TransactionDataGridItem)(transactionUnionDataGridItem.Children.First(y => ((TransactionDataGridItem)y).IsMainUnionTransaction))).TransactionId;
                    ShowWarningIfNeeded(context, transactionId);

                }
            }

            var result = _messageService.ShowDialog(
                string.Format(CultureInfo.CurrentCulture,
                    LanguageDictionary.Current.Translate("Loc.Sales.NormeRaMainViewModel.DeleteTransactionUnionQuestion", "Text",
                        "Are you sure you want to delete transaction union '{0}' and all of its child transactions?"),
                    transactionUnionDataGridItem.Title),
                MessageType.Question,
                CommonButtonTypes.YesNo);
            if (result != MessageWindowResult.Yes) return;

            IProgressContext progress = _progressService.CreateNewProgress();
            progress.UpdateProgress(-1);
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var context = _dataContextFactory.Create())
                    {
                        var transactionUnion = context.TransactionUnionRepository.GetById(transactionUnionDataGridItem.TransactionUnionId);
                        TransactionUnion.DeleteWithTransactionsAndHistory(transactionUnion, progress, context, false);
                        progress.Finish();
                    }
                }
                catch (Exception ex)
                {
                    // As for a single transaction: the error is shown and the progress finished.
                    _messageService.ShowDialog(ex);
                    progress.Finish();
                }
            });
            _progressService.Show(progress);
            task.Wait();
            OrderManager.LoadOrders();
        }

        private void ShowWarningIfNeeded(ISalesDataContext context, Guid transactionId)
        {
            // The value of general text number 1001 for the transaction is checked. A missing
            // value, an empty value or "0" shows no warning, and SingleOrDefault throws if more
            // than one row matches.
            var generalTextValue = context.GetQuery<GeneralTextValue>().SingleOrDefault(x=> x.Transaction.Id == transactionId && x.GeneralText.Number == 1001);

            if(generalTextValue != null)
            {
                string crmOfferIdString = generalTextValue.Value;
                if (!string.IsNullOrEmpty(crmOfferIdString) && crmOfferIdString != "0")
                {
                    _messageService.ShowDialog("Ennen kuin poistat tarjouksen, niin muuta se rinnakkaisversioksi ja tulosta tarjous. Tällä varmistat, että poistettu tarjous ei jää CRM:än tarjouskantaan.",
                        MessageType.Warning,
                        CommonButtonTypes.Close,
                        new ButtonTranslations { Close = "Ok" });
                }
            }
        }
        #endregion

        #region ShowReportCommand
        public ICommand ShowReportCommand
        {
            get { return _showReportCommand ?? (_showReportCommand = new RelayCommand(ShowReportCommandExecuted, ShowReportCommandCanExecute)); }
        }

        /// <summary>
        /// For a union member, or for a union, the units of every calculated child are gathered.
        /// This way the notices cover the whole union and not just the selected row.
        /// </summary>
        private void CheckDltNotificationsFromSuppliersForSelectedOrder(IOrderDataGridItem orderDataGridItem)
        {
            if (orderDataGridItem == null) return;
            using (var context = _dataContextFactory.Create())
            {
                IEnumerable<Unit> units;
                if (orderDataGridItem is TransactionDataGridItem transactionDataGridItem)
                {
                    var transaction = context.TransactionRepository.GetById(transactionDataGridItem.TransactionId);
                    if (transaction.TransactionUnion != null)
                    {
                        var calculatedChildren = transaction.TransactionUnion.CalculatedChildren.ToList();
                        // Preload is called on each child before GetUnits reads its units.
                        calculatedChildren.ForEach(o => o.Preload());

                        units = calculatedChildren.SelectMany(o => o.GetUnits(Transaction.GetUnitsOptions.All)).ToList();
                    }
                    else
                    {
                        transaction.Preload();
                        units = transaction.GetUnits(Transaction.GetUnitsOptions.All).ToList();
                    }
                }
                else if (orderDataGridItem is TransactionUnionDataGridItem tunDataGridItem)
                {
                    var tun = context.TransactionUnionRepository.GetById(tunDataGridItem.TransactionUnionId);
                    var calculatedChildren = tun.CalculatedChildren.ToList();
                    calculatedChildren.ForEach(o => o.Preload());

                    units = calculatedChildren.SelectMany(o => o.GetUnits(Transaction.GetUnitsOptions.All)).ToList();
                }
                else return;

                // Units are grouped per calculated supplier, so each supplier's notices show in a
                // single dialog.
                var supplierGroups = units.GroupBy(o => o.GetCalculatedSupplier(context)).ToList();

                var user = _loginService.LoggedInUser;
                var titleText = LanguageDictionary.Current.Translate("Loc.Sales.TransactionSender.DltNotificationsBeforeShowingReport", "Text", "Supplier {0} notifications:");
                foreach (var group in supplierGroups)
                {
                    // Suppliers flagged NoNotificationsForReports are skipped, and a null
                    // notification list is treated as none.
                    if (group.Key.NoNotificationsForReports) continue;
                    var dltEntryNames = group.Select(o => o.DLTType.DLTEntry.Name).ToList();
                    var dltNotifications = group.Key.GetImplementation(user).GetDltNotifications(_log);
                    if (dltNotifications == null) continue;
                    // Only notices whose Id matches the DLT entry name of a unit in this order are
                    // shown.
                    var relevantDltNotifications = dltNotifications.Where(o => dltEntryNames.Contains(o.Id)).ToList();
                    if (relevantDltNotifications.Any())
                    {
                        var text = titleText.FormatEx(group.Key.Name);
                        text += Environment.NewLine;
                        text += Environment.NewLine;
                        text += string.Join(Environment.NewLine, relevantDltNotifications.Select(o => $"{o.Id}: {o.Notification}"));
                        _messageService.ShowDialog(text, MessageType.Info);
                    }
                }
            }
        }

        private void ShowReportCommandExecuted(object param)
        {
            var setting = param as ReportSettingsViewModel;
            if (setting == null) return;

            using (var fsDataProvider = new NormeRaDataProvider(this, _reportManager, _messageService))
            {
                string message = null;
                // The report's own precondition is checked first. On failure its message is shown
                // and nothing else runs.
                if (!setting.Report.CanShowReport(fsDataProvider, out message))
                {
                    _messageService.ShowDialog(message, MessageType.Warning);
                    return;
                }
                IProgressContext checkDltNotificationsProgress = _progressService.CreateNewProgress();
                // Notice checking runs on a worker task under its own progress, while report
                // preparation continues on this thread. Any error is shown and logged and never
                // stops the report.
                Task.Factory.StartNew(() =>
                {
                    checkDltNotificationsProgress.UpdateProgress(-1);
                    try
                    {
                        CheckDltNotificationsFromSuppliersForSelectedOrder(OrderManager.SelectedOrder as IOrderDataGridItem);
                    }
                    catch (Exception exc)
                    {
                        var text = LanguageDictionary.Current.Translate("Loc.Sales.TransactionSender.ErrorGettingDltNotificationsBeforeShowingReport", "Text", "Error getting DLT notifications.");
                        _messageService.ShowDialog(text, exc);
                        _log.Error(text, exc);
                    }
                    finally
                    {
                        checkDltNotificationsProgress.Finish();
                    }
                });
                _progressService.Show(checkDltNotificationsProgress);

                // Report settings are saved before Prepare, so preparation uses the current
                // values.
                if (setting.Report.Settings != null) setting.Report.Settings.Save(_reportManager);
                var progressData = setting.Report.Prepare(fsDataProvider, _publicSettings, _progressService);
                // Execute runs only when Prepare returns true.
                if (progressData)
                {
                    setting.Report.Execute(fsDataProvider, _publicSettings, _messageService);
                }
            }
        }

        private void KillExternalReportViewerIfNeeded()
        {
            if (_externalReportProcess != null && !_externalReportProcess.HasExited)
            {
                _externalReportProcess.Kill();
            }
        }

        /// <summary>
        /// Returns true when no rule exists for this state and report, so that case is allowed by
        /// default. If more than one rule matches, SingleOrDefault throws. The last rule is then
        /// used, and the first is deleted both from the cached state and from the database.
        /// </summary>
        private bool CanReportExecute(TransactionState transactionState, Guid reportGuid)
        {
            TransactionStateReport stateReport = null;
            try
            {
                stateReport = TransactionStates[transactionState.Id].TransactionStateReports.SingleOrDefault(o => o.ReportGuid == reportGuid);
            }
            catch (InvalidOperationException)
            {
                var list = TransactionStates[transactionState.Id].TransactionStateReports.Where(o => o.ReportGuid == reportGuid).ToList();

                if (list.Count > 1)
                {
                    stateReport = list.Last();
                    using (var context = Services.Get<ISalesDataContextFactory>().Create())
                    {
                        TransactionStates[transactionState.Id].TransactionStateReports.Remove(list[0]);

                        var id = list[0].Id;
                        var entry = context.GetQuery<TransactionStateReport>().First(x => x.Id == id);
                        context.DeleteObject(entry);
                        context.SaveChanges();
                    }
                }
            }

            if (stateReport == null) return true;
            return stateReport.CanExecute;
        }

        /// <summary>
        /// AllTransactions reports need no selection. Every other type needs a selected transaction
        /// or union whose state allows the report.
        /// </summary>
        private bool ShowReportCommandCanExecute(object param)
        {
            var setting = param as ReportSettingsViewModel;
            if (setting == null) return false;

            if (setting.Report.ReportType.GetCategory() == ReportType.NotTransactionSpecificReport) return true;

            if(OrderManager.SelectedOrder == null) return false;
            var transaction = OrderManager.SelectedOrder as TransactionDataGridItem;
            var tun = OrderManager.SelectedOrder as TransactionUnionDataGridItem;
            if (transaction == null && tun == null) return false;


            var transactionState = transaction != null ? transaction.TransactionState : tun.TransactionState;
            if (transactionState == null) return false;

            if (!CanReportExecute(transactionState, setting.Report.ReportGuid))
                return false;

            switch (setting.Report.ReportType.GetCategory())
            {
                case ReportType.SingleAndUnionTransactionReport:
                    return true;
                // Allowed for a union row or for the main transaction of a union.
                case ReportType.UnionTransactionReport:
                    if (tun != null) return true;
                    if (transaction.IsMainUnionTransaction) return true;
                    break;
                // Allowed only for a top-level transaction (Level 0) that is not inside a union.
                case ReportType.SingleTransactionReport:
                    if (transaction != null)
                    {
                        if (transaction.Level == 0)
                        {
                            return true;
                        }
                    }
                    break;
                case ReportType.NotTransactionSpecificReport:
                    return true;
            }

            return false;
        }
        #endregion

        public ICommand ReportSettingsCommand
        {
            get
            {
                return _reportSettingsCommand ??
                            (_reportSettingsCommand = new RelayCommand(ReportSettingsCommandExecuted, ReportSettingsCommandCanExecute));
            }

        }

        private void ReportSettingsCommandExecuted(object param)
        {

        }

        private bool ReportSettingsCommandCanExecute(object param)
        {
            var report = param as ReportSettingBase;
            return report != null && report.IsEnabled;
        }

        #region ImportOrderCommand

        public RibbonCommand ImportOrderCommand
        {
            get
            {
                return _importOrderCommand ?? (_importOrderCommand =
                    new RibbonCommand(ImportOrderCommandExecuted,
                    ImportOrderCommandCanExecute,
                    LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupGeneral.ButtonImport", "Label", "Import"),
                    "..\\Images\\NewDocument32.png",
                    "..\\Images\\NewDocument.png",
                    innerText: "ButtonImport"));
            }
        }

        private void ImportOrderCommandExecuted(object param)
        {
            string chosenFile = _fileChooserService.ChooseFile();
            if (chosenFile == null) return;
            // The selection is cleared before the import, so no stale row stays selected while the
            // orders reload.
            OrderManager.SelectedOrder = null;

            HandleFileSafely(chosenFile);
        }

        private bool ImportOrderCommandCanExecute(object param)
        {
            return true;
        }

        #endregion

        #region SettingsCommand

        public RibbonCommand SettingsCommand
        {
            get
            {
                return _settingsCommand ?? (_settingsCommand =
                    new RibbonCommand(SettingsCommandExecuted,
                    SettingsCommandCanExecute,
                    LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupGeneral.ButtonSettings", "Label", "Settings"),
                    "..\\Images\\Settings32.png",
                    "..\\Images\\Settings16.png",
                    innerText: "ButtonSettings"));
            }
        }

        private void SettingsCommandExecuted(object param)
        {
            var settingsVm = new SettingsViewModel(_loginService.LoggedInUser, _dialogService, _fileChooserService, _messageService, _reportManager, _licenseService);
            _dialogService.ShowDialog(settingsVm, 800, 700);

            // The ribbon is rebuilt only when the dialog is confirmed, because settings can change
            // which report and extra buttons exist.
            if (settingsVm.DialogResult == true)
            {
                CreateTabGroupsAndExtraButtons();
            }
        }

        private bool SettingsCommandCanExecute(object param)
        {
            return true;
        }

        #endregion

        #region ToggleTransactionListFilters

        public ICommand ToggleTransactionListFiltersCommand
        {
            get
            {
                return _toggleTransactionListFiltersCommand ?? (_toggleTransactionListFiltersCommand =
                    new RibbonCommand(ToggleTransactionListFiltersCommandExecuted,
                        ToggleTransactionListFiltersCommandCanExecute,
                        LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupGeneral.ButtonShowTransactionFilters", "Label", "Show filters"),
                        "..\\Images\\Filter32.png",
                        "..\\Images\\Filter16.png",
                        innerText: "ButtonToggleTransactionFilters"));
            }
        }

        private void ToggleTransactionListFiltersCommandExecuted(object param)
        {
            OrderManager.TransactionListFilters.IsVisible = !OrderManager.TransactionListFilters.IsVisible;

            // The button label follows the new visibility: "Hide" while the filters are shown.
            if (OrderManager.TransactionListFilters.IsVisible)
            {
                _toggleTransactionListFiltersCommand.Text = LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupGeneral.ButtonHideTransactionFilters", "Label", "Hide filters");
            }
            else
            {
                _toggleTransactionListFiltersCommand.Text = LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupGeneral.ButtonShowTransactionFilters", "Label", "Show filters");
            }
        }

        private bool ToggleTransactionListFiltersCommandCanExecute(object param)
        {
            return true;
        }

        #endregion

        #region BreakTransactionUnionCommand

        public RibbonCommand BreakTransactionUnionCommand
        {
            get
            {
                return _breakTransactionUnionCommand ?? (_breakTransactionUnionCommand =
                    new RibbonCommand(BreakTransactionUnionCommandExecuted,
                    BreakTransactionUnionCommandCanExecute,
                    LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupEtc.ButtonBreakTransactionUnion", "Label", "Break union"),
                    "..\\Images\\BreakUnifiedTransaction32.png",
                    "..\\Images\\BreakUnifiedTransaction16.png",
                    innerText: "ButtonBreakUnion"));
            }
        }

        private void BreakTransactionUnionCommandExecuted(object param)
        {
            var transactionUnion = OrderManager.SelectedOrder as TransactionUnionDataGridItem;
            if (transactionUnion == null) return;

            var message = LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.BreakUnionConfirmationQuerstion", "Text", "Are you sure you want to break union '{0}'?")
                .FormatEx(transactionUnion.TransactionNumber + " / " + transactionUnion.Title);
            var result = _messageService.ShowDialog(message, MessageType.Question, CommonButtonTypes.YesNo);
            if (result != MessageWindowResult.Yes) return;

            using (var context = _dataContextFactory.Create())
            {
                // Deletes only the union record and leaves the transactions themselves, which
                // return as root rows after the reload.
                TransactionUnion.Delete(context.TransactionUnionRepository.GetById(transactionUnion.TransactionUnionId), context);
                context.SaveChanges();
            }
            OrderManager.LoadOrders();
        }

        private bool BreakTransactionUnionCommandCanExecute(object param)
        {
            var transactionUnion = OrderManager.SelectedOrder as TransactionUnionDataGridItem;

            if (_publicSettings.SendingDoesNotLockTransactions)
            {
                return transactionUnion != null;
            }

            return transactionUnion != null && transactionUnion.Status == Transaction.StatusEnum.NotSent;
        }

        #endregion

        #region NewTransactionUnionCommand

        public RibbonCommand NewTransactionUnionCommand
        {
            get
            {
                return _newTransactionUnionCommand ?? (_newTransactionUnionCommand =
                    new RibbonCommand(NewTransactionUnionCommandExecuted,
                    NewTransactionUnionCommandCanExecute,
                    LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupEtc.ButtonNewTransactionUnion", "Label", "New union"),
                    "..\\Images\\UnifiedTransaction32.png",
                    "..\\Images\\UnifiedTransaction16.png",
                    innerText: "ButtonNewUnion"));
            }
        }

        /// <summary>
        /// Candidates are top-level transactions only. Unless SendingDoesNotLockTransactions is
        /// set, they must also be Open.
        /// </summary>
        private void NewTransactionUnionCommandExecuted(object param)
        {
            List<TransactionDataGridItem> filtered;
            if (_publicSettings.SendingDoesNotLockTransactions)
            {
                filtered = OrderManager.OrderTree.GetRoots().OfType<TransactionDataGridItem>()
                    .Where(o => o.Level == 0).ToList();

            }
            else
            {
                filtered = OrderManager.OrderTree.GetRoots().OfType<TransactionDataGridItem>()
                    .Where(o => o.Level == 0 && o.Status == Transaction.StatusEnum.NotSent).ToList();
            }
            var result = _objectSelectorService.Show(typeof(TransactionDataGridItem), filtered,
                new[]
                {
                    nameof(TransactionDataGridItem.TransactionNumber),
                    nameof(TransactionDataGridItem.CustomerName),
                    nameof(TransactionDataGridItem.Title),
                    nameof(TransactionDataGridItem.DateCreated)
                },
                new[]
                {
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnTransactionNumber", "Header", "#"),
                    LanguageDictionary.Current.Translate("Loc.Sales.TransactionView.TabUnits.ColumnName", "Header", "Customer"),
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnRoom", "Header", "Room"),
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnAddedOn", "Header", "Date added")
                });
            if (result == null) return;

            // An empty pick aborts the command. The first picked title is offered as the default
            // union name, and a cancelled prompt (null) aborts too.
            if (!result.OfType<TransactionDataGridItem>().Any()) return;
            var newUnionName = _dialogService.ShowPromptDialog(LanguageDictionary.Current.Translate("Loc.Sales.EnterTransactionUnionName", "Text", "Enter transaction union name:"), result.OfType<TransactionDataGridItem>().First().Title);
            if (newUnionName == null) return;

            if (result.Count == 0) return;
            IProgressContext progressContext = _progressService.CreateNewProgress();
            // Creation and reload run on a worker task under an indeterminate progress. An error
            // is shown, and the progress finished either way.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    progressContext.UpdateProgress(-1);
                    CreateNewTransactionUnion(result.Cast<TransactionDataGridItem>(), newUnionName);
                    OrderManager.LoadOrders();
                }
                catch (Exception ex)
                {
                    _messageService.ShowDialog(ex);
                }
                finally
                {
                    progressContext.Finish();
                }
            });
            _progressService.Show(progressContext);
        }

        private void CreateNewTransactionUnion(IEnumerable<TransactionDataGridItem> transactionDataGridItems, string newUnionName)
        {
            using (var context = _dataContextFactory.Create())
            {
                var transactions = transactionDataGridItems
                    .Select(o => context.TransactionRepository.GetById(o.TransactionId))
                    .ToList();
                context.TransactionUnionRepository.CreateTransactionUnion(
                    _messageService,
                    _loginService.LoggedInUser,
                    newUnionName,
                    transactions);
            }
        }

        private bool NewTransactionUnionCommandCanExecute(object param)
        {
            if (OrderManager == null || OrderManager.OrderTree == null) return false;

            //Return true if there exists root level, non-union transaction
            return OrderManager.OrderTree.GetRoots().OfType<TransactionDataGridItem>().Any(o => o.Level == 0);
        }

        #endregion

        #region AddTransactionToUnionCommand

        public RibbonCommand AddTransactionToUnionCommand
        {
            get
            {
                return _addTransactionToUnionCommand ?? (_addTransactionToUnionCommand =
                    new RibbonCommand(AddTransactionToUnionCommandExecuted,
                    AddTransactionToUnionCommandCanExecute,
                    LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupEtc.ButtonAddTransactionToUnion", "Label", "Add tr."),
                    "..\\Images\\Union_AddTransaction_32.png",
                    "..\\Images\\Union_AddTransaction_16.png",
                    innerText: "ButtonAddTransactionToUnion"));
            }
        }

        private void AddTransactionToUnionCommandExecuted(object param)
        {
            var unionParent = OrderManager.SelectedOrder as TransactionUnionDataGridItem;
            if (unionParent == null) return;

            List<TransactionDataGridItem> filtered;
            if (_publicSettings.SendingDoesNotLockTransactions)
            {
                filtered = OrderManager.OrderTree.GetRoots().OfType<TransactionDataGridItem>()
                    .Where(o => o.Level == 0).ToList();

            }
            else
            {
                filtered = OrderManager.OrderTree.GetRoots().OfType<TransactionDataGridItem>()
                    .Where(o => o.Level == 0 && o.Status == Transaction.StatusEnum.NotSent).ToList();
            }
            
            var list = _objectSelectorService.Show(typeof(TransactionDataGridItem), filtered,
                new[]
                {
                    nameof(TransactionDataGridItem.TransactionNumber),
                    nameof(TransactionDataGridItem.CustomerName),
                    nameof(TransactionDataGridItem.Title),
                    nameof(TransactionDataGridItem.DateCreated)
                },
                new[]
                {
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnTransactionNumber", "Header", "#"),
                    LanguageDictionary.Current.Translate("Loc.Sales.TransactionView.TabUnits.ColumnName", "Header", "Customer"),
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnRoom", "Header", "Room"),
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnAddedOn", "Header", "Date added")
                });
            if (list == null || list.Count == 0) return;

            using (new OverrideCursor(Cursors.Wait))
            {
                // Each transaction is added separately, so one failure is reported and the rest
                // still proceed. Rows that were added successfully leave the root list.
                foreach (var item in list.Cast<TransactionDataGridItem>())
                {
                    try
                    {
                        unionParent.AddTransactionToUnion(item);
                        OrderManager.OrderTree.RemoveRoot(item);
                    }
                    catch (InvalidOperationException ex)
                    {
                        _messageService.ShowDialog("Error adding transaction # {0} to union:\r\n{1}".FormatEx(item.TransactionNumber, ex.Message), ex);
                    }
                }
                // A union may not have a row provider yet, so one is created before its rows are
                // regenerated.
                if (unionParent.Data.PricingViewModel.RowProvider == null) unionParent.Data.PricingViewModel.CreateUnionRowProvider();
                unionParent.Data.PricingViewModel.RowProvider.RegenerateRowsCommand.Execute(null);
                // Collapsing and re-expanding around RefreshChildren makes the tree show the new
                // children.
                unionParent.IsExpanded = false;
                unionParent.RefreshChildren();
                if (unionParent.Data != null) unionParent.Data.Refresh();
                unionParent.IsExpanded = true;
            }
        }

        private bool AddTransactionToUnionCommandCanExecute(object param)
        {
            var unionParent = OrderManager.SelectedOrder as TransactionUnionDataGridItem;
            if (_publicSettings.SendingDoesNotLockTransactions)
            {
                return unionParent != null;
            }
            return unionParent != null && unionParent.Status == Transaction.StatusEnum.NotSent;
        }

        #endregion

        #region RemoveTransactionFromUnionCommand

        public RibbonCommand RemoveTransactionFromUnionCommand
        {
            get
            {
                return _removeTransactionFromUnionCommand ?? (_removeTransactionFromUnionCommand =
                    new RibbonCommand(RemoveTransactionFromUnionCommandExecuted,
                    RemoveTransactionFromUnionCommandCanExecute,
                    LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupEtc.ButtonRemoveTransactionFromUnion", "Label", "Remove tr."),
                    "..\\Images\\Union_RemoveTransaction_32.png",
                    "..\\Images\\Union_RemoveTransaction_16.png",
                    innerText: "ButtonRemoveTransactionFromUnion"));
            }
        }

        private void RemoveTransactionFromUnionCommandExecuted(object param)
        {
            using (new OverrideCursor(Cursors.Wait))
            {
                using (var context = _dataContextFactory.Create())
                {
                    var dataGridItem = OrderManager.SelectedOrder as TransactionDataGridItem;
                    var transaction = context.GetQuery<Transaction>().SingleOrDefault(o => o.Id == dataGridItem.TransactionId);
                    if (transaction == null)
                        throw new InvalidOperationException("Could not find transaction");
                    if (dataGridItem == null || transaction.TransactionUnion == null) return;

                    var parent = transaction.TransactionUnion;
                    if (parent == null) throw new InvalidOperationException("Cannot find parent union");
                    // Removing the last remaining child breaks the whole union instead of leaving
                    // it empty; the break command works on the union's own list row.
                    if (parent.CalculatedChildren.Count() == 1)
                    {
                        OrderManager.SelectedOrder = OrderManager.OrderTree.Collection.OfType<TransactionUnionDataGridItem>().Single(o => o.TransactionUnionId == parent.Id);
                        BreakTransactionUnionCommand.Execute(null);
                        return;
                    }
                    // The union's rows are regenerated after the removal and before saving, so the
                    // saved state no longer includes the removed transaction.
                    parent.RemoveTransaction(transaction, context);
                    parent.CreateRowProvider(context, _loginService.LoggedInUser).RegenerateRowsCommand.Execute(null);

                    context.SaveChanges();

                    OrderManager.LoadOrders(context);

                    //Row generation
                    var roomViewModel = new RoomRowProvider(transaction, new PricingDatabase(context));
                    roomViewModel.RegenerateRowsCommand.Execute(null);
                }
            }

        }

        /// <summary>
        /// Applies only to union children (Level &gt; 0). Unless SendingDoesNotLockTransactions is
        /// set, the child must be Open.
        /// </summary>
        private bool RemoveTransactionFromUnionCommandCanExecute(object param)
        {
            var dataGridItem = OrderManager.SelectedOrder as TransactionDataGridItem;
            if (dataGridItem == null) return false;
            if (dataGridItem.Level == 0) return false;

            if (dataGridItem.Status != Transaction.StatusEnum.NotSent && !_publicSettings.SendingDoesNotLockTransactions)
            {
                return false;
            }
           return true;
        }

        #endregion

        #region ArchiveTransactionsCommand

        public ICommand ArchiveTransactionsCommand
        {
            get
            {
                return _archiveTransactionsCommand ?? (_archiveTransactionsCommand =
                    new RibbonCommand(ArchiveTransactionsCommandExecuted, ArchiveTransactionsCommandCanExecute,
                        LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupArchiving.ButtonArchiveTransactions", "Label", "Archive"),
                        "..\\Images\\Archive32.png",
                        "..\\Images\\Archive16.png",
                        innerText: "ButtonArchiveTransactions"));
            }
        }

        private void ArchiveTransactionsCommandExecuted(object param)
        {
            var toBeArhived = OrderManager.OrderTree.GetRoots().ToList();
            var title = LanguageDictionary.Current.Translate("Loc.Sales.ChooseTransactionsToArchive", "Text", "Choose transactions to archive");

            var chosenItems = _objectSelectorService.Show(typeof(TransactionDataGridItem), toBeArhived,
                new[]
                {
                    nameof(TransactionDataGridItem.TransactionNumber),
                    nameof(TransactionDataGridItem.CustomerName),
                    nameof(TransactionDataGridItem.Title),
                    "TransactionState.Name",
                    nameof(TransactionDataGridItem.DateCreated)
                },
                new[]
                {
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnTransactionNumber", "Header", "#"),
                    LanguageDictionary.Current.Translate("Loc.Sales.TransactionView.TabUnits.ColumnName", "Header", "Customer"),
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnTitle", "Header", "Title"),
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnState", "Header", "State"),
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnAddedOn", "Header", "Date added")
                },
                header: title);

            if (chosenItems == null) return;

            // The selection replaces the candidate list. An empty selection aborts before an
            // archive database is asked for.
            toBeArhived = chosenItems.OfType<IOrderDataGridItem>().ToList();
            if (!toBeArhived.Any()) return;

            var chosenDatabase = ChooseArchiveDatabase();
            if (chosenDatabase == null) return;

            IProgressContext progressContext = _progressService.CreateNewProgress();
            var task = Task.Factory.StartNew(() => ArchiveTransactions(toBeArhived, chosenDatabase, progressContext));
            _progressService.Show(progressContext);
            // Blocks until archiving finishes, then shows each returned message in its own dialog.
            task.Wait();
            var messages = task.Result;
            foreach (var message in messages)
            {
                _messageService.ShowDialog(message);
            }
        }

        private bool ArchiveTransactionsCommandCanExecute(object param)
        {
            return OrderManager != null && OrderManager.OrderTree != null;
        }

        private ArchiveDatabase ChooseArchiveDatabase()
        {
            ArchiveDatabase selectedDatabase;
            using (var context = _dataContextFactory.Create())
            {
                var title = LanguageDictionary.Current.Translate("Loc.Sales.ChooseArchiveDatabase", "Text", "Choose the database you want to use");
                var databases = context.ArchiveDatabaseRepository.GetActiveArchiveDatabases().ToList();
                var chosenDatabases = _objectSelectorService.Show(typeof(ArchiveDatabase), databases, new[] {"Name"}, new[]
                {
                    LanguageDictionary.Current.Translate("Loc.Sales.ColumnArchiveDatabaseName", "Header", "Name"),
                }, false, false, title);
                if (chosenDatabases == null) return null;

                var databaseList = chosenDatabases.OfType<ArchiveDatabase>().ToList();
                if (!databaseList.Any()) return null;
                // Only the first chosen database is used. It must still pass CanBeUsed, whose
                // message is shown when it fails.
                selectedDatabase = databaseList.First();
            }

            var message = (string) null;
            if (!selectedDatabase.CanBeUsed(out message))
            {
                _messageService.ShowDialog(message, MessageType.Error);
                return null;
            }
            return selectedDatabase;
        }

        #endregion

        #region BrowseArchiveCommand

        public ICommand BrowseArchiveCommand
        {
            get
            {
                return _browseArchiveCommand ?? (_browseArchiveCommand =
                    new RibbonCommand(BrowseArchiveCommandExecuted, BrowseArchiveCommandCanExecute,
                        LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupArchiving.ButtonBrowseArchive", "Label", "Browse archive"),
                        "..\\Images\\ArchiveBrowse32.png",
                        "..\\Images\\ArchiveBrowse16.png",
                        innerText: "ButtonBrowseArchive"));
            }
        }

        private void BrowseArchiveCommandExecuted(object param)
        {
            using (var context = _dataContextFactory.Create())
            {
                var viewModel = new ArchiveBrowserViewModel(
                    context.ArchiveDatabaseRepository.GetActiveArchiveDatabases(),
                    _loginService,
                    _reportManager,
                    _progressService,
                    _log);
                _dialogService.ShowDialog(viewModel, 800, 700);
            }
        }

        private bool BrowseArchiveCommandCanExecute(object param)
        {
            return true;
        }

        #endregion

        #region AboutCommand

        public ICommand AboutCommand
        {
            get
            {
                return _aboutCommand ?? (_aboutCommand = new RelayCommand(AboutCommandExecuted, AboutCommandCanExecute));
            }
        }

        private void AboutCommandExecuted(object param)
        {
            using (var context = _dataContextFactory.Create())
            {
                _dialogService.ShowDialog(new AboutBoxViewModel(context, _licenseService, _dialogService));
            }
        }

        private bool AboutCommandCanExecute(object param)
        {
            return true;
        }

        #endregion

        #region HelpCommand

        public ICommand HelpCommand
        {
            get
            {
                return _helpCommand ?? (_helpCommand = new RelayCommand(HelpCommandExecuted, HelpCommandCanExecute));
            }
        }

        private void HelpCommandExecuted(object param)
        {
            Process.Start("http://www.vendor.example/wp-content/normera/normera-kaytto-opas.html");
        }

        private bool HelpCommandCanExecute(object param)
        {
            return true;
        }

        #endregion

        #region LogoutCommand

        public ICommand LogoutCommand
        {
            get
            {
                return _logoutCommand ?? (_logoutCommand = new RelayCommand(LogoutCommandExecuted, LogoutCommandCanExecute));
            }
        }

        private void LogoutCommandExecuted(object param)
        {
            // Polling stops before logout, so no poll runs without a logged-in user.
            if (_stateUpdater != null)
                _stateUpdater.Stop();
            _loginService.Logout();
            _loginService.ForgetRememberMeLoginInfo();
            // Read by the caller after Close to tell a logout apart from a plain exit.
            UserLoggedOutLastTime = true;
            Close();
        }

        public bool UserLoggedOutLastTime { get; private set; }

        private bool LogoutCommandCanExecute(object param)
        {
            return true;
        }
        #endregion

        #region ExitCommand

        public ICommand ExitCommand
        {
            get
            {
                return _exitCommand ?? (_exitCommand = new RelayCommand(ExitCommandExecuted, ExitCommandCanExecute));
            }
        }

        private void ExitCommandExecuted(object param)
        {
            Close();
        }

        private bool ExitCommandCanExecute(object param)
        {
            return true;
        }
        #endregion

        #region SendSelectedOrderCommand

        public RibbonCommand SendSelectedOrderCommand
        {
            get
            {
                // Use the configured send button text, or the translated default "Send" otherwise.
                string sendButtonText = (String.IsNullOrWhiteSpace(_publicSettings.SendButtonText) ?
                    LanguageDictionary.Current.Translate("Loc.Sales.MainViewRibbon.TabHome.GroupEtc.ButtonSend", "Label", "Send")
                    : _publicSettings.SendButtonText);

                return _sendSelectedOrderCommand ?? (_sendSelectedOrderCommand =
                    new RibbonCommand(SendSelectedOrderCommand_Executed,
                    SendSelectedOrderCommand_CanExecute,
                    sendButtonText,
                    "..\\Images\\Send32.png",
                    "..\\Images\\Send16.png",
                    innerText: "ButtonSend2"));
            }
        }

        private bool SendSelectedOrderCommand_CanExecute(object param)
        {
            return CanSendOrder(Transaction.SendTransactionType.NewTransaction, OrderManager.SelectedOrder);
        }

        private void SendSelectedOrderCommand_Executed(object param)
        {
            // This guard flag stops re-entry while a send is running. The finally block always
            // clears it.
            if (sendSelectedOrderRunning) return; //Do not allow multiple send operations at a time

            try
            {
                sendSelectedOrderRunning = true;

                Transaction.SendTransactionType sendType = Transaction.SendTransactionType.NewTransaction;
                // A SendTransactionType parameter overrides the default NewTransaction send type.
                if(param != null && param is Transaction.SendTransactionType)
                {
                    sendType = (Transaction.SendTransactionType)param;
                }

                SendOrder(sendType, OrderManager.SelectedOrder);
            }
            catch
            {
                throw;
            }
            finally
            {
                sendSelectedOrderRunning = false;
            }
        }

        public void SendOrder(Transaction.SendTransactionType sendType, object order)
        {
            if (!CanSendOrder(sendType, order)) return;

            var transactionDataGridItem = order as TransactionDataGridItem;
            var tunDataGridItem = order as TransactionUnionDataGridItem;

            bool alwaysSendAttachments = _publicSettings.SendAttachmentsWithTransaction == SendAttachmentsWithTransactionOption.SendAlways;

            using (var context = _dataContextFactory.Create())
            {
                TransactionUnion transactionUnion = null;
                Transaction transaction = null;

                // A union's main transaction is sent as its whole union, and any other transaction
                // is sent alone.
                if (transactionDataGridItem != null && transactionDataGridItem.IsMainUnionTransaction)
                {
                    transactionUnion = context.GetQuery<TransactionUnion>().SingleOrDefault(o => o.MainTransaction.Id == transactionDataGridItem.TransactionId);
                }
                else if (transactionDataGridItem != null && !transactionDataGridItem.IsMainUnionTransaction)
                {
                    transaction = context.TransactionRepository.GetById(transactionDataGridItem.TransactionId);
                }
                else if (tunDataGridItem != null)
                {
                    transactionUnion = context.TransactionUnionRepository.GetById(tunDataGridItem.TransactionUnionId);
                }
                else
                {
                    _messageService.ShowDialog("Could not get neither selected transaction nor union");
                    return;
                }
                TransactionSenderResult result;
                if (transaction != null)
                {
                    transaction.SendType = sendType;
                    result = _transactionSender.SendTransaction(transaction, context, alwaysSendAttachments);
                    if (result != TransactionSenderResult.Success)
                    {
                        var transactionErrorMessage = TransactionSenderResultToErrorMessage(result);
                        _messageService.ShowDialog(transactionErrorMessage, MessageType.Error);
                    }
                    // Reset on both success and failure, so a later send starts from
                    // NewTransaction.
                    transaction.SendType = Transaction.SendTransactionType.NewTransaction; //Reset in-memory state as we already have the immutable state in the DB
                }
                else
                {
                    transactionUnion.SendType = sendType;
                    result = _transactionSender.SendTransactionUnion(transactionUnion, context, alwaysSendAttachments);
                    if (result != TransactionSenderResult.Success)
                    {
                        var transactionErrorMessage = TransactionSenderResultToErrorMessage(result);
                        _messageService.ShowDialog(transactionErrorMessage, MessageType.Error);
                    }
                    transactionUnion.SendType = Transaction.SendTransactionType.NewTransaction; //Reset in-memory state as we already have the immutable state in the DB
                }
            }
        }

        private string TransactionSenderResultToErrorMessage(TransactionSenderResult result)
        {
            switch(result)
            {
                case TransactionSenderResult.Success:
                    return "Success";
                case TransactionSenderResult.FailUnknownReason:
                    return LanguageDictionary.Current.Translate("Loc.Sales.TransactionSender.SendingFailed", "Text", "Sending failed - check that the supplier configuration is valid and that the receiving server is accessible/online.");
                case TransactionSenderResult.FailMustAcceptSendingTerms:
                    return LanguageDictionary.Current.Translate("Loc.Sales.TransactionSender.SendingFailed.FailMustAcceptSendingTerms", "Text", "Sending failed - you must accept terms of suppliers.");
                default:
                    return "Unknown sender result ({0}) - contact Example Software Ltd for help".FormatEx(result);
            }
        }

        private bool CanSendOrder(Transaction.SendTransactionType sendType, object order)
        {
            var transactionDataGridItem = order as TransactionDataGridItem;
            if (transactionDataGridItem != null) return transactionDataGridItem.CanSend(sendType);

            var tunDataGridItem = order as TransactionUnionDataGridItem;
            return tunDataGridItem != null && tunDataGridItem.CanSend(sendType);
        }
        #endregion

        private void HandleFileSafely(string fileName)
        {
            var progress = _progressService.CreateNewProgress();
            var task = Task.Factory.StartNew(() =>
            {
                TransactionImporter.HandleFileSafelyInternal(fileName, progress, _log, _loginService);
            });
            _progressService.Show(progress);
            // The import task is not awaited. The reload runs under its own progress bar after the
            // import progress is shown.
            Mouse.OverrideCursor = null;
            OrderManager.LoadOrdersWithProgressBar();
        }


        public object ReceiveMessage(Message message, object param)
        {
            if (message == PublicMessages.RefreshOrders)
            {
                OrderManager.LoadOrders();
                return 1;
            }

            if (message == PublicMessages.SettingsSavedMessage)
            {
                if(ReportSpecificSettingsViewModel != null)
                {
                    ReportSpecificSettingsViewModel.Context.Dispose();
                }

                // This context is not disposed here. It stays owned by the new settings view model
                // and data provider, and the next settings save disposes it through
                // Context.Dispose.
                var context = _dataContextFactory.Create();
                ReportSpecificSettingsViewModel = new ReportSpecificSettingsViewModel(context, (User)_loginService.LoggedInUser, _reportManager);
                ReportSpecificSettingsViewModel.Init();

                _normeRaDataProvider = new NormeRaDataProvider(this, _reportManager, _messageService, context);

                // FUSION: Replace current report generators with _normeRaDataProvider
                foreach (var report in _reportManager.Reports)
                {
                    report.Initialize(_normeRaDataProvider);

                    if (report.Settings != null)
                    {
                        report.Settings.Load(_reportManager);
                    }
                }

                // Assigning the same value re-triggers selection handling, which refreshes pricing
                // after the settings change.
                OrderManager.SelectedOrder = OrderManager.SelectedOrder; // This refreshes pricing changes if needed
                AddOrRemoveSendButton();
                return null;
            }

            return null;
        }

        private void AddOrRemoveSendButton()
        {
            if (_publicSettings.SendFunctionalityEnabled)
            {
                // Checked with Contains so repeated calls never add the send button twice.
                if (_generalTabGroup.Items.Contains(SendSelectedOrderCommand)) return;
                _generalTabGroup.Items.Add(SendSelectedOrderCommand);
            }
            else
            {
                if (_generalTabGroup.Items.Contains(SendSelectedOrderCommand))
                {
                    _generalTabGroup.Items.Remove(SendSelectedOrderCommand);
                }

            }
        }

        internal void HandleFile(string filePath)
        {
            string text = LanguageDictionary.Current.Translate("Loc.Sales.NewFileDetected", "Text", "A new design was detected in Fusion export folder: {0}. Do you want to import it?");
            text = string.Format(CultureInfo.CurrentCulture, text, FusionDecoder.FusionDecoder.GetRoomAndCustomerName(filePath));
            var result = _messageService.ShowDialog(text, MessageType.Question, CommonButtonTypes.YesNo);
            if (result != MessageWindowResult.Yes) return;
            HandleFileSafely(filePath);
        }


        /// <summary>
        /// Status changes are copied to the matching rows. A union main transaction's status is
        /// also mirrored on its union row, and the polled id list is rebuilt at the end.
        /// </summary>
        private void OnTransactionStatesUpdated(object sender, ProgressChangedEventArgs e)
        {
            var list = e.UserState as ConcurrentQueue<ResultStruct>;
            if (list != null)
            {
                foreach (var item in list)
                {
                    var modelItem = OrderManager.OrderTree.Collection.OfType<TransactionDataGridItem>().FirstOrDefault(o => o.TransactionId == item.Guid);
                    if (modelItem != null)
                    {
                        modelItem.Status = item.CurrentStatus;

                        if (modelItem.IsMainUnionTransaction)
                        {
                            var tunModelItem = OrderManager.OrderTree.Collection.OfType<TransactionUnionDataGridItem>().FirstOrDefault(o => o.Children.Contains(modelItem));
                            if (tunModelItem != null)
                            {
                                tunModelItem.Status = item.CurrentStatus;
                            }
                        }
                    }
                }
            }
            RefreshStateUpdater();
        }

        /// <summary>
        /// Polls top-level transactions in a pending state. A pending union is polled through the
        /// id of its main transaction.
        /// </summary>
        private void RefreshStateUpdater()
        {
            var context = _dataContextFactory.Create();
            var list = OrderManager.OrderTree.GetRoots().OfType<TransactionDataGridItem>().Where(o => IsPendingState(o.Status)).Select(o => o.TransactionId).ToList();
            var tunList = OrderManager.OrderTree.Collection.OfType<TransactionUnionDataGridItem>().Where(o => IsPendingState(o.Status)).Select(o => o.TransactionUnionId).ToList();
            foreach (var tunId in tunList.ToList())
            {
                var tun = context.TransactionUnionRepository.GetById(tunId);
                list.Add(tun.MainTransaction.Id); 
            }
            _stateUpdater.SetIdList(list);
        }

        public ICommand OpenRecentItemCommand
        {
            get { return _openRecentItemCommand ?? (_openRecentItemCommand = new RelayCommand(OpenRecentItemCommandExecuted, OpenRecentItemCommandCanExecute)); }
        }

        private void OpenRecentItemCommandExecuted(object param)
        {
            var itemToSearch = param as IOrderDataGridItem;
            if (itemToSearch == null) return;

            var recent = OrderManager.OrderTree.GetRoots().FirstOrDefault(o => o.TransactionNumber == itemToSearch.TransactionNumber);
            if (recent == null) return;
            OrderManager.SelectedOrder = recent;
        }

        private bool OpenRecentItemCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Pending means any status except NotSent, Sent, CalculationError and Error; those four
        /// are treated as settled and are not polled.
        /// </summary>
        internal static bool IsPendingState(Transaction.StatusEnum status)
        {
            return status != Transaction.StatusEnum.NotSent && status != Transaction.StatusEnum.Sent && status != Transaction.StatusEnum.CalculationError && status != Transaction.StatusEnum.Error;
        }
    }
}
