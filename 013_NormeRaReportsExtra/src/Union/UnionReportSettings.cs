/*
 * Settings for union reports. They extend multi-order settings with a cover page and cover image,
 * room totals, mandatory general text fields, a server-send prompt and PDF attachment options.
 * FrontPagePrices and ShowCustomerPrices are removed from both setting lists. The cover image
 * lives in a stored file whose id is kept in GlobalCoverImageDbFileId. Load creates a
 * CoverImageSettingHandler and fills it from that file; Save writes the file back only when the
 * handler reports a change. Save uses the handler, so Load must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reports.Extra.Views;

namespace NormeRa.Reports.Extra.Union
{
    public class UnionReportSettings : MultiOrderReportSettings, IReportSettingsWithCustomView, INotifyPropertyChanged
    {
        private CoverImageSettingHandler _coverImageSettingHandler;
        /// <summary>
        /// When true, AllSettings leaves out the PDF attachment settings.
        /// </summary>
        private readonly bool _isTilausVahvistus;
        public ReportSetting<Guid> GlobalCoverImageDbFileId { get; protected set; }

        public ReportSetting<bool> ShowCoverPage { get; protected set; }

        public ReportSetting<bool> ShowRoomPricesAfterStructureNumberListings { get; set; }

        public UnionReportSettings(INormeRaDataProvider dataProvider, Guid reportGuid, bool isTilausVahvistus = false) : base(dataProvider, reportGuid)
        {
            _isTilausVahvistus = isTilausVahvistus;
            // Each setting key is the report guid plus a suffix, so stored values are separate per
            // report.
            ShowRoomPricesAfterStructureNumberListings = new ReportSetting<bool>("Huoneen kokonaishinta materiaalivalinnat sivulla", ReportGuid + " {show_room_totals_after_structure_number_listings}", SettingDisplayType.CheckBox, true, null, true, false);

            GlobalCoverImageDbFileId = new ReportSetting<Guid>("Cover image", ReportGuid + " {cover_image_db_file_id}", SettingDisplayType.Text, Guid.Empty, null, false, true);

            ShowCoverPage = new ReportSetting<bool>("Näytä kansilehti", ReportGuid + " {show_cover_page}", SettingDisplayType.CheckBox, true, null, true, false);

            AskToSendToServer = new ReportSetting<bool>("Kysytään käyttäjältä lähetetäänkö tarjous raportin näyttämisen yhteydessä", ReportGuid + " {ask_to_send_to_server}",
                SettingDisplayType.CheckBox, false);

            // Builds the selectable fields: transaction-scope general texts ordered by number,
            // keyed by number and labelled "Name (Number)". Dictionary.Add throws if two texts
            // share a number.
            Func<Dictionary<int, string>> generalTextFieldsEmpty = () =>
            {
                var res = new Dictionary<int, string>();
                using (var context = ZALRIRO.Common.Utils.Services.Get<ISalesDataContext>())
                {
                    foreach (var item in context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).Select(o => o).OrderBy(o => o.Number))
                    {
                        res.Add(item.Number, $"{item.Name} ({item.Number})");
                    }
                }

                return res;
            };
            MandatoryGeneralTextFields = new ReportCollectionSetting<int>("Pakolliset lisäkentät",
                ReportGuid + " {mandatory_general_text_field}", SettingDisplayType.MultiSelect,
                generalTextFieldsEmpty) { IsUserSpecific = false };

            PDFAttachment = new ReportSetting<bool>("Liitä PDF tiedostona tilaukseen", ReportGuid + " {pdf_attachment}",
                SettingDisplayType.CheckBox, false);

            PDFAttachmentName = new ReportSetting<string>("PDF liitetiedoston nimi", ReportGuid + " {pdf_attachment_name}",
                SettingDisplayType.Text, "Tarjous.pdf");
        }

        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                // Except and Union are set operations, so duplicates disappear and the two extra
                // settings are appended once. Unlike AllSettings, the cover image id is not a
                // quick setting.
                return base.AllQuickSettings.Except(new ReportSettingBase[] { FrontPagePrices, ShowCustomerPrices })
                            .Union(new ReportSettingBase[] { ShowRoomPricesAfterStructureNumberListings, ShowCoverPage });
            }
        }

        public override IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                // These four settings come first, ahead of the inherited ones. Since this is an
                // iterator, the list is rebuilt on each enumeration.
                yield return AskToSendToServer;
                if (!_isTilausVahvistus)
                {
                    yield return PDFAttachment;
                    yield return PDFAttachmentName;
                }
                yield return MandatoryGeneralTextFields;

                var settings = base.AllSettings.Except(new ReportSettingBase[] { FrontPagePrices, ShowCustomerPrices })
                            .Union(new ReportSettingBase[] { ShowRoomPricesAfterStructureNumberListings, GlobalCoverImageDbFileId, ShowCoverPage });

                foreach (ReportSettingBase reportSettingBase in settings)
                    yield return reportSettingBase;
            }
        }

        public override void Load(IReportManager reportSettingManager)
        {
            // The base settings load first; the file lookup below then uses
            // GlobalCoverImageDbFileId.DefaultValueT.
            base.Load(reportSettingManager);
            using (var context = Services.Get<ISalesDataContext>())
            {
                // Each Load replaces the handler and its unsaved state; the setter notifies bound
                // views of the new instance.
                CoverImageSettingHandler = new CoverImageSettingHandler();
                Byte[] imageByte = context.DbFileRepository.GetFile(GlobalCoverImageDbFileId.DefaultValueT);
                // With no stored file the handler keeps a null CoverImage.
                if (imageByte != null)
                {
                    CoverImageSettingHandler.SetImageBytes(imageByte);
                }
            }


        }

        public override void Save(IReportManager reportSettingManager)
        {
            if (CoverImageSettingHandler.CoverImageUpdated)
            {
                using (var context = Services.Get<ISalesDataContext>())
                {
                    // The previous file is removed before a new one is added. After a remove
                    // command, no file is added.
                    context.DbFileRepository.RemoveFile(GlobalCoverImageDbFileId.DefaultValueT);
                    if (CoverImageSettingHandler.CoverImage != null)
                    {
                        // The file is added from the image's original path, which exists for
                        // images chosen through the set command.
                        DbFile coverFile = context.DbFileRepository.AddFile(CoverImageSettingHandler.CoverImage.UriSource.OriginalString);
                        // The new id is written before base.Save runs, so the base save includes
                        // it.
                        GlobalCoverImageDbFileId.DefaultValueT = coverFile.Id;
                    }

                    context.SaveChanges();
                }
            }

            // The flag is reset whether or not anything was written, so a repeated Save does not
            // write the file again.
            CoverImageSettingHandler.CoverImageUpdated = false;

            base.Save(reportSettingManager);
        }

        public CoverImageSettingHandler CoverImageSettingHandler
        {
            get => _coverImageSettingHandler;
            set
            {
                _coverImageSettingHandler = value;
                OnPropertyChanged(nameof(CoverImageSettingHandler));
            }
        }

        /// <summary>
        /// The class raises its own PropertyChanged for the handler property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ReportSetting<bool> AskToSendToServer { get; protected set; }

        public ReportCollectionSetting<int> MandatoryGeneralTextFields { get; private set; }

        public ReportSetting<bool> PDFAttachment { get; protected set; }

        public ReportSetting<string> PDFAttachmentName { get; protected set; }

        /// <summary>
        /// The per-user settings view is SingleTransactionView; no global view is supplied.
        /// </summary>
        public object CreateUserSpecificViewControl()
        {
            return new SingleTransactionView();
        }

        public object CreateGlobalViewControl()
        {
            return null;
        }
    }
}
