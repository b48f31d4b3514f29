/*
 * Holds the settings for single-transaction reports: cover page and image, a send-to-server
 * prompt, PDF attachment options and mandatory general-text fields. These are layered over the
 * inherited order-report settings. Load builds a CoverImageSettingHandler and fills it from the
 * stored database file. Save, when the image changed, swaps that file and its id before the base
 * save runs. The isTilausVahvistus flag only decides whether the PDF settings are listed.
 */
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reports.Extra.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NormeRa.Reports.Extra.SingleReports {
  public class SingleTransactionReportSettings : SingleOrderReportSettings, INotifyPropertyChanged, IReportSettingsWithCustomView {

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName) {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// When true, AllSettings leaves out PDFAttachment and PDFAttachmentName.
    /// </summary>
    bool _isTilausVahvistus;
    public SingleTransactionReportSettings(INormeRaDataProvider dataProvider, Guid reportGuid, bool isTilausVahvistus = false)
      : base(dataProvider, reportGuid) {
      this._isTilausVahvistus = isTilausVahvistus;
      // Each setting key is the report GUID joined with a braced suffix, e.g. "<guid>
      // {cover_image_db_file_id}"; Guid.Empty is the value meaning no stored image.
      this.GlobalCoverImageDbFileId = new ReportSetting<Guid>("Cover image", this.ReportGuid.ToString() + " {cover_image_db_file_id}", SettingDisplayType.None, Guid.Empty, null, false, true);
      this.ShowCoverPage = new ReportSetting<bool>("Näytä kansilehti", this.ReportGuid.ToString() + " {show_cover_page}", SettingDisplayType.QuickAndStandard, true, null, true, false);
      this.AskToSendToServer = new ReportSetting<bool>("Kysytään käyttäjältä lähetetäänkö tarjous raportin näyttämisen yhteydessä", this.ReportGuid.ToString() + " {ask_to_send_to_server}", SettingDisplayType.QuickAndStandard, false, null, false, false);
      // Builds the choices for the mandatory-field setting, ordered by number, with labels such as
      // "Delivery (3)" for name Delivery and number 3; Dictionary.Add throws if two general texts
      // share a number.
      Func<Dictionary<int, string>> loadValues = () => {
        Dictionary<int, string> values = new Dictionary<int, string>();
        using (var context = Services.Get<ISalesDataContext>()) {
          var result = context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).Select(o => o).OrderBy(o => o.Number);
          foreach(var gt in result) {
            values.Add(gt.Number, string.Format("{0} ({1})", gt.Name, gt.Number));
          }
        }
        return values;
      };
      this.MandatoryGeneralTextFields = new ReportCollectionSetting<int>("Pakolliset lisäkentät", this.ReportGuid.ToString() + " {mandatory_general_text_field}", SettingDisplayType.Standard, loadValues);
      this.MandatoryGeneralTextFields.IsUserSpecific = false;
      // Concatenating the Guid directly gives the same key form as the ToString calls above.
      this.PDFAttachment = new ReportSetting<bool>("Liitä PDF tiedostona tilaukseen", this.ReportGuid + " {pdf_attachment}", SettingDisplayType.QuickAndStandard, false, null, false, false);
      this.PDFAttachmentName = new ReportSetting<string>("PDF liitetiedoston nimi", this.ReportGuid + " {pdf_attachment_name}", SettingDisplayType.None, "Tarjous.pdf", null, false, false);
    }

    public ReportSetting<bool> AskToSendToServer { get; protected set; }
    public ReportCollectionSetting<int> MandatoryGeneralTextFields { get; private set; }

    public ReportSetting<bool> PDFAttachment { get; protected set; }
    public ReportSetting<string> PDFAttachmentName { get; protected set; }

    public ReportSetting<Guid> GlobalCoverImageDbFileId { get; protected set; }

    public ReportSetting<bool> ShowCoverPage { get; protected set; }

    /// <summary>
    /// The base settings lose ShowCustomerPrices and gain the two cover settings; Except and Union
    /// also drop duplicates, so each setting appears at most once in that tail.
    /// </summary>
    public override IEnumerable<ReportSettingBase> AllSettings {
      get {
        yield return this.AskToSendToServer;
        if (!this._isTilausVahvistus) {
          yield return this.PDFAttachment;
          yield return this.PDFAttachmentName;
        }
        yield return this.MandatoryGeneralTextFields;

        foreach (var setting in base.AllSettings.Except(new ReportSettingBase[] {
          ShowCustomerPrices
        }).Union(new ReportSettingBase[] {
          this.GlobalCoverImageDbFileId,
          this.ShowCoverPage
        })) {
          yield return setting;
        }
      }
    }
    /// <summary>
    /// The quick list follows the same rule as AllSettings: ShowCustomerPrices is removed and
    /// ShowCoverPage added.
    /// </summary>
    public override IEnumerable<ReportSettingBase> AllQuickSettings {
      get {
        return base.AllQuickSettings.Except(new ReportSetting<bool>[] {
          ShowCustomerPrices
        }).Union(new ReportSettingBase[] {
          this.ShowCoverPage
        });
      }
    }

    CoverImageSettingHandler _coverImageSettingHandler;
    /// <summary>
    /// The setter raises PropertyChanged so bound views pick up a new handler.
    /// </summary>
    public CoverImageSettingHandler CoverImageSettingHandler {
      get { return this._coverImageSettingHandler; }
      set {
        this._coverImageSettingHandler = value;
        this.OnPropertyChanged("CoverImageSettingHandler");
      }
    }

    /// <summary>
    /// A fresh handler is created on every load, so any unsaved image change is discarded.
    /// </summary>
    public override void Load(IReportManager reportSettingManager) {
      base.Load(reportSettingManager);
      using (var context = Services.Get<ISalesDataContext>()) {
        this.CoverImageSettingHandler = new CoverImageSettingHandler();
        // The id is read after base.Load has run; no image is set when GetFile returns null.
        byte[] bytes = context.DbFileRepository.GetFile(this.GlobalCoverImageDbFileId.DefaultValueT);
        if (bytes != null) {
          this.CoverImageSettingHandler.SetImageBytes(bytes);
        }
      }
    }

    /// <summary>
    /// Save dereferences CoverImageSettingHandler, which is only assigned by Load or the setter, so
    /// one of them must run first.
    /// </summary>
    public override void Save(IReportManager reportSettingManager) {

      if (this.CoverImageSettingHandler.CoverImageUpdated) {
        using (var context = Services.Get<ISalesDataContext>()) {
          // The old file is removed and the id reset even when the image was cleared, so clearing
          // leaves Guid.Empty.
          context.DbFileRepository.RemoveFile(this.GlobalCoverImageDbFileId.DefaultValueT);
          this.GlobalCoverImageDbFileId.DefaultValueT = Guid.Empty;

          if (this.CoverImageSettingHandler.CoverImage != null) {
            // The new file is added from the image's original source path, and its id replaces the
            // stored one.
            var dbFile = context.DbFileRepository.AddFile(this.CoverImageSettingHandler.CoverImage.UriSource.OriginalString as string);
            this.GlobalCoverImageDbFileId.DefaultValueT = dbFile.Id;
          }

          context.SaveChanges();
        }
      }

      // The flag is cleared and the id updated before base.Save, so the base save sees the new id.
      this.CoverImageSettingHandler.CoverImageUpdated = false;
      base.Save(reportSettingManager);
    }

    public object CreateUserSpecificViewControl() {
      return new SingleTransactionView();
    }

    /// <summary>
    /// No global view control is offered; only the user-specific view exists.
    /// </summary>
    public object CreateGlobalViewControl() {
      return null;
    }
  }
}
