/*
 * Exported MEF resolver that inherits all order-row data-set logic from Reporting.OrderRows and
 * only names its own layout, "ProductOrder_OrderRows".
 */
using System.ComponentModel.Composition;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;

namespace NormeRa.Reports.Standard.OrderRows
{
    [Export(typeof(IReportDataSourceResolver))]
    public class ProductOrderOrderRows : Reporting.OrderRows, IReportDataSourceResolver
    {
        #region Constructor 

        public override string RdlcName => "ProductOrder_OrderRows";

        #endregion
    }
}
