/*
 * Takes a single file copy of the SQL CE database when the configured weekly or monthly period has
 * no backup yet, starting from the static TakeBackupIfNeeded. Construction reads the mode, turning
 * an unrecognised setting into Disabled, and expands the backup folder path. It also records once
 * whether the default connection is SQL CE and where its file lives. PrivateTakeBackupIfNeeded
 * compares the backup file's creation time with the current week or month and copies only when
 * that time falls outside it. The same file name is overwritten each time, and its creation time
 * is what marks a period as done.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.Properties;

namespace NormeRa.Helpers
{
	internal class SqlCeDatabaseBackuper
	{
		#region Private types

		/// <summary>
		/// A span of local time, used to decide whether the existing backup belongs to the current
		/// period.
		/// </summary>
		internal class DateRange
		{
			private DateTime Start { get; set; }
			private DateTime End { get; set; }

			public bool Contains(DateTime value)
			{
				// Both bounds are exclusive, so a value exactly equal to Start or End counts as
				// outside the range.
				return (value > Start) && (value < End);
			}

			public static DateRange GetCurrentWeek()
			{
				var currentDate = DateTime.Today;
				// Shifts DayOfWeek so that Monday is 0 and Sunday is 6. For a Wednesday (3) this
				// gives 2, so the week starts two days back, at midnight.
				var weekDay = ((int)currentDate.DayOfWeek + 6) % 7;

				var weekStart = currentDate.AddDays(-weekDay);
				// One second before the next Monday, that is Sunday at 23:59:59.
				var weekEnd = weekStart.AddDays(7).AddSeconds(-1);

				return new DateRange { Start = weekStart, End = weekEnd };
			}

			public static DateRange GetCurrentMonth()
			{
				var currentDate = DateTime.Today;

				// Steps back Day - 1 days to the first of the month; on the 15th that is 14 days
				// back.
				var monthStart = currentDate.AddDays(currentDate.Day * -1 + 1);
				// One second before the first of next month, so the month's last day at 23:59:59
				// whatever its length.
				var monthEnd = monthStart.AddMonths(1).AddSeconds(-1);

				return new DateRange { Start = monthStart, End = monthEnd };
			}
		}

		internal enum SqlCeBackupModes
		{
			Disabled,
			Weekly,
			Monthly
		}
		#endregion

		#region Data members
		private SqlCeBackupModes _backupMode;
		private string _backupDir;
		private ILogWriter _log;

		private bool _isSqlCeInUse;
		private string _sqlCeDatabasePath;

		private const string BackupFileName = "NormeRaDatabase.sdf.bak";
		#endregion

		#region Ctor
		public SqlCeDatabaseBackuper(SqlCeBackupModes backupMode, string backupDir, ILogWriter log)
		{
			Init(backupMode, backupDir, log);
		}

		private SqlCeDatabaseBackuper(string backupMode, string backupDir,
			ILogWriter log)
		{
			// Set first: parsing logs an unrecognised mode.
			_log = log;
			Init(ParseBackupModeString(backupMode), backupDir, log);
		}

		private void Init(SqlCeBackupModes backupMode, string backupDir,
			ILogWriter log)
		{
			if (backupDir == null) throw new ArgumentNullException("backupDir");
			if (log == null) throw new ArgumentNullException("log");

			_backupMode = backupMode;
			// Lets the configured folder contain variables such as %APPDATA%.
			_backupDir = Environment.ExpandEnvironmentVariables(backupDir);
			_log = log;

			// SQL CE use and the database path are fixed here at construction; this instance never
			// rereads them.
			GetNormeRaConnectionData();
		}

		#endregion

		#region Private methods

		private SqlCeBackupModes ParseBackupModeString(string backupModeStr)
		{
			SqlCeBackupModes backupMode;
			// Case-insensitive match against the enum names. A failed parse is logged and does not
			// throw.
			var parsed = Enum.TryParse(backupModeStr, true, out backupMode);
			if (!parsed)
			{
				backupMode = SqlCeBackupModes.Disabled;
				_log.Information("Could not parse config SqlCeBackupMode value. Falling back to 'Disabled'. Value from config: {0}".FormatEx(backupModeStr));
			}
			return backupMode;
		}

		private void PrivateTakeBackupIfNeeded()
		{
			if (!_isSqlCeInUse)
			{
				_log.Information("Backup: database in use is not SQL CE. No need to create backups - exiting.");
				return;
			}

			switch (_backupMode)
			{
				case SqlCeBackupModes.Disabled:
					_log.Information("Backup: database backup mode set to 'Disabled' - exiting.");
					break;
				case SqlCeBackupModes.Weekly:
					if (DateRange.GetCurrentWeek().Contains(GetBackupFileCreatedDate()))
						_log.Information("Backup: backup already done - exiting.");
					else
					{
						TakeBackup();
					}
					break;
				case SqlCeBackupModes.Monthly:
					if (DateRange.GetCurrentMonth().Contains(GetBackupFileCreatedDate()))
						_log.Information("Backup: backup already done - exiting.");
					else
					{
						TakeBackup();
					}
					break;
				default:
					// Enum.TryParse also accepts numeric strings, so an undefined number from the
					// config reaches this branch.
					throw new InvalidOperationException("Unknown SqlCeBackupMode: {0}".FormatEx(_backupMode.ToString()));
			}
		}

		private void TakeBackup()
		{
			// Null when the connection is not SQL CE; in that case the method returns without
			// logging.
			if (_sqlCeDatabasePath == null)
				return;

			if (!File.Exists(_sqlCeDatabasePath))
			{
				_log.Warning("Backup: SQL CE database not fount at {0}.".FormatEx(_sqlCeDatabasePath));
				return;
			}

			// A failure to create the folder is logged as a warning and ends the backup; nothing
			// is thrown to the caller.
			if (!Directory.Exists(_backupDir))
			{
				try
				{
					Directory.CreateDirectory(_backupDir);
					_log.Information("Backup: Created backup directory '{0}'.".FormatEx(_backupDir));
				}
				catch (Exception ex)
				{
					_log.Warning("Backup: unable to create directory '{0}', see exception for details.".FormatEx(_backupDir), ex);
					return;
				}
			}

			try
			{
				var fullBackupFilePath = GetBackupPath();

				File.Copy(_sqlCeDatabasePath, fullBackupFilePath, true);
				// GetBackupFileCreatedDate reads the creation time, so stamping it with the
				// current time marks this period as backed up, whatever time the copy left on the
				// file.
				File.SetCreationTime(fullBackupFilePath, DateTime.Now);

				_log.Information("Backup: Successfully backed up database. Backup file is at: '{0}'.".FormatEx(fullBackupFilePath));
			}
			catch (Exception ex)
			{
				// A failed copy is only logged, so the caller continues.
				_log.Warning("Unable to create database backup, see exception for details.", ex);
			}
		}

		private string GetBackupPath()
		{
			return Path.Combine(_backupDir, BackupFileName);
		}

		private void GetNormeRaConnectionData()
		{
			var connection = NormeRaEntities.GetDefaultDbConnection() as SqlCeConnection;
			_isSqlCeInUse = connection != null;

			if (connection != null)
			{
				_isSqlCeInUse = true;
				_sqlCeDatabasePath = App.GetSqlCeDatabasePath();
			}
			else
			{
				_isSqlCeInUse = false;
				_sqlCeDatabasePath = null;
			}
		}

		private DateTime GetBackupFileCreatedDate()
		{
			var backupFilePath = GetBackupPath();

			// DateTime.MinValue lies in no week or month range, so a missing backup file always
			// leads to a backup.
			if (!File.Exists(backupFilePath))
				return DateTime.MinValue;

			var backupFileInfo = new FileInfo(backupFilePath);
			return backupFileInfo.CreationTime;
		}
		#endregion

		#region Public methods (interocp point of backup is on app start)
		/// <summary>
		/// Builds an instance from the application settings and the service locator's log writer,
		/// then runs the check once.
		/// </summary>
		public static void TakeBackupIfNeeded()
		{
			var backuper = new SqlCeDatabaseBackuper(Properties.Settings.Default.SqlCeBackupMode,
				Properties.Settings.Default.SqlCeBackupFolder, Services.Get<ILogWriter>());
			backuper.PrivateTakeBackupIfNeeded();
		}
		#endregion
	}
}
