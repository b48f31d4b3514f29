/*
 * Loads one user's account settings into bindable properties, lets the view edit them, and writes
 * them back to that user. Init must run before the view binds. It copies the user's values, builds
 * the logo from stored bytes, and takes a snapshot of every other user's number range for
 * validation. The range start, range end and next order number setters keep the next number inside
 * the range, and the indexer reports a conflict with any snapshot range. EndEdit copies the values
 * back, saves the report viewer flag to application settings, and has the App recreate its watcher
 * and apply a culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using NormeRa.PelviVan;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Tomers.WPF.Localization;
using System.Globalization;
using NormeRa.PelviVan.Data.Helpers;
using System.ComponentModel;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing;

namespace NormeRa.ViewModels.SettingViewModels
{
    /// <summary>
    /// Validation goes through IDataErrorInfo: bindings ask the overridden indexer for each
    /// property name, or for an empty name meaning the whole object, and treat null as valid.
    /// </summary>
    public class UserAccountSettingsViewModel : BaseSettingsViewModel, IDataErrorInfo
    {
        /// <summary>
        /// The account being edited, which may or may not be the logged-in user.
        /// </summary>
        private readonly User _user;
        /// <summary>
        /// The user running the application; EndEdit uses it for the privilege check and to pick
        /// the culture to apply.
        /// </summary>
        private readonly User _loggedInUser;
        private long _numberRangeStart;

        /// <summary>
        /// Protected password from the prompt dialog; it is written to the user only in EndEdit,
        /// and only when it is non-empty and the logged-in user has the editing privilege.
        /// </summary>
        private string _newFuturaPlanProtectedPassword;

        private bool _passwordChangePending;

        private bool _reportsStraightToPdf;
        private string _fusionExportFolderPath;
        private string _salespersonName;
        private string _salespersonPhone;
        private string _futuraPlanUsername;
        private string _salespersonFax;
        private string _salespersonEmail;
        private Address _resellerAddress;
        private string _resellerNumber;
        private string _resellerName;
        private long _nextOrderNumber;
        private long _numberRangeEnd;
        private string _selectedLanguage;

        private ICommand _setFuturaPlanPasswordCommand;

        private BitmapImage _logoImage;
        private ICommand _selectLogoImageCommand;
        /// <summary>
        /// Number ranges of all users except the edited one, captured once in Init and not
        /// refreshed afterwards.
        /// </summary>
        private List<NumberRange> _existingRanges;

        private ICommand _selectFusionExportFolderPathCommand;

        private Dictionary<string, string> _languages;

        private bool _useExternalReportViewer;

        private GeneralTextValueCollection _generalTexts;

        /// <summary>
        /// Only stores the two users; no property holds the user's values until Init is called.
        /// </summary>
        public UserAccountSettingsViewModel(ISalesDataContext context, User user, User loggedInUser)
            : base(context)
        {
            _user = user;
            _loggedInUser = loggedInUser;
        }

        internal void Init()
        {
            FusionExportFolderPath = _user.FusionExportPath;
            ReportsStraightToPdf = _user.ReportsStraightToPdf;
            UseExternalReportViewer = Properties.Settings.Default.UseExperimentalReportViewer;
            SelectedLanguage = _user.Culture;

            // A logo built from stored bytes has no UriSource, so EndEdit leaves the stored Logo
            // untouched unless a new file is chosen.
            if (_user.Logo != null)
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(_user.Logo);
                image.EndInit();

                LogoImage = image;
            }

            // Order matters because each setter clamps against the current start and end. With
            // start 1000, end 2000 and the fields at 0: setting start pulls next to 1000, then
            // clamps it back to end 0. Setting end to 2000 lifts next to 1000. The stored next
            // number is assigned last so it is clamped against the final range.
            NumberRangeStart = _user.NumberRangeStart;
            NumberRangeEnd = _user.NumberRangeEnd;
            NextOrderNumber = _user.NextTransactionNumber;

            FuturaPlanUsername = _user.ValvaRoUsername;

            SalespersonName = _user.SalespersonName;
            SalespersonPhone = _user.SalespersonPhone;
            SalespersonFax = _user.SalespersonFax;
            SalespersonEmail = _user.SalespersonEmail;

            ResellerName = _user.ResellerName;
            ResellerNumber = _user.ResellerNumber;
            ResellerAddress = _user.ResellerAddress;

            // Projecting to the two columns keeps the query small; ToList runs it so the
            // NumberRange conversion below happens in memory.
            var groupRanges = Context.GetQuery<User>()
                .Where(o => o.Id != _user.Id)
                .Select(o => new
                {
                    o.NumberRangeStart,
                    o.NumberRangeEnd
                })
                .ToList();

            _existingRanges = groupRanges.Select(o => new NumberRange(o.NumberRangeStart, o.NumberRangeEnd)).ToList();

            // Edited through the collection and written back as AllValues in EndEdit.
            GeneralTexts = _user.GetGeneralTextCollection(Context);
        }

        public GeneralTextValueCollection GeneralTexts
        {
            get { return _generalTexts; }
            private set
            {
                _generalTexts = value;
                OnPropertyChanged("GeneralTexts");
            }
        }

        /// <summary>
        /// Returns the first range in the sequence that the candidate intersects, or null when none
        /// does, including when the sequence is empty.
        /// </summary>
        private NumberRange? CheckNumberRange(NumberRange numberRange, IEnumerable<NumberRange> numberRanges)
        {
            foreach (var range in numberRanges)
            {
                if (numberRange.Intersects(range))
                    return range;
            }

            return null;
        }

        public string SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                OnPropertyChanged("SelectedLanguage");
            }
        }

        /// <summary>
        /// Built lazily on first read. Keys are culture names stored in SelectedLanguage and the
        /// user's Culture; values are display labels.
        /// </summary>
        public Dictionary<string, string> Languages
        {
            get
            {
                if (_languages == null)
                {
                    _languages = new Dictionary<string, string>();
                    _languages.Add("fi-FI", "Suomi (fi-FI)");
                    _languages.Add("en-US", "English (en-US)");
                    _languages.Add("sv-SE", "Svenska (sv-SE)");
                }

                return _languages;
            }
        }

        public string NewFuturaPlanProtectedPassword
        {
            get { return _newFuturaPlanProtectedPassword; }
            // PasswordChangePending is derived here, so a null or empty value clears the pending
            // flag. No change notification is raised for this property itself.
            private set
            {
                _newFuturaPlanProtectedPassword = value;

                PasswordChangePending = !string.IsNullOrEmpty(_newFuturaPlanProtectedPassword);
            }
        }

        public bool PasswordChangePending
        {
            get { return _passwordChangePending; }
            set
            {
                _passwordChangePending = value;
                OnPropertyChanged("PasswordChangePending");
            }
        }

        public bool ReportsStraightToPdf
        {
            get { return _reportsStraightToPdf; }
            set
            {
                _reportsStraightToPdf = value;
                OnPropertyChanged("ReportsStraightToPdf");
            }
        }

        public bool UseExternalReportViewer
        {
            get { return _useExternalReportViewer; }
            set
            {
                _useExternalReportViewer = value;
                OnPropertyChanged("UseExternalReportViewer");
            }
        }

        public string FusionExportFolderPath
        {
            get { return _fusionExportFolderPath; }
            set
            {
                _fusionExportFolderPath = value;
                OnPropertyChanged("FusionExportFolderPath");
            }
        }

        public string SalespersonName
        {
            get { return _salespersonName; }
            set
            {
                _salespersonName = value;
                OnPropertyChanged("SalespersonName");
            }
        }

        public string FuturaPlanUsername
        {
            get { return _futuraPlanUsername; }
            set
            {
                _futuraPlanUsername = value;
                OnPropertyChanged("FuturaPlanUsername");
            }
        }

        public string SalespersonPhone
        {
            get { return _salespersonPhone; }
            set
            {
                _salespersonPhone = value;
                OnPropertyChanged("SalespersonPhone");
            }
        }

        public string SalespersonFax
        {
            get { return _salespersonFax; }
            set
            {
                _salespersonFax = value;
                OnPropertyChanged("SalespersonFax");
            }
        }

        public string SalespersonEmail
        {
            get { return _salespersonEmail; }
            set
            {
                _salespersonEmail = value;
                OnPropertyChanged("SalespersonEmail");
            }
        }

        public string ResellerName
        {
            get { return _resellerName; }
            set
            {
                _resellerName = value;
                OnPropertyChanged("ResellerName");
            }
        }

        public string ResellerNumber
        {
            get { return _resellerNumber; }
            set
            {
                _resellerNumber = value;
                OnPropertyChanged("ResellerNumber");
            }
        }

        public Address ResellerAddress
        {
            get { return _resellerAddress; }
            set
            {
                _resellerAddress = value;
                OnPropertyChanged("ResellerAddress");
            }
        }

        /// <summary>
        /// Clamped into the current range, e.g. with range 1000–2000, setting 2500 stores 2000 and
        /// setting 5 stores 1000.
        /// </summary>
        public long NextOrderNumber
        {
            get
            {
                return _nextOrderNumber;
            }
            set
            {
                if (value < NumberRangeStart)
                {
                    value = NumberRangeStart;
                }

                if (value > NumberRangeEnd)
                {
                    value = NumberRangeEnd;
                }

                _nextOrderNumber = value;
                OnPropertyChanged("NextOrderNumber");
            }
        }

        public long NumberRangeEnd
        {
            get
            {
                return _numberRangeEnd;
            }
            set
            {
                // The end cannot fall below the start. With start 1000, setting 800 stores 1000.
                if (value < NumberRangeStart)
                {
                    value = NumberRangeStart;
                }


                _numberRangeEnd = value;
                OnPropertyChanged("NumberRangeEnd");
                // Both names are raised because the indexer's conflict message depends on the
                // pair, so each field's validation must refresh.
                OnPropertyChanged("NumberRangeStart");

                // Changing a bound can leave the next order number outside the range, so it is
                // clamped again.
                CoerceNextOrderNumber();
            }
        }

        public long NumberRangeStart
        {
            get
            {
                return _numberRangeStart;
            }
            set
            {
                _numberRangeStart = value;
                OnPropertyChanged("NumberRangeStart");
                // Raised for the end as well, so the intersection check is re-evaluated on both
                // fields.
                OnPropertyChanged("NumberRangeEnd");

                CoerceNextOrderNumber();
            }
        }

        /// <summary>
        /// Assigns through the NextOrderNumber setter, so the view is notified when the value is
        /// pulled to a bound.
        /// </summary>
        private void CoerceNextOrderNumber()
        {
            if (NextOrderNumber < NumberRangeStart)
            {
                NextOrderNumber = NumberRangeStart;
            }

            if (NextOrderNumber > NumberRangeEnd)
            {
                NextOrderNumber = NumberRangeEnd;
            }
        }

        public ICommand SelectFusionExportFolderPathCommand
        {
            get { return _selectFusionExportFolderPathCommand ?? (_selectFusionExportFolderPathCommand = new RelayCommand(SelectFusionExportFolderPathCommandExecuted, SelectFusionExportFolderPathCommandCanExecute)); }
        }

        void SelectFusionExportFolderPathCommandExecuted(object param)
        {
            // A null result leaves the current path unchanged.
            var filename = Services.Get<IFileChooser>().ChooseFolder();
            if (filename != null)
            {
                FusionExportFolderPath = filename;
            }
        }

        private bool SelectFusionExportFolderPathCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand SelectLogoImageCommand
        {
            get { return _selectLogoImageCommand ?? (_selectLogoImageCommand = new RelayCommand(SelectLogoImageCommandExecuted, SelectLogoImageCommandCanExecute)); }
        }

        void SelectLogoImageCommandExecuted(object param)
        {
            var filename = Services.Get<IFileChooser>().ChooseFile();
            if (filename != null)
            {
                try
                {
                    // Loading from a Uri keeps UriSource set, which EndEdit uses to read the file
                    // bytes. If the decoder rejects the format, NotSupportedException leads to a
                    // localized error dialog, and LogoImage keeps its previous value.
                    LogoImage = new BitmapImage(new Uri(filename));
                }
                catch (NotSupportedException)
                {
                    var message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneral.InvalidLogoImageFormat", "Text", "Could not open image - format not supported");

                    Services.Get<IMessage>().ShowDialog(message, Common.UI.Windows.MessageType.Error);
                    return;
                }
            }
        }

        public BitmapImage LogoImage
        {
            get { return _logoImage; }
            private set
            {
                _logoImage = value;
                OnPropertyChanged("LogoImage");
            }
        }

        private bool SelectLogoImageCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand SetFuturaPlanPasswordCommand
        {
            get { return _setFuturaPlanPasswordCommand ?? (_setFuturaPlanPasswordCommand = new RelayCommand(SetFuturaPlanPasswordCommandExecuted, SetFuturaPlanPasswordCommandCanExecute)); }
        }

        void SetFuturaPlanPasswordCommandExecuted(object param)
        {
            var passwordViewModel = new PasswordPromptViewModel();
            // Shows the prompt modally, so its properties are read only after it closes.
            Services.Get<IDialog>().ShowDialog(passwordViewModel, 250);

            // The protected form is kept only when the prompt produced a hashed password;
            // otherwise the pending value stays as it was.
            if (passwordViewModel.Sha1EncodedPassword != null)
            {
                NewFuturaPlanProtectedPassword = passwordViewModel.ProtectedPassword;
            }
        }

        private bool SetFuturaPlanPasswordCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Commits every edited value to _user. Nothing is written before this call, so abandoning
        /// the view discards the edits.
        /// </summary>
        public override void EndEdit()
        {
            // The file is read again at save time, so the bytes come from the file as it exists
            // now. File.ReadAllBytes throws if the file has been moved or deleted since it was
            // chosen.
            if (LogoImage != null && LogoImage.UriSource != null)
                _user.Logo = File.ReadAllBytes(LogoImage.UriSource.LocalPath);

            _user.ReportsStraightToPdf = ReportsStraightToPdf;
            _user.FusionExportPath = FusionExportFolderPath;
            _user.Culture = SelectedLanguage;

            _user.NumberRangeStart = NumberRangeStart;
            _user.NumberRangeEnd = NumberRangeEnd;
            // These values are already consistent with each other, because the setters clamped the
            // next number into the range.
            _user.NextTransactionNumber = NextOrderNumber;

            _user.SalespersonName = SalespersonName;
            _user.SalespersonPhone = SalespersonPhone;
            _user.SalespersonFax = SalespersonFax;
            _user.SalespersonEmail = SalespersonEmail;

            _user.ResellerName = ResellerName;
            _user.ResellerNumber = ResellerNumber;
            _user.ResellerAddress = ResellerAddress;

            // Hands the edited general text values back to the user.
            _user.SetGeneralTexts(GeneralTexts.AllValues);

            // Without this privilege, edits to the username and password are dropped. An empty new
            // password keeps the stored one.
            if (_loggedInUser.HasPrivilege("Settings_FuturaPlanUserEditing"))
            {
                if (!string.IsNullOrEmpty(NewFuturaPlanProtectedPassword))
                {
                    _user.ValvaRoPassword = NewFuturaPlanProtectedPassword;
                }

                _user.ValvaRoUsername = FuturaPlanUsername;
            }

            // This flag is stored in application settings rather than on the user and is saved at
            // once. The App then recreates its watcher and applies the edited user's culture only
            // if that user is the logged-in one; otherwise the logged-in user's culture is
            // reapplied.
            Properties.Settings.Default.UseExperimentalReportViewer = UseExternalReportViewer;
            Properties.Settings.Default.Save();

            ((App)Application.Current).RecreateWatcher();
            ((App)Application.Current).SetCulture(_user.Id == _loggedInUser.Id ? _user.Culture : _loggedInUser.Culture);
        }

        /// <summary>
        /// Only the range fields, or an empty name for whole-object validation, can produce an
        /// error; all other properties are always valid.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == "NumberRangeStart" || columnName == "NumberRangeEnd" || string.IsNullOrEmpty(columnName))
                {
                    // Relies on Init having filled _existingRanges. If the first intersecting
                    // range is 500–1500, the message is formatted with 500 and 1500 in the current
                    // culture.
                    var intersect = CheckNumberRange(new NumberRange(NumberRangeStart, NumberRangeEnd), _existingRanges);
                    if (intersect != null)
                    {
                        var message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneral.NumberRangeIntersectsExisting", "Text", "Number range provided is in conflict with the following existing range: {0} - {1}");
                        return string.Format(
                            CultureInfo.CurrentCulture,
                            message,
                            intersect.Value.Start,
                            intersect.Value.End);
                    }
                }

                return null;
            }
        }
    }
}
