/*
 * Extends the single-transaction proxy to cover a union of transactions: it reports the union's
 * name as the prices title and builds front-page price rows from a UnionRowProvider. The base
 * constructor receives the union's main transaction and a null row provider, so the base still
 * builds its own RoomRowProvider for that transaction. The union provider is either taken from the
 * caller or built lazily. The chosen front page price option decides which FrontPagePriceGenerator
 * method fills the cached rows.
 */
namespace NormeRa.Reporting.Proxies
{
    using Common.Utils;
    using ZALRIRO.Common.Utils;
    using NormeRa.PelviVan.Data;
    using NormeRa.PelviVan.Data.Helpers;
    using NormeRa.Pricing;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Tomers.WPF.Localization;

    /// <summary>
    /// Class for transferring general data from a transaction to a report template.
    /// </summary>
    public class TransactionUnionGeneralDataProxy : TransactionGeneralDataProxy
    {
        private TransactionUnion _transactionUnion;

        /// <summary>
        /// Separate from the base class's cache; the overriding PriceRows uses only this one, so
        /// the base's single Total row is not built through it.
        /// </summary>
        private Collection<TableHelper> _priceRows;

        /// <summary>
        /// Per-child totals keyed by child Id, computed on the first read of RoomTotals.
        /// </summary>
        private Dictionary<Guid, double> _roomTotals;

        private UnionRowProvider _unionRowProvider;

        private MultiOrderReportSettings.FrontPagePriceOption _frontPagePriceOption;

        /// <summary>
        /// Passed on to the price generators and also applied in RoomTotals.
        /// </summary>
        private bool _excludeVat;

        public TransactionUnionGeneralDataProxy(TransactionUnion transactionUnion, MultiOrderReportSettings.FrontPagePriceOption frontPagePriceOption, UnionRowProvider rowProvider, ISalesDataContext context, Guid reportGuid, User loggedInUser, bool excludeVat)
            : base(transactionUnion.MainTransaction, null, context, reportGuid, loggedInUser)
        {
            _transactionUnion = transactionUnion;
            _unionRowProvider = rowProvider;
            _frontPagePriceOption = frontPagePriceOption;
            _excludeVat = excludeVat;
        }

        public override Collection<TableHelper> PriceRows
        {
            get
            {
                if (_priceRows == null)
                {
                    CreatePriceRows();
                }
                return _priceRows;
            }
        }

        internal UnionRowProvider UnionRowProvider
        {
            get
            {
                // Built on first use when the caller passed none. It takes its data context from
                // the service locator rather than from the constructor's context, and its rows are
                // provided before it is returned.
                if (_unionRowProvider == null)
                {
                    _unionRowProvider = new UnionRowProvider(_transactionUnion, new PricingDatabase(Services.Get<ISalesDataContext>()));
                    _unionRowProvider.ProvideRows();
                }
                return _unionRowProvider;
            }
        }

        public override string PricesTitle
        {
            get
            {
                return _transactionUnion.Name;
            }
        }

        internal Dictionary<Guid, double> RoomTotals
        {
            get
            {
                if (_roomTotals == null)
                {
                    this._roomTotals = new Dictionary<Guid, double>();
                    foreach (var item in _transactionUnion.CalculatedChildren)
                    {
                        var roomTotal = UnionRowProvider.GetRoomTotal(item);
                        // Removes VAT by dividing by one plus the child's Vat taken as a
                        // percentage.
                        if (_excludeVat)
                        {
                            roomTotal /= 1 + item.Vat / 100;
                        }
                        // Add throws if two calculated children share an Id.
                        _roomTotals.Add(item.Id, roomTotal);
                    }
                }
                return _roomTotals;
            }
        }

        private void CreatePriceRows()
        {
            Collection<TableHelper> priceRows = new Collection<TableHelper>();
            var otherPricingRowText = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.OtherPricingRows", "Report", "Muut");
            // Each option maps to one generator method with its own fixed flags. An unlisted
            // option throws InvalidOperationException and leaves the cache empty, so the next read
            // tries again.
            switch (_frontPagePriceOption)
            {
                case MultiOrderReportSettings.FrontPagePriceOption.RoomTotals:
                    foreach (var row in FrontPagePriceGenerator.GetRoomTotalsPriceRows(UnionRowProvider, true, _excludeVat, false, otherPricingRowText))
                    {
                        priceRows.Add(row);
                    }
                    break;
                case MultiOrderReportSettings.FrontPagePriceOption.UnifiedGroupTotals:
                    foreach (var row in FrontPagePriceGenerator.GetUnifiedGroupTotalsPriceRows(UnionRowProvider, false, otherPricingRowText, true, null, false, _excludeVat))
                    {
                        priceRows.Add(row);
                    }
                    break;
                case MultiOrderReportSettings.FrontPagePriceOption.GroupTotalsByRoom:
                    foreach (var row in FrontPagePriceGenerator.GetGroupTotalsByRoomPriceRows(UnionRowProvider, false, otherPricingRowText, true, _excludeVat, null, false))
                    {
                        priceRows.Add(row);
                    }
                    break;
                default:
                    throw new InvalidOperationException("Unknown front page price option");
            }
            _priceRows = priceRows;
        }
    }
}
