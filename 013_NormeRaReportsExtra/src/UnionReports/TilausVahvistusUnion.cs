/*
 * A union order confirmation report built on UnionReport. It renames the first additional-text
 * setting, sends the "OrderGeneralData" subreport to a confirmation-specific definition and forces
 * the ReportTitle parameter to "TILAUS". It exposes two additional-text transaction settings and
 * loads UnionReportSettings with the confirmation flag set, so PDF attachment settings are hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.RdlcReports;
using Microsoft.Reporting.WinForms;
using NormeRa.PelviVan;
using NormeRa.Reports.Extra.SingleReports;
using NormeRa.Reports.Extra.Union;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Extra.UnionReports
{
    [Export(typeof(IReport))]
    public class TilausvahvistusUnion : UnionReport
    {

        public TilausvahvistusUnion()
        {
            // The inherited setting is renamed on this instance only, describing where the text
            // prints.
            AdditionalText1TransactionSetting.Name = "Lisäteksti (tulostuu etusivulle myyjän tietojen jälkeen)";
        }

        /// <summary>
        /// A new Guid is built on each call, but always with the same value.
        /// </summary>
        public override Guid ReportGuid => new Guid("7dd7b857-ddd6-407e-8824-0ea9f46d6dee");
        public override string Title => "Tilausvahvistus (koonti)";

        public override int OrderHint => base.OrderHint + 2;

        public override bool IsLicensed => true;

        public override Stream GetReportStream(string report)
        {
            // Only this subreport name is remapped; all others pass through unchanged.
            if (report == "OrderGeneralData")
            {
                return base.GetReportStream("Tilausvahvistus_OrderGeneralData");
            }

            return base.GetReportStream(report);
        }

        public override IEnumerable<ReportParameter> GetParameters()
        {
            var parameters = base.GetParameters().ToList();
            var reportTitle = parameters.FirstOrDefault(o => o.Name == "ReportTitle");
            // If no ReportTitle exists, Remove returns false and the fixed title is still added.
            // Only the first match is removed.
            parameters.Remove(reportTitle);
            parameters.Add(new ReportParameter("ReportTitle", "TILAUS"));
            return parameters;
        }

        public override IEnumerable<TransactionReportSetting> TransactionReportSettings
        {
            get
            {
                yield return AdditionalText1TransactionSetting;
                yield return AdditionalTextOwnPageTransactionSetting;
            }
        }

        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            // Passing true omits the PDF attachment settings from AllSettings.
            var settings = new UnionReportSettings(dataProvider, ReportGuid, true);
            settings.Load(dataProvider.ReportManager);
            return settings;
        }

    }
}
