using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Reporting.WinForms;
using ZALRIRO.Common.Utils;

namespace NormeRa.Reporting.RdlcReports
{
    /// <summary>
    /// Opens ReportView for a prepared report, with the parameters the report gives.
    /// </summary>
    public class ReportViewModel
    {
        public ReportViewModel(IRdlcReport report, INormeRaDataProvider dataProvider)
        {
            Report = report;
            DataProvider = dataProvider;
            Parameters = report.GetParameters().ToList();
        }

        public IRdlcReport Report { get; }

        public INormeRaDataProvider DataProvider { get; }

        public List<ReportParameter> Parameters { get; }

        /// <summary>
        /// Shows the report in a window of its own; cleanUp runs when the window closes. A report
        /// that may use the experimental viewer opens a window of its own beside the program when
        /// the user has chosen that viewer; otherwise a modal window owned by the main window.
        /// </summary>
        public void Show(bool isExperimental, Action cleanUp)
        {
            var window = new Window
            {
                Title = Report.Title,
                Content = new ReportView(this),
                WindowState = WindowState.Maximized
            };
            window.Closed += (sender, e) => cleanUp?.Invoke();

            if (isExperimental && Report.SupportsExperimentalReportViewer && Services.Get<IPublicSettings>().UseExperimentalReportViewer)
            {
                window.Show();
                return;
            }

            window.Owner = Application.Current?.MainWindow;
            window.ShowDialog();
        }
    }
}
