/*
 * Settings for the Tilaus report. Over the order-report base, it adds a send-to-server prompt and
 * a mandatory general-text list built from the transaction-scope texts. It keeps the
 * detailed-structure option disabled but forces it on after loading.
 */
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NormeRa.Reports.Extra.SingleReports {
  public class TilausReportSettings : SingleOrderReportSettings {
    public TilausReportSettings(INormeRaDataProvider dataProvider, Guid reportGuid)
      : base(dataProvider, reportGuid) {
      // The option is disabled here, yet it stays in both setting lists and is set true on every
      // Load.
      base.ShowDetailedStructure.IsEnabled = false;
      this.AskToSendToServer = new ReportSetting<bool>("Kysytään käyttäjältä lähetetäänkö tilaus raportin näyttämisen yhteydessä", this.ReportGuid.ToString() + " {ask_to_send_to_server}", SettingDisplayType.QuickAndStandard, false, null, false, false);
      // Labels are "Name (Number)"; a duplicate number makes Add throw.
      Func<Dictionary<int, string>> loadValues = () => {
        Dictionary<int, string> values = new Dictionary<int, string>();
        using (var context = Services.Get<ISalesDataContext>()) {
          var result = context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).Select(o => o).OrderBy(o => o.Number);
          foreach (var gt in result) {
            values.Add(gt.Number, string.Format("{0} ({1})", gt.Name, gt.Number));
          }
        }
        return values;
      };
      this.MandatoryGeneralTextFields = new ReportCollectionSetting<int>("Pakolliset lisäkentät", this.ReportGuid.ToString() + " {mandatory_general_text_field}", SettingDisplayType.Standard, loadValues);
      this.MandatoryGeneralTextFields.IsUserSpecific = false;
    }

    public ReportSetting<bool> AskToSendToServer { get; protected set; }
    public ReportCollectionSetting<int> MandatoryGeneralTextFields { get; private set; }

    /// <summary>
    /// Only these three settings are listed; no base settings beyond ShowDetailedStructure are
    /// exposed.
    /// </summary>
    public override IEnumerable<ReportSettingBase> AllSettings {
      get {
        yield return ShowDetailedStructure;
        yield return this.AskToSendToServer;
        yield return this.MandatoryGeneralTextFields;
      }
    }
    public override IEnumerable<ReportSettingBase> AllQuickSettings {
      get {
        yield return ShowDetailedStructure;
      }
    }

    public override void Load(IReportManager reportSettingManager) {
      base.Load(reportSettingManager);
      // Runs after base.Load, so it overrides any stored value.
      ShowDetailedStructure.DefaultValueT = true;
    }
  }
}
