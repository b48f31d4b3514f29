/*
 * Provides the shared base for RDLC reports: it fixes the modal flag, experimental-viewer support
 * and icons, and leaves data, streams and metadata to subclasses. Prepare runs the subclass's
 * CacheData on a worker task while a progress display is shown. Execute then hands the report to a
 * ReportViewModel, passing CleanUp as a callback, so whatever CacheData cached is what the viewer
 * later works from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.PelviVan.ReportBasedSupplier;
using NormeRa.Reporting.Properties;
using Microsoft.Reporting.WinForms;

namespace NormeRa.Reporting.RdlcReports
{
    public abstract class RdlcReportBase : IRdlcReport
    {

        public abstract Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters);

        public abstract string RdlcName { get; }
        public abstract Guid ReportGuid { get; }
        public abstract bool IsLicensed { get; }
        public bool SupportsExperimentalReportViewer {
            get { return true; }         
        }
        public bool Modal
        {
            get { return true; }
        }
        /// <summary>
        /// Returns the result of CacheData. The task is started before progressService.Show, and
        /// t.Result then blocks the calling thread until CacheData finishes. An exception thrown in
        /// CacheData surfaces from t.Result wrapped in an AggregateException.
        /// </summary>
        public bool Prepare(INormeRaDataProvider dataProvider, IPublicSettings publicSettings, IProgress progressService)
        {
            var progress = progressService.CreateNewProgress();
            var t = Task.Factory.StartNew(() =>
            {
                progress.UpdateProgress(-1);                
                try
                {
                    return CacheData(dataProvider);
                }
                finally
                {
                    // Finish is reached whether CacheData returns or throws.
                    progress.Finish();
                }
            });
            progressService.Show(progress);
            return t.Result;  
        }        
        public abstract bool ShowInUserInterface { get; }
        public abstract string Title { get; }
        public abstract void Initialize(INormeRaDataProvider dataProvider);
        public abstract bool CacheData(INormeRaDataProvider dataProvider);
        public void Execute(INormeRaDataProvider dataProvider, IPublicSettings publicSettings, Common.UI.ServiceLocator.IMessage messageService)
        {
            var viewModel = new ReportViewModel(this, dataProvider);
            // Only a report whose ReportGuid equals ReportBasedSupplierImpl.ReportGuid is shown
            // with the experimental flag off; every other subclass gets true.
            var isExperimental = ReportGuid != ReportBasedSupplierImpl.ReportGuid;
            // CleanUp is passed as a delegate rather than called here, so when the subclass
            // releases its state is left to the view model.
            viewModel.Show(isExperimental, CleanUp);
        }

        public abstract bool CanShowReport(INormeRaDataProvider dataProvider, out string message);
        public abstract IReportSettingsBase Settings { get; }
        public abstract int OrderHint { get; }
        public abstract IEnumerable<TransactionReportSetting> TransactionReportSettings { get; }

        public abstract ReportType ReportType { get; }
        public abstract ReportGroup Group { get; }

        public Bitmap LargeIcon
        {
            get { return Properties.Resources.IconRdlcReportLarge; }
        }
        public Bitmap SmallIcon
        {
            get { return Properties.Resources.IconRdlcReportSmall; }
        }
        public abstract void CleanUp();
        public abstract Stream GetReportStream();
        public abstract Stream GetReportStream(string report);
        public abstract IEnumerable<ReportParameter> GetParameters();
        public abstract IEnumerable<string> GetSubreports();


    }
}
