/*
 * Builds and saves the per-report setting rows for one transaction, or for one user when no
 * transaction is given. The first activation triggers Load, which asks GetEntity for a stored
 * ReportSpecificValue per setting and wraps each one in a TransactionReportSettingViewModel.
 * Missing values are created and added to the data context, seeded from the transaction owner's
 * user-level value where one exists. Save passes the call on to every loaded row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using NormeRa.Reporting;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.OrderSettings
{
	public class TransactionReportSettingCollection : ViewModelBase
	{
		private readonly Transaction _transaction;
		private readonly IReport _report;
		private readonly ISalesDataContext _context;
		private readonly bool _saveChangesImmediately;
		private bool _isActive;

		private ObservableCollection<TransactionReportSettingViewModel> _transactionReportSpecificSettings;
		private readonly User _user;
		private bool _isReadOnly;

		/// <summary>
		/// Transaction-scoped form: values are looked up by transaction, and user may be null
		/// because GetEntity does not read it while a transaction is set.
		/// </summary>
		public TransactionReportSettingCollection(User user, Transaction transaction, IReport report, ISalesDataContext context, bool saveChangesImmediately, bool isReadOnly)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			if (report == null)
			{
				throw new ArgumentNullException("report");
			}
			
			_user = user;
			_transaction = transaction;
			_report = report;
			_context = context;
			_saveChangesImmediately = saveChangesImmediately;
			this.IsReadOnly = isReadOnly;
		}

		/// <summary>
		/// User-scoped form: the transaction stays null, so GetEntity reads and creates values
		/// owned by the user, and IsReadOnly keeps its default false.
		/// </summary>
		public TransactionReportSettingCollection(User user, IReport report, ISalesDataContext context, bool saveChangesImmediately)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			if (report == null)
			{
				throw new ArgumentNullException("report");
			}

			_user = user;
			_report = report;
			_context = context;
			_saveChangesImmediately = saveChangesImmediately;
		}

		public override string Display
		{
			get { return _report.Title; }
		}

		public bool IsReadOnly
		{
			get { return _isReadOnly; }
			set
			{
				_isReadOnly = value;
				this.OnPropertyChanged("IsReadOnly");
			}
		}

		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				if (_isActive == value)
				{
					return;
				}

				_isActive = value;
				OnPropertyChanged("IsActive");
				// The rows are built only once; after that the collection is non-null, so
				// deactivating and reactivating keeps the same rows.
				if (value && TransactionReportSpecificSettings == null)
				{
					Load();
				}
			}
		}

		private void Load()
		{
			var entries = new List<TransactionReportSettingViewModel>();

			foreach (var setting in _report.TransactionReportSettings)
			{
				var entity = GetEntity(setting);
				entries.Add(new TransactionReportSettingViewModel(entity, _report, setting, _context, _saveChangesImmediately));
			}
			TransactionReportSpecificSettings = new ObservableCollection<TransactionReportSettingViewModel>(entries);
		}

		private ReportSpecificValue GetEntity(TransactionReportSetting transactionReportSetting)
		{
			var query = _context.GetQuery<ReportSpecificValue>();
			ReportSpecificValue entity = null;
			if (_transaction != null)
			{
				// SingleOrDefault throws if more than one row matches, so each report, key and
				// scope must have at most one stored value.
				entity = _context.GetQuery<ReportSpecificValue>()
								 .SingleOrDefault(
									 o =>
									 o.ReportGuid == _report.ReportGuid && o.Transaction.Id == _transaction.Id && o.User == null &&
									 o.Key == transactionReportSetting.DatabaseKey);
			}
			else if (_user != null)
			{
				entity = _context.GetQuery<ReportSpecificValue>()
								 .SingleOrDefault(
									 o =>
									 o.ReportGuid == _report.ReportGuid && o.Transaction.Id == null && o.User.Id == _user.Id &&
									 o.Key == transactionReportSetting.DatabaseKey);
			}

			// Example: transaction T owned by user U has no value for key K, but U has 'A4' stored
			// for K, so a new entity for T with User null is created holding 'A4'. Without such a
			// user value it starts as an empty string.
			if (entity == null)
			{
				//fetch possible existing global setting
				var value = string.Empty;
				if (_transaction != null)
				{
					var existingReportSpecificValue = query.SingleOrDefault(
						o =>
						o.ReportGuid == _report.ReportGuid && o.Transaction == null && o.User.Id == _transaction.Owner.Id &&
						o.Key == transactionReportSetting.DatabaseKey);
					if (existingReportSpecificValue != null)
					{
						value = existingReportSpecificValue.Value;
					}
				}

				entity = _context.CreateObject<ReportSpecificValue>();
				entity.Id = Guid.NewGuid();
				entity.ReportGuid = _report.ReportGuid;
				entity.Transaction = _transaction;
				entity.Key = transactionReportSetting.DatabaseKey;
				entity.Value = value;
				// A transaction-bound value never carries a user, which matches the User == null
				// filter used when reading it back.
				entity.User = _transaction == null ? _user : null;
				_context.AddObject(entity);
			}
			return entity;
		}

		public ObservableCollection<TransactionReportSettingViewModel> TransactionReportSpecificSettings
		{
			get { return _transactionReportSpecificSettings; }
			private set
			{
				_transactionReportSpecificSettings = value;
				OnPropertyChanged("TransactionReportSpecificSettings");
			}
		}

		public void Save()
		{
			// Null means the collection was never activated, so there are no rows to save.
			if (TransactionReportSpecificSettings == null)
			{
				return;
			}

			foreach (var report in TransactionReportSpecificSettings)
			{
				report.Save();
			}
		}
	}
}
