/*
 * Obtains a network licence seat from a remote WCF service, keeps it alive, and releases it on
 * request. A fresh Guid is sent to the service, and it is stored in _floatingLicenseGuid only when
 * the service answers Ok. That stored Guid gates CheckLicense, ReleaseLicense and the 180-second
 * renewal timer. A failed renewal starts a BackgroundWorker that shuts the application down after
 * 300 seconds, unless a later successful renewal cancels it first. A RegistryEvaluationMonitor
 * counts offline days; each successful grant or renewal resets it, and it is consulted when the
 * service reports AuthServerError. CheckLicense must succeed before renewal or release does
 * anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Timers;
using System.Windows;
using ZALRIRO.Common.Utils;
using Infralution.Licensing.WPF;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using Common.Licensing.Service;
using Tomers.WPF.Localization;

namespace Common.Licensing
{
    public class FloatingLicense : ILicenseService
    {
        private readonly string _floatLicenseServiceUri;
        /// <summary>
        /// Filled from the service after a successful grant; it stays empty until then.
        /// </summary>
        private readonly List<Guid> _enabledFeatures = new List<Guid>();
        /// <summary>
        /// Null means no seat is held; it is assigned only after an Ok response from
        /// GetOrRenewLicense, and later renewals reuse the same value.
        /// </summary>
        private Guid? _floatingLicenseGuid;
        private Timer _floatingLicenseTimer;
        /// <summary>
        /// Stays 0 until a grant succeeds and the service reports its limit.
        /// </summary>
        private int _floatingLicenseMaxDatabaseUsers;
        /// <summary>
        /// Non-null while a shutdown countdown is running, and used as the guard that stops a
        /// second countdown from starting.
        /// </summary>
        private BackgroundWorker _floatingLicenseShutdownWorker;
        private readonly string _waitingEvaluationPassword;

        public FloatingLicense(string floatLicServUri, string waitingEvaluationPassword)
        {
            // Only the password is checked here; LicenseServiceBuilder creates this class only for
            // a non-empty URI.
            if (waitingEvaluationPassword == null) throw new ArgumentNullException("waitingEvaluationPassword");
            _floatLicenseServiceUri = floatLicServUri;
            _waitingEvaluationPassword = waitingEvaluationPassword;
        }

        /// <summary>
        /// Restarts the offline day count, so DaysInUse measures the time since the last successful
        /// contact with the service.
        /// </summary>
        private void ResetMonitor()
        {
            var monitor = new RegistryEvaluationMonitor(_waitingEvaluationPassword);
            monitor?.Reset(true);
        }

        public LicenseStatus GetLicenseStatus()
        {
            // Reports Floating whether or not a seat is currently held.
            return LicenseStatus.Floating;
        }

        public LicenseAuthDataParameters GetLicenseAuthDataParameters()
        {
            // Same limits as the LicenseAuthDataParameters property, but with licenseCheck false.
            return new LicenseAuthDataParameters(licenseCheck: false, maxDatabaseUsers: _floatingLicenseMaxDatabaseUsers,
                                                 maxConcurrentUsers: -1);
        }

        public void ShowLicenseDetailsDialog()
        {
            Services.Get<IMessage>().ShowDialog("Using floating license");
        }

        public bool CheckLicense()
        {
            return GetFloatingLicense();
        }

        public void ReleaseLicense()
        {
            // Without a held seat no client is created and nothing is sent.
            if (!_floatingLicenseGuid.HasValue) { return; }
            var client = CreateClient();
            try
            {
                if (_floatingLicenseGuid != null)
                    client.ReleaseLicense((Guid) _floatingLicenseGuid);
            }
            catch (Exception)
            {
                // Abort tears down a failed channel; the finally block still calls Close
                // afterwards.
                client.Abort();
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Built anew on each read from the current _floatingLicenseMaxDatabaseUsers, with
        /// licenseCheck true, unlike GetLicenseAuthDataParameters.
        /// </summary>
        public LicenseAuthDataParameters LicenseAuthDataParameters => new LicenseAuthDataParameters(licenseCheck: true,
                                                                                               maxDatabaseUsers: _floatingLicenseMaxDatabaseUsers,
                                                                                               maxConcurrentUsers: -1);

        public bool IsFeatureEnabled(Guid featureId)
        {
            return _enabledFeatures.Contains(featureId);
        }

        private FloatingLicenseServiceClient CreateClient()
        {
            // The endpoint name selects binding settings from application configuration, while the
            // address comes from the configured service URI.
            return new FloatingLicenseServiceClient(endpointConfigurationName: "BasicHttpBinding_IFloatingLicenseService",
                                                    remoteAddress: _floatLicenseServiceUri);
        }

        /// <summary>
        /// Offline grace period: warning after 30 days, shutdown after 60. Example: DaysInUse 45
        /// warns of 15 remaining days. Returns false once the licence is disabled.
        /// </summary>
        private bool CheckWaitingPeriod()
        {
            var monitor = new RegistryEvaluationMonitor(_waitingEvaluationPassword);

            if (monitor.DaysInUse > 60)
            {
                Services.Get<IMessage>().ShowDialog("Floating license service was unable to connect to internet for more that 60 days, the license is automatically disabled. Try connecting to the internet and restarting both floating license service and the application.");
                Application.Current.Shutdown();
                return false;
            }

            // The check is strictly greater than, so DaysInUse 30 shows nothing, and DaysInUse 60
            // still passes the first check and warns of 0 remaining days.
            if (monitor.DaysInUse > 30)
            {
                Services.Get<IMessage>()
                        .ShowDialog($"Floating license service was unable to connect to internet for {monitor.DaysInUse} days. The license will be deactivated after another {60 - monitor.DaysInUse} days of offline use");
            }
            return true;
        }

        private bool GetFloatingLicense()
        {
            // Once a seat is held, repeated CheckLicense calls return without any network call.
            if (_floatingLicenseGuid.HasValue) { return true; }
            var client = CreateClient();
            try
            {
                // This Guid identifies the client's seat, and FloatingLicenseTimer_Elapsed sends
                // the same value back on each renewal.
                var licGuid = Guid.NewGuid();
                var response = client.GetOrRenewLicense(licGuid);
                if (response == ServiceResponse.Ok)
                {
                    _floatingLicenseGuid = licGuid;
                    // Renews every 3 minutes (180 × 1000 ms). A System.Timers.Timer raises Elapsed
                    // on a thread-pool thread, not the UI thread.
                    _floatingLicenseTimer = new Timer(180*1000);
                    _floatingLicenseTimer.Elapsed += FloatingLicenseTimer_Elapsed;
                    _floatingLicenseTimer.Start();
                    _floatingLicenseMaxDatabaseUsers = client.GetMaxDatabaseUsers();
                    ResetMonitor();

                    // Clearing first keeps the list equal to what the service last returned.
                    _enabledFeatures.Clear();
                    try
                    {
                        _enabledFeatures.AddRange(client.GetEnabledFeatures());
                    }
                    catch (ActionNotSupportedException)
                    {
                        //this is here to make sure that it still works when the service on machine still does not have the GetEnabledFeatures method yet
                    }

                    return true;
                }

                // The server cannot reach its auth service but still grants use; the offline grace
                // period decides whether to warn or to refuse and shut down. No seat Guid is stored,
                // so no renewal timer starts and a later CheckLicense retries.
                if (response == ServiceResponse.AuthServerError)
                    return CheckWaitingPeriod();

                // LicenseNotInstalled, MaxUsersReached and unknown responses are logged and shown
                // as a translated error, and the method returns false.
                var message = TranslateServiceResponse(response);
                Services.Get<ILogWriter>().Error(message);
                Services.Get<IMessage>().ShowDialog(message, MessageType.Error);
                return false;
            }
            catch (EndpointNotFoundException ex)
            {
                string message = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.EndpointNotFound", "Text", "The floating license service count not be reached. Make sure that it is online and accessible from this computer.");
                Services.Get<ILogWriter>().Error(ex);
                Services.Get<IMessage>().ShowDialog(message, MessageType.Error);
                client.Abort();
                return false;
            }
            catch (CommunicationException ex)
            {
                string message = LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.CommunicationError", "Text", "The floating license service responded in an unusual way. Make sure that the floating license service URL is correct and service is up to date.");
                Services.Get<ILogWriter>().Error(ex);
                Services.Get<IMessage>().ShowDialog(message, ex);
                client.Abort();
                return false;
            }
            catch (Exception ex)
            {
                Services.Get<ILogWriter>().Error(ex);
                Services.Get<IMessage>().ShowDialog(ex);
                client.Abort();
                return false;
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Each message is looked up by its localization key, with the English text as the
        /// fallback; Ok is returned untranslated.
        /// </summary>
        private string TranslateServiceResponse(ServiceResponse response)
        {
            switch (response)
            {
                case ServiceResponse.Ok:
                    return "Ok";
                case ServiceResponse.LicenseNotInstalled:
                    return LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.FloatingServiceResponse.LicenseNotInstalled", "Text", "Floating service does not have a valid license installed");
                case ServiceResponse.MaxUsersReached:
                    return LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.FloatingServiceResponse.MaxUsersReached", "Text", "Maximum concurrent users limit reached");
                case ServiceResponse.AuthServerError:
                    return LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.FloatingServiceResponse.AuthServerError", "Text", "Floating license service has trouble connecting to the auth service.");
                default:
                    return LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.FloatingServiceResponse.Unknown", "Text", "Unknown error");
            }
        }

        /// <summary>
        /// Runs on the worker thread and sleeps 5 minutes (300000 ms). CancellationPending is
        /// checked only after the sleep. Shutdown is posted through the Dispatcher because
        /// Application.Shutdown must run on the UI thread.
        /// </summary>
        private void FloatingLicenseShutdownWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            System.Threading.Thread.Sleep(300000);
            if (!worker.CancellationPending)
                Application.Current.Dispatcher.BeginInvoke((Action)(() => Application.Current.Shutdown()));
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Called every 3 minutes on a timer thread. Ok resets the offline monitor and cancels any
        /// pending countdown. Any other response, including AuthServerError, or any exception
        /// starts a countdown. Failures that repeat during a running countdown hit the guard in
        /// DoFloatingLicenseShutdown and are ignored.
        /// </summary>
        private void FloatingLicenseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_floatingLicenseGuid.HasValue) { return; }
            var client = CreateClient();
            try
            {
                if (_floatingLicenseGuid == null) return;
                ServiceResponse response = client.GetOrRenewLicense((Guid) _floatingLicenseGuid);
                if (response == ServiceResponse.Ok)
                {
                    ResetMonitor();
                    if (_floatingLicenseShutdownWorker != null)
                    {
                        CancelFloatingLicenseShutdown();
                    }
                }
                else
                {
                    Services.Get<IMessage>().ShowDialog(TranslateServiceResponse(response));
                    DoFloatingLicenseShutdown();
                }
            }
            catch
            {
                client.Abort();
                DoFloatingLicenseShutdown();
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending, so the old worker finishes its sleep and then
        /// exits cancelled. Clearing the field lets a later failure start a fresh 5-minute
        /// countdown.
        /// </summary>
        private void CancelFloatingLicenseShutdown()
        {
            _floatingLicenseShutdownWorker.CancelAsync();
            _floatingLicenseShutdownWorker = null;
            Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.FloatingLicenseRenewedShutdownCancelled", "Text", "Floating license successfully restored"));
        }

        private void DoFloatingLicenseShutdown()
        {
            // The guard means that failures every 3 minutes do not restart the 5-minute countdown.
            if (_floatingLicenseShutdownWorker != null)
            {
                return;
            }
            _floatingLicenseShutdownWorker = new BackgroundWorker();
            Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Common.Licensing.CountNotRenewLicenseOrServiceUnavailable", "Text", $"The floating license could not be renewed. The application will shut down in {5} minutes unless the connection is restored"));
            // This must be true before CancelFloatingLicenseShutdown calls CancelAsync, otherwise
            // BackgroundWorker throws InvalidOperationException.
            _floatingLicenseShutdownWorker.WorkerSupportsCancellation = true;
            _floatingLicenseShutdownWorker.DoWork += FloatingLicenseShutdownWorker_DoWork;
            _floatingLicenseShutdownWorker.RunWorkerAsync();
        }
    }
}
