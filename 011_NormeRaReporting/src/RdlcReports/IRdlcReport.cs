/*
 * Contract for reports built from RDLC definitions. Besides the common report members and
 * data-source resolution, an implementer supplies definition streams, report parameters and
 * subreport names.
 */
namespace NormeRa.Reporting.RdlcReports
{
    using System.Collections.Generic;
    using System.IO;
    using Common.UI.ServiceLocator;
    using ZALRIRO.Common.Utils;
    using NormeRa.PelviVan;
    using NormeRa.Reporting.BaseClasses;
    using NormeRa.Reporting.Properties;
    using Microsoft.Reporting.WinForms;

    public interface IRdlcReport : IReport, IReportDataSourceResolver
    {
        Stream GetReportStream();
        Stream GetReportStream(string report);
        IEnumerable<ReportParameter> GetParameters();
        IEnumerable<string> GetSubreports();
    }
}
