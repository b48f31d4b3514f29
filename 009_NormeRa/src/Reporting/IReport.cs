using System;
using System.Collections.Generic;
using System.Drawing;

using Common.UI.ServiceLocator;

using ZALRIRO.Common.Utils;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Interface for reports in NormeRa.
    /// </summary>
    public interface IReport
    {
        /// <summary>
        /// Gets the guid for this report.
        /// </summary>
        Guid ReportGuid { get; }

        /// <summary>
        /// Gets the large icon for the report.
        /// </summary>
        Bitmap LargeIcon { get; }

        /// <summary>
        /// Gets the small icon for the report.
        /// </summary>
        Bitmap SmallIcon { get; }

        /// <summary>
        /// Gets a value indicating if this report is available in this assembly's license.
        /// If it isn't the option to generate the report should not be offered.
        /// </summary>
        bool IsLicensed { get; }

        /// <summary>
        /// Gets a value indicating if the report should be shown in the user interface
        /// </summary>
        bool ShowInUserInterface { get; }

        /// <summary>
        /// Gets the title of the report
        /// </summary>
        string Title { get; }

        /// <summary>
        /// initialize stuff
        /// </summary>
        /// <param name="dataProvider">The data provider</param>
        void Initialize(INormeRaDataProvider dataProvider);

        /// <summary>
        /// Displays a settings dialog and asks user to select data to run the report on.
        /// </summary>
        /// <param name="dataProvider">The data provider to use when generating the report.</param>
        /// <param name="publicSettings">The public settings object.</param>
        /// <param name="progressService">The progress service of the main program.</param>
        /// <returns>True if preparations could be made and the report is good to go, otherwise false.</returns>
        bool Prepare(INormeRaDataProvider dataProvider, IPublicSettings publicSettings, IProgress progressService);

        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="dataProvider">The data provider to use when generating the report.</param>
        /// <param name="publicSettings">The public settings object.</param>
        /// <param name="messageService">The message service of the main program.</param>
        void Execute(INormeRaDataProvider dataProvider, IPublicSettings publicSettings, IMessage messageService);

        /// <summary>
        /// Checks to ensure that all data needed for a report is ok before showing a report.
        /// </summary>
        /// <param name="dataProvider">The data provider to use for evaluating if the report can be shown.</param>
        /// <param name="message">The message</param>
        /// <returns><c>true</c> if all data is OK to display the report; otherwise <c>false</c>.</returns>
        bool CanShowReport(INormeRaDataProvider dataProvider, out string message);

        /// <summary>
        /// Gets the settings instance for the report.
        /// </summary>
        IReportSettingsBase Settings { get; }

        /// <summary>
        /// A number used to specify where in the order reports are usually displayed
        /// </summary>
        int OrderHint { get; }

        /// <summary>
        /// implementation specific
        /// </summary>
        IEnumerable<TransactionReportSetting> TransactionReportSettings { get; }

        /// <summary>
        /// type of report
        /// </summary>
        ReportType ReportType { get; }

        /// <summary>
        /// report group
        /// </summary>
        ReportGroup Group { get; }

        /// <summary>
        /// Returns true if the Rdlc from this report can support the new experimental report viewer. Otherwise returns false and the legacy viewer will be used.
        /// </summary>
        bool SupportsExperimentalReportViewer { get; }

        /// <summary>
        /// Releases all resources used by this IReport
        /// </summary>
        void CleanUp();
    }
}
