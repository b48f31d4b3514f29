/*
 * Supplies the price list tab of the settings, shown only for global settings, by overriding the
 * base master-detail hooks. Price lists load sorted by name, new entries start empty, deletion
 * goes through the price list repository, and saving pushes each item's edits into its entity.
 */
using System.Collections.Generic;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.PriceLists
{
    public class PriceListSettingsViewModel : SettingsMasterDetailViewModel<PriceListViewModel>
    {
        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists", "Header", "Price lists"); }
        }

        public PriceListSettingsViewModel(ISalesDataContext context)
            :base(context)
        {
            SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
        }

        protected override IEnumerable<PriceListViewModel> LoadItems(ISalesDataContext context)
        {
            foreach (PriceList priceList in Context.GetQuery<PriceList>().OrderBy(o => o.Name))
                yield return new PriceListViewModel(priceList);
        }

        protected override PriceListViewModel NewItem(ISalesDataContext context)
        {
            return new PriceListViewModel();
        }

        protected override void DeleteItem(PriceListViewModel item, ISalesDataContext context)
        {
            // An item that was never saved has no entity, so there is nothing to delete.
            if (item.PriceList == null)
                return;
            Context.PriceListRepository.Delete(item.PriceList);
        }

        protected override void EndEdit(PriceListViewModel item, ISalesDataContext context)
        {
            // item.EndEdit runs first because it creates the PriceList for a new item. A newly
            // created entity is still Detached and is added to the context here.
            item.EndEdit(context);
            if (item.PriceList.EntityState == System.Data.Entity.EntityState.Detached)
                Context.AddObject(item.PriceList);
        }
    }
}
