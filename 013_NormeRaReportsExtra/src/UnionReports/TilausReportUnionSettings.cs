/*
 * Configures the settings of the Tilaus union report on top of the multi-order settings base. The
 * constructor replaces or adjusts inherited settings. It also adds a flag for asking the user
 * about sending to the server, and a hidden collection of mandatory general text numbers whose
 * choices come from a delegate that reads transaction-scope general texts. AllSettings and
 * AllQuickSettings expose only a chosen subset, and Load sets a default after the base Load has
 * run.
 */
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeRa.Reports.Extra.UnionReports
{
    /// <summary>
    /// Tilaus-raportin koosteen asetukset
    /// </summary>
    public class TilausReportUnionSettings : MultiOrderReportSettings
    {
        #region Constructors

        public TilausReportUnionSettings(INormeRaDataProvider dataProvider, Guid reportGuid)
            : base(dataProvider, reportGuid)
        {
            // ShowProducts is rebuilt keeping only its inherited Name; every other constructor
            // argument replaces what the base had configured.
            ShowProducts = new ReportSetting<bool>(ShowProducts.Name, null, SettingDisplayType.SubSetting, true, null, true, false);
            ShowDetailedStructure.IsEnabled = false;

            AskToSendToServer = new ReportSetting<bool>(
                "Kysytään käyttäjältä lähetetäänkö tilaus raportin näyttämisen yhteydessä",
                ReportGuid + " {ask_to_send_to_server}",
                SettingDisplayType.SubSetting,
                false);

            // Builds number-to-label pairs ordered by number, e.g. text 603 named X gives 603 → "X
            // (603)"; a repeated number would make Add throw.
            Func<Dictionary<int, string>> generalTextGenerator = () =>
            {
                Dictionary<int, string> generalTexts = new Dictionary<int, string>();

                using (ISalesDataContext context = Services.Get<ISalesDataContext>())
                {
                    foreach (GeneralText point in
                        from o in context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction)
                        orderby o.Number
                        select o)
                    {
                        generalTexts.Add(point.Number, $"{point.Name} ({point.Number})");
                    }
                }

                return generalTexts;
            };

            MandatoryGeneralTextFields = new ReportCollectionSetting<int>(
                "Pakolliset lisäkentät",
                ReportGuid + " {mandatory_general_text_field}",
                SettingDisplayType.Hidden,
                generalTextGenerator);
            MandatoryGeneralTextFields.IsUserSpecific = false;
        }

        #endregion Constructors

        #region Public Properties

        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                yield return ShowDetailedStructure;
            }
        }

        /// <summary>
        /// Only these three are listed, so inherited settings such as ShowProducts are configured
        /// above but not returned here.
        /// </summary>
        public override IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                yield return ShowDetailedStructure;
                yield return AskToSendToServer;
                yield return MandatoryGeneralTextFields;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override void Load(IReportManager reportSettingManager)
        {
            base.Load(reportSettingManager);

            // Runs after base.Load, so true is the default left in place once loading finishes.
            ShowDetailedStructure.DefaultValueT = true;
        }

        #endregion Public Methods

        #region Public Properties

        public ReportSetting<bool> AskToSendToServer { get; protected set; }
        public ReportCollectionSetting<int> MandatoryGeneralTextFields { get; private set; }

        #endregion Public Properties
    }
}
