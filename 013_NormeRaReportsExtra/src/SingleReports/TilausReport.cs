/*
 * Defines the "Tilaus" order report in the factory group. It loads TilausReportSettings and adds
 * formatted price rows to the data source pool under the transaction id. It refuses to show the
 * report while any mandatory general text on the transaction is missing or empty. Price rows
 * become HTML-styled table rows, indented by row level.
 */
using NormeRa.Helpers;
using NormeRa.Pricing.ViewModels;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reports.Extra.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Extra.SingleReports {
  [Export(typeof(IReport))]
  public class TilausReport : SingleOrderReport {
    private NormeRaDataProvider _normeRaDataProvider;
    private static readonly Guid _reportGuid = new Guid("a97d9110-08b1-4e43-9a3c-3fc510ca220c");

    public override Guid ReportGuid {
      get {
        return _reportGuid;
      }
    }

    protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider) {
      var settings = new TilausReportSettings(dataProvider, this.ReportGuid);
      settings.Load(dataProvider.ReportManager);
      return settings;
    }

    public override IEnumerable<string> GetSubreports() {
      yield return "TilausReport_OrderRows";
      yield return "TilausReport_OrderGeneralData";
    }

    public override string Title {
      get { return "Tilaus"; }
    }

    public override int OrderHint {
      get {
        return 51;
      }
    }

    public override bool IsLicensed {
      get {
        return true;
      }
    }

    public override ReportGroup Group {
      get { return ExtraReportGroups.Factory; }
    }

    public override IEnumerable<TransactionReportSetting> TransactionReportSettings {
      get {
        yield break;
      }
    }

    public override Stream GetReportStream() {
      return GetReportStream("TilausReport");
    }

    protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider) {
      base.PopulateReportDataSourcePool(dataProvider);
      // Runs after the base population, keyed by the current transaction id under "PriceRows",
      // replacing any earlier entry.
      ReportDataSourcePool.AddOrReplaceDataSource(this.TransactionData.Transaction.Id, "PriceRows", GetPriceRows());
      _normeRaDataProvider = dataProvider as NormeRaDataProvider;
    }

    public override void CleanUp() {
      base.CleanUp();
    }



    protected override IEnumerable<TableHelper> GetStructureNumberListings() {
      return SingleTransaction.GetStructureNumberListings(this.TransactionData.Transaction, this.ReportGuid);
    }

    /// <summary>
    /// Returns false with a null message when there is no data provider.
    /// </summary>
    public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message) {
      bool canShow = true;
      message = null;
      if (dataProvider != null) {
        TransactionData data = dataProvider.GetOneTransaction(this.ReportType == ReportType.Offer, true);

        var settings = this.Settings as TilausReportSettings;
        // Stops at the first mandatory number whose text is absent or empty; the message names
        // that number.
        foreach (var generalText in settings.MandatoryGeneralTextFields.ActualValues) {
          int gtNumber = generalText.Key;
          // SingleOrDefault throws if the transaction holds two texts with the same number.
          var gt = data.Transaction.GeneralTexts.SingleOrDefault(o => o.GeneralText.Number == gtNumber);
          if (gt == null || string.IsNullOrEmpty(gt.DisplayValue)) {
            message = LanguageDictionary.Current.Translate<string>("Loc.Reports.Extra.TilausReport.GeneralTextMissing", "Text", "General text number '{0}' must have value before displaying this report");
            message = string.Format(message, generalText.Key);
            canShow = false;
            break;
          }
        }
      } else {
        canShow = false;
      }
      return canShow;
    }

    /// <summary>
    /// Pads with hyphens coloured white, so they show as blank space in the rendered cell, e.g.
    /// count 8 gives eight hyphens inside the span.
    /// </summary>
    private static string GetIndent(int count) {
      StringBuilder sb = new StringBuilder();
      sb.Append("<span style=\"color: #ffffff;\">");
      for (int i = 0; i < count; i++) {
        sb.Append("-");
      }
      sb.Append("</span>");
      return sb.ToString();
    }

    private IEnumerable<TableHelper> GetPriceRows() {
      var rows = this.TransactionData.RoomRowProvider.PriceRows;
      // Converts a percentage to a fraction, e.g. Vat 24 gives 0.24.
      var vat = TransactionData.Transaction.Vat / 100d;
      return TilausReport.GetPriceRowsFromPricing(rows, vat);
    }

    /// <summary>
    /// Exact type comparisons are used, so subclasses of the empty or group view models fall
    /// through to the priced-row branch.
    /// </summary>
    internal static IEnumerable<TableHelper> GetPriceRowsFromPricing(IEnumerable<PriceRowViewModel> priceRows, double vat) {
      foreach (PriceRowViewModel vm in priceRows) {
        if (vm.GetType() == typeof(PriceRowEmptyViewModel)) {
          yield return new TableHelper() {
            Column01 = "<b>" + vm.Header + "</b>"
          };
        } else {
          var isBold = vm.IsBold;
          string indent = string.Empty;
          try {
            // Level is read dynamically; if the row type has no Level, the binder exception is
            // swallowed and the indent stays empty. Level 2 gives 8 hyphens.
            dynamic dynamicRow = vm;
            indent = GetIndent(dynamicRow.Level * 4);
          } catch (Exception) {

          }

          if (vm.GetType() == typeof(PriceRowGroupViewModel)) {
            yield return new TableHelper() {
              Column01 = "<b>" + indent + vm.Header + "</b>"
            };
          } else {
            // Additional rows whose total is within 0.0001 of zero are skipped; an additional row
            // with a null total is kept and priced as 0.
            if (vm is PriceRowAdditionalViewModel && vm.Total != null && Math.Abs(vm.Total.Value) < 0.0001) {
              continue;
            }
            yield return SingleTransaction.CreateExtraSpecificPriceRow(indent + vm.Header, vat, vm.Total ?? 0d, isBold);
          }
        }

      }
    }
  }
}
