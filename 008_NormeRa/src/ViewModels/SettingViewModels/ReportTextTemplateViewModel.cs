/*
 * Holds an editable copy of a report text template's Name and Text. The entity constructor copies
 * them in through Load, and Save writes them back only when an entity is bound. The parameterless
 * constructor creates an unbound row with empty strings.
 */
using Common.Utils;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class ReportTextTemplateViewModel : Observable
    {
        private ReportTextTemplate _reportTextTemplate;
        private string _name;
        private string _text;

        public ReportTextTemplateViewModel()
        {
            Name = string.Empty;
            Text = string.Empty;
        }

        public ReportTextTemplateViewModel(ReportTextTemplate reportTextTemplate)
        {
            // Setting the entity later does not reload the fields; only this constructor calls
            // Load.
            ReportTextTemplate = reportTextTemplate;
            Load();
        }

        public ReportTextTemplate ReportTextTemplate
        {
            get { return _reportTextTemplate; }
            set
            {
                _reportTextTemplate = value;
                OnPropertyChanged("ReportTextTemplate");
            }
        }

        private void Load()
        {
            if (ReportTextTemplate != null)
            {
                Name = ReportTextTemplate.Name;
                Text = ReportTextTemplate.Text;
            }
        }

        public void Save()
        {
            // An unbound row keeps its edits only in memory until an entity is assigned to it.
            if (ReportTextTemplate != null)
            {
                ReportTextTemplate.Name = Name;
                ReportTextTemplate.Text = Text;
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
    }
}
