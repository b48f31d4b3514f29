/*
 * Registers, through a MEF export as a report data source resolver, the shared order general-data
 * logic under the TilausReport_OrderGeneralData RDLC name.
 */
using NormeRa.Reporting;
using System.ComponentModel.Composition;

namespace NormeRa.Reports.Extra.OrderGeneralData {
  [Export(typeof(IReportDataSourceResolver))]
  public class TilausReportOrderGeneralData : NormeRa.Reporting.OrderGeneralData {
    public override string RdlcName {
      get {
        return "TilausReport_OrderGeneralData";
      }
    }
  }
}
