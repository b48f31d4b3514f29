using System;
using System.Collections.Generic;
using System.Linq;
using Common.UI.ServiceLocator;
using Common.Utils;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.Reporting.Proxies
{
    /// <summary>
    /// Report texts row (data set "GeneralReportDataProxy"): the additional texts entered for this
    /// report on the transaction and the report footer, with their {..} placeholders filled from the
    /// transaction's report template (general texts, report values, totals).
    /// </summary>
    public class GeneralReportDataProxy
    {
        private readonly StringTemplate _stringTemplate;
        private readonly IMessage _messageService;

        public GeneralReportDataProxy(Transaction transaction, Guid reportGuid, List<GeneralText> generalTexts, IPublicSettings publicSettings, IMessage messageService)
        {
            _messageService = messageService;
            _stringTemplate = transaction.CreateReportStringTemplate(generalTexts, reportGuid);

            var reportValues = transaction.ReportSpecificValues.Where(o => o.ReportGuid == reportGuid).ToList();
            Func<string, string> reportText = key => Render(reportValues.Where(o => o.Key == key).Select(o => o.Value).FirstOrDefault());

            // The keys are those of the report's TransactionReportSettings.
            AdditionalText1 = reportText("additionalText1");
            AdditionalText2 = reportText("additionalText2");
            AdditionalTextOwnPage = reportText("additionalTextOwnPage");
            ReportFooterText = Render(publicSettings.ReportFooterText);
        }

        public string AdditionalText1 { get; }

        public string AdditionalText2 { get; }

        public string AdditionalTextOwnPage { get; }

        public string ReportFooterText { get; }

        /// <summary>
        /// A text whose placeholders cannot be filled is shown to the user and kept as written.
        /// </summary>
        private string Render(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            try
            {
                return _stringTemplate.Render(text);
            }
            catch (Exception ex)
            {
                _messageService?.ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.TextTemplateError", "Text", "Could not fill in the report text"), ex);
                return text;
            }
        }
    }
}
