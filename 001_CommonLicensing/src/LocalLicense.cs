/*
 * Manages a license kept in a local file through Infralution's authenticated license provider,
 * with a registry-tracked evaluation period and an offline grace period. CheckLicense is the main
 * entry point. It loads and reauthenticates the installed license, derives
 * LicenseAuthDataParameters from its authentication data or falls back to trial parameters, and
 * loops on the evaluation dialog while no license exists. ShowLicenseDetailsDialog and
 * ReinstallLincense can replace _license. GetLicenseStatus, IsFeatureEnabled and the Loaded
 * handlers read _license and _licenseAuthDataParameters afterwards. The two Loaded handlers
 * replace dialog captions with translations from LanguageDictionary.
 */
using System;

using System.IO;
using System.Windows;
using Infralution.Licensing.WPF;
using Microsoft.Extensions.Logging;
using Tomers.WPF.Localization;
using System.Net;
using Common.UI.ServiceLocator;
using System.Web.Services.Protocols;
using System.Windows.Controls;
using System.Linq;
using Common.UI.Windows;
using ZALRIRO.Common.Utils.Extensions;

namespace Common.Licensing
{
    public class LocalLicense : ILicenseService
    {
        private readonly LocalLicenseConfig _localLicenseConfig;
        private readonly ILogger _logWriterService;
        private readonly IMessage _messageService;

        /// <summary>
        /// Length of the evaluation offered by the evaluation dialog, and also the offline day
        /// count after which CheckWaitingPeriod starts warning.
        /// </summary>
        private const int TrialDays = 30;
        private readonly string _licenseParameters;
        private readonly string _licenseFile;

        private readonly AuthenticatedLicenseProvider _licenseProvider;
        /// <summary>
        /// Last license obtained from the provider or the install dialog; null means none is
        /// installed. Nearly every public method overwrites it, so it reflects the most recent
        /// call.
        /// </summary>
        private AuthenticatedLicense _license;
        /// <summary>
        /// Parsed from _license.AuthenticationData, or trial parameters when there is none; stays
        /// unset until CheckLicense or ShowLicenseDetailsDialog assigns it.
        /// </summary>
        private LicenseAuthDataParameters _licenseAuthDataParameters;

        /// <summary>
        /// Only the config is mandatory; the logger and the message service may be null, and
        /// CheckLicense tests them before most uses.
        /// </summary>
        public LocalLicense(LocalLicenseConfig localLicenseConfig, ILogger logWriterService, IMessage messageService)
        {
            if(localLicenseConfig == null)
                throw new ArgumentNullException("localLicenseConfig");
            _localLicenseConfig = localLicenseConfig;
            _logWriterService = logWriterService;
            _messageService = messageService;
            // The license file lives in a Data subfolder of the configured folder, giving
            // LicenseFolder\Data\LicenseFileName.
            _licenseFile = Path.Combine(_localLicenseConfig.LicenseFolder, "Data", _localLicenseConfig.LicenseFileName);
            // The authentication URI is inserted into the configured parameter string before the
            // provider is built, so the provider only ever sees the final parameters.
            _licenseParameters = _localLicenseConfig.LicenseParameters.FormatEx(_localLicenseConfig.LicenseAuthenticationUri);
            _licenseProvider = new AuthenticatedLicenseProvider(_licenseParameters, _licenseFile);
        }

        /// <summary>
        /// Reloads the installed license on each call. A missing license or parameters flagged
        /// Trial both give Trial; otherwise Authenticated maps to Registered and any other status
        /// to Error. The Trial flag comes from the last CheckLicense or ShowLicenseDetailsDialog
        /// call.
        /// </summary>
        public LicenseStatus GetLicenseStatus()
        {
            _license = _licenseProvider.GetLicense(true);
            if(_license == null || _licenseAuthDataParameters.Trial)
                return LicenseStatus.Trial;
            if(_license.Status == AuthenticatedLicenseStatus.Authenticated)
                return LicenseStatus.Registered;
            return LicenseStatus.Error;
        }

        public void ShowLicenseDetailsDialog()
        {
            var licenseForm = new AuthenticatedLicenseInstallForm();
            licenseForm.SizeToContent = System.Windows.SizeToContent.Height;
            // The handler localizes the captions on first load and then unsubscribes itself.
            licenseForm.Loaded += licenseForm_Loaded;
            // The dialog returns the license it ends with, and that replaces _license whether or
            // not the user installed anything.
            _license = licenseForm.ShowDialog(_licenseProvider, _license);
            // No license or no authentication data falls back to trial parameters, so
            // LicenseAuthDataParameters still has a value afterwards.
            if(_license == null || _license.AuthenticationData == null)
            {
                _licenseAuthDataParameters = GetTrialLicenseParameters();
                return;
            }
            _licenseAuthDataParameters = new LicenseAuthDataParameters(_license.AuthenticationData);
        }

