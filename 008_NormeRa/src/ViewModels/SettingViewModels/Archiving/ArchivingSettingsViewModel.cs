/*
 * Manages archive database entries through the shared master-detail settings base, shown only
 * among global settings. Edits reach the data context only when EndEdit copies them into the
 * entity.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.Archiving
{
	public class ArchivingSettingsViewModel : ViewModels.SettingViewModels.Auxiliary.SettingsMasterDetailViewModel<ArchiveDatabaseViewModel>
	{
		public ArchivingSettingsViewModel(ISalesDataContext context)
			: base(context)
		{
			this.SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
		}

		public override string Display
		{
			get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabArchiveDatabases", "Header", "Archive databases"); }
		}
		
		protected override IEnumerable<ArchiveDatabaseViewModel> LoadItems(ISalesDataContext context)
		{
			// Reads from the Context property rather than the parameter; as an iterator, the
			// name-ordered query runs only when the result is enumerated.
			foreach (var db in Context.GetQuery<ArchiveDatabase>().OrderBy(o => o.Name))
			{
				yield return new ArchiveDatabaseViewModel(db);
			}
		}

		protected override ArchiveDatabaseViewModel NewItem(ISalesDataContext context)
		{
			return new ArchiveDatabaseViewModel
			{
				Provider = NormeRaEntities.Providers.First(),
			};
		}

		protected override void DeleteItem(ArchiveDatabaseViewModel item, ISalesDataContext context)
		{
			// An item that never went through EndEdit has no entity, so there is nothing in the
			// context to delete.
			if (item.ArchiveDatabase == null)
			{
				return;
			}


			Context.DeleteObject(item.ArchiveDatabase);
		}

		protected override void EndEdit(ArchiveDatabaseViewModel item, ISalesDataContext context)
		{
			item.EndEdit();
			// An entity just created by EndEdit is still detached and is added here; existing ones
			// are already tracked.
			if (item.ArchiveDatabase.EntityState == System.Data.Entity.EntityState.Detached)
			{
				Context.AddObject(item.ArchiveDatabase);
			}
		}
	}
}
