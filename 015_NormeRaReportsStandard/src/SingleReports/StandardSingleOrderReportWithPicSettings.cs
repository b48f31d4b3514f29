/*
 * Settings for a single-order report with picture: the base single-order settings plus a
 * ShowOnlyTotalPrice checkbox. Both setting lists are written out here rather than built from the
 * base lists, so their order is fixed by this code.
 */
using System;
using System.Collections.Generic;
using NormeRa.Reporting;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Standard.SingleReports
{
    class StandardSingleOrderReportWithPicSettings : SingleOrderReportSettings
    {
        public StandardSingleOrderReportWithPicSettings(INormeRaDataProvider dataProvider, Guid reportGuid)
            : base(dataProvider, reportGuid)
        {
            // The storage key joins the report GUID with " {show_only_total_price}", so each
            // report keeps its own value.
            ShowOnlyTotalPrice = new ReportSetting<bool>(LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowOnlyTotalPrice", "Text", "Show only total price"), ReportGuid.ToString() + " {show_only_total_price}", SettingDisplayType.CheckBox, false, null, true, false);
        }

        /// <summary>
        /// Set once in the constructor; the private setter keeps outside code from replacing it.
        /// </summary>
        public ReportSetting<bool> ShowOnlyTotalPrice { get; private set; }

        #region Overrides of ReportSettingsBase

        public override IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                // Seven settings in display order; the quick list below is the same without
                // ReportStructureNumbers.
                yield return ShowStructureNumberListings;
                yield return ShowProducts;
                yield return ShowDetailedStructure;
                yield return ShowCustomerPrices;
                yield return ReportStructureNumbers;
                yield return ShowOnlyTotalPrice;
                yield return ShowIndex;
            }
        }

        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                yield return ShowStructureNumberListings;
                yield return ShowProducts;
                yield return ShowDetailedStructure;
                yield return ShowCustomerPrices;
                yield return ShowOnlyTotalPrice;
                yield return ShowIndex;

            }
        }

        #endregion
    }
}
