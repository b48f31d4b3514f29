/*
 * Base for spreadsheet-style reports. Subclasses must supply the id, title, report type and
 * Execute, and every other member has an overridable default. By default a report is visible,
 * always showable and unlicensed, is ordered at 0, uses the Excel icons from resources, does no
 * preparation and has no transaction settings and no settings object. Initialize and Settings work
 * together: settings are loaded from the data provider's report manager only once a subclass
 * returns a settings object.
 */
using System;
using System.Collections.Generic;
using NormeRa.Reporting.BaseClasses;

namespace NormeRa.Reporting.ExcelReports
{
    using System;
    using System.ComponentModel.Composition;
    using System.Drawing;
    using Common.UI.ServiceLocator;
    using ZALRIRO.Common.Utils;
    using NormeRa.Reporting.Properties;

    public abstract class ExcelReportBase : IExcelReport
    {
        public abstract Guid ReportGuid { get; }

        public abstract string Title { get; }

        public abstract ReportType ReportType { get; }

        public abstract void Execute(INormeRaDataProvider dataProvider, IPublicSettings publicSettings, IMessage messageService);

        public virtual Bitmap LargeIcon => Resources.IconExcelReportLarge;

        public virtual Bitmap SmallIcon => Resources.IconExcelReportSmall;

        public virtual int OrderHint => 0;

        public virtual bool IsLicensed => false;

        /// <summary>
        /// With the default null Settings this does nothing. A non-null settings object is loaded
        /// from dataProvider.ReportManager, so dataProvider must then be non-null.
        /// </summary>
        public virtual void Initialize(INormeRaDataProvider dataProvider)
        {
            if (this.Settings != null)
            {
                this.Settings.Load(dataProvider.ReportManager);
            }
        }

        /// <summary>
        /// Not virtual, so no subclass can turn the experimental viewer on.
        /// </summary>
        public bool SupportsExperimentalReportViewer => false;

        public virtual void CleanUp()
        {
        }

        /// <summary>
        /// The default allows every report and gives a null message.
        /// </summary>
        public virtual bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
        {
            message = null;
            return true;
        }

        /// <summary>
        /// Maps the report type to its menu group; any type other than the listed spreadsheet,
        /// PowerPoint, single-transaction and e-mail kinds throws.
        /// </summary>
        public virtual ReportGroup Group
        {
            get
            {
                switch (this.ReportType)
                {
                    case ReportType.ExcelSingle:
                    case ReportType.TransactionSingle:
                        return WellKnownReportGroups.SingleReports;
                    case ReportType.ExcelUnion:
                        return WellKnownReportGroups.UnionReports;
                    case ReportType.ExcelMisc:
                    case ReportType.PowerPointMisc:
                    case ReportType.Email:
                        return WellKnownReportGroups.MiscReports;
                    default:
                        throw new InvalidOperationException(string.Format("Unknown report type {0}", this.ReportType));
                }
            }
        }

        /// <summary>
        /// The default does no preparation work and reports success.
        /// </summary>
        public virtual bool Prepare(INormeRaDataProvider dataProvider, IPublicSettings publicSettings, IProgress progressService)
        {
            return true;
        }

        public virtual bool ShowInUserInterface => true;

        /// <summary>
        /// An iterator that yields nothing, so callers get an empty sequence rather than null.
        /// </summary>
        public virtual IEnumerable<TransactionReportSetting> TransactionReportSettings
        {
            get
            {
                yield break;
            }
        }

        public virtual IReportSettingsBase Settings => null;
    }
}
