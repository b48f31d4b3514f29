/*
 * Supplies a report template with header data for one transaction: customer and dealer contacts,
 * the logged-in user's name, terms, delivery time, a logo image as PNG bytes and a one-row price
 * total. The constructor checks its inputs, keeps or builds a RoomRowProvider and builds a
 * StringTemplate from the transaction-scope general texts and the report Guid. The subtitle and
 * general text are rendered through that template from public settings. Most text properties read
 * the passed Transaction on each access, while the total comes from the row provider. Price rows
 * are built on first read and then cached.
 */
namespace NormeRa.Reporting.Proxies
{
    using Common.UI.ServiceLocator;
    using Common.Utils;
    using ZALRIRO.Common.Utils;
    using ZALRIRO.Common.Utils.Extensions;
    using NormeRa.PelviVan.Data;
    using NormeRa.PelviVan.Data.Helpers;
    using NormeRa.Pricing;
    using NormeRa.Reporting;
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using Tomers.WPF.Localization;

    /// <summary>
    /// Class for transferring general data from a transaction.
    /// </summary>
    public class TransactionGeneralDataProxy : GeneralDataProxyBase
    {
        /// <summary>
        /// Transaction of this offer.
        /// </summary>
        protected Transaction Transaction
        {
            get;
            set;
        }

        /// <summary>
        /// The logged-in user; only its SalespersonName is read, while the salesperson phone, fax
        /// and email come from the transaction's dealer.
        /// </summary>
        protected User User
        {
            get;
            set;
        }

        /// <summary>
        /// Cache filled by CreatePriceRows on the first PriceRows read; after that it stays the
        /// same even if the total changes.
        /// </summary>
        private Collection<TableHelper> _priceRows;

        /// <summary>
        /// Created once in the constructor and reused by ReportSubtitle and GeneralTexts.
        /// </summary>
        public readonly StringTemplate StringTemplate;

        private RoomRowProvider _roomRowProvider;

        public TransactionGeneralDataProxy(Transaction transaction, RoomRowProvider rowProvider, ISalesDataContext context, Guid reportGuid, User loggedInUser)
        {
            // Checked first, so a null transaction fails with ArgumentNullException before
            // anything else in the constructor runs.
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            if (loggedInUser == null)
            {
                throw new ArgumentNullException(nameof(loggedInUser));
            }
            User = loggedInUser;

            _roomRowProvider = rowProvider;
            // When no provider is supplied, one is built here from the transaction fetched again
            // by Id from the repository, with Preload called before pricing. ProvideRows is called
            // at once so that TotalPrice can read the rows later.
            if (_roomRowProvider == null)
            {
                if (_roomRowProvider == null)
                {
                    // Try to fetch transaction again from DB so all uncomitted changes are reverted. This is to make sure that
                    // unsaved calculator calls are not included in total prices compared to unionGeneralDataProxy.
                    var row = context.TransactionRepository.GetById(transaction.Id);
                    row.Preload();
                    _roomRowProvider = new RoomRowProvider(row, new PricingDatabase(context));
                    _roomRowProvider.ProvideRows();
                }
            }

            Transaction = transaction;
            // The template draws on the general texts of the Transaction scope and on the report
            // Guid; ToList materialises the texts before the call.
            StringTemplate = Transaction.CreateReportStringTemplate(context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).ToList(), reportGuid);
        }

        /// <summary>
        /// Decodes the stored logo bytes, and returns a 1x1 transparent bitmap when there are none.
        /// If decoding throws any of the three caught exception types, a translated message dialog
        /// is shown and the same blank bitmap is returned, so those errors do not stop the report.
        /// </summary>
        private Image TransactionImage
        {
            get
            {
                try
                {
                    if (Transaction.Image != null)
                    {
                        return Image.FromStream(new MemoryStream(Transaction.Image));
                    }
                    else
                    {
                        return CreateBitmap();
                    }
                }
                catch (OutOfMemoryException)
                {
                    Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.LogoImageError", "Text", "Could not load logo image"));
                    return CreateBitmap();
                }
                catch (ArgumentException)
                {
                    Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.LogoImageError", "Text", "Could not load logo image"));
                    return CreateBitmap();
                }
                catch (FileNotFoundException)
                {
                    Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.LogoImageError", "Text", "Could not load logo image"));
                    return CreateBitmap();
                }
            }
        }

