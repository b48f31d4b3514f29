/*
 * Edits one TransactionState in the settings UI. Init copies the state's name, send flag and order
 * into bindable properties. It then builds one TransactionStateReportViewModel per known report,
 * paired with the state's existing link to that report, if any. EndEdit creates the entity when
 * needed, writes the values back and lets each report model write its own part. Delete removes the
 * entity through a repository, but only when an entity exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Repositories;
using NormeRa.Reporting;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class TransactionStateViewModel : ViewModelBase
    {
        private TransactionState _transactionState;
        private string _name;
        private bool _canSend;
        private int _order;
        private ObservableCollection<TransactionStateReportViewModel> _transactionStateReportViewModels;
        /// <summary>
        /// Used for a state that does not exist yet: _transactionState stays null, so EndEdit will
        /// create and register a new entity.
        /// </summary>
        public TransactionStateViewModel()
        {
            Name = string.Empty;
            Order = 0;
            CanSend = false;
        }

        public TransactionStateViewModel(TransactionState transactionState, IEnumerable<IReport> allReports)
        {
            _transactionState = transactionState;
            Init(allReports);
        }

        #region Properties

        internal TransactionState TransactionState
        {
            get { return _transactionState; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public bool CanSend
        {
            get { return _canSend; }
            set { _canSend = value; OnPropertyChanged("CanSend"); }
        }

        public int Order
        {
            get { return _order; }
            set 
            { 
                _order = value;
                OnPropertyChanged("Order");
            }
        }

        public ObservableCollection<TransactionStateReportViewModel> TransactionStateReportViewModels
        {
            get { return _transactionStateReportViewModels; }
            set { _transactionStateReportViewModels = value; OnPropertyChanged("TransactionStateReportViewModels"); }
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// For each report, the matching link is found by ReportGuid. SingleOrDefault returns null
        /// when there is no link and throws when the state holds more than one link with the same
        /// guid. The report models are always rebuilt from allReports, so a report missing from
        /// that list gets no model.
        /// </summary>
        internal void Init(IEnumerable<IReport> allReports)
        {
            if (_transactionState != null)
            {
                Name = _transactionState.Name;
                CanSend = _transactionState.CanSend;
                Order = _transactionState.Order;
            }

            TransactionStateReportViewModels = new ObservableCollection<TransactionStateReportViewModel>();
            foreach (var report in allReports)
            {
                var tsReport = _transactionState == null ? null : _transactionState.TransactionStateReports.SingleOrDefault(o => o.ReportGuid == report.ReportGuid);
                TransactionStateReportViewModels.Add(new TransactionStateReportViewModel(report, tsReport));
            }
        }

        /// <summary>
        /// A new state is passed to context.AddObject before its fields are filled in, so the
        /// context tracks it. Each report model then receives the entity so it can update that
        /// state's links.
        /// </summary>
        public void EndEdit(ISalesDataContext context)
        {
            if (_transactionState == null)
            {
                _transactionState = new TransactionState { Id = Guid.NewGuid() };
                context.AddObject(_transactionState);
            }

            _transactionState.Name = Name;
            _transactionState.CanSend = CanSend;
            _transactionState.Order = Order;

            foreach (var model in TransactionStateReportViewModels)
            {
                model.EndEdit(_transactionState);
            }
        }

        public void Delete(ITransactionStateRepository transactionStateRepository)
        {
            // A state that was never saved has no entity, so there is nothing to delete.
            if (_transactionState != null)
            {
                transactionStateRepository.Delete(_transactionState);
            }
        }

        #endregion
    }
}
