/*
 * Shows an RDLC local report inside a WPF user control and adds a few extra output paths around
 * it. The constructor loads the main and subreport definitions from the view model's report. It
 * adds the data sets resolved from the view model's data provider, passes on only the parameters
 * the report declares, and hooks subreport processing so subreports get their data when they
 * render. On load, a PDF copy may be stored as a transaction attachment, and then the report
 * either opens as an external PDF or is shown in print layout. Word exports are taken over to
 * adjust the header margin, and unloading tears the viewer and its host down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Reporting.WinForms;
using System.Windows;
using System.Windows.Controls;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using Microsoft.Win32;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing;
using TemplateEngine.Docx;
using TemplateEngine.Docx.Helpers;
using IReportManager = NormeRa.Reporting.IReportManager;

namespace NormeRa.Reporting.RdlcReports
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView : UserControl
    {
        /// <summary>
        /// Supplies the report, data provider and parameters; the subreport handler and the
        /// attachment logic read it after construction.
        /// </summary>
        private ReportViewModel _reportViewModel;

        public ReportView(ReportViewModel reportViewModel)
        {
            InitializeComponent();
            _reportViewModel = reportViewModel;
            // The same culture is set again in the subreport handler and on load.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");


            // A failure here is only logged, so construction goes on and the report still loads.
            try
            {
                // Starts from an empty set and grants just unrestricted file access plus execution
                // to the report's sandbox.
                var permissionSet = new PermissionSet(PermissionState.None);
                permissionSet.AddPermission(new FileIOPermission(PermissionState.Unrestricted));
                permissionSet.AddPermission(new SecurityPermission(SecurityPermissionFlag.Execution));
                ReportViewer.LocalReport.SetBasePermissionsForSandboxAppDomain(permissionSet);
            }
            catch (Exception ex)
            {
                Services.Get<ILogWriter>().Error(
                    "Error while trying to set permissionset for report viewer", ex);
            }

            using (var train = reportViewModel.Report.GetReportStream())
            {
                ReportViewer.LocalReport.LoadReportDefinition(train);
            }

            // Each subreport definition is registered under the name the report lists for it.
            foreach (var subReportName in _reportViewModel.Report.GetSubreports())
            {
                using (var train = _reportViewModel.Report.GetReportStream(subReportName))
                {
                    ReportViewer.LocalReport.LoadSubreportDefinition(subReportName, train);
                }
            }

            var reqFields = new List<string>();
            // Gets an empty required-field list and null parameters; each returned pair maps a
            // data set name to its data.
            var dataFields = _reportViewModel.Report.ResolveDataSets(reqFields, _reportViewModel.DataProvider, null);

            foreach (var dataField in dataFields)
            {
                ReportViewer.LocalReport.DataSources.Add(new ReportDataSource(dataField.Key, dataField.Value));
            }

            ReportViewer.LocalReport.SubreportProcessing += LocalReport_SubreportProcessing;

            if (_reportViewModel.Parameters != null && _reportViewModel.Parameters.Count > 0)
            {
                // Only parameters the report declares are kept. For example, if the view model
                // holds A and B but the report declares only A, just A is set.
                var parametersNamesInReport = ReportViewer.LocalReport.GetParameters().Select(o=>o.Name).ToList();
                var parameters =
                    _reportViewModel.Parameters.Where(o => parametersNamesInReport.Contains(o.Name)).ToList();

                // When no names match, SetParameters is not called at all.
                if (parameters.Count > 0)
                {
                    ReportViewer.LocalReport.SetParameters(parameters);
                }                    
            }

            DataContext = reportViewModel;
        }

        /// <summary>
        /// Supplies subreport data. The resolver is looked up by the subreport's path, and without
        /// one the subreport gets no data sources. The subreport's parameters are passed on as a
        /// name-to-values dictionary.
        /// </summary>
        private void LocalReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e)
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            var dataSourceResolver = Services.Get<IReportManager>().GetDataSourceResolver(e.ReportPath);

            if (dataSourceResolver == null) return;

            var parameters = new Dictionary<string, object>();
            foreach (ReportParameterInfo param in e.Parameters)
            {
                parameters.Add(param.Name, param.Values);
            }


            // Asks only for the data source names this subreport requests.
            var dataFields = dataSourceResolver.ResolveDataSets(e.DataSourceNames, _reportViewModel.DataProvider, parameters);
            foreach (var dataField in dataFields)
            {
                e.DataSources.Add(new ReportDataSource(dataField.Key, dataField.Value));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Assumes the logged-in user is of type User; any other type makes the cast throw.
            var user = (User)Services.Get<ILoginService>().LoggedInUser;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US"); //Make sure we use the english locale when creating excel reports. Might fix: #6361

            // Runs before the display choice, so the attachment is stored whether the report opens
            // as a PDF or in the viewer.
            HandlePDFAttachment();

            if (user.ReportsStraightToPdf)
            {
                // The PDF goes to a temp path with ".pdf" appended and is opened through
                // Process.Start.
                var bytes = ReportViewer.LocalReport.Render("PDF");
                var tempFileName = Path.GetTempFileName() + ".pdf";

                using (var fileStream = new FileStream(tempFileName, FileMode.Create))
                {
                    fileStream.Write(bytes, 0, bytes.Length);
                }

                Process.Start(tempFileName);

                // The hosting window closes, since the viewer itself is never shown on this path.
                var window = Window.GetWindow(this);
                window?.Close();
            }
            else
            {
                FormsHost.Visibility = Visibility.Visible;
                ReportViewer.SetDisplayMode(DisplayMode.PrintLayout);               
            }
        }

        /// <summary>
        /// Unhooks the subreport handler, disposes the local report and cancels rendering with a
        /// zero timeout before disposing the viewer. Setting the fields to null makes a second
        /// Unloaded skip these steps.
        /// </summary>
        private void ReportView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (ReportViewer != null)
            {
                ReportViewer.LocalReport.SubreportProcessing -= LocalReport_SubreportProcessing;
                ReportViewer.LocalReport.Dispose();
                ReportViewer.CancelRendering(0);
                ReportViewer.Dispose();
                ReportViewer = null;
            }

            if (FormsHost != null)
            {
                FormsHost.Child = null;
                FormsHost.Dispose();
                FormsHost = null;
            }

            GC.Collect();
        }

        private void HandlePDFAttachment()
        {
            // Runs only if a setting whose key contains "{pdf_attachment}" exists and its default
            // value is true; a non-bool value makes the cast throw.
            var jsonGenerator = _reportViewModel.Report.Settings.AllSettings.Where(o => o.DatabaseKey.Contains("{pdf_attachment}")).FirstOrDefault();

            if (jsonGenerator != null && (bool)jsonGenerator.DefaultValue)
            {
                var pdfAttachmentNameObject = _reportViewModel.Report.Settings.AllSettings.Where(o => o.DatabaseKey.Contains("{pdf_attachment_name}")).FirstOrDefault();
                // Requires a "{pdf_attachment_name}" setting to exist, because its value is read
                // without a null check.
                var pdfAttachmentName = (string)pdfAttachmentNameObject.DefaultValue;

                Transaction attachedTransaction = null;
                // Prefers a single transaction and falls back to the main transaction of a
                // transaction union; with neither, nothing is stored.
                var transaction = _reportViewModel.DataProvider.GetOneTransaction(false, false);
                if (transaction == null)
                {
                    var transactionUnion = _reportViewModel.DataProvider.GetOneTransactionUnion(false);
                    if (transactionUnion != null)
                    {
                        attachedTransaction = transactionUnion.TransactionUnion.MainTransaction;
                    }
                }
                else
                {
                    attachedTransaction = transaction.Transaction;
                }

                if(attachedTransaction != null)
                {
                    var context = _reportViewModel.DataProvider.Context;

                    // An existing attachment with the same file name is removed from the
                    // collection, detached from its file, deleted, and its stored file removed.
                    // This way a new render replaces the old copy instead of adding a second one.
                    var transactionAttachment = attachedTransaction.Attachments.FirstOrDefault(o => o.Filename == pdfAttachmentName);
                    if (transactionAttachment != null)
                    {
                        attachedTransaction.Attachments.Remove(transactionAttachment);
                        var attachedFile = transactionAttachment.GetAttachment();
                        transactionAttachment.SetAttachment(null);
                        context.DeleteObject(transactionAttachment);
                        context.DbFileRepository.RemoveFile(attachedFile);
                    }

                    var bytes = ReportViewer.LocalReport.Render("PDF");
                    // The temp file carries exactly the attachment name, so Filename below matches
                    // the name searched for above. FileMode.Create overwrites any earlier copy.
                    var tempFileName = Path.Combine(Path.GetTempPath(), pdfAttachmentName);

                    using (var fileStream = new FileStream(tempFileName, FileMode.Create))
                    {
                        fileStream.Write(bytes, 0, bytes.Length);
                    }

                    DbFile dbFile = null;

                    dbFile = context.DbFileRepository.AddFile(tempFileName);

                    TransactionAttachment attachment = context.CreateObject<TransactionAttachment>();
                    attachment.Id = Guid.NewGuid();
                    attachment.SetAttachment(dbFile);
                    attachment.Filename = Path.GetFileName(tempFileName);
                    attachment.Transaction = attachedTransaction;
                    attachedTransaction.Attachments.Add(attachment);
                    // One SaveChanges commits the deletion and the new attachment together.
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Only the Word (WORDOPENXML) export is taken over; other formats go through the viewer
        /// unchanged.
        /// </summary>
        private void ReportViewer_ReportExport(object sender, ReportExportEventArgs e)
        {
            if (e.Extension.Name == "WORDOPENXML")
            {
                var saveDocxDialog = new SaveFileDialog
                {
                    Filter = Tomers.WPF.Localization.LanguageDictionary.Current.Translate("Loc.FuturaPlan.Reporting.DocxFilter", "Text", "Word document (*.docx) | *.docx")
                };

                if (saveDocxDialog.ShowDialog() == true)
                {
                    // Renders the Word bytes and writes them to the chosen file, which is then
                    // reopened for editing.
                    var bytes = ReportViewer.LocalReport.Render("WORDOPENXML");

                    using (var fileStream = new FileStream(saveDocxDialog.FileName, FileMode.Create))
                    {
                        fileStream.Write(bytes, 0, bytes.Length);
                    }

                    var defaultPageSettings = ReportViewer.LocalReport.GetDefaultPageSettings();

                    var wordDoc = WordprocessingDocument.Open(saveDocxDialog.FileName, true);

                    using (WordDocumentContainer container = new WordDocumentContainer(wordDoc))
                    {
                        // Sets the header distance from the report's top margin. Margins are in
                        // hundredths of an inch, so dividing by 100 gives inches; converting to
                        // points and multiplying by 20 gives Word's twentieths of a point. For
                        // example, Top = 50 gives 0.5 inch, and at 36 points that becomes 720.
                        wordDoc.MainDocumentPart.Document.Body.GetFirstChild<SectionProperties>()
                            .GetFirstChild<PageMargin>()
                            .Header = (uint)(Converters.GetPointsFromInches(defaultPageSettings.Margins.Top / 100M) * 20);

                        container.SaveChanges();
                    }
                }

                // Set even when the dialog is cancelled, so the viewer's own Word export never
                // runs.
                e.Cancel = true;
            }
        }
    }
}
