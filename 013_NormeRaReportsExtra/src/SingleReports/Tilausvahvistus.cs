/*
 * The Tilausvahvistus transaction report reuses SingleTransaction and swaps in its own
 * general-data subreport and title parameter. It loads SingleTransactionReportSettings with the
 * flag that hides the PDF attachment settings.
 */
using NormeRa.Reporting;
using NormeRa.Reports.Extra.Properties;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace NormeRa.Reports.Extra.SingleReports {
  [Export(typeof(IReport))]
  public class Tilausvahvistus : SingleTransaction {

    public override Guid ReportGuid {
      get {
        return new Guid("D245AE82-E4BC-46E9-8478-5AF31D3A2BEE");
      }
    }

    public override string Title {
      get { return "Tilausvahvistus"; }
    }

    public override Stream GetReportStream(string report) {

      // Only the OrderGeneralData subreport is redirected; every other name goes to the base
      // stream.
      if (report == "OrderGeneralData") {
        return GetReportStream("Tilausvahvistus_OrderGeneralData");
      } else {
        return base.GetReportStream(report);
      }
    }

    public override bool IsLicensed {
      get {
        return true;
      }
    }

    public override IEnumerable<ReportParameter> GetParameters() {
      var parameters = base.GetParameters().ToList();
      // Only the first ReportTitle is removed; if none exists, Remove(null) changes nothing and
      // the "TILAUS" title is still added.
      var originalTitle = parameters.FirstOrDefault(o => o.Name == "ReportTitle");
      parameters.Remove(originalTitle);
      parameters.Add(new ReportParameter("ReportTitle", "TILAUS"));
      return parameters;
    }

    public override IEnumerable<TransactionReportSetting> TransactionReportSettings {
      get {
        yield return AdditionalText1TransactionSetting;
        yield return AdditionalTextOwnPageTransactionSetting;
      }
    }

    protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider) {
      // Passing true hides PDFAttachment and PDFAttachmentName from AllSettings.
      var settings = new SingleTransactionReportSettings(dataProvider, this.ReportGuid, true);
      settings.Load(dataProvider.ReportManager);
      return settings;
    }
  }
}
