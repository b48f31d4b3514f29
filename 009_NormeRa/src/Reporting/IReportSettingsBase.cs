/*
 * Declares a report's settings, keyed by a report Guid and grouped by category, with full and
 * quick lists loaded and saved through an IReportManager.
 */
using System;
using System.Collections.Generic;

namespace NormeRa.Reporting
{
    public interface IReportSettingsBase
    {
        Guid ReportGuid { get; }
        IEnumerable<ReportSettingBase> AllSettings { get; }
        IEnumerable<ReportSettingBase> AllQuickSettings { get; }
        String Category { get; }

        void Load(IReportManager reportSettingManager);
        void Save(IReportManager reportSettingManager);
    }
}
