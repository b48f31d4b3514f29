using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZALRIRO.Common.Utils;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Base class for report settings.
    /// </summary>
    public abstract class ReportSettingsBase : IReportSettingsBase
    {
        /// <summary>
        /// Creates new report settings using guid of the report. It is important to give a unique identifier to each report.
        /// </summary>
        /// <param name="reportSettingManager"></param>
        /// <param name="reportGuid"></param>
        protected ReportSettingsBase(IReportManager reportSettingManager, Guid reportGuid)
        {
            // reportGuid should be unique per report, as the constructor summary asks.
            ReportSettingManager = reportSettingManager;
            ReportGuid = reportGuid;
        }

        public Guid ReportGuid { get; private set; }

        public IReportManager ReportSettingManager { get; private set; }

        /// <summary>
        /// Nothing here requires the quick settings to be a subset of AllSettings.
        /// </summary>
        public abstract IEnumerable<ReportSettingBase> AllSettings { get; }

        public abstract IEnumerable<ReportSettingBase> AllQuickSettings { get; }

        private static string GetSettingsFilePath(string fileName)
        {
            string finalFileName = fileName;
            var path = Path.Combine(Services.Get<IPublicSettings>().PrivateAppDataPath, finalFileName);
            // The extension is added only when missing, so "a" and "a.xml" map to the same file;
            // the check is case-sensitive.
            if (!path.EndsWith(".xml"))
                path += ".xml";
            return path;
        }

        public abstract string Category { get; }

        /// <summary>
        /// Empty by default; subclasses override to load or save their own settings.
        /// </summary>
        public virtual void Load(IReportManager reportSettingManager)
        {
        }

        public virtual void Save(IReportManager reportSettingManager)
        {
        }
    }

}
