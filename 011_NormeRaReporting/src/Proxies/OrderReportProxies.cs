/*
 * Two immutable report-level rows for a single-order and a multi-order report. Each constructor
 * copies its arguments unchanged into get-only properties, with no checks, so null strings and any
 * mix of switches pass through as given.
 */
namespace NormeRa.Reporting.Proxies
{
    /// <summary>
    /// Report-level row of a single-order report (data set "SingleOrderReportProxy"): the
    /// transaction's identity and the section switches chosen in the report settings.
    /// </summary>
    public class SingleOrderReportProxy
    {
        /// <summary>
        /// Several arguments are adjacent bools, so swapping two switches still compiles; call
        /// sites must follow this exact order, which puts showIndex right after the three section
        /// switches.
        /// </summary>
        public SingleOrderReportProxy(string reportGuid, string transactionId, bool showProducts, bool showStructureNumberListings, bool showDetailedStructure, bool showIndex, long transactionNumber, string name, string stateName, short quantity)
        {
            ReportGuid = reportGuid;
            TransactionId = transactionId;
            ShowProducts = showProducts;
            ShowStructureNumberListings = showStructureNumberListings;
            ShowDetailedStructure = showDetailedStructure;
            ShowIndex = showIndex;
            TransactionNumber = transactionNumber;
            Name = name;
            StateName = stateName;
            Quantity = quantity;
        }

        public string ReportGuid { get; }
        public string TransactionId { get; }
        public bool ShowProducts { get; }
        public bool ShowStructureNumberListings { get; }
        public bool ShowDetailedStructure { get; }
        public bool ShowIndex { get; }
        public long TransactionNumber { get; }
        public string Name { get; }
        public string StateName { get; }
        /// <summary>
        /// Held as short, so a quantity must fit in -32768 to 32767 before it reaches this row.
        /// </summary>
        public short Quantity { get; }
    }

    /// <summary>
    /// Report-level row of a multi-order report (data set "MultiOrderReportProxy"): the union's
    /// identity and the section switches chosen in the report settings.
    /// </summary>
    public class MultiOrderReportProxy
    {
        /// <summary>
        /// Unlike SingleOrderReportProxy, showIndex comes last, after mainTransactionNumber, and
        /// showRoomTotals and frontPagePrices sit between the section switches and the number;
        /// positional call sites must match this order.
        /// </summary>
        public MultiOrderReportProxy(string reportGuid, string transactionUnionId, bool showProducts, bool showStructureNumberListings, bool showDetailedStructure, bool showRoomTotals, MultiOrderReportSettings.FrontPagePriceOption frontPagePrices, long mainTransactionNumber, bool showIndex)
        {
            ReportGuid = reportGuid;
            TransactionUnionId = transactionUnionId;
            ShowProducts = showProducts;
            ShowStructureNumberListings = showStructureNumberListings;
            ShowDetailedStructure = showDetailedStructure;
            ShowRoomTotals = showRoomTotals;
            FrontPagePrices = frontPagePrices;
            MainTransactionNumber = mainTransactionNumber;
            ShowIndex = showIndex;
        }

        public string ReportGuid { get; }
        public string TransactionUnionId { get; }
        public bool ShowProducts { get; }
        public bool ShowStructureNumberListings { get; }
        public bool ShowDetailedStructure { get; }
        public bool ShowRoomTotals { get; }
        public MultiOrderReportSettings.FrontPagePriceOption FrontPagePrices { get; }
        public long MainTransactionNumber { get; }
        public bool ShowIndex { get; }
    }
}
