/*
 * Defines the values the order reports read from their general data row. Every member is an
 * abstract read-only property, so a derived class must supply all of them and the report gets no
 * setters. Everything except the image and the price rows is already text, ready to print.
 */
using System.Collections.ObjectModel;
using NormeRa.Reporting.Proxies;

namespace NormeRa.Reporting
{
    /// <summary>
    /// The general data row of the order reports (data set "OrderGeneralDataProxy"): customer,
    /// reseller and salesperson details, terms, texts and the front-page price rows.
    /// </summary>
    public abstract class GeneralDataProxyBase
    {
        /// <summary>
        /// The transaction image as raw bytes; its image format is set by whoever fills it.
        /// </summary>
        public abstract byte[] TransactionImageByte { get; }

        public abstract string CustomerName { get; }

        public abstract string CustomerBillingAddress { get; }

        public abstract string CustomerDeliveryAddress { get; }

        public abstract string CustomerPhone { get; }

        public abstract string CustomerEmail { get; }

        public abstract string CustomerFax { get; }

        public abstract string ResellerName { get; }

        public abstract string ResellerAddress { get; }

        public abstract string SalespersonName { get; }

        public abstract string SalespersonPhone { get; }

        public abstract string SalespersonFax { get; }

        public abstract string SalespersonEmail { get; }

        public abstract string PricesTitle { get; }

        public abstract string DeliveryTerms { get; }

        public abstract string DeliveryMethod { get; }

        public abstract string PaymentTerms { get; }

        /// <summary>
        /// A string, not a DateTime, so the derived class chooses the date format shown.
        /// </summary>
        public abstract string OfferValidUntil { get; }

        /// <summary>
        /// A collection, so the front page can show several price rows from one general data row.
        /// </summary>
        public abstract Collection<TableHelper> PriceRows { get; }

        public abstract string GeneralTexts { get; }

        public abstract string ReportSubtitle { get; }

        public abstract string DeliveryTimeFromOrder { get; }
    }
}
