/*
 * Resolves order general data for the TradeAgreement_OrderGeneralData subreport and adds one more
 * data set, a trade-agreement proxy taken from the report data source pool by order GUID.
 */
using NormeRa.Reporting;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace NormeRa.Reports.Extra.OrderGeneralData {
  [Export(typeof(IReportDataSourceResolver))]
  public class TradeAgreementOrderGeneralData : NormeRa.Reporting.OrderGeneralData {
    public override string RdlcName {
      get {
        return "TradeAgreement_OrderGeneralData";
      }
    }

    public override Dictionary<string, object> ResolveDataSets(IList<string> reportDataSets, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters) {
      var dd = base.ResolveDataSets(reportDataSets, dataProvider, parameters);
      // The OrderGuid parameter must hold exactly one string; Single throws when it holds none or
      // several, and new Guid throws on a malformed string.
      var guidStr = (string)((IEnumerable<object>)parameters["OrderGuid"]).Single();
      var guid = new Guid(guidStr);
      dd.Add("TradeAgreementGeneralDataProxy", new object[] { ReportDataSourcePool.GetDataSource(guid, "TradeAgreementGeneralDataProxy") });
      return dd;
    }
  }
}
