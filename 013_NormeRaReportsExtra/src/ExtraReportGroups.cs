/*
 * Defines three shared report groups (customer, factory, miscellaneous) with distinct OrderHint
 * values 10, 20 and 30.
 */
using NormeRa.Reporting;

namespace NormeRa.Reports.Extra
{
    public static class ExtraReportGroups
    {
        public static readonly ReportGroup Customer = new ReportGroup { Name = "Raportit - Asiakas", OrderHint = 10 };
        public static readonly ReportGroup Factory = new ReportGroup { Name = "Raportit - Tehdas", OrderHint = 20 };
        public static readonly ReportGroup Misc = new ReportGroup { Name = "Muut", OrderHint = 30 };
    }
}
