/*
 * Starts the WPF desktop application. Startup registers shared services in the static Services
 * locator, checks the license, picks and tests a database connection, then verifies SQL Server
 * Compact and the database version before showing the login; later steps read what earlier steps
 * registered, so the order in OnStartup matters. After a successful login, report plug-ins are
 * composed with MEF from DLLs next to the executable, and the main view model is initialised on a
 * background task. A FileSystemWatcher passes new XML order files from the user's export folder to
 * the view model and deletes each one once it is handled. Closing the main window after a logout
 * goes back to the login; any other close shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Common.Licensing;
using Common.UI;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.ServiceLocator.Impl;
using Common.UI.Windows;
using Common.UITelerik.Dialogs;
using Common.UITelerik.Interfaces;
using Common.UITelerik.ViewModels;
using Common.Utils;
using Common.Utils.Logging;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Migrations;
using NormeRa.Helpers;
using NormeRa.Properties;
using NormeRa.Reporting;
using NormeRa.UserManagement;
using NormeRa.ViewModels;
using NormeRa.Views;
using Microsoft.Reporting.WinForms;
using Microsoft.VisualBasic;
using Tomers.WPF.Localization;
using IDialog = Common.UI.ServiceLocator.IDialog;
using Message = Common.UI.MVVM.Message;
using MessageService = Common.UI.ServiceLocator.Impl.Message;

namespace NormeRa
{
	/// <summary>
	///     Interaction logic for App.xaml
	/// </summary>
	public sealed partial class App : Application, IDisposable, IListener
	{
		/// <summary>
		/// Embedded license parameters that OnStartup passes to LocalLicenseConfig together with
		/// publicSettings.LicAuthUri; AuthenticationServerURL holds a {0} placeholder.
		/// </summary>
		private const string LocalLicenseParameters = @"<AuthenticatedLicenseParameters>
	  <EncryptedLicenseParameters>
	    <ProductName>NormeRa</ProductName>
	    <RSAKeyValue>
	      <Modulus>whXwwGPu8G6E5Zt9dWXg+D/BjEmtEIxg3uOQWPyVtN9dRzqrU4qcM2MXLD/nkuRv8J8i2Y2isYZAq39S66xIiBLUU/9ATzNX8EhVbxu3e21IxrLMZkOYK+qCCJON5cAouU6rjnwZRML47nTx6Tw3TocyVvekhQDF1aYZwOHcpLU=</Modulus>
	      <Exponent>AQAB</Exponent>
	    </RSAKeyValue>
	    <DesignSignature>OQkSwUNH6CT0D6Ie+DxduI9gyrpTYHDhv9zHovaBUghpTPzSJc+ZGPG9p+FIfPt4E5pF4bQ9C4lcYBp0xvWwlH2mjbPtyztp2sT75gqad7cdb+BGdDbg9JHUfJ1ep2lQCLEREB38J1oqGi4IjtCV8sL6D/PhI15aqhs4DsBjxow=</DesignSignature>
	    <RuntimeSignature>CPtS8kjYBh/JZG6itM+VqUBli/E0GEzZ7SGACoaNP0qWPDEEGde+9AxsljqQY3f8e4aLwXdJzPj7L7pkkf+pFHGNwo2bqLzj59q6TBYtoa2pjxIxjBKj9QKdtzud6CMEBcVpXa6NlbLGNMIQHC8R2w1TGeBbJxdceQxq3o1DLgI=</RuntimeSignature>
	    <KeyStrength>7</KeyStrength>
	  </EncryptedLicenseParameters>
	  <AuthenticationServerURL>{0}</AuthenticationServerURL>
	  <ServerRSAKeyValue>
	    <Modulus>iVFdwHaPGO9s2lEFG6PYKqzutahR5Rjg0atXaaGo7DfSzK+VmixHew7tv7Z8J+GLdcBCUb5owdUlM0F6frMSJkR4kk9GGlfUflp9zRuTIHTePkJkWNKdxBX3Mpk3bsRvZ1KKh87OCgrG5+oiv2hC8Jn+JVK+wNGCF+AX4ySU58s=</Modulus>
	    <Exponent>AQAB</Exponent>
	  </ServerRSAKeyValue>
	</AuthenticatedLicenseParameters>";

		/// <summary>
		/// Set again after each successful login; the order-file handlers and the main-window
		/// Closed handler all work through it.
		/// </summary>
		private NormeRaMainViewModel _normeRaMainViewModel;

		/// <summary>
		/// Replaced by RecreateWatcher, and detached and disposed by StopWatching or Dispose.
		/// </summary>
		private FileSystemWatcher _watcher;

		// Poor man's CLI: save the culture into the config file
		private bool DoCLI()
		{
			// culture=

			var args = Environment.GetCommandLineArgs();
			// The value after "culture=" is matched by prefix against these names, so "culture=fi"
			// selects "fi-FI" and "culture=en" selects "en-US".
			var cultures = new[] { "en-US", "fi-FI", "sv-SE" };

			var culture = args.FirstOrDefault(o => o.StartsWith("culture="));
			// Any argument starting with "culture=" makes the method return true, even when
			// nothing is written, and OnStartup then shuts down without showing any UI.
			if (culture != null)
			{
				// Split on every '=', so "culture=a=b" gives three pieces and the config file is
				// left untouched.
				var culturePcs = culture.Split('=');
				if (culturePcs.Length == 2)
				{
					if (cultures.Any(o => o.StartsWith(culturePcs[1])))
					{
						// Only FilePath is used here: the application's own config file is edited
						// as raw text, not through the configuration API.
						var settings = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
						var useCulture = cultures.First(o => o.StartsWith(culturePcs[1]));
						var parserConfigFileName = settings.FilePath;
						var parserConfigFile = File.ReadAllText(parserConfigFileName, Encoding.UTF8);
						// A plain text replace over the whole file changes every <value> element
						// whose text is exactly one of the three names, not just the culture
						// setting.
						foreach (var c in cultures)
							parserConfigFile = parserConfigFile.Replace("<value>" + c + "</value>", "<value>" + useCulture + "</value>");
						File.WriteAllText(parserConfigFileName, parserConfigFile, Encoding.UTF8);
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Created in the constructor and registered as singletons, so Services.Get returns these
		/// same instances everywhere.
		/// </summary>
		private readonly IMessage _message;
		private readonly IDialog _dialog;
		private readonly ILogWriter _log;

		public App()
		{
			// The log writer is created first so that each later step can be traced; it is
			// registered as transient, but the delegate always returns this same writer.
			var logFactory = new EnterpriseLibraryLogWriterFactory();
			_log = logFactory.CreateWriter();
			_log.Verbose("App() start");

			_message = new MessageService();
			_dialog = new Dialog();

			_log.Verbose("App() fields initialized");

			Services.RegisterSingleton<IMessage>(_message);
			Services.RegisterTransient<ILogWriter>(() => _log);
			Services.RegisterSingleton<IDialog>(_dialog);
			// LoginSuccessful later shows the queued errors only when the registered object is a
			// Queue<string>.
			Services.RegisterSingleton<IErrorContainer>(new ErrorContainer());

			_log.Verbose("App() services registered");

			// Exceptions on the UI thread are logged and shown, and marking them handled keeps the
			// application running instead of terminating it.
			DispatcherUnhandledException += OnAppDispatcherUnhandledException;

			#region Use custom SSL certificate validation

			// The callback applies to every HttpWebRequest in the process, including the license
			// service's calls.
			ServicePointManager.ServerCertificateValidationCallback += ValidateServiceCertificate;

			#endregion

			_log.Verbose("App() end");
		}

		/// <summary>
		/// Dispatcher.Invoke blocks the calling thread until the action has run on the UI thread.
		/// </summary>
		internal static void CallOnGuiThread(Action action)
		{
			Current.Dispatcher.Invoke(action);
		}

		private void OnAppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			_log.Error("Unhandled exception", e.Exception);
			_message.ShowDialog(e.Exception);
			e.Handled = true;
		}

		private static bool ValidateServiceCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Subject and issuer are only logged; the decision rests on sslPolicyErrors alone, so
			// any chain or name error rejects the connection.
			Services.Get<ILogWriter>().Information(string.Format("Validating service certificate (subject: {0}, issuer: {1})...", certificate.Subject, certificate.Issuer));
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		private static bool CheckSqlCeMinVersion(Version minVersion)
		{
			// Without this registry key, SQL Server Compact is treated as missing.
			var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Compact Edition\");
			if (regKey == null)
				return false;

			// The captured part of a subkey such as "v4.0" is parsed with the invariant culture,
			// so a comma decimal separator in the user's culture does not matter.
			var regex = new Regex(@"^v([0-9].[0-9])$");
			var sqlCeVersions = from name in regKey.GetSubKeyNames().Where(o => regex.IsMatch(o))
								select new KeyValuePair<string, double>(name, double.Parse(regex.Match(name).Groups[1].Value, CultureInfo.InvariantCulture));

			foreach (var sqlCeVersion in sqlCeVersions)
			{
				// Each version subkey is expected to hold an "ENU" subkey with the
				// DesktopRuntimeVersion string.
				var osqlce = regKey.OpenSubKey(sqlCeVersion.Key + @"\ENU");
				if (osqlce != null)
				{
					var osqlceValue = (string)osqlce.GetValue("DesktopRuntimeVersion");
					Version osqlceVersion;
					if (osqlceValue != null && Version.TryParse(osqlceValue, out osqlceVersion))
					{
						if (osqlceVersion > minVersion)
							return true;
					}
				}
			}
			// Reached when no subkey carries a parseable runtime version above the minimum.
			return false;
		}

		private static bool CheckDatabaseExists()
		{
			// Depends on OnStartup having set DataDirectory first.
			var databasePath = GetSqlCeDatabasePath();
			Services.Get<ILogWriter>().Information(string.Format(CultureInfo.CurrentCulture, "Database path is '{0}'", databasePath));
			return File.Exists(databasePath);
		}

		internal static string GetSqlCeDatabasePath()
		{
			// If DataDirectory is "C:\ProgramData\App", the result is
			// "C:\ProgramData\App\Data\NormeRa.sdf"; when DataDirectory is unset, the cast yields
			// null and Path.Combine throws ArgumentNullException.
			return Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "Data", "NormeRa.sdf");
		}

		private bool HostReachable(string url)
		{
			// A HEAD request with a 5-second timeout; only status 200 counts as reachable.
			var req = (HttpWebRequest)WebRequest.Create(url);
			req.Timeout = 5000;
			req.Method = "HEAD";
			try
			{
				using (var res = (HttpWebResponse)req.GetResponse())
				{
					return res.StatusCode == HttpStatusCode.OK;
				}
			}
			catch (WebException)
			{
				// Timeouts, refused connections and error statuses all surface from GetResponse as
				// WebException and give false; an invalid URL throws from WebRequest.Create
				// outside the try.
				return false;
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			_log.Verbose("OnStartup() start");
			// In command-line mode the application only rewrites the culture in the config file
			// and then exits.
			if (DoCLI() == true)
			{
				Shutdown();
				return;
			}

			// The splash stays visible until the login is about to be shown.
			var splashWindow = new SplashScreenWindow();

			splashWindow.Topmost = false;
			splashWindow.Show();
			Console.WriteLine("OnStartup");

			// Starts the named "TIMER" stopwatch.
			StopwatchHelper.StartNew("TIMER", StopwatchHelper.PrintDestination.LogWithStopwatchHelper);

			// Make sure the settings are up to date
			UpgradeUserSettingsIfNeeded();

			// The rest are here so that report dll will have these in the same assembly / file
			GC.KeepAlive(typeof(ReportViewer));
			GC.KeepAlive(typeof(System.Data.DataSet));
			GC.KeepAlive(typeof(VBMath));

			// Registered before the next line, which reads CommonAppDataPath back through the
			// locator.
			var publicSettings = new PublicSettings(Settings.Default);
			Services.RegisterSingleton<IPublicSettings>(publicSettings);

			// The DataDirectory value must be set before anything resolves the database path.
			// GetSqlCeDatabasePath combines it with "Data\NormeRa.sdf".
			System.AppDomain.CurrentDomain.SetData("DataDirectory", Services.Get<IPublicSettings>().CommonAppDataPath);

			// The license configuration combines the embedded parameters, the authentication URI,
			// the common data folder and the license file name.
			var licConfig = new LocalLicenseConfig(LocalLicenseParameters, publicSettings.LicAuthUri, publicSettings.CommonAppDataPath,
				"Sales-License.lic",
				"<trial-key>", "<waiting-period-key>");
			// The license service is built with the floating-license server URI and registered
			// before the check, so OnExit can release the license through the locator.
			var licenseService = LicenseServiceBuilder.Build(publicSettings.FloatLicServUri, licConfig);
			Services.RegisterSingleton<ILicenseService>(licenseService);
			// Aina ohjelmaa käynnistäessä, tarkastetaan onko lisenssiä kuinka montaa samanaikaista käyttäjää varten saa käyttää!
			Messenger.Register(this, PublicMessages.UserLoggedOutMessage);

			// A failed license check ends the application before any database work; the logout
			// message registration just above is already in place.
			if (licenseService.CheckLicense() == false)
			{
				Current.Shutdown();
				return;
			}

			try
			{
				// If setting the mode throws, startup stops without any message.
				ShutdownMode = ShutdownMode.OnLastWindowClose;
			}
			catch (Exception)
			{
				return;
			}

			Services.RegisterSingleton<IFileChooser>(new FileChooser());
			Services.RegisterSingleton<IObjectSelector>(new ObjectSelector());
			Services.RegisterSingleton<IProgress>(new Progress());

			// This dialog service is used only for the database selection dialog.
			DialogService dialogService = new DialogService(_log);

			// When the connection test fails, InitializeDatabase calls Shutdown itself as well.
			if (InitializeDatabase(dialogService) == false)
			{
				Current.Shutdown();
				return;
			}

			// Each Get of ISalesDataContext creates a new context, and the factory wraps the same
			// delegate; callers own the contexts they get and dispose them, as the using blocks
			// below do.
			Services.RegisterTransient<ISalesDataContext>(() => NormeRaEntities.GetContext());
			Services.RegisterSingleton<ISalesDataContextFactory>(
				new SalesDataContextFactory(() => Services.Get<ISalesDataContext>()));
			// With explicit shutdown, closing the splash, the login or any dialog never ends the
			// application; only the Shutdown calls do.
			ShutdownMode = ShutdownMode.OnExplicitShutdown;


			// The culture comes from Settings; if it is not a string the cast gives null, and new
			// CultureInfo(null) in SetCulture throws.
			var culture = Settings.Default["culture"] as string;
			SetCulture(culture);

			// Raises the Application.Startup event only after the database and culture are ready.
			base.OnStartup(e);

			// Initialize Settings! This creates file usersettings.ini
			var iniFile = new IniFile(Path.Combine(IOHelper.GetUIConfigFolder(GetType().Assembly), "usersettings.ini"));
			// The user settings come from usersettings.ini in the UI config folder and are handed
			// both to the locator and to Common.UI.
			var userSettings = new UserSettings(iniFile);
			Services.RegisterSingleton<IUserSettings>(userSettings);
			Common.UI.UserSetting.SetupUserSettings(userSettings);

			if (CheckSqlCeMinVersion(new Version(4, 0, 0, 0)) == false)
			{
				Services.Get<IMessage>().ShowDialog(@"Please ensure that you have installed Microsoft SQL Server Compact Edition 4.0" + Environment.NewLine +
													@"Application will close now.",
					MessageType.Error);
				Shutdown();
				return;
			}


			// Checks the .sdf file under DataDirectory\Data, whatever connection string was
			// chosen.
			if (CheckDatabaseExists() == false)
			{
				Services.Get<IMessage>().ShowDialog(@"The database seems to be missing." + Environment.NewLine +
													@"Application will close now.",
					MessageType.Error);
				Shutdown();
				return;
			}

			// A context created directly, separate from the locator, used only to read the schema
			// version.
			using (var context = NormeRaEntities.GetContext())
			{
				if (context.Version == null)
				{
					Services.Get<IMessage>().ShowDialog("The database version information is missing." + Environment.NewLine +
														"Application will close now.",
						MessageType.Error);
					Shutdown();
					return;
				}


				// Any mismatch, older or newer, runs the migration and then shuts down; the
				// application does not go on in this run.
				if (context.Version != NormeRaEntities.RequiredDatabaseVersion)
				{
					Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
					var migrationHelper = new MigrationHelper();
					migrationHelper.MigrateToLatestVersion();
					Shutdown();
					return;
				}
			}

			// The backup runs only after the version has been confirmed.
			SqlCeDatabaseBackuper.TakeBackupIfNeeded();

			// Global settings are loaded from a fresh context that is disposed right afterwards.
			using (var context = Services.Get<ISalesDataContext>())
			{
				publicSettings.LoadGlobalSettings(context);
			}

			// The login service is registered first because TransactionSender receives it through
			// the locator.
			Services.RegisterSingleton<ILoginService>(new LoginService());
			Services.RegisterSingleton<ITransactionSender>(new TransactionSender(
				Services.Get<ILogWriter>(),
				Services.Get<IProgress>(),
				Services.Get<ILoginService>(),
				Services.Get<IMessage>()
			));

			// Sets the default Language of every FrameworkElement from the culture set just above;
			// WPF allows this override only once per type, so later culture changes at login do
			// not alter it.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
				new FrameworkPropertyMetadata(
					XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

			// Every TextBox in the application selects its whole text when it gets focus.
			EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotFocusEvent, new RoutedEventHandler(TextBox_GotFocus));

			// Does nothing unless the login service already reports a logged-in user.
			RecreateWatcher();

			ShutdownMode = ShutdownMode.OnExplicitShutdown;
			splashWindow.Close();

			_log.Verbose("OnStartup() end");
			// Shows the login; the rest of the flow continues in LoginSuccessful or ends in
			// Shutdown.
			Start();
		}

		private bool InitializeDatabase(IDialogService dialogService)
		{
			String connectionString = null;
			ConnectionStringSettings setting = null;
			var databaseSettings = System.Configuration.ConfigurationManager.ConnectionStrings;
			var possibleDbSettings = new List<ConnectionStringSettings>();
			// Connection strings whose names appear in NormeRa.DefaultConnectionStrings are
			// skipped; the rest are the candidates.
			foreach (ConnectionStringSettings setting2 in databaseSettings)
			{
				if (!NormeRaEntities.DefaultConnectionStrings.Contains(setting2.Name))
					possibleDbSettings.Add(setting2);
			}
			// With several candidates the user picks one in a modal combo box, and cancelling
			// returns false so startup ends.
			if (possibleDbSettings.Count > 1)
			{
				// UI to select the proper databasetype
				List<KeyValueViewModel<string, ConnectionStringSettings>> collection =
					new List<KeyValueViewModel<string, ConnectionStringSettings>>();
				foreach (var connectionSetting in possibleDbSettings)
					collection.Add(new KeyValueViewModel<string, ConnectionStringSettings>(null, connectionSetting.Name, connectionSetting));

				var title = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.SelectDatabase", "Text", "Valitse tietokanta");
				var objSelector = new ObjectSelectorComboBox<KeyValueViewModel<string, ConnectionStringSettings>>(title, collection, "Text", null);
				if (dialogService.ShowModalDialog(objSelector.ViewModel, title, width: 300, height: 200) != true)
					return false;
				setting = objSelector.SelectedObject?.Value;
			}
			else if (possibleDbSettings.Count == 1)
			{
				// A single candidate is used without asking; with none, the method returns false.
				setting = possibleDbSettings[0];
			}
			else
				return false;

			if (connectionString == null)
				connectionString = setting.ConnectionString;
			// When the chosen setting has no provider name, the SQL Server Compact 4.0 provider is
			// used.
			NormeRaEntities.Setup(setting?.ProviderName ?? "System.Data.SqlServerCe.4.0", connectionString);
			if (TryConnectingToDatabase() == false)
			{
				Shutdown();
				return false;
			}
			return true;
		}

		private bool TryConnectingToDatabase()
		{
			bool repeat;
			do
			{
				// Cleared on each pass, so only a successful upgrade makes the loop try again.
				repeat = false;
				try
				{
					NormeRaEntities.TestConnection();
				}
				// Only an invalid database format leads to an in-place upgrade; any other error is
				// shown by the catch for Exception below.
				catch (EntityException eex) when (eex.InnerException is SqlCeInvalidDatabaseFormatException)
				{
					// Version was changed, offer to upgrade the database

					Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.Common.UpgradingDatabase", "Text", "Tietokanta on päivitettävä ja se voi kestää jonkin aikaa. Älä sulje ohjelmaa päivityksen aikana."),
						MessageType.Information);
					var upgradeProgress = Services.Get<IProgress>().CreateNewProgress();
					upgradeProgress.UpdateProgress(-1);

					// The upgrade runs off the UI thread while the progress is shown. After
					// that the loop tries the connection again; a failed upgrade is shown and
					// the connection refused.
					var upgrade = Task.Factory.StartNew(
						() =>
						{
							try
							{
								// SqlCeEngine.Upgrade converts the database file in place to the
								// current engine's format.
								var engine = new SqlCeEngine(NormeRaEntities.ProviderConnectionString);
								engine.Upgrade();
							}
							finally
							{
								// Finish runs even when Upgrade throws.
								upgradeProgress.Finish();
							}
						});
					Services.Get<IProgress>().Show(upgradeProgress);
					try
					{
						// Wait rethrows a failure of the task wrapped in AggregateException; its
						// inner exception is the one shown.
						upgrade.Wait();
					}
					catch (AggregateException ex)
					{
						Services.Get<IMessage>().ShowDialog("Error connecting to the database", ex.InnerException);
						return false;
					}

					// After an upgrade the connection is tested again; if the format is still
					// invalid, another upgrade is offered.
					repeat = true;
					continue;
				}
				catch (Exception e)
				{
					// A SqlException is unwrapped one level so that the dialog shows the database
					// error itself.
					if (e.InnerException is SqlException)
						e = e.InnerException;

					Services.Get<IMessage>().ShowDialog("Error connecting to the database", e);
					return false;
				}
			} while (repeat);
			return true;
		}

		/// <summary>
		/// Set at the start of OnExit.
		/// </summary>
		public bool IsShuttingDown { get; private set; }

		private static void UpgradeUserSettingsIfNeeded()
		{
			// Settings.Upgrade copies the user settings of the previous installed version; the
			// flag is then cleared and saved, so this happens once for each new settings file.
			if (Settings.Default.SettingsUpdateRequired)
			{
				Settings.Default.Upgrade();
				Settings.Default.SettingsUpdateRequired = false;
				Settings.Default.Save();
			}
		}

		/// <summary>
		/// Migrates from the context's current version to at least the given version and tells the
		/// user the result; after a success the user is asked to restart.
		/// </summary>
		private void Migrate(NormeRaEntities context, Version atLeastUpgradeToSomething)
		{
			var mh = new MigrationHelper();
			if (mh.Migrate(context.Version, atLeastUpgradeToSomething))
				Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.Migration.Complete", "Text", "Migration complete. Please restart Sales for changes to take effect."));
			else
				Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.Migration.Failed", "Text", "Migration failed (reasons unknown)!"), MessageType.Error);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			IsShuttingDown = true;
			try
			{
				// Each cleanup step has its own empty catch, so a failing license release still
				// lets the logout run, and neither step stops base.OnExit.
				Services.Get<ILicenseService>().ReleaseLicense();
			}
			catch
			{ }
			try
			{
				if (Services.Get<ILoginService>().LoggedInUser != null)
					Services.Get<ILoginService>().Logout();
			}
			catch
			{ }
			base.OnExit(e);
		}

		/// <summary>
		/// Static, so the dictionaries are registered once per process even though SetCulture runs
		/// at startup and after every login; if registration throws ArgumentException, the flag
		/// stays false and the next call tries again.
		/// </summary>
		private static bool _languagesLoaded = false;
		internal void SetCulture(string culture)
		{
			// Sets both the UI and the formatting culture, on the calling thread only; an unknown
			// name or null throws here.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
			Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);

			if (!_languagesLoaded)
			{
				try
				{
					LanguageDictionary.RegisterDictionary(CultureInfo.GetCultureInfo("en-US"), new XmlLanguageDictionary("Languages/Common.UI-en-US.xml", "Languages/Common.Licensing-en-US.xml", "Languages/NormeRa-en-US.xml"));
					LanguageDictionary.RegisterDictionary(CultureInfo.GetCultureInfo("fi-FI"), new XmlLanguageDictionary("Languages/Common.UI-fi-FI.xml", "Languages/Common.Licensing-fi-FI.xml", "Languages/NormeRa-fi-FI.xml"));
					// For sv-SE only the NormeRa file is registered; the common UI and licensing
					// texts have no Swedish dictionary here.
					LanguageDictionary.RegisterDictionary(CultureInfo.GetCultureInfo("sv-SE"), new XmlLanguageDictionary("Languages/NormeRa-sv-SE.xml"));
					_languagesLoaded = true;
				}
				catch (ArgumentException e)
				{
					Services.Get<IMessage>().ShowDialog(e);
				}
			}

			// Switches the localization library to the new culture, whether or not the
			// dictionaries were registered.
			LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo(culture);
		}

		private void Start()
		{
			StopwatchHelper.StartNew("START", StopwatchHelper.PrintDestination.LogWithStopwatchHelper);

			// A successful login continues to the main window; a failed or cancelled one shuts the
			// application down.
			if (new LoginViewModel(Services.Get<ILoginService>()) { LogoImagePath = @"/NormeRa;component/Images/NormeRaLogin.png" }.DoLogin())
				LoginSuccessful();
			else
				Shutdown();
		}

		private void CreateReportManager(
			ISalesDataContext context,
			ILoginService loginService,
			ILicenseService licenseService,
			IMessage messageService,
			ILogWriter logWriter)
		{
			// The report manager is bound to the logged-in user's Id and to the license service,
			// and is loaded from the given context, which is not disposed here.
			ReportManager = new ReportManager(((User)loginService.LoggedInUser).Id, licenseService);
			ReportManager.Load(context);

			var aggregateCatalog = new AggregateCatalog();

			// The plug-ins are read from the folder the executable is in, whatever the process's
			// current directory is.
			var currentDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			// Only DLLs named NormeRa.Report*.dll in the executable's folder are scanned.
			foreach (var file in currentDirectory.EnumerateFiles("NormeRa.Report*.dll"))
			{
				try
				{
					if (file.Name == "MySql.Data.Entity.dll")
						continue;

					// Listing Parts makes the catalog load its types now, so a broken assembly
					// throws ReflectionTypeLoadException inside this try rather than later in
					// Compose.
					var fileAssemblyCatalog = new AssemblyCatalog(Assembly.LoadFile(file.FullName));
					var partCheck = fileAssemblyCatalog.Parts.ToList();
					aggregateCatalog.Catalogs.Add(fileAssemblyCatalog);
				}
				catch (NotSupportedException ex)
				{
					// Files that are unsupported or not valid assemblies are only logged,
					// type-load failures are also shown to the user, and in each case that file is
					// skipped while the rest still load.
					logWriter.Warning("Error loading file {0} - BadImageFormatException".FormatEx(file.FullName), ex);
				}
				catch (BadImageFormatException ex)
				{
					logWriter.Warning("Error loading file {0} - BadImageFormatException".FormatEx(file.FullName), ex);
				}
				catch (ReflectionTypeLoadException ex)
				{
					messageService.ShowDialog("Error loading one of the report DLL files: {0}\r\nThe file is probably outdated / broken. Remove it from the NormeRa install folder or replace it with a newer version.".FormatEx(file.Name), ex);
					logWriter.Warning("Error loading file {0} - ReflectionTypeLoadException".FormatEx(file.FullName), ex);
				}
			}

			var container = new CompositionContainer(aggregateCatalog);
			var batch = new CompositionBatch();
			batch.AddPart(ReportManager);
			// Composing the batch fills the ReportManager's imports from the plug-in catalog.
			container.Compose(batch);

			// Replaces the IReportManager registered for any earlier login, since this runs after
			// each login.
			Services.OverrideSingleton(ReportManager);
		}

		public IReportManager ReportManager { get; private set; }

		private void LoginSuccessful()
		{
			_log.Verbose("Login successful");

			_log.Verbose("Loading user settings");
			var loggedInUser = (User)Services.Get<ILoginService>().LoggedInUser;
			// User settings are loaded first because the culture below is read from the logged-in
			// user.
			Services.Get<IPublicSettings>().LoadUserSettings(loggedInUser);

			// User culture, it overrides the one set in the settings
			var useCulture = loggedInUser.Culture;

			// A blank user culture falls back to the "culture" setting; for example, an empty user
			// culture with the setting "fi-FI" gives "fi-FI".
			if (string.IsNullOrWhiteSpace(useCulture))
				useCulture = Settings.Default["culture"] as string;

			// If no user/"global" setting was set, use the one from Settings
			SetCulture(useCulture);

			_log.Verbose("Creating file system watcher");
			// Points the watcher at the export folder of the user who has just logged in.
			RecreateWatcher();

			_log.Verbose("Creating report manager");
			// Must run before the main view model is built, which takes IReportManager from the
			// locator.
			CreateReportManager(
				Services.Get<ISalesDataContext>(),
				Services.Get<ILoginService>(),
				Services.Get<ILicenseService>(),
				Services.Get<IMessage>(),
				_log);

			_log.Verbose("Creating main view model");
			_normeRaMainViewModel = new NormeRaMainViewModel(
				Services.Get<IDialog>(),
				Services.Get<IMessage>(),
				Services.Get<IFileChooser>(),
				Services.Get<ILoginService>(),
				Services.Get<IProgress>(),
				Services.Get<IObjectSelector>(),
				Services.Get<ILicenseService>(),
				Services.Get<ILogWriter>(),
				Services.Get<ISalesDataContextFactory>(),
				Services.Get<IReportManager>(),
				Services.Get<IPublicSettings>(),
				Services.Get<ITransactionSender>());
			_log.Verbose("Main view model init");

			var initProgress = Services.Get<IProgress>().CreateNewProgress();
			// The view model's Init runs on a pool thread; an exception is shown to the user, and
			// the progress is finished whether Init succeeds or fails.
			initProgress.UpdateProgress(-1);
			// The main view model initialises off the UI thread while the progress is shown; an
			// error is shown and the progress still finished.
			Task.Factory.StartNew(
				() =>
				{
					try
					{
						Console.WriteLine("START INIT!");
						_normeRaMainViewModel.Init();
					}
					catch (Exception ex)
					{
						Services.Get<IMessage>().ShowDialog(ex);
					}
					finally
					{
						initProgress.Finish();
					}
				});
			Services.Get<IProgress>().Show(initProgress);

			// Queued error messages are shown one dialog each, in queue order, and the queue is
			// emptied.
			var reportQueueErrors = Services.Get<IErrorContainer>() as Queue<string>;
			if (reportQueueErrors != null)
			{
				string errorTitle = LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.CriticalError", "Text", "Critical error");
				while (reportQueueErrors.Any())
				{
					var report = reportQueueErrors.Dequeue();
					Services.Get<IDialog>().ShowDialog(errorTitle, report);
				}
			}

			_log.Verbose("Creating main window");
			var ribbonDialog = new WindowRibbonDialog();
			_log.Verbose("WindowRibbonDialog created");
			// The Closed handler decides whether to return to the login or to shut down.
			ribbonDialog.Closed += RibbonDialogServiceOnClosed;
			ribbonDialog.Show(
				_normeRaMainViewModel,
				900,
				700,
				true,
				true);
		}

		private void RibbonDialogServiceOnClosed(object sender, EventArgs eventArgs)
		{
			var window = sender as WindowRibbonDialog;
			if (window != null)
			{
				// Detaches the handler so that the old window does not call it again.
				window.Closed -= RibbonDialogServiceOnClosed;
			}

			var userLoggedOutLastTime = _normeRaMainViewModel.UserLoggedOutLastTime;
			_log.Verbose("Main window closed (by logout: {0})".FormatEx(userLoggedOutLastTime));
			// A logout goes back through Start, which builds a new main view model after the next
			// login; any other close ends the application.
			if (userLoggedOutLastTime)
			{
				Console.WriteLine("STATATATTARRRTTTT!");
				Start();
			}
			else
				Shutdown();
		}

		private void StopWatching()
		{
			if (_watcher != null)
			{
				// Events are turned off before the handler is detached and the watcher disposed,
				// so no Created event arrives partway through the teardown.
				_watcher.EnableRaisingEvents = false;
				_watcher.Created -= Watcher_Created;
				_watcher.Dispose();
			}
		}

		internal void RecreateWatcher()
		{
			// With no logged-in user the existing watcher, if any, is kept as it is.
			var user = Services.Get<ILoginService>().LoggedInUser as User;
			if (user == null)
				return;

			StopWatching();

			var path = user.ExpandedFusionExportPath;
			// A missing folder leaves no active watcher, because the old one has already been
			// stopped.
			if (Directory.Exists(path))
			{
				_watcher = new FileSystemWatcher();
				_watcher.Path = path;
				// FileName changes cover creation, deletion and renaming, but only Created is
				// handled.
				_watcher.NotifyFilter = NotifyFilters.FileName;
				_watcher.Filter = "*.xml";
				_watcher.Created += Watcher_Created;
				_watcher.EnableRaisingEvents = true;
			}
		}

		private void Watcher_Created(object sender, FileSystemEventArgs e)
		{
			if (e.ChangeType == WatcherChangeTypes.Created || e.ChangeType == WatcherChangeTypes.Changed)
			{
				Task.Factory.StartNew(
					() =>
					{
						// Waits 2 seconds on a pool thread before reading, so the writer has time
						// to finish the file.
						Thread.Sleep(2000);
						WatcherHandleFile(e.FullPath);
					});
			}
		}

		private void WatcherHandleFile(string filename)
		{
			Stopwatch stopWatch = Stopwatch.StartNew();
			// Polls every 50 ms for about 1 second; with the delay before it, a file is given
			// roughly 3 seconds in all before InvalidOperationException is thrown on the pool
			// thread.
			for (; ; )
			{
				if (stopWatch.ElapsedMilliseconds > 1000)
				{
					throw new InvalidOperationException("Cannot read file " + filename);
				}


				if (CheckFileReadable(filename))
				{
					break;
				}

				Thread.Sleep(50);
			}

			// Handling is marshalled to the UI thread, where the main window is activated and the
			// order is passed to the view model.
			Dispatcher.Invoke(
				new Action(() =>
				{
					MainWindow.Activate();
					HandleAndRemoveOrder(filename);
				}));
		}

		private bool CheckFileReadable(string filename)
		{
			try
			{
				// FileShare.None succeeds only when no other handle is open on the file; the
				// handle is closed at once.
				using (File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					return true;
				}
			}
			catch (IOException)
			{
				//the file is unavailable because it is:
				//still being written to
				//or being processed by another thread
				//or does not exist (has already been processed)
				return false;
			}
		}

		/// <summary>
		/// Handles XML orders already waiting in the user's export folder, the same way the watcher
		/// handles new ones.
		/// </summary>
		internal void CheckFusionExportFolder()
		{
			var user = Services.Get<ILoginService>().LoggedInUser as User;
			if (user == null)
				return;

			if (!string.IsNullOrEmpty(user.ExpandedFusionExportPath) && Directory.Exists(user.ExpandedFusionExportPath))
			{
				var fileNames = Directory.EnumerateFiles(user.ExpandedFusionExportPath, "*.xml");

				// Files are enumerated lazily while each one is deleted; an IOException from a
				// delete is logged, rethrown, and stops the loop.
				foreach (var filename in fileNames)
					HandleAndRemoveOrder(filename);
			}
		}

		private void HandleAndRemoveOrder(string filename)
		{
			// The file is deleted only after HandleFile returns without throwing; if the delete
			// fails, a warning is logged and the exception goes to the caller.
			_normeRaMainViewModel.HandleFile(filename);
			try
			{
				File.Delete(filename);
			}
			catch (IOException e)
			{
				Services.Get<ILogWriter>().Warning("Cannot delete order '{0}'".FormatEx(filename), e);
				throw;
			}

		}

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			((TextBox)sender).SelectAll();
		}

		public static string AssemblyDirectory
		{
			get
			{
				// CodeBase is a file URI; unescaping turns "%20" back into a space before the
				// directory is taken.
				UriBuilder uri = new UriBuilder(new Uri(Assembly.GetExecutingAssembly().CodeBase));
				return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The watcher is disposed and cleared, while the main view model is only dropped,
				// not disposed.
				if (_watcher != null)
				{
					_watcher.Dispose();
					_watcher = null;
				}

				if (_normeRaMainViewModel != null)
				{
					_normeRaMainViewModel = null;
				}
			}
		}

		public object ReceiveMessage(Message message, object param)
		{
			// Registered in OnStartup: a logout stops the watcher so that no orders are handled
			// while no user is logged in; every message returns null.
			if (message == PublicMessages.UserLoggedOutMessage)
			{
				StopWatching();
			}

			return null;
		}
	}
}
