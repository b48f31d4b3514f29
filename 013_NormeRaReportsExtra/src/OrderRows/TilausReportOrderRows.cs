/*
 * Registers, through a MEF export as a data source resolver, an order-rows resolver whose only
 * change from its base is the TilausReport_OrderRows report definition name.
 */
using NormeRa.Reporting;
using NormeRa.Reports.Extra.SingleReports;
using System.ComponentModel.Composition;

namespace NormeRa.Reports.Extra.OrderRows
{
    /// <summary>
    /// Lisää formatointimäärittelyn tilauserittelyn datasettiin
    /// </summary>
    [Export(typeof(IReportDataSourceResolver))]
    public class TilausReportOrderRows : NormeRa.Reporting.OrderRows
    {
        public override string RdlcName
        {
            get
            {
                return "TilausReport_OrderRows";
            }
        }
    }
}
