/*
 * Settings for the multi-order report with pictures: all base multi-order settings plus a
 * ShowOnlyTotalPrice checkbox. Unlike the single-order variant, both lists extend the base lists,
 * so ShowOnlyTotalPrice comes last in each.
 */
using System;
using System.Collections.Generic;
using NormeRa.Reporting;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Standard.UnionReports
{
    class StandardMultiOrderReportWithPicSettings : MultiOrderReportSettings
    {
        public StandardMultiOrderReportWithPicSettings(INormeRaDataProvider dataProvider, Guid reportGuid)
            : base(dataProvider, reportGuid)
        {
            // Stored under the report GUID plus " {show_only_total_price}", the same suffix as the
            // single-order variant, so the keys differ only by report GUID.
            ShowOnlyTotalPrice = new ReportSetting<bool>(LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowOnlyTotalPrice", "Text", "Show only total price"), ReportGuid.ToString() + " {show_only_total_price}", SettingDisplayType.CheckBox, false, null, true, false);
        }

        public ReportSetting<bool> ShowOnlyTotalPrice { get; private set; }

        #region Overrides of ReportSettingsBase

        public override IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                // A new list is built on every read, copying the base settings and appending
                // ShowOnlyTotalPrice.
                var result = new List<ReportSettingBase>(base.AllSettings);
                result.Add(ShowOnlyTotalPrice);
                return result;
            }
        }

        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                var result = new List<ReportSettingBase>(base.AllQuickSettings);
                result.Add(ShowOnlyTotalPrice);
                return result;
            }
        }

        #endregion
    }
}
