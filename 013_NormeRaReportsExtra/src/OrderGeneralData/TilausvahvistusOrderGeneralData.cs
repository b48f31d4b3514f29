/*
 * Exposes the shared order general-data resolver, through a MEF export, for the
 * Tilausvahvistus_OrderGeneralData subreport by overriding only its RDLC name.
 */
using System.ComponentModel.Composition;
using NormeRa.Reporting;

namespace NormeRa.Reports.Extra.OrderGeneralData {
  [Export(typeof(IReportDataSourceResolver))]
  public class TilausvahvistusOrderGeneralData : NormeRa.Reporting.OrderGeneralData {
    public override string RdlcName {
      get {
        return "Tilausvahvistus_OrderGeneralData";
      }
    }

  }
}
