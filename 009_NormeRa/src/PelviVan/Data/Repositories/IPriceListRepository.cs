/*
 * Price list repository that adds a nullable, VAT-free price lookup by order code, dimensions and
 * catalogue.
 */
using Common.UI.ServiceLocator;

namespace NormeRa.PelviVan.Data.Repositories
{
    public interface IPriceListRepository : IRepository<PriceList>
    {
        double? GetPriceWithoutVatForOrderCode(string orderCode, Dimensions dimensions, IObjectSelector objectSelector, FusionCatalogue fusionCatalogue);
    }
}
