/*
 * Picks the transaction whose pooled data feeds the "OrderGeneralDataSORWPZeroALV" subreport. If a
 * transaction union guid is supplied, it uses that union's main transaction; otherwise it uses the
 * order guid. It then reads three entries from ReportDataSourcePool under that id. The two proxies
 * are each wrapped in a one-element array, and "PriceRows" is passed on as stored.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tomers.WPF.Localization;

using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting;

namespace NormeRa.Reports.StandardZeroALV.OrderGeneralData
{
    [Export(typeof(IReportDataSourceResolver))]
    public class OrderGeneralDataSorwpZeroALV : IReportDataSourceResolver
    {
        public Dictionary<string, object> ResolveDataSets(IList<string> reportDataSets, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
        {
            // Single() throws if the parameter holds zero values or more than one; a single null
            // value is allowed and casts to null.
            var orderGuid = (string)((IEnumerable<object>)parameters["OrderGuid"]).Single();
            var transactionUnionGuid = (string)((IEnumerable<object>)parameters["TransactionUnionGuid"]).Single();
            Guid guid;
            // A non-null union guid takes precedence, and orderGuid is then not read at all.
            if (transactionUnionGuid != null)
                guid = dataProvider.GetOneTransactionUnion(new Guid(transactionUnionGuid)).TransactionUnion.MainTransaction.Id;
            else
                guid = new Guid(orderGuid);

            var result = new Dictionary<string, object>();
            // The entries must already be in the pool under this id, which the report's
            // PopulateReportDataSourcePool does before resolving.
            result.Add("GeneralReportDataProxy", new object[] { ReportDataSourcePool.GetDataSource(guid, "GeneralReportDataProxy") });
            result.Add("OrderGeneralDataProxy", new object[] { ReportDataSourcePool.GetDataSource(guid, "OrderGeneralDataProxy") });
            result.Add("PriceRows", ReportDataSourcePool.GetDataSource(guid, "PriceRows"));

            return result;
        }

        public virtual string RdlcName { get { return "OrderGeneralDataSORWPZeroALV"; } }
    }
}
