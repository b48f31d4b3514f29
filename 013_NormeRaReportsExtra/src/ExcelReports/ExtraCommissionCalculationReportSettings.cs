/*
 * Holds the report's one option, whether to open the workbook after creating it, and loads and
 * saves it through the report manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;

using Tomers.WPF.Localization;

namespace NormeRa.Reports.Extra.ExcelReports
{
	public class ExtraCommissionCalculationReportSettings : IReportSettingsBase
	{
		public ExtraCommissionCalculationReportSettings(Guid reportGuid)
		{
			ReportGuid = reportGuid;

			// The storage key combines the report guid with a fixed suffix, so each report guid
			// keeps its own value.
			OpenAfterCreating = new ReportSetting<bool>(LanguageDictionary.Current.Translate<string>("Loc.Sales.ExtraCommissionCalculationReport.OpenOutputFile", "Text", "Open report after creating"), ReportGuid + " {open_report_after_creating}", SettingDisplayType.Report, true, null, true, false);
		}

		public Guid ReportGuid { get; private set; }
		public IEnumerable<ReportSettingBase> AllSettings
		{
			get
			{
				yield return OpenAfterCreating;
			}
		}
		public IEnumerable<ReportSettingBase> AllQuickSettings
		{
			get
			{
				yield break;
			}
		}

		public string Category { get { return "Single order report"; } }

		public ReportSetting<bool> OpenAfterCreating { get; private set; }

		public void Load(IReportManager reportSettingManager)
		{
			foreach (ReportSettingBase setting in AllSettings)
			{
				setting.Load(reportSettingManager);
			}
		}

		/// <summary>
		/// Nothing is written when no setting changed; otherwise only the changed settings are
		/// saved, then the manager is saved once.
		/// </summary>
		public void Save(IReportManager reportSettingManager)
		{
			if (!AllSettings.Any(o => o.IsChanged))
			{
				return;
			}

			foreach (ReportSettingBase setting in AllSettings)
			{
				if (setting.IsChanged)
				{
					setting.Save(reportSettingManager);
				}
			}

			reportSettingManager.Save(null);
		}
	}
}