        /// <summary>
        /// Fallback parameters used wherever no license or authentication data is available.
        /// </summary>
        private static LicenseAuthDataParameters GetTrialLicenseParameters()
        {
            return new LicenseAuthDataParameters(true, Product.Standard, Product.General, true);
        }

        /// <summary>
        /// Reauthenticates the installed license and installs the result if one comes back, then
        /// runs the full CheckLicense flow, which reloads the license from the provider. Unlike
        /// CheckLicense, it does not catch exceptions from Reauthenticate.
        /// </summary>
        public void ReinstallLincense()
        {
            _license = _licenseProvider.GetLicense(true);
            var newLicense = _licenseProvider.Reauthenticate(_license);
            if (newLicense != null)
                _licenseProvider.InstallLicense(newLicense);
            CheckLicense();
        }

        /// <summary>
        /// Returns true when the app may run: either an installed license that passes the online
        /// check or is excused by the grace period, or a user choosing to continue the evaluation.
        /// Returns false on cancel, on a declined or impossible prompt, or when the grace period
        /// ends. Several of the false paths also shut the application down.
        /// </summary>
        public bool CheckLicense()
        {
            _license = _licenseProvider.GetLicense(true);
            // Any failure during reauthentication is ignored and the locally loaded license is
            // kept. A null result instead clears _license and leads to the trial path.
            if(_license != null)
                try
                {
                    _license = _licenseProvider.Reauthenticate(_license);
                }
                catch (Exception)
                {
                }
            if(_license != null)
            {
                try
                {
                    // Missing or malformed authentication data shows up as a
                    // NullReferenceException, which is handled by offering to install a different
                    // license.
                    _licenseAuthDataParameters = new LicenseAuthDataParameters(_license.AuthenticationData);
                }
                catch (NullReferenceException ex)
                {
                    if(_logWriterService != null)
                        _logWriterService.LogWarning(ex, "License auth data is invalid.");
                    if(_messageService == null)
                        return false;
                    var message = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.AuthDataIsInvalid", "Text",
                                                          "License authentication data is invalid. Would you like to install another license?");
                    var res = _messageService.ShowDialog(message, MessageType.AlertYesNo, CommonButtonTypes.YesNo);
                    if(res != null && res == MessageWindowResult.Yes)
                    {
                        ShowLicenseDetailsDialog();
                        // Recursion restarts the whole check with whatever license the dialog
                        // left; the user can repeat this each time they answer Yes.
                        return CheckLicense();
                    }
                    // Declining ends the application as well as returning false.
                    Application.Current.Shutdown();
                    return false;
                }
            }
            else
                _licenseAuthDataParameters = GetTrialLicenseParameters();
            // Loops only while no license exists. Cancelled returns false, and
            // UseEvaluationVersion leaves the loop with trial parameters so the method returns
            // true. EnterLicenseKey opens the install dialog, which may set _license and end the
            // loop. Any other result shows the evaluation dialog again.
            while (_license == null)
            {
                // A new monitor on each pass reads the evaluation state stored under the
                // configured registry key.
                var evaluationMonitor = new RegistryEvaluationMonitor(_localLicenseConfig.EvaluationMonitorKey);
                var dialogResult = SetupEvaluationDialog().ShowDialog(evaluationMonitor);
                if(dialogResult == EvaluationDialogResult.Cancelled)
                    return false;
                if(dialogResult == EvaluationDialogResult.UseEvaluationVersion)
                    break;
                if(dialogResult == EvaluationDialogResult.EnterLicenseKey)
                    ShowLicenseDetailsDialog();
            }
            // Online verification runs only for an installed license whose parameters have
            // LicenseCheck set; otherwise the method returns true straight away.
            if(_license != null && _licenseAuthDataParameters.LicenseCheck)
            {
                // A separate registry key, distinct from the evaluation key, tracks the offline
                // grace period.
                var waitiongPeriodEvaluationMonitor = new RegistryEvaluationMonitor(_localLicenseConfig.SilentWaitingMonitorKey);
                try
                {
                    if(_license != null && !_licenseProvider.IsAuthenticated(_license))
                    {
                        var message = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.LicenseNotAuthenticated", "Text",
                                                              "The license installed is not authenticated. Would you like to install another license?");
                        if(_messageService == null)
                            return false;
                        var res = _messageService.ShowDialog(message, MessageType.AlertYesNo, CommonButtonTypes.YesNo);
                        if(res != null && res == MessageWindowResult.Yes)
                        {
                            ShowLicenseDetailsDialog();
                            return CheckLicense();
                        }
                        Application.Current.Shutdown();
                        return false;
                    }
                    // Reached only after a confirmed online check. DaysInUse on this same key is
                    // what CheckWaitingPeriod reads when a later check fails.
                    waitiongPeriodEvaluationMonitor.Reset(true);
                }
                catch (SoapException ex)
                {
                    if(_logWriterService != null)
                        _logWriterService.LogWarning(ex, "License validation failed or its parameters are out of date (e.g. license passes do not match).");
                    if(!CheckWaitingPeriod(waitiongPeriodEvaluationMonitor, _messageService))
                        return false;
                }
                catch (WebException ex)
                {
                    if(_logWriterService != null)
                        _logWriterService.LogWarning(ex, "Could not verify license online");
                    if(!CheckWaitingPeriod(waitiongPeriodEvaluationMonitor, _messageService))
                        return false;
                }
                catch (Exception ex)
                {
                    if(_logWriterService != null)
                        _logWriterService.LogWarning(ex, "Could not verify license online");
                    if(!CheckWaitingPeriod(waitiongPeriodEvaluationMonitor, _messageService))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Has no effect for a local license.
        /// </summary>
        public void ReleaseLicense()
        {
        }

        public LicenseAuthDataParameters LicenseAuthDataParameters
        {
            get { return _licenseAuthDataParameters; }
        }

        /// <summary>
        /// Delegates to the current parameters, so the answer depends on the last CheckLicense or
        /// install-dialog call.
        /// </summary>
        public bool IsFeatureEnabled(Guid featureId)
        {
            return LicenseAuthDataParameters.IsFeatureEnabled(featureId);
        }

        /// <summary>
        /// Offline grace policy: up to TrialDays (30) days nothing is shown, from day 31 to 60 a
        /// warning is shown, and beyond 60 days the application shuts down. For example, at 45 days
        /// the warning says 15 days remain. Returns false once the licence is disabled.
        /// </summary>
        private static bool CheckWaitingPeriod(RegistryEvaluationMonitor waitiongPeriodEvaluationMonitor, IMessage messageService)
        {
            var daysInUse = waitiongPeriodEvaluationMonitor.DaysInUse;
            // The 60-day limit is fixed here rather than derived from TrialDays, so changing
            // TrialDays moves only the warning threshold. With TrialDays at 50, the warning would
            // cover days 51 to 60.
            if(daysInUse > 60)
            {
                messageService.ShowDialog("Unable to connect to internet for more that 60 days, the license is automatically disabled. Try connecting to the internet and restarting the application.");
                Application.Current.Shutdown();
                return false;
            }

            if(daysInUse > TrialDays)
                messageService.ShowDialog(string.Format("Unable to connect to internet for {0} days. The license will be deactivated after another {1} days of offline use",
                    daysInUse, 60 - daysInUse));
            return true;
        }

        /// <summary>
        /// Each call creates a fresh dialog offering a 30-day evaluation with no extended trial
        /// days.
        /// </summary>
        EvaluationDialog SetupEvaluationDialog()
        {
            var evaluationDialog = new EvaluationDialog();
            evaluationDialog.Loaded += evaluationDialog_Loaded;
            evaluationDialog.TrialDays = TrialDays;
            evaluationDialog.ExtendedTrialDays = 0;
            return evaluationDialog;
        }

        /// <summary>
        /// Runs once per dialog, since it unsubscribes itself at the end. Captions are replaced
        /// only for named elements found in the dialog.
        /// </summary>
        private void evaluationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            var evaluationDialog = (EvaluationDialog)sender;

            evaluationDialog.Title = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.EvaluationDialogTitle", "Title",
                                                          "Welcome");