        /// <summary>
        /// Builds the 1x1 fully transparent placeholder that is used whenever no logo image can be
        /// produced.
        /// </summary>
        private Bitmap CreateBitmap()
        {
            Bitmap bitmap = new Bitmap(1, 1);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.FillRectangle(Brushes.Transparent, 0, 0, 1, 1);
            graphics.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Re-encodes the logo as PNG on every read, whatever format was stored, and returns the
        /// stream's bytes.
        /// </summary>
        public override byte[] TransactionImageByte
        {
            get
            {
                MemoryStream ms = new MemoryStream();
                this.TransactionImage.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        public override string CustomerName
        {
            get
            {
                // Joins the two name parts with a space; if Name2 is null or empty, the result
                // keeps a trailing space.
                return string.Join(" ", Transaction.Customer.Name1, Transaction.Customer.Name2);
            }
        }

        public override string CustomerBillingAddress
        {
            get
            {
                return Transaction.Customer.Address.ToString().WithFallbackValue("-");
            }
        }

        public override string CustomerDeliveryAddress
        {
            get
            {
                return Transaction.Customer.DeliveryAddress.ToString().WithFallbackValue("-");
            }
        }

        public override string CustomerPhone
        {
            get
            {
                // Blank numbers are dropped before joining. For example, an empty business phone,
                // home 123 and mobile 456 give "123 / 456". When all three are blank, the empty
                // join goes to WithFallbackValue with "-".
                var phones = new[]
                    {
                        Transaction.Customer.BusinessPhone,
                        Transaction.Customer.HomePhone,
                        Transaction.Customer.Mobile
                    }.Where(o => !string.IsNullOrWhiteSpace(o));

                return string.Join(" / ", phones).WithFallbackValue("-");
            }
        }

        public override string CustomerEmail
        {
            get
            {
                return Transaction.Customer.Email.WithFallbackValue("-");
            }
        }

        public override string CustomerFax
        {
            get
            {
                return Transaction.Customer.Fax.WithFallbackValue("-");
            }
        }

        public override string ResellerName
        {
            get
            {
                return Transaction.Dealer.Name.WithFallbackValue("-");
            }
        }

        public override string ResellerAddress
        {
            get
            {
                return Transaction.Dealer.Address.ToString().WithFallbackValue("-");
            }
        }

        public override string SalespersonName
        {
            get
            {
                // The name comes from the logged-in user, but the salesperson contact properties
                // below come from the dealer.
                return User.SalespersonName.WithFallbackValue("-");
            }
        }

        public override string SalespersonPhone
        {
            get
            {
                return Transaction.Dealer.Phone.WithFallbackValue("-");
            }
        }

        public override string SalespersonFax
        {
            get
            {
                return Transaction.Dealer.Fax.WithFallbackValue("-");
            }
        }

        public override string SalespersonEmail
        {
            get
            {
                return Transaction.Dealer.Email.WithFallbackValue("-");
            }
        }

        public override string PricesTitle
        {
            get
            {
                return Transaction.Name.WithFallbackValue("-");
            }
        }

        public override string DeliveryTerms
        {
            get
            {
                return Transaction.DeliveryTerms.WithFallbackValue("-");
            }
        }

        public override string DeliveryMethod
        {
            get
            {
                return Transaction.DeliveryMethod.WithFallbackValue("-");
            }
        }

        public override string PaymentTerms
        {
            get
            {
                return Transaction.PaymentTerms.WithFallbackValue("-");
            }
        }

        public override string OfferValidUntil
        {
            get
            {
                // Uses day and month without leading zeros and a four-digit year, separated by
                // dots.
                return Transaction.OfferValidUntil.ToString("d.M.yyyy");
            }
        }

        public override Collection<TableHelper> PriceRows
        {
            get
            {
                // Lazy: CreatePriceRows runs only on the first read, and later reads return the
                // same collection.
                if (_priceRows == null)
                {
                    CreatePriceRows();
                }
                return _priceRows;
            }
        }

        public override string ReportSubtitle
        {
            get
            {
                // The format string comes from public settings and is rendered on each read, so
                // changes to the setting show up without rebuilding the proxy.
                return StringTemplate.Render(Services.Get<IPublicSettings>().ReportSubtitleFormat);
            }
        }

        private int? GetDeliveryTimeDaysForReport()
        {
            // The maximum over the union's calculated children is used only when this transaction
            // is the main one of its union. A standalone transaction, or a member that is not the
            // main one, uses its own DeliveryTimeDays.
            if (Transaction.TransactionUnion?.MainTransaction == Transaction)
            {
                // A union with no calculated children counts as -1, so it gives null.
                var maxDeliveryTime = Transaction.TransactionUnion.CalculatedChildren.Select(o => o.DeliveryTimeDays ?? -1).DefaultIfEmpty((short)-1).Max();
                // Example: children with 10, null and 15 days give 15. Children that are all null,
                // or no children at all, give -1 and so null.
                if (maxDeliveryTime != -1)
                {
                    return maxDeliveryTime;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return Transaction.DeliveryTimeDays;
            }
        }

        public override string DeliveryTimeFromOrder
        {
            get
            {
                var deliveryTimeDays = GetDeliveryTimeDaysForReport();
                // A missing value and the hide setting both give "-".
                if (!deliveryTimeDays.HasValue || Services.Get<IPublicSettings>().HideDeliveryTimeDayInReports)
                {
                    return "-";
                }
                else
                {
                    if (Services.Get<IPublicSettings>().ShowDeliveryTimeDaysAsWeeksInReports)
                    {
                        var weeksText = LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.Weeks", "Text", "weeks");
                        // Days become weeks at five days per week, rounded up: 12 days give 2.4
                        // and so "3 weeks", while 10 days give exactly "2 weeks".
                        return "{0} {1}".FormatEx(((int)Math.Ceiling(deliveryTimeDays.Value / 5.0)).ToString(System.Globalization.CultureInfo.CurrentCulture), weeksText);
                    }
                    else
                    {
                        var daysText = LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.Days", "Text", "days");
                        return "{0} {1}".FormatEx(deliveryTimeDays.Value.ToString(System.Globalization.CultureInfo.CurrentCulture), daysText);
                    }
                }
            }
        }

        public override string GeneralTexts
        {
            get
            {
                // Rendered through the same template as the subtitle, but from the
                // ReportGeneralText setting.
                return StringTemplate.Render(Services.Get<IPublicSettings>().ReportGeneralText);
            }
        }

        public RoomRowProvider RoomRowProvider => _roomRowProvider;

        private void CreatePriceRows()
        {
            Collection<TableHelper> priceRows = new Collection<TableHelper>();
            // A single row holding the translated "Total" label and TotalPrice with two decimals
            // in the current culture, both wrapped in strong tags. For example, 1234.5 becomes
            // 1234.50, or 1234,50 where the culture uses a decimal comma.
            priceRows.Add(new TableHelper { Column01 = "<strong>" + LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionUnionRowProvider.FinalTotal", "Text", "Total") + "</strong>", Column02 = "<strong>" + string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:0.00}", TotalPrice) + "</strong>" });
            _priceRows = priceRows;
        }

        /// <summary>
        /// Read from the room row provider on each access, so it follows that provider's rows
        /// rather than the cached price rows.
        /// </summary>
        internal double TotalPrice => RoomRowProvider.GetRoomTotal();
    }
}
