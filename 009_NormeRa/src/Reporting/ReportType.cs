using System.ComponentModel;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Tells which transaction shape a report can be used with.
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// Only works on reports that contains one transaction with ReportTransactionLines
        /// </summary>
        [Description("Only works on reports that contains one transaction with ReportTransactionLines")]
        SingleTransactionReport = 0,
        /// <summary>
        /// Only works on reports that contains several union transactions
        /// </summary>
        [Description("Only works on reports that contains several union transactions")]
        UnionTransactionReport = 1,
        /// <summary>
        /// Accepts both of the previous kinds; keep the numeric values stable, as they may be
        /// stored.
        /// </summary>
        [Description("Works on SingleTransactionReport and UnionTransactionReport")]
        SingleAndUnionTransactionReport = 2,
        /// <summary>
        /// For reports that do not need a parent transaction.
        /// </summary>
        [Description("For reports that do not need a parent transaction.")]
        NotTransactionSpecificReport = 3,
        // The types the report plug-ins give; GetCategory maps each to one of the four above.
        StandardReport = 4,
        SpecificPriceReport = 5,
        Offer = 6,
        ExcelSingle = 7,
        ExcelUnion = 8,
        ExcelMisc = 9,
        PowerPointMisc = 10,
        TransactionSingle = 11,
        Email = 12,
        MixedReport = 13,
        Renlabex = 14,
        Overview = 15,
        List = 16,
        TransactionAndMiscReports = 17,
        Defect = 18,
        Order = 19
    }

    public static class ReportTypeExtensions
    {
        /// <summary>
        /// The transaction shape (one of the first four members) that a report of this type works on.
        /// </summary>
        public static ReportType GetCategory(this ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.StandardReport:
                case ReportType.SpecificPriceReport:
                case ReportType.ExcelSingle:
                case ReportType.Renlabex:
                case ReportType.Defect:
                case ReportType.Order:
                case ReportType.Email:
                case ReportType.MixedReport:
                    return ReportType.SingleTransactionReport;
                case ReportType.Offer:
                case ReportType.ExcelUnion:
                    return ReportType.UnionTransactionReport;
                case ReportType.TransactionSingle:
                case ReportType.Overview:
                case ReportType.TransactionAndMiscReports:
                    return ReportType.SingleAndUnionTransactionReport;
                case ReportType.ExcelMisc:
                case ReportType.PowerPointMisc:
                case ReportType.List:
                    return ReportType.NotTransactionSpecificReport;
                default:
                    return reportType;
            }
        }
    }
}
