/*
 * Carries a report text template's name and text for export. There are no XmlAttribute markings,
 * so with XmlSerializer both values become child elements.
 */
using System.Xml.Serialization;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class ExportedReportTextTemplate
    {
        public ExportedReportTextTemplate()
        {
        }

        public ExportedReportTextTemplate(ReportTextTemplate reportTextTemplate)
        {
            this.Name = reportTextTemplate.Name;
            this.Text = reportTextTemplate.Text;
        }

        public string Name { set; get; }
        public string Text { set; get; }
    }
}
