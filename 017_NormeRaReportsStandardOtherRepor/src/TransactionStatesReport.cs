/*
 * Produces a list report of transactions filtered by creation date range and by a chosen set of
 * transaction states, rendered from an embedded RDLC definition. Initialize builds the settings
 * from every transaction state and loads saved values. CacheData then queries the date range,
 * filters rows on a background task while a progress display runs, and stores the rows and
 * template variables. ResolveDataSets hands those rows to the report, and GetReportStream fills
 * the definition with the template, so Initialize must run before CacheData and CacheData before
 * both. The settings class holds one on/off setting per state plus start and end dates, persisted
 * through a report manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.PelviVan.Data.Repositories;
using NormeRa.Reporting;
using NormeRa.Reporting.RdlcReports;
using Microsoft.Reporting.WinForms;
using Tomers.WPF.Localization;
using Common.Utils;

namespace NormeRa.Reports.Standard.OtherReports
{
    /// <summary>
    /// Flat row projected from one transaction; when the transaction belongs to a union, the name
    /// and price come from the union instead.
    /// </summary>
    public class TransactionStatesReportRow
    {
        public TransactionStatesReportRow(Transaction transaction)
        {
            this.TransactionName = transaction.TransactionUnion == null
                ? transaction.Name
                : transaction.TransactionUnion.Name;
            this.TransactionNumber = transaction.TransactionNumber;
            this.CustomerName = transaction.Customer.Display;
            this.CreatedDate = transaction.DateAdded;
            this.OfferValidUntilDate = transaction.OfferValidUntil;
            this.State = transaction.State.Name;
            this.StateId = transaction.State.Id;
            this.FinalPrice = 666;
            // A transaction inside a union reports the union's total rather than its own.
            if (transaction.TransactionUnion == null)
                this.FinalPrice = transaction.GetTotalPrice();
            else
                this.FinalPrice = transaction.TransactionUnion.GetTotalPrice();
        }
        
        public long TransactionNumber { get; set; }
        public string CustomerName { get; set; }
        public string TransactionName { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime OfferValidUntilDate { get; set; }
        public double FinalPrice { get; set; }
        public string State { get; set; }
        public Guid StateId { get; set; }
    }
    
    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))]
    public sealed class TransactionStatesReport : RdlcReportBase
    {
        /// <summary>
        /// The requested names, provider and parameters are ignored; the cached rows go out under
        /// the key "Rows", which the RDLC data set name must match. _rows stays null until
        /// CacheData has run.
        /// </summary>
        public override Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string,object> parameters)
        {
            var result = new Dictionary<string, object>
            {
                {"Rows", _rows }
            };

            return result;
        }
        
        public override string RdlcName => "TransactionStatesReport";

        public override Guid ReportGuid => new Guid("62d7531a-e7af-4e9d-adf3-408c72779539");
        
        public override bool IsLicensed => false;

        public override bool ShowInUserInterface => true;
        public override string Title => LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.TransactionStates", "Text", "Raportointi");

        /// <summary>
        /// Must run before CacheData, which reads _settings; every state from the repository
        /// becomes a selectable setting.
        /// </summary>
        public override void Initialize(INormeRaDataProvider dataProvider)
        {
            var transactionStates = dataProvider.Context.TransactionStateRepository.GetAllTransactionStates();

            _settings = new TransactionStatesReportSettings(ReportGuid, transactionStates);
            _settings.Load(dataProvider.ReportManager);
            
        }

        public override IEnumerable<ReportParameter> GetParameters()
        {
            yield break;
        }

        public override Stream GetReportStream()
        {
            return GetReportStream(RdlcName);
        }

        public StringTemplate StringTemplate { get; private set; }
        /// <summary>
        /// The definition is read from this class's assembly and processed with StringTemplate,
        /// which CacheData sets and CleanUp clears, so a call outside that window passes null.
        /// </summary>
        public override Stream GetReportStream(string report)
        {
            Stream stream = ReportProcessor.GetReportStream(GetType().Assembly, report);
            return ReportProcessor.ProcessReportFromStream(stream, this.StringTemplate);
        }

        public override IEnumerable<string> GetSubreports()
        {
            yield break;
        }

        public override bool CacheData(INormeRaDataProvider dataProvider)
        {
            ISalesDataContext context = dataProvider.Context;
            User user = dataProvider.GetUser();
            // The settings constructor stores each state's Id as the Tag, which is why the cast to
            // Guid holds; only states whose setting is true are kept.
            List<Guid> statesToShow = _settings.TransactionStateSettings.Where(o => o.DefaultValueT).Select(o => o.Tag).Cast<Guid>().ToList();
            // Both bounds are truncated to midnight and the end is made exclusive at the following
            // midnight, so a range ending on day D includes a transaction added at 23:59 on D. If
            // the start is after the end, nothing matches.
            DateTime dateStart = _settings.DateStart.DefaultValueT.Date;
            DateTime dateEnd = _settings.DateEnd.DefaultValueT.Date;
            DateTime dateEndNextDay = dateEnd.AddDays(1);
            // Hidden transactions are included, and the query is scoped by the current user's
            // name; newest first is the order the rows keep.
            List<Transaction> transactions = context.TransactionRepository
                .GetAllTransactions(TransactionQueryOptions.IncludeHidden, user.Username, t => t.DateAdded >= dateStart && t.DateAdded < dateEndNextDay)
                .OrderByDescending(o => o.DateAdded)
                .ToList();

            IProgressContext progress = Services.Get<IProgress>().CreateNewProgress();
            progress.UpdateProgress(-1);
            
            var task = Task.Factory.StartNew(() =>
            {
                List<TransactionStatesReportRow> rows = new List<TransactionStatesReportRow>();
                // The index counts skipped transactions too, so progress is the share of all
                // transactions scanned, updated only when a row is kept: with 200 transactions, a
                // kept row at index 50 reports 25.0.
                for (var index = 0; index < transactions.Count; index++)
                {
                    if (!statesToShow.Contains(transactions[index].State.Id))
                        continue;
                    
                    rows.Add(new TransactionStatesReportRow(transactions[index]));
                    
                    progress.UpdateProgress((index * 100.0 / transactions.Count));
                }
                
                return rows;
            });
            // Finished whether the rows are read or an exception stops the task.
            task.ContinueWith(o => progress.Finish());

            // Shows the progress display, then blocks until the task ends; if the task faulted,
            // reading Result throws an AggregateException and no rows are stored.
            Services.Get<IProgress>().Show(progress);
            if (!task.IsCompleted)
                task.Wait();

            _rows = task.Result;
            // A new template is built on each run; the dates use the "dd.M.yyyy" pattern and the
            // user is passed as the object itself, not as text.
            this.StringTemplate = new StringTemplate();
            this.StringTemplate.AddVariable("dateStart", dateStart.ToString("dd.M.yyyy"));
            this.StringTemplate.AddVariable("dateEnd", dateEnd.ToString("dd.M.yyyy"));
            this.StringTemplate.AddVariable("user", user);
            return true;
        }

        /// <summary>
        /// No precondition is checked; the report can always be shown.
        /// </summary>
        public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
        {
            message = null;
            return true;
        }

        public override IReportSettingsBase Settings => _settings;
        
        public override int OrderHint => 10;

        private TransactionStatesReportSettings _settings;
        private List<TransactionStatesReportRow> _rows;
        public override IEnumerable<TransactionReportSetting> TransactionReportSettings
        {
            get { yield break; }
        }

        public override ReportType ReportType => ReportType.List;

        /// <inheritdoc />
        public override ReportGroup Group => WellKnownReportGroups.MiscReports;

        /// <summary>
        /// Only the template is released; cached rows and settings remain until the next CacheData
        /// or Initialize.
        /// </summary>
        public override void CleanUp()
        {
            StringTemplate = null;
        }
    }

    /// <summary>
    /// Holds the report's quick settings: one enabled-by-default toggle per transaction state,
    /// tagged with the state's Id, plus a start and end date.
    /// </summary>
    public class TransactionStatesReportSettings : IReportSettingsBase
    {
        private readonly List<ReportSetting<bool>> _transactionStateSettings = new List<ReportSetting<bool>>();
        private List<TransactionState> _transactionStates;
        public TransactionStatesReportSettings(Guid reportGuid, IEnumerable<TransactionState> transactionStates)
        {
            // A null state list throws; an empty list yields no state toggles, and then CacheData
            // keeps no rows.
            if (transactionStates == null) throw new ArgumentNullException(nameof(transactionStates));
            ReportGuid = reportGuid;
            _transactionStates = transactionStates.ToList();
            
            foreach(TransactionState state in _transactionStates)
            {
                // The storage key joins the report guid with the state's Id in braces, so each
                // state's choice is stored separately per report; the default is true and the tag
                // is the state Id read back in CacheData.
                var seting = new ReportSetting<bool>(state.Name, $"{ReportGuid} state_guid:{{{state.Id}}}", SettingDisplayType.Enableable, true, state.Id, true);
                _transactionStateSettings.Add(seting);
            }
            
            // Defaults are 30 days before now through now, used until Load replaces them with
            // saved values.
            this.DateStart = new ReportSetting<DateTime>("Alkaen:", $"{ReportGuid}_{{dateStart}}", SettingDisplayType.DateTime, DateTime.Now - TimeSpan.FromDays(30), null, true);
            this.DateEnd = new ReportSetting<DateTime>("Loppuen:", $"{ReportGuid}_{{dateEnd}}", SettingDisplayType.DateTime, DateTime.Now, null, true);
        }
        
        public IEnumerable<ReportSetting<bool>> TransactionStateSettings => _transactionStateSettings;

        public ReportSetting<DateTime> DateStart { get; private set; }
        public ReportSetting<DateTime> DateEnd { get; private set; }
        
        public Guid ReportGuid { get; private set; }
        
        public IEnumerable<ReportSettingBase> AllSettings
        {
            get { yield break; }
        }

        public IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                // Dates come first, then the state toggles in the order the repository returned
                // the states.
                yield return DateStart;
                yield return DateEnd;
                
                foreach (ReportSetting<bool> transactionStateSetting in TransactionStateSettings)
                    yield return transactionStateSetting;
            }
        }

        public string Category
        {
            get { return string.Empty; }
        }
        
        public void Load(IReportManager reportSettingManager)
        {
            // Each setting loads its own value by its key; Load must follow construction, since
            // the state toggles exist only after the constructor runs.
            foreach (ReportSetting<bool> transactionStateSetting in TransactionStateSettings)
                transactionStateSetting.Load(reportSettingManager);
            
            DateStart.Load(reportSettingManager);
            DateEnd.Load(reportSettingManager);
        }
        
        public void Save(IReportManager reportSettingManager)
        {
            foreach (ReportSetting<bool> transactionStateSetting in TransactionStateSettings)
                transactionStateSetting.Save(reportSettingManager);
            
            DateStart.Save(reportSettingManager);
            DateEnd.Save(reportSettingManager);

            // Called once after every setting has been written to the manager.
            reportSettingManager.Save(null);
        }
    }
}