            var button = (Button)(evaluationDialog.FindName("installLicenseButton"));
            if(button != null)
                button.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.InstallLicense", "Content",
                                                                           "Install License");
            button = (Button)(evaluationDialog.FindName("continueButton"));
            if(button != null)
                button.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.ContinueEvaluation", "Content",
                                                                           "Continue Evaluation");
            button = (Button)(evaluationDialog.FindName("exitButton"));
            if(button != null)
                button.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.Exit", "Content", "Exit");
            var label = (TextBlock)evaluationDialog.FindName("messageLabel");
            if(label != null)
                label.Text = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.EvaluationMessage", "Text",
                                                                       "Thank you for evaluating our product. To continue your evaluation please click the 'Continue Evaluation' button.");
            label = (TextBlock)evaluationDialog.FindName("evaluationDaysLabel");
            if(label != null)
            {
                // Recovers the day numbers from the text the dialog already shows. Only
                // space-separated tokens that parse fully as integers count, so "30-day" or "5,"
                // are skipped. The first integer becomes the current day, the second the
                // evaluation length, and a third stops the scan. For "day 5 of 30", i becomes 5
                // and daysCount 30. The value -10 marks "not found".
                string[] words = label.Text.Split(' ');
                var i = -10;
                var daysCount = -10;
                foreach (var word in words)
                {
                    int result;
                    if(int.TryParse(word, out result))
                    {
                        if(i == -10)
                            i = result;
                        else
                        {
                            if(daysCount != -10)
                                break;
                            daysCount = result;
                        }
                    }
                }
                // Finding no integer at all is treated as an expired evaluation.
                if(i == -10)
                    label.Text = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.EvaluationExpiredMessage",
                                                                            "Text", "Your evaluation period has expired.");
                else
                {
                    var messageText = string.Format(LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.EvaluationDaysMessage",
                                                                                           "Text",
                                                                                           "You are on day {0} of your {1} day evaluation."), i, daysCount);
                    label.Text = messageText;
                }
            }
            evaluationDialog.Loaded -= evaluationDialog_Loaded;
        }

        /// <summary>
        /// Like evaluationDialog_Loaded, this runs once and only relabels elements it finds by
        /// name.
        /// </summary>
        private void licenseForm_Loaded(object sender, RoutedEventArgs e)
        {
            var dialog = (AuthenticatedLicenseInstallForm)sender;
            dialog.Title = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.LicenseInstallFormTitle", "Title",
                                                          "Install License");

            var button = (Button)(dialog.FindName("saveButton"));
            if(button != null)
                button.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.SaveLicense", "Content",
                                                                           "Save License");
            button = (Button)(dialog.FindName("loadButton"));
            if(button != null)
                button.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.LoadLicense", "Content",
                                                                           "Load License");
            button = (Button)(dialog.FindName("installButton"));
            if(button != null)
                button.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.InstallLicense", "Content",
                                                                           "Install");
            button = (Button)(dialog.FindName("uninstallButton"));
            if(button != null)
                button.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.UninstallLicense", "Content",
                                                                            "Uninstall License");
            button = (Button)(dialog.FindName("closeButton"));
            if(button != null)
                button.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.Close", "Content", "Close");
            var label = (TextBlock)dialog.FindName("messageLabel");
            if(label != null)
            {
                label.Text = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.LicenseInstallMessage", "Text",
                                                                       "To install a new license, enter the license key you received on purchasing the product and click the Install button. The Save and Load License buttons can be used to save/restore the installed license to a file for backup.");
                // The cast requires messageLabel's parent to be a Grid. Labels in column 0 at rows
                // 1, 3 and 5 are the field captions, and labels in other rows keep their text.
                foreach (var child in ((Grid)label.Parent).Children.OfType<Label>())
                {
                    if((int)child.GetValue(Grid.ColumnProperty) == 0)
                        switch ((int)child.GetValue(Grid.RowProperty))
                        {
                            case 1:
                                child.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.LicenseKey",
                                                                                        "Content", "License key");
                                break;
                            case 3:
                                child.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.LicenseStatus",
                                                                                        "Content", "License status");
                                break;
                            case 5:
                                child.Content = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.ComputerID", "Content",
                                                                                        "Computer ID");
                                break;
                        }
                }
            }
            var textBox = (TextBox)(dialog.FindName("licenseStatusText"));
            if(textBox != null)
            {
                // Called for its side effect of refreshing _license from the provider; the
                // returned status is not used.
                GetLicenseStatus();
                string labelText;
                if(_license != null)
                    if(_license.Status == AuthenticatedLicenseStatus.Authenticated && !_licenseAuthDataParameters.Trial)
                        labelText = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.LicenseInstalled", "Text",
                                                                            "License Installed");
                    else
                        labelText = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.InvalidLicense", "Text",
                                                                               "Invalid License");
                else
                    labelText = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.LicenseNotInstalled", "Text",
                                                                           "No License Installed");
                textBox.Text = labelText;
            }
            dialog.Loaded -= licenseForm_Loaded;
        }
    }
}
