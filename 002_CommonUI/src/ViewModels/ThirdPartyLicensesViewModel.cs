/*
 * Lists third-party components and their licenses. ThirdPartyLicensesViewModel holds an observable
 * collection of entries, and each ThirdPartyLicenseViewModel carries a header, license text and a
 * URL that its command passes to Process.Start.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using Common.UI.MVVM;
using Tomers.WPF.Localization;

namespace Common.UI.ViewModels
{
    public class ThirdPartyLicensesViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts empty rather than null, so callers can add entries without assigning a new
        /// collection.
        /// </summary>
        private ObservableCollection<ThirdPartyLicenseViewModel> _licenses = new ObservableCollection<ThirdPartyLicenseViewModel>();
        
        public ThirdPartyLicensesViewModel()
        {

        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Common.ThirdPartyLicenses.Information", "Text", "Third party components and licenses");
        
        public ObservableCollection<ThirdPartyLicenseViewModel> Licenses
        {
            get { return _licenses; }
            set
            {
                _licenses = value;
                OnPropertyChanged(nameof(Licenses));
            }
        }
    }

    public class ThirdPartyLicenseViewModel
    {
        private ICommand _openUrlCommand;
        
        public string Header { get; set; }
        public string Url { get; set; }
        public string License { get; set; }

        public ICommand OpenUrlCommand => _openUrlCommand ?? (_openUrlCommand = new RelayCommand(OpenUrlCommandExecuted, OpenUrlCommandCanExecute));

        private void OpenUrlCommandExecuted(object param)
        {
            Process.Start(Url);
        }

        /// <summary>
        /// Reports that the command cannot run when Url is null, empty or whitespace.
        /// </summary>
        private bool OpenUrlCommandCanExecute(object param)
        {
            return !string.IsNullOrWhiteSpace(Url);
        }
    }
}
