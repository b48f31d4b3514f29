/*
 * Backs the General tab of a transaction editor. It exposes transaction and customer fields for
 * binding, writes each edit straight into the Transaction entity, and saves through the shared
 * data context unless a load is in progress. Loading is deferred until the tab is selected:
 * OnSelected calls Load, which returns early once Customer has been set. It fills display copies,
 * the image, the grouped custom fields and the ERP status while _isLoading suppresses saves.
 * Commands open dialogs and selectors for the image, dealer, owner, state, log, supplier metadata
 * and settings, and refresh the ERP status on a background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Common.Licensing;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.UserManagement;
using Common.UI.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common.UI;
using static Common.UI.FilteringDataGrid;
using Common.UI.Windows;
using NormeRa.Helpers;
using NormeRa.ViewModels.Wrappers;
using Tomers.WPF.Localization;
using MessageBox = System.Windows.MessageBox;
using System.Threading.Tasks;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
    /// <summary>
    /// Display supplies the localized tab header, and the OnSelected override starts the deferred
    /// load.
    /// </summary>
    public class GeneralTabViewModel: TabViewModel
    {
        /// <summary>
        /// Every setter and command persists its change by calling SaveChanges on this context.
        /// Owner changes in archive mode also use it to find or create the archive user group.
        /// </summary>
        private readonly ISalesDataContext _context;
        /// <summary>
        /// Constructor flag that makes the tab read-only whatever the transaction's state.
        /// LoadCustomFields reads it directly to lock custom fields.
        /// </summary>
        private readonly bool _isReadOnly;
        /// <summary>
        /// True only while Load copies data. Setters check it to skip SaveChanges, and
        /// OfferValidUntil also skips its TransactionChanged message.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Set while an ERP status request is running, so a second request is not started until the
        /// continuation clears it.
        /// </summary>
        private bool _isGettingErpStatus;
        /// <summary>
        /// Display copy filled by Dealer.CopyDataFrom. It is refreshed after the dealer dialog
        /// closes, while edits go to Transaction.Dealer.
        /// </summary>
        private Dealer _dealer;
        /// <summary>
        /// Display copy of the transaction's customer. Being non-null is the marker Load uses to
        /// treat the tab as already loaded.
        /// </summary>
        private Customer _customer;
        private BitmapImage _transactionImage;
        private string _erpStatus;
        private ICommand _setTransactionImageCommand;
        private ICommand _removeTransactionImageCommand;
        private ICommand _setOwnerCommand;
        private ICommand _showLogCommand;
        private ICommand _changeTransactionStateCommand;
        private ICommand _refreshErpStatusCommand;
        private ICommand _editDealerCommand;
        private ICommand _showSupplierMetadataCommand;
        /// <summary>
        /// Passed to Transaction.IsEditable and Transaction.IsGeneralTextEditable, so sent
        /// transactions can still be editable when this is true.
        /// </summary>
        private readonly bool _sentTransactionsAreEditable;
        private ICommand _openTransactionSettingsCommand;
        /// <summary>
        /// Changes where custom field definitions are read from and how a new owner is assigned.
        /// </summary>
        private bool _isArchiveViewMode;
        private short? _deliveryTimeDays;
        private ICommand _toggleViewSettingsCommand;
        /// <summary>
        /// Backing value flipped by ToggleViewSettingsCommand.
        /// </summary>
        private bool _openTransactionSettingsCommandEnabled;

        /// <summary>
        /// Created at the end of Load over the transaction customer's address. Null before the tab
        /// is first selected.
        /// </summary>
        public AddressViewModel CustomerAddressViewModel { get; set; }
        /// <summary>
        /// Created at the end of Load over the transaction customer's delivery address. Null before
        /// the tab is first selected.
        /// </summary>
        public AddressViewModel DeliveryAddressViewModel { get; set; }
        /// <summary>
        /// Only validates and stores its arguments; no data is read until the tab is selected. A
        /// null transaction or context throws ArgumentNullException.
        /// </summary>
        public GeneralTabViewModel(Transaction transaction, ISalesDataContext context, bool isReadOnly, bool showOwner, bool sentTransactionsAreEditable, bool isArchiveViewMode)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            _context = context;
            _isReadOnly = isReadOnly;
            Transaction = transaction;
            ShowOwner = showOwner;
            _sentTransactionsAreEditable = sentTransactionsAreEditable;
            _isArchiveViewMode = isArchiveViewMode;
            // Both collections start empty. LoadCustomFields fills them with groups of custom
            // field editors.
            GeneralCustomFields = new ObservableCollection<CustomFieldEditorViewModel>();
            CustomerCustomFields = new ObservableCollection<CustomFieldEditorViewModel>();
            // Stays empty until Load copies Transaction.ErpState or a refresh completes.
            _erpStatus = string.Empty;
            IsGettingErpStatus = false;
        }

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabGeneral", "Header", "General"); }
        }

        public Transaction Transaction { get; private set; }

        /// <summary>
        /// The constructor flag wins. Otherwise the transaction itself decides, given whether sent
        /// transactions may be edited. Commands use this value in their CanExecute checks.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (_isReadOnly)
                {
                    return true;
                }

                return !Transaction.IsEditable(_sentTransactionsAreEditable, true);
            }
        }

        public Customer Customer
        {
            get
            {
                return _customer;
            }

            private set
            {
                _customer = value;
                OnPropertyChanged("Customer");
            }
        }

        public Dealer Dealer
        {
            get
            {
                return _dealer;
            }

            private set
            {
                _dealer = value;
                OnPropertyChanged("Dealer");
            }
        }

        public long TransactionNumber
        {
            get { return Transaction.TransactionNumber; }
        }

        /// <summary>
        /// A transaction inside a union that is not the union's main transaction reports null, so
        /// only the main transaction or a standalone one shows a state.
        /// </summary>
        public TransactionState TransactionState
        {
            get
            {
                if (Transaction.TransactionUnion != null && !IsMainUnionTransaction)
                {
                    return null;
                }

                return Transaction.State;
            }

            // Applies the state through Transaction.SetState, raises the change, then saves unless
            // loading. ChangeTransactionStateCommandExecuted is the caller in this class.
            private set
            {
                Transaction.SetState(value, true);
                OnPropertyChanged("TransactionState");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public DateTime OfferValidUntil
        {
            get
            {
                return Transaction.OfferValidUntil;
            }

            // Besides saving, broadcasts TransactionChanged with the transaction so other
            // listeners can react to the new validity date. Both steps are skipped during load.
            set
            {
                Transaction.OfferValidUntil = value;
                OnPropertyChanged("OfferValidUntil");

                if (!_isLoading)
                {
                    Messenger.Send(PublicMessages.TransactionChanged, Transaction);
                    _context.SaveChanges();
                }
            }
        }

        public short? DeliveryTimeDays
        {
            get { return Transaction.DeliveryTimeDays; }
            // Also raises the change for CalculatedDeliveryDateIfOrderedNow, because that text is
            // derived from this value.
            set
            {
                Transaction.DeliveryTimeDays = value;
                OnPropertyChanged("DeliveryTimeDays");
                OnPropertyChanged("CalculatedDeliveryDateIfOrderedNow");
                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public short Quantity
        {
            get
            {
                return Transaction.Quantity;
            }

            // Values below 1 are stored as 1: entering 0 or -3 saves 1. The change notification
            // comes after clamping, so a bound field rereads 1.
            set
            {
                Transaction.Quantity = value < 1 ? (short)1 : value;
                OnPropertyChanged("Quantity");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// This and the following customer properties read and write Transaction.Customer directly,
        /// not the Customer display copy. Each setter notifies under its own name and saves
        /// immediately unless loading.
        /// </summary>
        public string Name1
        {
            get
            {
                return Transaction.Customer.Name1;
            }

            set
            {
                Transaction.Customer.Name1 = value;
                OnPropertyChanged("Name1");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public string Name2
        {
            get
            {
                return Transaction.Customer.Name2;
            }

            set
            {
                Transaction.Customer.Name2 = value;
                OnPropertyChanged("Name2");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public string Email
        {
            get
            {
                return Transaction.Customer.Email;
            }

            set
            {
                Transaction.Customer.Email = value;
                OnPropertyChanged("Email");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public string Fax
        {
            get
            {
                return Transaction.Customer.Fax;
            }

            set
            {
                Transaction.Customer.Fax = value;
                OnPropertyChanged("Fax");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public string BusinessPhone
        {
            get
            {
                return Transaction.Customer.BusinessPhone;
            }

            set
            {
                Transaction.Customer.BusinessPhone = value;
                OnPropertyChanged("BusinessPhone");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public string HomePhone
        {
            get
            {
                return Transaction.Customer.HomePhone;
            }

            set
            {
                Transaction.Customer.HomePhone = value;
                OnPropertyChanged("HomePhone");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public string Mobile
        {
            get
            {
                return Transaction.Customer.Mobile;
            }

            set
            {
                Transaction.Customer.Mobile = value;
                OnPropertyChanged("Mobile");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Same pattern for the company flag; CompanyName and BusinessId below follow it as well.
        /// </summary>
        public bool IsCompany
        {
            get
            {
                return Transaction.Customer.IsCompany;
            }

            set
            {
                Transaction.Customer.IsCompany = value;
                OnPropertyChanged("IsCompany");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        public string CompanyName
        {
            get
            {
                return Transaction.Customer.CompanyName;
            }

            set
            {
                Transaction.Customer.CompanyName = value;
                OnPropertyChanged("CompanyName");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Localized header for custom field groups whose definition has a null or empty title.
        /// </summary>
        public string DefaultGroupTitle
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneral.DefaultGroupTitle", "Text", "General fields");
            }
        }

        public string BusinessId
        {
            get
            {
                return Transaction.Customer.BusinessId;
            }

            set
            {
                Transaction.Customer.BusinessId = value;
                OnPropertyChanged("BusinessId");

                if (!_isLoading)
                {
                    _context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Null when no delivery time is set; otherwise the current local time moved forward by
        /// that many working days.
        /// </summary>
        private DateTime? GetCalculatedDeliveryDateIfOrderedNow()
        {
            if (DeliveryTimeDays == null)
            {
                return default (DateTime?);
            }

            return AddWorkingDays(DateTime.Now, DeliveryTimeDays.Value);
        }

        /// <summary>
        /// Shows "-" when there is no delivery time, otherwise the date in the current culture's
        /// short date format. For example, 1 day entered on a Friday gives the following Monday.
        /// </summary>
        public string CalculatedDeliveryDateIfOrderedNow
        {
            get
            {
                var calculatedDate = GetCalculatedDeliveryDateIfOrderedNow();
                if (!calculatedDate.HasValue) return "-";
                return calculatedDate.Value.ToShortDateString();
            }
        }

        /// <summary>
        /// Steps one calendar day at a time in the direction of the sign, and only Monday to Friday
        /// consume the count. Friday +1 steps to Saturday and Sunday without counting, then Monday
        /// brings the count to 0, so Monday is returned. A count of 0 returns the input unchanged,
        /// and the time of day is kept.
        /// </summary>
        private DateTime AddWorkingDays(DateTime dateTime, int workingDaysToAdd)
        {
            var addDirection = workingDaysToAdd < 0 ? -1 : 1;
            var newDateTime = dateTime;

            while (workingDaysToAdd != 0)
            {
                newDateTime = newDateTime.AddDays(addDirection);
                if (newDateTime.DayOfWeek != DayOfWeek.Saturday && newDateTime.DayOfWeek != DayOfWeek.Sunday)
                {
                    // Subtracting the direction moves the count toward zero for both signs. With
                    // -2, one weekday step gives -2 - (-1) = -1.
                    workingDaysToAdd -= addDirection;
                }
            }
            return newDateTime;
        }

        /// <summary>
        /// Set from the stored bytes in LoadTransactionImage, from a chosen file in
        /// SetTransactionImageCommandExecuted, and cleared by the remove command. Its null state
        /// also gates that command.
        /// </summary>
        public BitmapImage TransactionImage
        {
            get
            {
                return _transactionImage;
            }

            private set
            {
                _transactionImage = value;
                OnPropertyChanged("TransactionImage");
            }
        }

        public bool ShowOwner { get; private set; }

        /// <summary>
        /// Shows "-" without an owner. Otherwise it shows the salesperson name, falling back to the
        /// username when the name is blank or whitespace. The owner commands raise its change after
        /// saving.
        /// </summary>
        public string OwnerDisplay
        {
            get
            {
                if (Transaction.Owner == null)
                {
                    return "-";
                }

                if (String.IsNullOrWhiteSpace(Transaction.Owner.SalespersonName))
                {
                    return Transaction.Owner.Username;
                }

                return Transaction.Owner.SalespersonName;
            }
        }

        public bool IsSent
        {
            get
            {
                return Transaction.IsSent;
            }
        }

        /// <summary>
        /// True only for a union member that is not the union's main transaction; a standalone
        /// transaction gives false.
        /// </summary>
        public bool IsInUnionNotMain
        {
            get
            {
                return Transaction.TransactionUnion != null && Transaction.TransactionUnion.MainTransaction != Transaction;
            }
        }

        public bool IsMainUnionTransaction
        {
            get
            {
                return Transaction.TransactionUnion != null && Transaction.TransactionUnion.MainTransaction == Transaction;
            }
        }

        public bool IsArchiveViewMode
        {
            get
            {
                return _isArchiveViewMode;
            }
        }

        /// <summary>
        /// Requires both a sent transaction and the public setting that enables ERP status display.
        /// </summary>
        public bool ShowErpStatus
        {
            get
            {
                return IsSent && Services.Get<IPublicSettings>().ShowTransactionErpStatus;
            }
        }

        public string ErpStatus
        {
            get
            {
                return _erpStatus;
            }

            set
            {
                _erpStatus = value;
                OnPropertyChanged("ErpStatus");
            }
        }

        /// <summary>
        /// Raised on change so the view can reflect a running request.
        /// RefreshErpStatusCommandExecuted sets it before starting and the continuation clears it.
        /// </summary>
        public bool IsGettingErpStatus
        {
            get
            {
                return _isGettingErpStatus;
            }

            set
            {
                _isGettingErpStatus = value;
                OnPropertyChanged("IsGettingErpStatus");
            }
        }

        /// <summary>
        /// Groups of custom field editors for definitions located on the general area.
        /// CustomerCustomFields receives every other location.
        /// </summary>
        public ObservableCollection<CustomFieldEditorViewModel> GeneralCustomFields { get; private set; }
        public ObservableCollection<CustomFieldEditorViewModel> CustomerCustomFields { get; private set; }

        /// <summary>
        /// Runs on each selection, but only the first call does work, because Load returns once
        /// Customer is set.
        /// </summary>
        protected override void OnSelected()
        {
            Load();
        }

        private void Load()
        {
            // Customer is assigned in Load, so this early return makes later selections keep the
            // loaded state.
            if (Customer != null)
            {
                return;
            }

            // Raised before the copies and loads so the values assigned here do not trigger
            // SaveChanges.
            _isLoading = true;
            // Customer and Dealer are fresh objects filled by CopyDataFrom, so the bound copies
            // are separate from the entities that setters and dialogs modify.
            Customer = Customer.CreateCustomer();
            Customer.CopyDataFrom(Transaction.Customer);

            Dealer = Dealer.CreateDealer();
            Dealer.CopyDataFrom(Transaction.Dealer);
            LoadTransactionImage();
            LoadCustomFields();
            ErpStatus = Transaction.ErpState;
            _isLoading = false;

            // The address view models are built after the loading flag is cleared and work on the
            // transaction's own address objects.
            CustomerAddressViewModel = new AddressViewModel(_context, Transaction.Customer.Address);
            DeliveryAddressViewModel = new AddressViewModel(_context, Transaction.Customer.DeliveryAddress);
        }

        private void LoadTransactionImage()
        {
            // No stored image clears the displayed one.
            if (Transaction.Image == null)
            {
                TransactionImage = null;
                return;
            }

            // The BitmapImage is built and assigned on the application dispatcher thread, because
            // it is a WPF object bound by the view. The MemoryStream wraps the stored bytes.
            Application.Current.Dispatcher.Invoke(() =>
                                                  {
                                                      var image = new BitmapImage();
                                                      image.BeginInit();
                                                      image.StreamSource = new MemoryStream(Transaction.Image);
                                                      image.EndInit();
                                                      TransactionImage = image;
                                                  });
        }

        /// <summary>
        /// Definitions come from the transaction's own stored values in archive mode, or from all
        /// transaction-scope definitions in the repository otherwise. Only those flagged
        /// ShowOnMainTab are kept, in their Order sequence, and each is matched to the
        /// transaction's value and editability before AddGeneralText groups it. Only
        /// GeneralCustomFields is cleared here.
        /// </summary>
        internal void LoadCustomFields()
        {
            GeneralCustomFields.Clear();

            IEnumerable<GeneralText> showOnMainTabGeneralTexts;

            if (IsArchiveViewMode)
            {
                // In archive mode only definitions that already have a value on this transaction
                // appear, because they are reached through Transaction.GeneralTexts.
                showOnMainTabGeneralTexts = Transaction.GeneralTexts.Select(o => o.GeneralText).Where(o => o.ShowOnMainTab).OrderBy(o => o.Order).ToList();
            }
            else
            {
                showOnMainTabGeneralTexts = _context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).Where(o => o.ShowOnMainTab).OrderBy(o => o.Order).ToList();
            }

            foreach (var generalText in showOnMainTabGeneralTexts)
            {
                // Null when the transaction has no value for this definition. SingleOrDefault
                // throws if more than one value refers to the same definition.
                GeneralTextValue value = Transaction.GeneralTexts.SingleOrDefault(o => o.GeneralText == generalText);
                bool generalTextEditable = Transaction.IsGeneralTextEditable(generalText, _sentTransactionsAreEditable);

                // The constructor's read-only flag overrides the transaction's own editability
                // rule for every field.
                generalTextEditable = generalTextEditable && !_isReadOnly;

                AddGeneralText(generalText, value, generalTextEditable);
            }
        }

        /// <summary>
        /// Adds a new GeneralText to the view model
        /// </summary>
        /// <param name="generalText">General Text</param>
        /// <param name="value">Value for the General Text (currently stored)</param>
        /// <param name="generalTextEditable">Determines if the General Text is editable</param>
        private void AddGeneralText(GeneralText generalText, GeneralTextValue value, bool generalTextEditable)
        {
            ObservableCollection<CustomFieldEditorViewModel> collectionToAddTo = null;

            // Definitions at the general location go to GeneralCustomFields; any other location
            // value goes to CustomerCustomFields.
            if (generalText.Location == (int)PelviVan.Data.Helpers.FieldLocation.LocationEnum.general)
            {
                collectionToAddTo = GeneralCustomFields;
            }
            else
            {
                collectionToAddTo = CustomerCustomFields;
            }

            string title = generalText.Title;

            // A null or empty title puts the field into the localized default group.
            if (string.IsNullOrEmpty(title))
            {
                title = DefaultGroupTitle;
            }

            // Fields share a group when their titles match exactly. A new group is appended on
            // first sight, so groups appear in the order of their first definition. For example,
            // untitled fields with Order 1 and 3 and a "Size" field with Order 2 give the default
            // group (fields 1 and 3), then "Size".
            CustomFieldEditorViewModel groupToAddTo = collectionToAddTo.Where(o => o.Header == title).FirstOrDefault();

            if (groupToAddTo != null)
            {
                // The wrapper gets the inverted editability as its read-only flag, plus the
                // archive flag and context it needs to read and store the value.
                groupToAddTo.CustomFields.Add(new CustomFieldWrapper(generalText, Transaction, value, _context, IsArchiveViewMode, !generalTextEditable));
            }
            else
            {
                var newGroup = new CustomFieldEditorViewModel();
                newGroup.Header = title;
                collectionToAddTo.Add(newGroup);

                newGroup.CustomFields.Add(new CustomFieldWrapper(generalText, Transaction, value, _context, IsArchiveViewMode, !generalTextEditable));
            }
        }

        /// <summary>
        /// Like the other commands, the RelayCommand is created on first access and cached in its
        /// field, so the view always binds the same instance.
        /// </summary>
        public ICommand SetTransactionImageCommand
        {
            get { return _setTransactionImageCommand ?? (_setTransactionImageCommand = new RelayCommand(SetTransactionImageCommandExecuted, SetTransactionImageCommandCanExecute)); }
        }

        private void SetTransactionImageCommandExecuted(object param)
        {
            // A null path means the file dialog was cancelled, and nothing changes.
            string imageFilePath = Services.Get<IFileChooser>().ChooseFile();

            if (imageFilePath == null)
            {
                return;
            }

            try
            {
                // Constructing the BitmapImage from the file URI decodes it. An unsupported format
                // throws NotSupportedException before TransactionImage or Transaction.Image is
                // changed.
                TransactionImage = new BitmapImage(new Uri(imageFilePath));

                if (TransactionImage != null && TransactionImage.UriSource != null)
                {
                    // The raw file bytes, not the decoded image, are stored on the transaction,
                    // and LoadTransactionImage decodes them again later.
                    Transaction.Image = File.ReadAllBytes(TransactionImage.UriSource.LocalPath);
                }

                if (TransactionImage == null)
                {
                    Transaction.Image = null;
                }

                _context.SaveChanges();
            }
            catch (NotSupportedException)
            {
                // Localized error shown when the chosen file cannot be opened as an image; the
                // previous image stays in place.
                string message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneral.InvalidLogoImageFormat", "Text", "Could not open image - format not supported");

                Services.Get<IMessage>().ShowDialog(message, Common.UI.Windows.MessageType.Error);
            }
        }

        private bool SetTransactionImageCommandCanExecute(object param)
        {
            return !IsReadOnly;
        }

        public ICommand RemoveTransactionImageCommand
        {
            get
            {
                return _removeTransactionImageCommand ?? (_removeTransactionImageCommand = new RelayCommand(RemoveTransactionImageCommandExecuted, RemoveTransactionImageCommandCanExecute));
            }
        }

        /// <summary>
        /// Clears both the displayed image and the stored bytes, then saves.
        /// </summary>
        private void RemoveTransactionImageCommandExecuted(object param)
        {
            TransactionImage = null;
            Transaction.Image = null;
            _context.SaveChanges();
        }

        private bool RemoveTransactionImageCommandCanExecute(object param)
        {
            // Only enabled when the tab is editable and an image is shown.
            return !IsReadOnly && TransactionImage != null;
        }

        public ICommand EditDealerCommand
        {
            get
            {
                return _editDealerCommand ?? (_editDealerCommand = new RelayCommand(EditDealerCommandExecuted, EditDealerCommandCanExecute));
            }
        }

        private void EditDealerCommandExecuted(object param)
        {
            // The dialog edits Transaction.Dealer itself through the shared context.
            var dealerEditorViewModel = new DealerEditorViewModel(Transaction.Dealer, _context);

            Services.Get<IDialog>().ShowDialog(dealerEditorViewModel, 500);
            // Refreshes the display copy from the entity once the modal dialog has closed, so
            // edits made in it become visible.
            Dealer.CopyDataFrom(Transaction.Dealer);
        }

        private bool EditDealerCommandCanExecute(object param)
        {
            return !IsReadOnly;
        }

        public bool OpenTransactionSettingsCommandEnabled
        {
            get { return _openTransactionSettingsCommandEnabled; }
            set
            {
                _openTransactionSettingsCommandEnabled = value;
                OnPropertyChanged("OpenTransactionSettingsCommandEnabled");
            }
        }

        public ICommand ToggleViewSettingsCommand
        {
            get
            {
                return _toggleViewSettingsCommand ?? (_toggleViewSettingsCommand = new RelayCommand(ToggleViewSettingsCommandExecuted, ToggleViewSettingsCommandCanExecute));
            }
        }

        private void ToggleViewSettingsCommandExecuted(object param)
        {
            OpenTransactionSettingsCommandEnabled = !OpenTransactionSettingsCommandEnabled;
        }

        private bool ToggleViewSettingsCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand OpenTransactionSettingsCommand
        {
            get
            {
                return _openTransactionSettingsCommand ?? (_openTransactionSettingsCommand = new RelayCommand(OpenTransactionSettingsCommandExecuted, OpenTransactionSettingsCommandCanExecute));
            }
        }

        private void OpenTransactionSettingsCommandExecuted(object param)
        {
            // The dialog is built over the settings snapshot stored with this transaction,
            // together with the logged-in user and services from the service locator.
            var transactionSettingsSnapshot = Transaction.TransactionSettingsSnapshot;
            var settingsViewModel = new SettingsViewModel(Services.Get<ILoginService>().LoggedInUser, Services.Get<IDialog>(), Services.Get<IFileChooser>(), Services.Get<IMessage>(), Services.Get<IReportManager>(), Services.Get<ILicenseService>(), transactionSettingsSnapshot);
            Services.Get<IDialog>().ShowDialog(settingsViewModel, 800, 700);
        }

        private bool OpenTransactionSettingsCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand SetOwnerCommand
        {
            get { return _setOwnerCommand ?? (_setOwnerCommand = new RelayCommand(SetOwnerCommandExecuted, SetOwnerCommandCanExecute)); }
        }

        private void SetOwnerCommandExecuted(object param)
        {
            // Archived transactions need an archive copy of the chosen user, handled by the
            // separate method.
            if (IsArchiveViewMode)
            {
                SetOwnerCommandForArchivedTransactionExecuted();
                return;
            }

            var context = _context;

            // Users are projected into UserWrapper so the selector can show a display name without
            // loading full User entities.
            var userWrappers = from o in context.GetQuery<User>()
                               select new UserWrapper
                               {
                                   Id = o.Id,
                                   Name = o.SalespersonName,
                                   UserName = o.Username
                               };

            // The selector's item type is taken from the first wrapper, so the query must return
            // at least one user.
            List<object> selectedObjects = Services.Get<IObjectSelector>().Show(userWrappers.ToList().First().GetType(), userWrappers.ToList(), new[] { "Display" }, new[] { "Name" });

            if (selectedObjects != null && selectedObjects.Count > 0)
            {
                // Single requires exactly one selected item. The real User is read back by Id from
                // the same context before it is passed to SetOwner.
                UserWrapper selected = (UserWrapper)selectedObjects.Single();
                var user = context.GetQuery<User>().Single(o => o.Id == selected.Id);
                Transaction.SetOwner(user, _context);
                _context.SaveChanges();
                OnPropertyChanged("OwnerDisplay");
            }
        }

        private void SetOwnerCommandForArchivedTransactionExecuted()
        {
            // A separate context from the service locator supplies the live user list and is
            // disposed when the using block ends. The new owner is saved through _context.
            using (var context = Services.Get<ISalesDataContext>())
            {
                var userWrappers = from o in context.GetQuery<User>()
                                   select new UserWrapper
                                   {
                                       Id = o.Id,
                                       Name = o.SalespersonName,
                                       UserName = o.Username
                                   };

                List<object> selectedObjects = Services.Get<IObjectSelector>().Show(userWrappers.ToList().First().GetType(), userWrappers.ToList(), new[] { "Display" }, new[] { "Name" });

                if (selectedObjects != null && selectedObjects.Count > 0)
                {
                    UserWrapper selected = (UserWrapper)selectedObjects.Single();
                    var user = context.GetQuery<User>().Single(o => o.Id == selected.Id);
                    // The chosen user is not assigned directly. ArchiveClone creates a copy of it
                    // in the global archive user group, which _context finds or creates, and that
                    // copy becomes the owner.
                    var globalArchiveUserGroup = _context.UserGroupRepository.FindOrCreateGlobalArchiveUserGroup();
                    var archiveUser = user.ArchiveClone(globalArchiveUserGroup);
                    Transaction.SetOwner(archiveUser, _context);
                    _context.SaveChanges();
                    OnPropertyChanged("OwnerDisplay");
                }
            }
        }

        private bool SetOwnerCommandCanExecute(object param)
        {
            // In archive mode the read-only state is ignored, and only ShowOwner controls whether
            // the owner can be changed.
            if (IsArchiveViewMode)
            {
                return ShowOwner;
            }

            return !IsReadOnly && ShowOwner;
        }

        public ICommand ShowLogCommand
        {
            get { return _showLogCommand ?? (_showLogCommand = new RelayCommand(ShowLogCommandExecuted, ShowLogCommandCanExecute)); }
        }

        private void ShowLogCommandExecuted(object param)
        {
            // Shows the transaction's log in a modal dialog.
            LogViewModel logVm = new LogViewModel(Transaction.Log);
            Services.Get<IDialog>().ShowDialog(logVm, 300, 300);
        }

        private bool ShowLogCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand ShowSupplierMetadataCommand
        {
            get { return _showSupplierMetadataCommand ?? (_showSupplierMetadataCommand = new RelayCommand(ShowSupplierMetadataCommandExecuted, ShowSupplierMetadataCommandCanExecute)); }
        }

        private void ShowSupplierMetadataCommandExecuted(object param)
        {
            // Each metadata entry is wrapped for display; the bindings below address properties on
            // that wrapper.
            IEnumerable<SupplierMetadataViewModel> supplierMetadataViewModels = Transaction.SupplierMetadata.Select(o => new SupplierMetadataViewModel(o));

            // Opened read-only with three columns: supplier name, metadata display name, and the
            // value rendered by the named cell template. The value column has star width and fills
            // the remaining space.
            Services.Get<IObjectSelector>().Show(typeof(SupplierMetadataViewModel), supplierMetadataViewModels, new List<DataGridColumnViewModel>
                                                                                                                {
                                                                                                                    new DataGridColumnViewModel
                                                                                                                    {
                                                                                                                        Binding = new Binding("SupplierMetadata.Supplier.Name"),
                                                                                                                        Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.ColumnSupplierName", "Header", "Supplier"),
                                                                                                                        FilterField = "Supplier.Name",
                                                                                                                        FilterType = FilterType.Text
                                                                                                                    },
                                                                                                                    new DataGridColumnViewModel
                                                                                                                    {
                                                                                                                        Binding = new Binding("SupplierMetadata.Display"),
                                                                                                                        Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.ColumnSupplierMetadataName", "Header", "Name"),
                                                                                                                        FilterField = "Display",
                                                                                                                        FilterType = FilterType.Text
                                                                                                                    },
                                                                                                                    new DataGridColumnViewModel
                                                                                                                    {
                                                                                                                        Binding = new Binding("Value"),
                                                                                                                        Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.ColumnSupplierMetadataValue", "Header", "Value"),
                                                                                                                        Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                                                                                                                        Type = DataGridColumnViewModel.ColumnType.Template,
                                                                                                                        CellTemplateKey = "ShowSupplierMetadata_TermsTemplate"
                                                                                                                    }
                                                                                                                }, readOnly: true);
        }

        private bool ShowSupplierMetadataCommandCanExecute(object param)
        {
            // Disabled when the transaction has no supplier metadata.
            return Transaction.SupplierMetadata.Any();
        }

        public ICommand ChangeTransactionStateCommand
        {
            get { return _changeTransactionStateCommand ?? (_changeTransactionStateCommand = new RelayCommand(ChangeTransactionStateCommandExecuted, ChangeTransactionStateCommandCanExecute)); }
        }

        private void ChangeTransactionStateCommandExecuted(object param)
        {
            var states = _context.TransactionStateRepository.GetAllTransactionStates();
            // Every known state is offered; when several are selected, the first one is used.
            var selectedStates = Services.Get<IObjectSelector>().Show(typeof(TransactionState), states, new[] { "Name" });

            if (selectedStates != null && selectedStates.Any())
            {
                var newState = (TransactionState)selectedStates.First();
                // Assigning through the property applies the state, raises the change and saves.
                // TransactionChanged is sent after that save.
                TransactionState = newState;
                Messenger.Send(PublicMessages.TransactionChanged, Transaction);
            }
        }

        private bool ChangeTransactionStateCommandCanExecute(object param)
        {
            // Mirrors the TransactionState getter: union members other than the main transaction
            // show no state and cannot change it.
            if (Transaction.TransactionUnion != null && Transaction.TransactionUnion.MainTransaction != Transaction)
            {
                return false;
            }

            return true;
        }

        public ICommand RefreshErpStatusCommand
        {
            get { return _refreshErpStatusCommand ?? (_refreshErpStatusCommand = new RelayCommand(RefreshErpStatusCommandExecuted, RefreshErpStatusCommandCanExecute)); }
        }

        private void RefreshErpStatusCommandExecuted(object param)
        {
            // Ignores the request while a previous one is still running, so at most one status
            // query runs at a time.
            if (!IsGettingErpStatus)
            {
                IsGettingErpStatus = true;

                // StateUpdater.UpdateStatus runs as a separate task with services from the service
                // locator, and the continuation handles its result.
                Task<ResultStruct>.Factory.StartNew(() => StateUpdater.UpdateStatus(Transaction.Id, Services.Get<IMessage>(), Services.Get<ILoginService>(), Services.Get<ISalesDataContextFactory>())).
                ContinueWith(o =>
                             {
                                 // Three outcomes: no error and a non-empty status shows that
                                 // status; an empty status shows the localized "Unknown" even if
                                 // an error is present; a non-empty status together with an error
                                 // shows the error in a dialog and keeps the previous ErpStatus.
                                 if (o.Result.ErrorDescription == String.Empty && o.Result.FuturaPlanStatus != String.Empty)
                                 {
                                     ErpStatus = o.Result.FuturaPlanStatus;
                                 }
                                 else if (o.Result.FuturaPlanStatus == String.Empty)
                                 {
                                     ErpStatus = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.Unknown", "Text", "Unknown");
                                 }
                                 else
                                 {
                                     Services.Get<IMessage>().ShowDialog(o.Result.ErrorDescription, Common.UI.Windows.MessageType.Error);
                                 }

                                 // Cleared after every handled outcome, which allows the next
                                 // refresh.
                                 IsGettingErpStatus = false;
                             });
            }
        }

        private bool RefreshErpStatusCommandCanExecute(object param)
        {
            // Always enabled; overlapping requests are blocked inside the execute method through
            // IsGettingErpStatus.
            return true;
        }

        /// <summary>
        /// Projection of a user for the owner selector. Id is used to read the real User back after
        /// selection.
        /// </summary>
        private class UserWrapper
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public string UserName { get; set; }
            /// <summary>
            /// Same rule as OwnerDisplay: the salesperson name unless blank or whitespace,
            /// otherwise the username.
            /// </summary>
            public string Display
            {
                get
                {
                    if (!String.IsNullOrWhiteSpace(Name))
                    {
                        return Name;
                    }

                    return UserName;
                }
            }
        }
    }
}
