/*
 * Supplier implementations that never transmit orders over a connection. The disabled variant
 * reports success for everything, while the report-based variant turns a send into a report run.
 * For a send, the report-based supplier looks up the report whose ReportGuid matches its fixed
 * guid. It hands the supplier and the unit wrappers to that report's settings through
 * SetParameters. It then builds a ReportBasedSupplierDataProvider around the transaction or the
 * union and calls Prepare, then Execute, with that provider. The parameters are set before Prepare
 * and Execute run, so both calls see the current supplier and units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Helpers;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.Reporting;
using NormeRa.UserManagement;

namespace NormeRa.PelviVan.ReportBasedSupplier
{
    /// <summary>
    /// No-op supplier: both send methods return true, the attachment methods do nothing, and every
    /// state query answers Processed. Only the identity values are read from the wrapped Supplier.
    /// </summary>
    public class DisabledSupplierImpl : ISupplierImpl
    {
        private readonly Supplier _supplier;

        public DisabledSupplierImpl(Supplier supplier)
        {
            _supplier = supplier;
        }


        public Guid SupplierId
        {
            get { return _supplier.Id; }
        }


        public string Display
        {
            get { return _supplier.Name; }
        }


        public bool IsDefault
        {
            get { return _supplier.IsDefault; }
        }


        /// <summary>
        /// Returns true without reading any argument, so callers treat the transaction as sent.
        /// </summary>
        public bool SendTransaction(Transaction transaction, IEnumerable<UnitWrapper> units, ISalesDataContext dataContext, ILogWriter logWriter, IProgressContext progress, IMessage messageService)
        {
            return true;
        }


        public bool SendTransactionUnion(TransactionUnion transactionUnion, IDictionary<Transaction, IList<UnitWrapper>> units, ISalesDataContext dataContext, ILogWriter logWriter, IProgressContext progress, IMessage messageService)
        {
            return true;
        }


        public void SendTransactionAttachments(Transaction transaction, ISalesDataContext context)
        {
        }

        
        public void SendTransactionUnionAttachments(TransactionUnion transactionUnion, ISalesDataContext context)
        {
        }

        public void SendTransactionAttachment(TransactionAttachment attachment, ISalesDataContext context, ILogWriter logWriter, IProgressContext progress)
        {                        
        }

        public bool IsConnectionOk(ILogWriter logWriter)
        {
            return true;
        }

        /// <summary>
        /// Every guid gets the same answer: Processed, with a null extra state string.
        /// </summary>
        public TransactionComState GetTransactionState(out string additionalStateStr, Guid guid)
        {
            additionalStateStr = null;
            return TransactionComState.Processed;
        }


        /// <summary>
        /// The yield break gives callers an empty sequence rather than null.
        /// </summary>
        public IEnumerable<DltNotificationCom> GetDltNotifications(ILogWriter logWriter)
        {
            yield break;
        }


        public string GetSendingTerms(ILogWriter logWriter)
        {
            return null;
        }
    }


    /// <summary>
    /// Data source handed to the supplier report. ReportBasedSupplierImpl fills exactly one of the
    /// transaction or the union and leaves the other null, and the Get methods branch on which one
    /// is set.
    /// </summary>
    public class ReportBasedSupplierDataProvider : INormeRaDataProvider
    {
        #region Fields (3) 

        private readonly ISalesDataContext _context;
        private readonly Transaction _transaction;
        private readonly TransactionUnion _transactionUnion;
        private readonly User _user;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// The user is loaded again through the given context by Id, so it belongs to the same
        /// context as the transaction data. Single throws if no User with that Id exists in that
        /// context.
        /// </summary>
        public ReportBasedSupplierDataProvider(ISalesDataContext context,
            Transaction transaction, TransactionUnion transactionUnion, User user)
        {
            _context = context;
            _transaction = transaction;
            _transactionUnion = transactionUnion;
            // Kopie from db muss eigene DataContext verwenden
            _user = context.GetQuery<User>().Single(o => o.Id == user.Id);
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        public ISalesDataContext Context
        {
            get { return _context; }
        }


        /// <summary>
        /// Gets the report manager.
        /// </summary>
        /// <value>
        /// The report manager.
        /// </value>
        public IReportManager ReportManager
        {
            get { return null; }
        }

        #endregion Properties 

        #region Methods (4) 

        /// <summary>
        /// Gets the one transaction.
        /// </summary>
        /// <param name="isSingleAndUnionReport"></param>
        /// <param name="showDialog"></param>
        /// <returns></returns>
        public TransactionData GetOneTransaction(bool isSingleAndUnionReport = false, bool showDialog = true)
        {
            // A set transaction takes precedence over the union. Its row provider reads prices
            // through a PricingDatabase built on this provider's own context.
            if (_transaction != null)
            {
                return new TransactionData(_transaction, new Pricing.RoomRowProvider(_transaction, new PricingDatabase(_context)));
            }

            // If only a union is set and the flag is false, the method falls through and returns
            // null. When the flag is true, the main transaction is wrapped with no row provider.
            if (_transactionUnion != null && isSingleAndUnionReport)
                // Single report from transaction union - frontend is not transaction union-aware
                return new TransactionData(_transactionUnion.MainTransaction, null);

            return null;
        }


        /// <summary>
        /// Gets one transaction (not supported, always null)
        /// </summary>
        /// <param name="transactionGuid">Guid of the transaction</param>
        /// <returns></returns>
        public TransactionData GetOneTransaction(Guid transactionGuid)
        {
            return null;
        }


        /// <summary>
        /// Gets the one transaction union.
        /// </summary>
        /// <returns></returns>
        public TransactionUnionData GetOneTransactionUnion(bool showDialog)
        {
            // Returns null when the provider was built for a single transaction, because the union
            // field is then null.
            if (_transactionUnion != null)
            {
                return new TransactionUnionData(_transactionUnion, new Pricing.UnionRowProvider(_transactionUnion, new PricingDatabase(_context)));
            }
            return null;
        }


        /// <summary>
        /// Gets one transactionUnion (not supported, always null)
        /// </summary>
        /// <param name="transactionUnionGuid">Guid of the transactionUnion</param>
        /// <returns></returns>
        public TransactionUnionData GetOneTransactionUnion(Guid transactionUnionGuid)
        {
            return null;
        }


        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <returns></returns>
        public User GetUser()
        {
            return _user;
        }


        #endregion Methods 
    }


    /// <summary>
    /// Supplier whose send operations run a report instead of contacting a remote system. The
    /// attachment, state, notification and connection members behave like the disabled supplier's.
    /// </summary>
    public class ReportBasedSupplierImpl : ISupplierImpl
    {
        /// <summary>
        /// Key for the report lookup: each send compares it with every loaded report's ReportGuid.
        /// The settings class returns the same value, which ties the settings to this report.
        /// </summary>
        public static readonly Guid ReportGuid = new Guid("b886a15d-dd46-4762-9283-20b62867a520");

        #region Fields (1) 

        private readonly Supplier _supplier;

        #endregion Fields 

        #region Constructors (1) 

        public ReportBasedSupplierImpl(Supplier supplier)
        {
            _supplier = supplier;
        }

        #endregion Constructors 

        #region Properties (3) 

        public Guid SupplierId
        {
            get { return _supplier.Id; }
        }


        public string Display
        {
            get { return _supplier.Name; }
        }


        public bool IsDefault
        {
            get { return _supplier.IsDefault; }
        }

        #endregion Properties 

        #region Methods (7) 

        public bool SendTransaction(Transaction transaction, IEnumerable<UnitWrapper> units, ISalesDataContext dataContext, ILogWriter logWriter, IProgressContext progress, IMessage messageService)
        {
            // FirstOrDefault picks the first report with a matching guid and yields null when none
            // is loaded.
            var report = Services.Get<IReportManager>().Reports.FirstOrDefault(o => o.ReportGuid == ReportGuid);
            // When no report matches, the user gets a dialog and the method returns false before
            // any parameters or provider are created.
            if (report == null)
            {
                messageService.ShowDialog("Unable to find the report for report-based suppliers! Contact Vendorline Support for assistance!");
                return false;
            }

            // The single transaction is wrapped in a one-entry dictionary so the settings receive
            // the same shape as on the union path. For example, one transaction with 3 units
            // becomes one key mapped to a list of 3. The cast that follows throws if the report's
            // settings are of another type.
            var unitWrapperDictionary =
                new Dictionary<Transaction, IList<UnitWrapper>>
                {{transaction, units.ToList()}};
            ((ReportBasedSupplierReportSettings) report.Settings).SetParameters(_supplier, unitWrapperDictionary);

            // The logged-in user is cast to User, and the provider's constructor then loads it
            // again through dataContext.
            var dataProvider = new ReportBasedSupplierDataProvider(dataContext, transaction, null, (User) Services.Get<ILoginService>().LoggedInUser);
            // Prepare runs before Execute with the same provider and public settings. True is
            // returned whenever Execute returns without throwing.
            report.Prepare(dataProvider, Services.Get<IPublicSettings>(), Services.Get<IProgress>());
            report.Execute(dataProvider, Services.Get<IPublicSettings>(), messageService);

            return true;
        }


        /// <summary>
        /// The caller's unit dictionary is passed to SetParameters unchanged. A null dictionary
        /// makes SetParameters throw ArgumentNullException before the report is prepared.
        /// </summary>
        public bool SendTransactionUnion(TransactionUnion transactionUnion, IDictionary<Transaction, IList<UnitWrapper>> units, ISalesDataContext dataContext, ILogWriter logWriter, IProgressContext progress, IMessage messageService)
        {
            var report = Services.Get<IReportManager>().Reports.FirstOrDefault(o => o.ReportGuid == ReportGuid);
            if (report == null)
            {
                messageService.ShowDialog("Unable to find the report for report-based suppliers! Contact Vendorline Support for assistance!");
                return false;
            }

            ((ReportBasedSupplierReportSettings) report.Settings).SetParameters(_supplier, units);

            // The transaction argument is null here, so the provider's GetOneTransaction yields
            // the union's main transaction only when it is asked for a single-and-union report.
            var dataProvider = new ReportBasedSupplierDataProvider(dataContext, null, transactionUnion, (User) Services.Get<ILoginService>().LoggedInUser);
            report.Prepare(dataProvider, Services.Get<IPublicSettings>(), Services.Get<IProgress>());
            report.Execute(dataProvider, Services.Get<IPublicSettings>(), messageService);                        

            return true;
        }


        public void SendTransactionAttachments(Transaction transaction, ISalesDataContext context)
        {
        }


        public void SendTransactionUnionAttachments(TransactionUnion transactionUnion, ISalesDataContext context)
        {
        }

        public void SendTransactionAttachment(TransactionAttachment attachment, ISalesDataContext context, ILogWriter logWriter, IProgressContext progress)
        {
        }

        /// <summary>
        /// No remote state exists, so every guid is reported as Processed.
        /// </summary>
        public TransactionComState GetTransactionState(out string additionalStateStr, Guid guid)
        {
            additionalStateStr = null;
            return TransactionComState.Processed;
        }


        public IEnumerable<DltNotificationCom> GetDltNotifications(ILogWriter logWriter)
        {
            yield break;
        }


        public string GetSendingTerms(ILogWriter logWriter)
        {
            return null;
        }


        /// <summary>
        /// Returns true without checking anything, so a connection test never fails.
        /// </summary>
        public bool IsConnectionOk(ILogWriter logWriter)
        {
            return true;
        }

        #endregion Methods 
    }


    /// <summary>
    /// Settings object for the supplier report. It exposes no settings and an empty category, and
    /// Load and Save do nothing. It only carries the supplier and unit wrappers set just before the
    /// report runs.
    /// </summary>
    public class ReportBasedSupplierReportSettings : IReportSettingsBase
    {
        public Supplier Supplier { get; set; }

        /// <summary>
        /// Unit wrappers holding unit settings for order transfer
        /// </summary>
        public IDictionary<Transaction, IList<UnitWrapper>> UnitWrappers { get; set; }

        #region IReportSettingsBase Members

        /// <summary>
        /// Forwards the supplier's fixed guid, so the settings and the report lookup always use the
        /// same value.
        /// </summary>
        public Guid ReportGuid => ReportBasedSupplierImpl.ReportGuid;

        public IEnumerable<ReportSettingBase> AllSettings
        {
            get { yield break; }
        }

        public IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get { yield break; }
        }

        public string Category 
        { 
            get { return string.Empty; } 
        }        

        /// <summary>
        /// Nothing is persisted, so loading leaves Supplier and UnitWrappers as they are.
        /// </summary>
        public void Load(IReportManager reportSettingManager)
        {
            ;
        }

        public void Save(IReportManager reportSettingManager)
        {
            ;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the parameters.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="units">Unit wrappers holding unit settings for order transfer</param>
        public void SetParameters(Supplier supplier, IDictionary<Transaction, IList<UnitWrapper>> units)
        {
            // The null check runs before any assignment, so a failing call keeps the previous
            // Supplier and UnitWrappers. The supplier itself is not checked and may be null.
            if (units == null)
                throw new ArgumentNullException("unitWrappers");

            Supplier = supplier;
            UnitWrappers = units;
        }

        #endregion
    }
}
