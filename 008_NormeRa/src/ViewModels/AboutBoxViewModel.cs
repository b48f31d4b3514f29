/*
 * Gathers the read-only facts shown in the about dialog once, in the constructor. Program name and
 * company come from the assembly's attributes, the version from the assembly name, the database
 * version from the data context, and a translated licence state from the licence service. Of the
 * constructor's arguments, only the licence service is kept, for the command that opens its
 * details dialog. None of the displayed properties change after construction, so the view needs no
 * change notifications for them.
 */
namespace NormeRa.ViewModels
{
    using System;
    using System.Reflection;
    using System.Windows.Input;
    using Common.Licensing;
    using Common.UI.MVVM;
    using Common.UI.ServiceLocator;
    using NormeRa.PelviVan.Data;
    using Tomers.WPF.Localization;

    /// <summary>
    /// The about box: program and database versions and the licence state, with a command that
    /// opens the licence details.
    /// </summary>
    public class AboutBoxViewModel : ViewModelBase
    {
        private readonly ILicenseService _licenseService;
        private ICommand _showLicenseDetailsCommand;

        /// <summary>
        /// Everything is read here, so the context may be disposed once the dialog is open.
        /// </summary>
        public AboutBoxViewModel(ISalesDataContext context, ILicenseService licenseService, IDialog dialogService)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (licenseService == null) throw new ArgumentNullException(nameof(licenseService));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));

            _licenseService = licenseService;

            var assembly = typeof(AboutBoxViewModel).Assembly;
            var title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));
            var company = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute));
            // If the assembly has no AssemblyTitle attribute, the bare assembly name is shown
            // instead. A missing company attribute gives an empty string.
            ProgramName = title != null ? title.Title : assembly.GetName().Name;
            Company = company != null ? company.Company : string.Empty;
            // This is the assembly version taken from the assembly name, not the file version.
            ProgramVersion = assembly.GetName().Version.ToString();
            // A null database version is shown as an empty string rather than throwing.
            DatabaseVersion = context.Version != null ? context.Version.ToString() : string.Empty;
            LicenseStatus = LocalizeLicenseStatus(licenseService.GetLicenseStatus());
        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Sales.AboutBox.Display", "Text", "About");

        public string ProgramName { get; private set; }

        public string Company { get; private set; }

        public string ProgramVersion { get; private set; }

        public string DatabaseVersion { get; private set; }

        public string LicenseStatus { get; private set; }

        public ICommand ShowLicenseDetailsCommand
        {
            // The command is created on first access and reused afterwards, so every binding
            // shares one instance.
            get { return _showLicenseDetailsCommand ?? (_showLicenseDetailsCommand = new RelayCommand(o => _licenseService.ShowLicenseDetailsDialog())); }
        }

        /// <summary>
        /// Maps the three known licence states to translated texts. Any other value, including an
        /// error state, shows the licence-error text, so the dialog always has something to
        /// display.
        /// </summary>
        private static string LocalizeLicenseStatus(LicenseStatus status)
        {
            switch (status)
            {
                case Common.Licensing.LicenseStatus.Trial:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.AboutBox.LicenseTrial", "Text", "Trial");
                case Common.Licensing.LicenseStatus.Registered:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.AboutBox.LicenseRegistered", "Text", "Registered");
                case Common.Licensing.LicenseStatus.Floating:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.AboutBox.LicenseFloating", "Text", "Floating licence");
                default:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.AboutBox.LicenseError", "Text", "Licence error");
            }
        }
    }
}
