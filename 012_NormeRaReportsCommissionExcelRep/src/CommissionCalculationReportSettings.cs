/*
 * Holds the settings for one report: a single boolean option to open the output once it is
 * created, listed in AllSettings, with no quick settings. Load reads each setting from the given
 * manager. Save writes back only the settings that changed and then saves the manager once.
 */
using NormeRa.Reporting;
using System;
using System.Collections.Generic;
using System.Linq;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Commission.ExcelReports
{
	public class CommissionCalculationReportSettings : IReportSettingsBase
	{
		public CommissionCalculationReportSettings(Guid reportGuid)
		{
			ReportGuid = reportGuid;

			// The storage key joins the report guid with a fixed suffix, so each report keeps its
			// own value. The label is translated, and the default is true.
			OpenAfterCreating = new ReportSetting<bool>(LanguageDictionary.Current.Translate<string>("Loc.Sales.CommissionCalculationReport.OpenOutputFile", "Text", "Open report after creating"), ReportGuid + " {open_report_after_creating}", SettingDisplayType.Normal, true);
		}

		public System.Guid ReportGuid { get; private set; }
		public IEnumerable<ReportSettingBase> AllSettings { get { yield return OpenAfterCreating; } }
		public IEnumerable<ReportSettingBase> AllQuickSettings { get { yield break; } }
		public string Category { get { return "Single order report"; } }

		public ReportSetting<bool> OpenAfterCreating { get; private set; }

		public void Load(IReportManager reportSettingManager)
		{
			foreach (var setting in this.AllSettings)
				setting.Load(reportSettingManager);
		}

		public void Save(IReportManager reportSettingManager)
		{
			// Returns early when nothing changed, so the manager is not saved.
			if (!this.AllSettings.Any(o => o.IsChanged)) return; //đang không có setting nào bị thay đổi -> không cần save làm gì

			foreach (var setting in this.AllSettings)
				if (setting.IsChanged) setting.Save(reportSettingManager);
			
			reportSettingManager.Save(null);
		}

	}
}
