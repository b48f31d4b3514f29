/*
 * Edits one archive database entry in the settings screen. The constructors copy an
 * ArchiveDatabase's name, provider, connection string and active flag into local properties, and
 * EndEdit writes them back, creating the entity if none exists. Version is read live with the
 * current provider and connection string, and VersionColor compares it with the required version.
 * Commands test the connection, migrate an older database, or open a filtered creation script in a
 * temporary text file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using Common.UI.ServiceLocator;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Migrations;
using Common.UI.MVVM;
using Common.UI.Windows;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.Archiving
{
	public class ArchiveDatabaseViewModel : ViewModelBase
	{
		// Private / Internal fields
		private string _name;
		private bool _isActive = true;
		private string _provider;
		private string _connectionString;

		public ArchiveDatabaseViewModel()
		{
			this.Name = string.Empty;
			this.ConnectionString = string.Empty;
			this.Provider = string.Empty;
		}

		public ArchiveDatabaseViewModel(ArchiveDatabase archiveDatabase)
		{
			this.ArchiveDatabase = archiveDatabase;

			// Null fields become empty strings, so bindings and the version lookup get text rather
			// than null.
			this.Name = archiveDatabase.Name ?? string.Empty;
			this.Provider = archiveDatabase.Provider ?? string.Empty;
			this.ConnectionString = archiveDatabase.ConnectionString ?? string.Empty;
			this.IsActive = archiveDatabase.IsActive;
		}

		// Properties

		public ArchiveDatabase ArchiveDatabase { get; private set; }

		public string Provider
		{
			get { return _provider; }
			set
			{
				_provider = value;
				this.OnPropertyChanged("Provider");
				// Version and VersionColor depend on both provider and connection string, so both
				// are announced again whenever either one changes.
				this.OnPropertyChanged("Version");
				this.OnPropertyChanged("VersionColor");
			}
		}

		public string ConnectionString
		{
			get { return _connectionString; }
			set
			{
				_connectionString = value;
				this.OnPropertyChanged("ConnectionString");
				this.OnPropertyChanged("Version");
				this.OnPropertyChanged("VersionColor");
			}
		}

		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				_isActive = value;
				this.OnPropertyChanged("IsActive");
			}
		}

		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				this.OnPropertyChanged("Name");
			}
		}

		public System.Version Version
		{
			// The value is not cached: every read calls GetDatabaseVersion with the current values
			// and discards the error code.
			get
			{
				ArchiveDatabase.DatabaseError error;
				var version = ArchiveDatabase.GetDatabaseVersion(this.Provider, this.ConnectionString, out error);
				return version;
			}
		}

		public string VersionColor
		{
			get
			{
				// Any version other than the required one, including none at all, gives Pink.
				if (this.Version == NormeRaEntities.RequiredDatabaseVersion)
				{
					return "LightGreen";
				}
				return "Pink";
			}
		}

		public void EndEdit()
		{
			// A view model made with the parameterless constructor has no entity yet; the first
			// EndEdit creates one with a fresh Guid, and later calls update that same object.
			if (this.ArchiveDatabase == null)
			{
				this.ArchiveDatabase = new ArchiveDatabase();
				this.ArchiveDatabase.Id = Guid.NewGuid();
			}

			this.ArchiveDatabase.Name = this.Name;
			this.ArchiveDatabase.Provider = this.Provider;
			this.ArchiveDatabase.ConnectionString = this.ConnectionString;
			this.ArchiveDatabase.IsActive = this.IsActive;
		}

		#region TestDatabase

		private ICommand _testDatabaseCommand;

		public ICommand TestDatabaseCommand
		{
			get { return _testDatabaseCommand ?? (_testDatabaseCommand = new RelayCommand(TestDatabaseCommandExecuted, TestDatabaseCommandCanExecute)); }
		}

		private void TestDatabaseCommandExecuted(object param)
		{
			ArchiveDatabase.DatabaseError error;
			var version = ArchiveDatabase.GetDatabaseVersion(this.Provider, this.ConnectionString, out error);
			// On success the version is compared with the required one to choose between the
			// all-clear message and the two warnings.
			if (error == ArchiveDatabase.DatabaseError.Success)
			{
				if (version == NormeRaEntities.RequiredDatabaseVersion)
				{
					Services.Get<IMessage>().ShowDialog("The database seems to be set up correctly");
				}
				else if (version < NormeRaEntities.RequiredDatabaseVersion)
				{
					Services.Get<IMessage>()
						.ShowDialog(
							("The database version ({0}) is lower than the required database version ({1})! " +
							"You must migrate the database before using it as an archive database.").FormatEx(
								version, NormeRaEntities.RequiredDatabaseVersion), MessageType.Warning);
				}
				else if (version > NormeRaEntities.RequiredDatabaseVersion)
				{
					Services.Get<IMessage>().ShowDialog(
						("The database version ({0}) is greater than the required database version ({1})! " +
						"You cannot use this database as an archive database.").FormatEx(version, NormeRaEntities.RequiredDatabaseVersion), MessageType.Warning);
				}
			}
			else
			{
				string message;
				// The three retrieval errors share one message, a connection failure has its own,
				// and any other code is shown by value in the generic message.
				switch (error)
				{
					case ArchiveDatabase.DatabaseError.ErrorCouldNotGetVersion:
					case ArchiveDatabase.DatabaseError.ErrorCouldNotGetLastDataPullDate:
					case ArchiveDatabase.DatabaseError.ErrorCouldNotGetLastRetentionPeriod:
						message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabArchiving.ErrorCouldNotGetVersion", "Text",
							"Version retrival failed, the database is not setup correctly!");
						break;
					case ArchiveDatabase.DatabaseError.ErrorCouldNotConnectToDatabase:
						message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabArchiving.ErrorCouldNotConnectToDatabase", "Text",
							"Could not connect to database!");
						break;
					default:
						message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabArchiving.ErrorUnknown", "Text",
							"Unknown error ({0})!").FormatEx(error);
						break;
				}
				Services.Get<IMessage>().ShowDialog(message, MessageType.Warning);
			}
		}

		private bool TestDatabaseCommandCanExecute(object param)
		{
			return true;
		}

		#endregion TestDatabase
	
		#region Migrate

		private ICommand _migrateCommand;

		public ICommand MigrateCommand
		{
			get { return _migrateCommand ?? (_migrateCommand = new RelayCommand(MigrateCommandExecuted, MigrateCommandCanExecute)); }
		}

		private void MigrateCommandExecuted(object param)
		{
			// Migrates using the edited provider and connection string, not the stored entity,
			// then raises Version and VersionColor again so the display reads the upgraded
			// version.
			var migrationHelper = new MigrationHelper(Provider, ConnectionString);
			migrationHelper.MigrateToLatestVersion();

			this.OnPropertyChanged("Version");
			this.OnPropertyChanged("VersionColor");
		}

		private bool MigrateCommandCanExecute(object param)
		{
			// Enabled only when a version could be read and it is below the required one; this
			// reads Version, and so queries the database, twice.
			return Version != null && Version < NormeRaEntities.RequiredDatabaseVersion;
		}

		#endregion Migrate

		#region GetDatabaseCreationScript

		private ICommand _getDatabaseCreationScriptCommand;

		public ICommand GetDatabaseCreationScriptCommand
		{
			get { return _getDatabaseCreationScriptCommand ?? (_getDatabaseCreationScriptCommand = new RelayCommand(GetDatabaseCreationScriptCommandExecuted, GetDatabaseCreationScriptCommandCanExecute)); }
		}

		private void GetDatabaseCreationScriptCommandExecuted(object param)
		{
			var script = GetEmbeddedFileContents("NormeRa.PelviVan.Data.NormeRa_database_Creation.sql");

			script = SanitizeSqlScript(script);
			
			// GetTempFileName creates an empty temp file; the script goes to a second file named
			// after it with .sql.txt appended, which Process.Start then opens with the associated
			// program.
			var filePath = Path.GetTempFileName() + ".sql.txt";
			File.WriteAllText(filePath, script);

			System.Diagnostics.Process.Start(filePath);
		}

		internal static string SanitizeSqlScript(string script)
		{
			// Splits on the platform newline, dropping empty lines, and removes every line that
			// starts with --, equals GO in any case, or contains 'DROP ' in any case. Example: '--
			// header', 'CREATE TABLE A (Id int)', 'go', 'DROP TABLE B' leaves only 'CREATE TABLE A
			// (Id int)'.
			var lines = from o in script.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries)
						where !o.StartsWith("--") && o.ToUpper() != "GO" && !o.ToUpper().Contains(" DROP ") && !o.ToUpper().Contains("DROP ")
						select o;
			return String.Join(Environment.NewLine, lines);
		}

		private string GetEmbeddedFileContents(string resourceName)
		{
			// The resource is read from the assembly that holds NormeRaEntities, so the name
			// must match that assembly's embedded resource name.
			using (var resourceStream = typeof(NormeRaEntities).Assembly.GetManifestResourceStream(resourceName))
			using (var streamReader = new StreamReader(resourceStream, true))
			{
				// The reader detects the encoding from a byte-order mark; a missing resource gives
				// a null stream, which the StreamReader constructor rejects with
				// ArgumentNullException.
				return streamReader.ReadToEnd();
			}
		}

		private bool GetDatabaseCreationScriptCommandCanExecute(object param)
		{
			return true;
		}

		#endregion GetDatabaseCreationScript
	}
}
