/*
 * Keeps price lists and their prices in the sales data context and looks up a unit price by order
 * code. Deleting a list removes its prices before the list itself. The lookup gathers matching
 * prices from active lists and then returns nothing, the single match, or the one the user picks
 * in a selector dialog. The chosen price is turned into an amount by the price's own GetPrice with
 * the given dimensions.
 */
using System.Linq;
using Common.UI.ServiceLocator;
using NormeRa.PelviVan.Data.Helpers;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class PriceListRepository : RepositoryBase<PriceList>, IPriceListRepository
    {
        public PriceListRepository(IQueryable<PriceList> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        /// <summary>
        /// Prices are removed one by one before the list. ToList takes a copy, so the loop does not
        /// run over the navigation collection that deleting an entity can change.
        /// </summary>
        public override void Delete(PriceList obj)
        {
            // delete all prices
            foreach (var price in obj.Prices.ToList())
            {
                Context.DeleteObject(price);
            }

            base.Delete(obj);
        }

        /// <summary>
        /// Gets the price without VAT for the given order code and dimensions from active price lists
        /// that are tied to no catalogue or to the given catalogue. When several prices are found,
        /// the user selects one of them.
        /// </summary>
        public double? GetPriceWithoutVatForOrderCode(string orderCode, Dimensions dimensions, IObjectSelector objectSelector, FusionCatalogue fusionCatalogue)
        {
            // With no catalogue the id is null, so only active lists tied to no catalogue at all
            // qualify. Lists without catalogues qualify for every catalogue.
            var fusionCataloqueId = fusionCatalogue?.Id;

            /* retrieves prices from active lists that use a satisfactory catalogue */
            var retrievedPriceLists = from o in Query
                where o.IsActive && (o.FusionCatalogues.Count == 0 || o.FusionCatalogues.Any(catalogue => catalogue.Id == fusionCataloqueId))
                from price in o.Prices
                where price.OrderCode == orderCode
                select price;

            var foundPrices = retrievedPriceLists.ToList();
            if (foundPrices.Count == 0)
            {
                return null;
            }
            // Exactly one match is priced directly, without asking the user.
            if (foundPrices.Count == 1)
            {
                return foundPrices.First().GetPrice(dimensions);
            }
            if (foundPrices.Count > 1)
            {
               
                var priceListNameLabel = LanguageDictionary.Current.Translate<string>("Loc.Sales.PelviVan.PriceListRepository.ColumnPriceListName", "Header", "Price list name");
                var orderCodeLabel = LanguageDictionary.Current.Translate<string>("Loc.Sales.PelviVan.PriceListRepository.ColumnOrderCode", "Header", "Order code");
                var priceUnitLabel = LanguageDictionary.Current.Translate<string>("Loc.Sales.PelviVan.PriceListRepository.ColumnPriceUnit", "Header", "Price unit");
                var priceNoVatLabel = LanguageDictionary.Current.Translate<string>("Loc.Sales.PelviVan.PriceListRepository.ColumnPriceNoVat", "Header", "Price/pc (without VAT)");

                var selectAnyLabel = LanguageDictionary.Current.Translate<string>("Loc.Sales.PelviVan.PriceListRepository.SelectCustomPrice", "Header", "Found multiple customer prices for unit {0}");
                selectAnyLabel = string.Format(selectAnyLabel, orderCode);
                // Property paths and column headers are paired by position, so the price list name
                // column shows under the first header. The heading's {0} is filled with the order
                // code.
                var selectedPriceEntries = objectSelector.Show(typeof(Price), foundPrices, new[] { "PriceList.Name", "OrderCode", "PriceNoVat", "PriceUnitType" },
                    new[] { priceListNameLabel, orderCodeLabel, priceNoVatLabel, priceUnitLabel },
                    false, false, selectAnyLabel);
                // A null or empty selection gives null. If several entries come back, only the
                // first is priced.
                if (selectedPriceEntries != null && selectedPriceEntries.Any())
                {
                    return ((Price) selectedPriceEntries.First()).GetPrice(dimensions);
                }

                return null;
            }
            return null;
        }
    }
}
