/*
 * Keeps an editable list of report text templates and holds back all store changes until EndEdit.
 * The constructor wraps every stored template in a row. Add appends a row with no entity and
 * selects it. Delete removes the selected row and queues it if it has an entity. EndEdit deletes
 * the queued entities, creates and adds entities for new rows, and then copies each row's Name and
 * Text into its entity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class ReportTextTemplateManagerViewModel : ViewModelBase
    {
        private readonly ISalesDataContext _context;
        private ICommand _addReportTextTemplateCommand;
        private ICommand _deleteReportTextTemplateCommand;
        private ReportTextTemplateViewModel _selectedReportTextTemplate;
        /// <summary>
        /// Rows removed by Delete that have a stored entity; their entities are deleted only when
        /// EndEdit runs.
        /// </summary>
        private readonly List<ReportTextTemplateViewModel> _deletedTemplates = new List<ReportTextTemplateViewModel>();

        public ReportTextTemplateManagerViewModel(ISalesDataContext context)
        {
            _context = context;

            // ToList runs the query once, so the rows are built in memory from the materialised
            // list.
            ReportTextTemplates = new ObservableCollection<ReportTextTemplateViewModel>(context.GetQuery<ReportTextTemplate>().ToList().Select(o => new ReportTextTemplateViewModel(o)));
        }

        public ObservableCollection<ReportTextTemplateViewModel> ReportTextTemplates { get; private set; }

        public ICommand AddReportTextTemplateCommand
        {
            get { return _addReportTextTemplateCommand ?? (_addReportTextTemplateCommand = new RelayCommand(AddReportTextTemplateCommandExecuted, AddReportTextTemplateCommandCanExecute)); }
        }

        private void AddReportTextTemplateCommandExecuted(object param)
        {
            // This row has no entity yet, so EndEdit will create one for it.
            var reportTextTemplateViewModel = new ReportTextTemplateViewModel();

            ReportTextTemplates.Add(reportTextTemplateViewModel);
            SelectedReportTextTemplate = reportTextTemplateViewModel;
        }

        private bool AddReportTextTemplateCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand DeleteReportTextTemplateCommand
        {
            get
            {
                return _deleteReportTextTemplateCommand ??
                       (_deleteReportTextTemplateCommand = new RelayCommand(DeleteReportTextTemplateCommandExecuted, DeleteReportTextTemplateCommandCanExecute));
            }
        }

        public ReportTextTemplateViewModel SelectedReportTextTemplate
        {
            get { return _selectedReportTextTemplate; }
            set
            {
                _selectedReportTextTemplate = value;
                OnPropertyChanged("SelectedReportTextTemplate");
            }
        }

        private void DeleteReportTextTemplateCommandExecuted(object param)
        {
            // A row added since the last EndEdit has no entity, so it is simply dropped. Delete is
            // enabled only when a row is selected, so SelectedReportTextTemplate is not null here.
            if (SelectedReportTextTemplate.ReportTextTemplate != null)
            {
                _deletedTemplates.Add(SelectedReportTextTemplate);
            }
            ReportTextTemplates.Remove(SelectedReportTextTemplate);
        }

        private bool DeleteReportTextTemplateCommandCanExecute(object param)
        {
            return SelectedReportTextTemplate != null;
        }

        public void EndEdit()
        {
            foreach (ReportTextTemplateViewModel deletedTemplate in _deletedTemplates)
            {
                _context.DeleteObject(deletedTemplate.ReportTextTemplate);
            }
            // Clearing the queue keeps a later EndEdit from deleting the same entities again.
            _deletedTemplates.Clear();

            foreach (ReportTextTemplateViewModel reportTextTemplateViewModel in ReportTextTemplates)
            {
                if (reportTextTemplateViewModel.ReportTextTemplate == null)
                {
                    // The new entity gets a fresh Guid Id and is added to the context before it is
                    // bound to the row, so the next EndEdit treats the row as stored.
                    ReportTextTemplate reportTextTemplate = _context.CreateObject<ReportTextTemplate>();
                    reportTextTemplate.Id = Guid.NewGuid();
                    _context.AddObject(reportTextTemplate);
                    reportTextTemplateViewModel.ReportTextTemplate = reportTextTemplate;
                }
                
                // Save copies the edited Name and Text onto the entity, for loaded rows and new
                // rows alike.
                reportTextTemplateViewModel.Save();
            }
        }
    }
}
