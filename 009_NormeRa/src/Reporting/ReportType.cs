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
        NotTransactionSpecificReport = 3
    }
}
