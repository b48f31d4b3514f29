/*
 * Holds, during settings editing, whether one report can execute for a transaction state. The flag
 * starts true, or takes the value of the stored TransactionStateReport when one is passed, and
 * changes only in memory. EndEdit writes it into that entity, first creating one with a fresh Guid
 * for the given state and report when none exists.
 */
using System;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Helpers;
using NormeRa.Helpers.Settings;
using NormeRa.Reporting;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class TransactionStateReportViewModel : ViewModelBase
    {
        private readonly IReport _report;
        private TransactionStateReport _transactionStateReport;
        /// <summary>
        /// Stays true when no stored entity is passed in.
        /// </summary>
        private bool _canExecute = true;

        public TransactionStateReportViewModel(IReport report, TransactionStateReport transactionStateReport)
        {
            if (report == null)
                throw new ArgumentNullException("report");

            _report = report;
            _transactionStateReport = transactionStateReport;

            // A null entity means the setting is not stored yet; the flag keeps its default.
            if (_transactionStateReport != null)
                CanExecute = _transactionStateReport.CanExecute;
        }

        /// <summary>
        /// Used to access <see cref="PelviVan.Data.TransactionStateReport"/> on other places.
        /// </summary>
        internal TransactionStateReport TransactionStateReport
        {
            get { return _transactionStateReport; }
        }

        public string ReportName
        {
            get { return _report.Title; }
        }

        public bool CanExecute
        {
            get { return _canExecute; }
            set
            {
                _canExecute = value;
                OnPropertyChanged("CanExecute");
            }
        }

        /// <summary>
        /// Call when Save is hit in <see cref="SettingsView"/>.
        /// </summary>
        internal void EndEdit(TransactionState transactionState)
        {
            // If setting doesn't yet exist create it.
            if (_transactionStateReport == null)
                _transactionStateReport = new TransactionStateReport()
                {
                    Id = Guid.NewGuid(),
                    TransactionState = transactionState,
                    ReportGuid = _report.ReportGuid,
                };

            // Runs for new and existing entities alike; on a second call the entity created
            // earlier is reused and the transactionState argument has no effect.
            _transactionStateReport.CanExecute = CanExecute;
        }
    }
}
