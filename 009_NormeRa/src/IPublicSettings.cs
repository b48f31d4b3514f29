/*
 * Exposes application settings to the rest of the program as read-only properties, filled by two
 * load calls: one from the logged-in User and one from an ISalesDataContext. Settings that can be
 * changed have a matching Set method, and each of those takes an ISalesDataContext first and the
 * new value second, so writing a setting needs a context while reading one does not. Pricing
 * column settings are passed around as string-keyed maps, and the import ignore filters as plain
 * strings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Models;
using NormeRa.Pricing.Database;

using Common.UI.Helpers;

namespace NormeRa
{
    public interface IPublicSettings
    {
        void LoadUserSettings(User loggedInUser);
        void LoadGlobalSettings(ISalesDataContext context);

        /// <summary>
        /// The value is an int and its setter also takes an int; the interface places no bound on
        /// it, so zero or negative day counts are not excluded here.
        /// </summary>
        int OfferValidUntilDays { get; }

        //Images
        byte[] Logo { get; }

        /// <summary>
        /// None of these text, URI and path values has a Set method in this interface, so callers
        /// can only read them.
        /// </summary>
        string ReportFooterText { get; }
        string ReportSubtitleFormat { get; }
        string ReportGeneralText { get; }
        string ReportUnitDisplayFormat { get; }
        string LicAuthUri { get; }
        string FloatLicServUri { get; }
        string PrivateAppDataPath { get; }
        string CommonAppDataPath { get; }
        ProfitCalculationBase ProfitCalculationBase { get; }

        bool OverwriteFusionGeneralTextValues { get; }
        ZeroPriceUnitsAction ZeroPriceUnitsAction { get; }
        GraphicalUnitsAction GraphicalUnitsAction { get; }
        SendAttachmentsWithTransactionOption SendAttachmentsWithTransaction { get; }

        double Vat { get; }

        /// <summary>
        /// This is a short, so any day count passed to SetOwnDeliveryTimeDays must fit in the range
        /// -32768 to 32767.
        /// </summary>
        short OwnDeliveryTimeDays { get; }
        /// <summary>
        /// The weeks flag and the hide flag are independent booleans with separate setters; the
        /// interface defines no precedence when both are true.
        /// </summary>
        bool ShowDeliveryTimeDaysAsWeeksInReports { get; }
        bool HideDeliveryTimeDayInReports { get; }

        string Currency { get; }

        bool SendFunctionalityEnabled { get; }

        bool ShowTransactionErpStatus { get; }

        bool ResetPricingColumns { get; }
        bool SendingDoesNotLockTransactions { get; }

        string SendButtonText { get; }

        #region Pricing settings

        /// <summary>
        /// The read side is a ReadOnlyDictionary, so callers cannot add or change entries through
        /// it. Changes go through the matching Set method, which takes an ordinary Dictionary keyed
        /// by the same strings.
        /// </summary>
        ReadOnlyDictionary<string, bool> PricingColumnEnabledSettings { get; }

        ReadOnlyDictionary<string, bool> PricingColumnVisibilitySettings { get; }

        ReadOnlyDictionary<string, string> PricingColumnHeaderSettings { get; }

        /// <summary>
        /// Unlike the other pricing collections, this list has no Set method here.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<string> IgnoredDltEntries { get; }

        #region Set methods

        void SetOverwriteFusionGeneralTextValues(ISalesDataContext context, bool value);

        void SetProfitCalculationBase(ISalesDataContext context, ProfitCalculationBase value);
        void SetZeroPriceUnitsAction(ISalesDataContext context, ZeroPriceUnitsAction value);
        void SetSendAttachmentsWithTransaction(ISalesDataContext context, SendAttachmentsWithTransactionOption value);
        void SetGraphicalUnitsAction(ISalesDataContext context, GraphicalUnitsAction value);
        void SetOfferValidUntilDays(ISalesDataContext context, int value);
        void SetSendButtonText(ISalesDataContext context, string value);
        void SetCurrency(ISalesDataContext context, string value);
        void SetVat(ISalesDataContext context, double value);
        void SetOwnDeliveryTimeDays(ISalesDataContext context, short value);
        void SetShowDeliveryTimeDaysAsWeeksInReports(ISalesDataContext context, bool value);
        void SetHideDeliveryTimeDayInReports(ISalesDataContext context, bool value);
        void SetShowTransactionErpStatus(ISalesDataContext context, bool value);
        void SetResetPricingColumns(ISalesDataContext context, bool value);

        void SetSendingDoesNotLockTransactions(ISalesDataContext context, bool value);

        void SetPricingColumnVisibilitySettings(ISalesDataContext context, Dictionary<string, bool> values);

        void SetPricingColumnEnabledSettings(ISalesDataContext context, Dictionary<string, bool> values);

        void SetPricingColumnHeaderSettings(ISalesDataContext context, Dictionary<string, string> values);


        #endregion

        #region Import ignore regex settings


        /// <summary>
        /// These are four separate strings, each with its own setter; the interface does not say
        /// how an empty or null pattern is treated.
        /// </summary>
        string ImportIgnoreUnitsByNameRegex { get; }
        string ImportIgnoreUnitsByOrderCodeRegex { get; }
        string ImportIgnoreUnitsByDltEntryRegex { get; }
        string ImportIgnoreUnitsByDescriptionRegex { get; }

        void SetImportIgnoreUnitsByNameRegex(ISalesDataContext context, string value);
        void SetImportIgnoreUnitsByOrderCodeRegex(ISalesDataContext context, string value);
        void SetImportIgnoreUnitsByDltEntryRegex(ISalesDataContext context, string value);
        void SetImportIgnoreUnitsByDescriptionRegex(ISalesDataContext context, string value);


        #endregion

        #endregion

        /// <summary>
        /// Used by tools such as Price Updater and the proejct file import to decide if the unit seller prices
        /// are to be interpreted as either the fusion prices or the prices with an added or subtracted percentages.
        /// </summary>
        bool AdjustSellerPriceToMatchFusionPrice { get; }

        /// <summary>
        /// Sets the AdjustSellerPriceToMatchFusionPrice setting.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        void SetAdjustSellerPriceToMatchFusionPrice(ISalesDataContext context, bool value);
        
        /// <summary>
        /// Should the new experimental report viewer be used instead of the old one?
        /// </summary>
        bool UseExperimentalReportViewer { get; }
    }
}
