/*
 * Builds and maintains the flat, ordered list of pricing row view models for one room, and
 * computes totals and scopes from that list. ProvideRows reads the room's top-level price rows and
 * expands each group depth-first into indented child rows. It then appends a subtotal row and an
 * empty row, and, unless the room is part of a union, the additional rows and a final total.
 * Finally it validates the result and stores the room total on the room. The total and scope
 * queries read PriceRows, so ProvideRows must run before them. The commands change the database
 * and then either rebuild through ProvideRows or insert and remove view models in place, finding
 * positions through the total rows and each row's Parent chain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using Tomers.WPF.Localization;

namespace NormeRa.Pricing
{
	/// <summary>
	/// Every row view model receives this instance in its constructor, so the rows and this
	/// provider work together through the members below.
	/// </summary>
	public class RoomRowProvider : IRowProvider, INotifyPropertyChanged
	{
		/// <summary>
		/// Sent with the room's PricingIdentifier at the end of RegenerateRowsCommandExecuted, so
		/// other listeners can react to rebuilt rows.
		/// </summary>
		public static readonly Message PricingRowsRegenerated = new Message("PricingRowsRegenerated");
		private readonly Common.UI.ServiceLocator.IMessage _messageService;
		/// <summary>
		/// Re-entrancy guard for Refresh. It is true while rows are notified and saved, so a
		/// Refresh call made during that work returns at once.
		/// </summary>
		private bool _refreshing;
		/// <summary>
		/// When true, ValidatePricing clears Warnings and returns without running any check.
		/// </summary>
		private readonly bool _isArchive;

		/// <summary>
		/// With no message service, ShowMessage does nothing and the delete-all command deletes
		/// without asking for confirmation.
		/// </summary>
		public RoomRowProvider(IRoom room, IPricingDatabase pricingDatabase)
			: this(room, pricingDatabase, null)
		{
		}

		public ObservableCollection<string> Warnings { get; } = new ObservableCollection<string>();

		/// <summary>
		/// Room and database are required and throw ArgumentNullException when null. When
		/// isPartOfUnion is true, ProvideRows omits the additional rows and the final Total row.
		/// </summary>
		public RoomRowProvider(IRoom room, IPricingDatabase pricingDatabase, Common.UI.ServiceLocator.IMessage messageService, bool isPartOfUnion = false, bool isReadOnly = false, bool isArchive = false)
		{
			if (room == null)
			{
				throw new ArgumentNullException(nameof(room));
			}
			if (pricingDatabase == null)
			{
				throw new ArgumentNullException(nameof(pricingDatabase));
			}

			this.Room = room;
			// Hex colour strings that HandleGroupRow and AddPricingGroup copy onto group row view
			// models: the top-level colour for groups without a group parent, the other for nested
			// ones.
			this.TopLevelGroupBackground = "#B6D372";
			this.GroupBackground = "#D8E4BC";
			this.SelectedGroupBackground = "#67A04E";
			// Refresh runs by default. Setting ProcessRefresh to false turns Refresh into a no-op,
			// including the save it performs.
			this.ProcessRefresh = true;
			this._messageService = messageService;

			this.PricingDatabase = pricingDatabase;
			this.IsPartOfUnion = isPartOfUnion;
			this.IsReadOnly = isReadOnly;
			this._isArchive = isArchive;
		}

		private bool _isReadOnly;
		/// <summary>
		/// PropertyChanged is raised on every set, even when the value is the same. The CanExecute
		/// handlers read the backing field.
		/// </summary>
		public bool IsReadOnly
		{
			get => this._isReadOnly;
			set
			{
				this._isReadOnly = value;
				this.OnPropertyChanged(nameof(this.IsReadOnly));
			}
		}

		public string GroupBackground { get; set; }

		public string TopLevelGroupBackground { get; set; }

		public string SelectedGroupBackground { get; set; }

		public IPricingDatabase PricingDatabase { get; private set; }

		public bool ThrowExceptions { get; set; }

		public IRoom Room { get; private set; }

		/// <summary>
		/// Rebuilds the whole list on each call and assigns a new collection, which raises
		/// PropertyChanged for PriceRows. The order is: groups with all their descendants,
		/// top-level units, Subtotal 1, an empty row, then additional rows and Total when not in a
		/// union.
		/// </summary>
		public void ProvideRows()
		{
			this.Warnings.Clear();

			var result = new Collection<PriceRowViewModel>();
			var rows = this.Room.PriceRows.Where(o => o.Parent == null).ToList(); // leave only top level rows - the rest will be in groups

			// order by Group.Order (nulls at the last position), then by Header
			var topLevelPriceRowGroups = rows.OfType<IPriceRowGroup>().OrderBy(o => o.Group == null ? 999 : o.Group.Order).ThenBy(o => o.Header);
			// Each call appends the group row followed by all its descendants, so a group's rows
			// stay contiguous. Groups with no Group get the key 999 and follow any group whose
			// Order is below that.
			foreach (var priceRowGroup in topLevelPriceRowGroups)
			{
				this.HandleGroupRow(result, priceRowGroup, null, 0);
			}

			// order by creation date, then by Header
			var topLevelPriceRowUnits = rows.OfType<IPriceRowUnit>().OrderBy(o => o.CreatedOn).ThenBy(o => o.Header);
			// Top-level unit rows have no parent view model and sit at level 0, below all groups.
			foreach (var priceRowUnit in topLevelPriceRowUnits)
			{
				this.HandleUnitRow(result, priceRowUnit, null, 0);
			}

			// Add subtotal row (this must be calculated just before all additional rows and after all rows above)
			result.Add(new PriceRowTotalViewModel(this.Room, false, this)
			{
				Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionUnionRowProvider.Subtotal1", "Text", "Subtotal 1"),
				ShowDetailsTotals = true
			});

			// Add one empty row
			result.Add(new PriceRowEmptyViewModel(this));

			// Add all Final (additional rows)
			if (!this.IsPartOfUnion)
			{
				// Additional rows are ordered by header only. They are always top level and get no
				// parent.
				var additionalRows = rows.OfType<IPriceRowAdditional>().OrderBy(o => o.Header);
				foreach (var additionalRow in additionalRows)
				{
					this.HandleAdditionalRow(result, additionalRow, 0);
				}

				// Add total row (this must be calculated right after all additional rows)
				result.Add(new PriceRowTotalViewModel(this.Room, true, this)
				{
					Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionUnionRowProvider.FinalTotal", "Text", "Total")
				});
			}

			// Set items to UI
			this.PriceRows = new ObservableCollection<PriceRowViewModel>(result);

			// Validate the pricing
			this.ValidatePricing();

			// Refresh cached room total
			double roomTotal = this.GetRoomTotal();
			// The room is written and saved only when the total changed. For example, a cached
			// total of 100 and a computed 120 updates and saves, while 120 against 120 does
			// nothing. In a union the last total row is Subtotal 1, so that value is cached.
			if (this.Room.CachedTotal != roomTotal)
			{
				this.Room.CachedTotal = roomTotal;
				this.PricingDatabase.SaveChangesSilent();
			}
		}

		/// <summary>
		/// Clears Warnings first so repeated calls do not pile up messages. Outside archive mode it
		/// needs PriceRows to be set, so ProvideRows must have run.
		/// </summary>
		public void ValidatePricing()
		{
			this.Warnings.Clear();

			// Validate that pricing is exactly the same as when imported from Excel from Fusion
			if (this._isArchive)
			{
				return;    // readonly rows built from archive data can have other pricing rules - e.g. prices in Fusion units - so no need to display warnings
			}

			// Errors are added one at a time, so the observable collection raises a change for
			// each warning.
			var errors = RowProviderValidator.ValidateRows(this.PriceRows);
			foreach (string error in errors)
			{
				this.Warnings.Add(error);
			}

			this.CheckThatFusionTotalMatches();
		}

		/// <summary>
		/// Compares two ways of reaching the room's Fusion price. One sums the unit tree. The other
		/// sums the rows' FusionPrice and then removes unit rows that have no source unit. A
		/// warning is added when they differ by more than 0.001. Example: units give 500, the rows
		/// give 520 and a manual row gives 20, so 500 equals 500 and no warning is added.
		/// </summary>
		private void CheckThatFusionTotalMatches()
		{
			var allRoomUnits = this.Room.AllUnits;
			// Only parentless units start the sum. Children are reached through recursion in
			// CalculateUnitFusionPrice, so each child is counted through its root.
			double fusionPriceUnitsPlan = allRoomUnits.Where(o => o.Parent == null).Sum(o => CalculateUnitFusionPrice(o, allRoomUnits));
			double fusionTotalPythonPlan = this.GetPythonTotal(AdditionalRowCalcBase.FusionPrice);

			// Unit rows whose Unit is null, such as rows made by AddRow, have no source unit. They
			// are subtracted so that both sides cover the same units.
			double fusionTotalExcludingAdditionalRows = this.PriceRows.OfType<PriceRowUnitViewModel>().
				Where(o => o.UnitPriceRow.Unit == null).
				Sum(o => o.GetPrice(AdditionalRowCalcBase.FusionPrice) ?? 0);
			fusionTotalPythonPlan -= fusionTotalExcludingAdditionalRows;

			if (Math.Abs(fusionTotalPythonPlan - fusionPriceUnitsPlan) > 0.001)
			{
				string msg = LanguageDictionary.Current.Translate<string>("Loc.Sales.RowProvider.WarningSuspiciousFusionPrice", "Text", "Fusion price calculated from units ({0:0.000}) differs from Fusion price in pricing ({1:0.000}) - consider revising pricing rules!");
				this.Warnings.Add(msg.FormatEx(fusionPriceUnitsPlan, fusionTotalPythonPlan));
			}
		}

		/// <summary>
		/// Price is Amount times OnePiecePrice, set to 0 for a removed unit, plus the recursive
		/// price of every unit whose Parent is this unit. Children still count when the parent is
		/// removed. Example: a parent with 2 × 10 = 20 and one child with 3 × 5 = 15 gives 35, or
		/// 15 if the parent is removed.
		/// </summary>
		internal static double CalculateUnitFusionPrice(IUnit unit, IEnumerable<IUnit> allRoomUnits)
		{
			var price = unit.Amount * unit.OnePiecePrice;
			if (unit.IsRemoved)
			{
				price = 0;
			}

			// The sequence is materialised once and the same list is passed down the recursion, so
			// a lazy query is not re-enumerated at every level. Each call still scans the full
			// list for children.
			var allRoomUnitsList = allRoomUnits as IList<IUnit> ?? allRoomUnits.ToList();
			var childUnitsPrice = allRoomUnitsList.Where(o => o.Parent == unit).Sum(o => CalculateUnitFusionPrice(o, allRoomUnitsList));

			return price + childUnitsPrice;
		}

		/// <summary>
		/// For each percentage-based additional row whose scope contains the changed row, its user
		/// modifier is reset to 1 and the changed row's cache is cleared. Does nothing before
		/// ProvideRows has run.
		/// </summary>
		public void ResetDependentRowUserModifiers(PriceRowViewModel dependencyPriceRow)
		{
			if (this.PriceRows == null)
			{
				return;
			}

			foreach (var row in this.PriceRows.OfType<PriceRowAdditionalViewModel>().Where(o => o.PriceRowAdditional.CalcMode == AdditionalRowCalcMode.Percentage && o.ResolveScope().Contains(dependencyPriceRow)))
			{
				row.PriceRowAdditional.UserModifier = 1;
				dependencyPriceRow.ResetCache();
			}
		}

		public bool ProcessRefresh { get; set; }

		/// <summary>
		/// Notifies every row and then saves. PriceRows must be set, because the loop enumerates it
		/// without a null check.
		/// </summary>
		public void Refresh()
		{
			if (this._refreshing || !this.ProcessRefresh)
			{
				return;
			}

			this._refreshing = true;
			foreach (var priceRow in this.PriceRows)
			{
				priceRow.Notify();
			}

			this.PricingDatabase.SaveChanges();
			this._refreshing = false;
		}

		/// <summary>
		/// Appends the group row, then its children in a fixed order: unit rows with their own row
		/// and a source unit, one combined row for all other unit rows, unit rows without a source
		/// unit ordered by creation date and header, and then nested groups recursively at level +
		/// 1.
		/// </summary>
		private void HandleGroupRow(Collection<PriceRowViewModel> result, IPriceRowGroup priceRowGroup, PriceRowViewModel parent, int level)
		{
			var priceRow = new PriceRowGroupViewModel(priceRowGroup, parent, this)
			{
				Level = level,
				Background = parent is PriceRowGroupViewModel ? this.GroupBackground : this.TopLevelGroupBackground,
				ReadOnlyBackground = parent is PriceRowGroupViewModel ? this.GroupBackground : this.TopLevelGroupBackground,
				SelectedBackground = this.SelectedGroupBackground,
				SelectedReadOnlyBackground = this.SelectedGroupBackground
			};
			result.Add(priceRow);

			if (priceRowGroup.Children != null)
			{
				// handle rows ordering
				var subRows = priceRowGroup.Children.OfType<IPriceRowUnit>().ToList();
				// Rows that do not need a separate row are gathered into a single combined row
				// instead of one row each.
				var subRowsSeparate = subRows.Where(o => o.RequiresSeparateRow).ToList();
				var subRowsMultipleGrouped = subRows.Except(subRowsSeparate).ToList();

				// generate "Single" units rows
				var allSingleUnits = subRowsSeparate.Where(o => o.Unit != null);
				// These keep the order of Children; no sorting is applied.
				foreach (var singleRow in allSingleUnits)
				{
					this.HandleUnitRow(result, singleRow, priceRow, level + 1);
				}

				// generate groups of "Multiple" units
				if (subRowsMultipleGrouped.Any())
				{
					// The group's own level is passed here because HandleMultipleUnitRow adds 1,
					// which puts the combined row at the same depth as the other children.
					this.HandleMultipleUnitRow(result, subRowsMultipleGrouped, priceRow, level);
				}

				// generate "Normal" units rows
				var allNormalUnits = subRowsSeparate.Where(o => o.Unit == null).OrderBy(o => o.CreatedOn).ThenBy(o => o.Header);
				foreach (var normalRow in allNormalUnits)
				{
					this.HandleUnitRow(result, normalRow, priceRow, level + 1);
				}

				// generate deeper nested groups
				var allGroups = priceRowGroup.Children.OfType<IPriceRowGroup>();
				// Nested groups use the same ordering as top-level groups: Group.Order with 999
				// for no group, then header.
				var allGroupsOrdered = allGroups.OrderBy(o => o.Group == null ? 999 : o.Group.Order).ThenBy(o => o.Header);
				foreach (var child in allGroupsOrdered)
				{
					this.HandleGroupRow(result, child, priceRow, level + 1);
				}
			}
		}

		private void HandleMultipleUnitRow(Collection<PriceRowViewModel> result, IEnumerable<IPriceRowUnit> groupedUnitRows, PriceRowViewModel parent, int level)
		{
			// The combined row receives a list of all grouped unit rows and the group as its
			// parent.
			var multipleUnitsRow = new PriceRowMultipleUnits(groupedUnitRows.ToList(), parent, this) { Level = level + 1 };
			result.Add(multipleUnitsRow);
		}

		private void HandleAdditionalRow(Collection<PriceRowViewModel> result, IPriceRowAdditional additionalRow, int level)
		{
			result.Add(new PriceRowAdditionalViewModel(additionalRow, this) { Level = level });
		}

		private void HandleUnitRow(Collection<PriceRowViewModel> result, IPriceRowUnit unitRow, PriceRowViewModel parent, int level)
		{
			result.Add(new PriceRowUnitViewModel(unitRow, parent, this) { Level = level });
		}

		/// <summary>
		/// Gets the UI collection row items
		/// </summary>
		public ObservableCollection<PriceRowViewModel> PriceRows
		{
			get => this._priceRows;
			private set
			{
				this._priceRows = value;
				this.OnPropertyChanged(nameof(this.PriceRows));
			}

		}

		private ObservableCollection<PriceRowViewModel> _priceRows;

		/// <summary>
		/// Walks upward from assumedChild's Parent, so it is true for any ancestor, not only the
		/// direct parent. It is false when both arguments are the same row. Example: a unit in a
		/// subgroup of group G gives IsChildOf(G, unit) == true.
		/// </summary>
		private bool IsChildOf(PriceRowViewModel parent, PriceRowViewModel assumedChild)
		{
			for (var group = assumedChild.Parent; group != null; group = group.Parent)
			{
				if (group == parent)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Subtracts the sum of the additional rows' totals from the last total row's value.
		/// </summary>
		public double GetRoomTotalWithoutAdditionalRows()
		{
			double totalWitAdd = this.GetRoomTotal();
			return totalWitAdd - this.GetAdditionalRowsTotal();
		}

		/// <summary>
		/// Takes the last total row: Total normally, or Subtotal 1 in a union, where no Total row
		/// is added. A null Total counts as 0.
		/// </summary>
		public double GetRoomTotal()
		{
			if (this.PriceRows == null)
			{
				throw new InvalidOperationException("Call ProvideRows first");
			}

			var subTotalAndTotal = this.PriceRows.OfType<PriceRowTotalViewModel>().LastOrDefault(); // we will have "Subtotal 1" and "Total" rows, get "Total"
			if (subTotalAndTotal == null)
			{
				throw new InvalidOperationException("Cannot find total row!");
			}

			return subTotalAndTotal.Total ?? 0;
		}

		public double GetRoomProfitMoney()
		{
			if (this.PriceRows == null)
			{
				throw new InvalidOperationException("Call ProvideRows first");
			}

			var subTotalAndTotal = this.PriceRows.OfType<PriceRowTotalViewModel>().LastOrDefault(); // we will have "Subtotal 1" and "Total" rows, get "Total"
			if (subTotalAndTotal == null)
			{
				throw new InvalidOperationException("Cannot find total row!");
			}

			return subTotalAndTotal.ProfitMoney ?? 0;
		}

		/// <summary>
		/// Returns 0 in a union, because no additional rows are built there.
		/// </summary>
		public double GetAdditionalRowsTotal()
		{
			if (this.PriceRows == null)
			{
				throw new InvalidOperationException("Call ProvideRows first");
			}

			return this.PriceRows.OfType<PriceRowAdditionalViewModel>().Sum(o => o.Total ?? 0);
		}

		public IPythonDatabaseFactory GetPythonDatabaseFactory()
		{
			return this.PricingDatabase.CreatePythonDatabaseFactory();
		}

		/// <summary>
		/// Starts from group, unit and combined rows, leaving out additional, total and empty rows.
		/// With a group name, it keeps only rows descending from any group row with that header, so
		/// the group row itself is excluded and nested groups' rows are included. The query is
		/// deferred and reads PriceRows when it is enumerated.
		/// </summary>
		public IEnumerable<PriceRowViewModel> GetScopeRows(IRoom room, string groupName, bool includeAdditionalRowsIfAny)
		{
			IEnumerable<PriceRowViewModel> scopeRows = this.PriceRows.Where(o => !(o is PriceRowAdditionalViewModel) && !(o is PriceRowTotalViewModel) && !(o is PriceRowEmptyViewModel));

			if (room != null)
			{
				scopeRows = scopeRows.Where(o => o.Room == room);
			}

			if (groupName != null)
			{
				// get scope parents
				var groupRows = this.PriceRows.
					OfType<PriceRowGroupViewModel>().
					Where(o => o.GroupPriceRow.Header == groupName);

				// include only rows that are children in scope parents
				scopeRows = scopeRows.Where(o => groupRows.Any(g => this.IsChildOf(g, o)));
			}

			if (includeAdditionalRowsIfAny)
			{
				// Additional rows are appended without the room or group filter.
				scopeRows = scopeRows.Concat(this.PriceRows.OfType<PriceRowAdditionalViewModel>());
			}

			return scopeRows;
		}

		public IEnumerable<IUnit> GetAllActiveUnits()
		{
			// Lazy iterator: removed units are skipped each time the result is enumerated.
			var allRoomUnits = this.Room.AllUnits.Where(o => !o.IsRemoved);

			foreach (IUnit unit in allRoomUnits)
			{
				yield return unit;
			}
		}

		public double GetPythonTotal(AdditionalRowCalcBase priceToGet)
		{
			// Sums the requested price over every scope row of this room. A null price counts as
			// 0.
			IEnumerable<PriceRowViewModel> allScopeRows = this.GetScopeRows(this.Room, null, false);
			return allScopeRows.Sum(o => o.GetPrice(priceToGet) ?? 0);
		}

		public double GetPythonGroupTotal(string groupName, AdditionalRowCalcBase priceToGet)
		{
			IEnumerable<PriceRowViewModel> allScopeRows = this.GetGroupRowVms(groupName);
			return allScopeRows.Sum(o => o.GetPrice(priceToGet) ?? 0);
		}

		public double GetPythonGroupCargoUnitsTotal(string groupName)
		{
			IEnumerable<PriceRowViewModel> allScopeRows = this.GetGroupRowVms(groupName);
			return allScopeRows.Sum(o => o.CargoUnitTotal ?? 0);
		}

		public double GetPythonGroupInstallUnitsTotal(string groupName)
		{
			IEnumerable<PriceRowViewModel> allScopeRows = this.GetGroupRowVms(groupName);
			return allScopeRows.Sum(o => o.InstallUnitTotal ?? 0);
		}

		public double GetPythonGroupManufacturingUnitsTotal(string groupName)
		{
			IEnumerable<PriceRowViewModel> allScopeRows = this.GetGroupRowVms(groupName);
			return allScopeRows.Sum(o => o.ManufacturingUnitTotal ?? 0);
		}

		public double GetTotalCustomerPrice()
		{
			return this.GetRoomTotal();
		}

		public double GetTotalProfit()
		{
			return this.GetRoomProfitMoney();
		}

		private IEnumerable<PriceRowViewModel> GetGroupRowVms(string groupName)
		{
			// GetScopeRows filters by header, so each group with the same header yields the same
			// set. Distinct stops those rows from being counted more than once. An unknown name
			// gives an empty set and totals of 0.
			IEnumerable<PriceRowViewModel> allScopeRows = this.PriceRows.OfType<PriceRowGroupViewModel>().Where(o => o.Header == groupName).
				SelectMany(groupRowVm => this.GetScopeRows(this.Room, groupRowVm.GroupPriceRow.Header, false)).Distinct();
			return allScopeRows;
		}

		public double GetPythonCargoUnitsTotal()
		{
			IEnumerable<PriceRowViewModel> allScopeRows = this.GetScopeRows(this.Room, null, false);
			return allScopeRows.Sum(o => o.CargoUnitTotal ?? 0);
		}

		public double GetPythonInstallUnitsTotal()
		{
			IEnumerable<PriceRowViewModel> allScopeRows = this.GetScopeRows(this.Room, null, false);
			return allScopeRows.Sum(o => o.InstallUnitTotal ?? 0);
		}

		public double GetPythonManufacturingUnitsTotal()
		{
			IEnumerable<PriceRowViewModel> allScopeRows = this.GetScopeRows(this.Room, null, false);
			return allScopeRows.Sum(o => o.ManufacturingUnitTotal ?? 0);
		}

		public string GetCustomerPostalCode()
		{
			return this.Room.CustomerPostalCode;
		}

		public ProfitCalculationBase ProfitCalculationBase { get; set; }

		public bool CanUserEditFactoryDiscounts { get; set; }

		public bool AdjustSellerPriceToMatchFusionPrice { get; set; }

		/// <summary>
		/// Does nothing when no message service was supplied.
		/// </summary>
		public void ShowMessage(string message)
		{
			this._messageService?.ShowDialog(message);
		}

		#region Commands

		public ICommand DeleteRowsCommand
		{
			get
			{
				// The command is created on first access and the same instance is returned
				// afterwards.
				return this._deleteRowsCommand ?? (this._deleteRowsCommand = new
				RelayCommand(this.DeleteRowsCommandExecuted, this.DeleteRowsCommandCanExecute));
			}
		}

		private ICommand _deleteRowsCommand;

		private void DeleteRowsCommandExecuted(object param)
		{
			// Without a message service, no confirmation is asked and the rows are deleted at
			// once.
			bool delete = true;
			if (this._messageService != null)
			{
				string deleteMessage = LanguageDictionary.Current.Translate<string>("Loc.Sales.RowProvider.ConfirmDeleteAllRows", "Text", "Are you sure you want to delete all pricing rows?");
				var translations = new Common.UI.Windows.ButtonTranslations
				{
					Yes = LanguageDictionary.Current.Translate<string>("Loc.Sales.RowProvider.ConfirmDeleteAllRows.YesDelete", "Text", "Yes, delete rows"),
					No = LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonCancel", "Content", "Cancel")
				};
				var result = this._messageService.ShowDialog(deleteMessage, Common.UI.Windows.MessageType.Question, Common.UI.Windows.CommonButtonTypes.YesNo, translations);
				delete = result == Common.UI.Windows.MessageWindowResult.Yes;
			}

			if (delete)
			{
				this.DeleteRows();
			}
		}

		private bool DeleteRowsCommandCanExecute(object param)
		{
			return !this._isReadOnly;
		}

		/// <summary>
		/// Deletes every persisted row of the room, going over a snapshot so that deletions
		/// changing Room.PriceRows do not disturb the loop. It then saves and rebuilds, which
		/// leaves only the subtotal, empty and total rows.
		/// </summary>
		private void DeleteRows()
		{
			foreach (var row in this.Room.PriceRows.ToList())
			{
				this.PricingDatabase.DeletePriceRow(row);
			}

			this.PriceRows?.Clear();
			this.PricingDatabase.SaveChanges();
			this.ProvideRows();
		}

		private PriceRowViewModel _activeItem;

		public PriceRowViewModel ActiveItem
		{
			get => this._activeItem;
			set
			{
				this._activeItem = value;
				this.OnPropertyChanged(nameof(this.ActiveItem));
			}
		}

		public ICommand DeleteRowCommand
		{
			get
			{
				return this._deleteRowCommand ?? (this._deleteRowCommand = new
				RelayCommand(this.DeleteRowCommandExecuted, this.DeleteRowCommandCanExecute));
			}
		}

		private ICommand _deleteRowCommand;

		/// <summary>
		/// Descendants are deleted first and the selected row last. Each view model's Data is
		/// handed to DeleteFromDatabase, which handles single rows and lists. Then the changes are
		/// saved and the remaining rows refreshed.
		/// </summary>
		private void DeleteRowCommandExecuted(object param)
		{
			if (this.ActiveItem != null)
			{
				var selectedVm = this.ActiveItem;

				// delete all nested subrows
				// select for delete all child rows that are in the scope - a child of the current row
				var selectedForDelete = this.PriceRows.Where(o => this.IsChildOf(selectedVm, o)).ToList();
				foreach (var row in selectedForDelete)
				{
					this.DeleteFromDatabase(row.Data);
					this.PriceRows.Remove(row);
				}

				// delete this viewmodel
				this.DeleteFromDatabase(selectedVm.Data);
				this.PriceRows.Remove(selectedVm);

				// refresh
				this.PricingDatabase.SaveChanges();
				this.Refresh();
			}
		}

		/// <summary>
		/// A price row is deleted directly. Any other enumerable, such as a combined row's list, is
		/// copied before its items are deleted recursively, because deleting may change the source
		/// list. Other objects are ignored.
		/// </summary>
		private void DeleteFromDatabase(object data)
		{
			if (data == null)
			{
				return;
			}

			// this is simple data object
			if (data is IPriceRowBase priceRowBase)
			{
				this.PricingDatabase.DeletePriceRow(priceRowBase);
				return;
			}

			// this is list - delete all sub items
			var dataList = data as System.Collections.IEnumerable;
			if (dataList != null)
			{
				var copy = new List<object>();
				foreach (object dataItem in dataList)
				{
					copy.Add(dataItem);
				}

				foreach (object dataItem in copy)
				{
					this.DeleteFromDatabase(dataItem);
				}
			}
		}

		/// <summary>
		/// Only additional rows, unit rows without a source unit (as created by AddRow) and groups
		/// flagged IsManuallyAdded (as set by AddPricingGroup) can be deleted. Generated rows
		/// cannot, and nothing can while read-only.
		/// </summary>
		private bool DeleteRowCommandCanExecute(object param)
		{
			if (this._isReadOnly)
			{
				return false;
			}


			if (this.ActiveItem == null)
			{
				return false;
			}

			// only additional and manually added Groups can be deleted
			if (this.ActiveItem is PriceRowAdditionalViewModel)
			{
				return true;
			}

			if (this.ActiveItem is PriceRowUnitViewModel prUnit && prUnit.UnitPriceRow.Unit == null)
			{
				return true;
			}

			if (this.ActiveItem is PriceRowGroupViewModel group && group.IsManuallyAdded)
			{
				return true;
			}

			return false;
		}

		public ICommand RefreshRowsCommand
		{
			get
			{
				return this._refreshRowsCommand ?? (this._refreshRowsCommand = new
				RelayCommand(this.RefreshRowsCommandExecuted, this.RefreshRowsCommandCanExecute));
			}
		}

		private ICommand _refreshRowsCommand;

		private void RefreshRowsCommandExecuted(object param)
		{
			this.ProvideRows();
		}

		private bool RefreshRowsCommandCanExecute(object param)
		{
			return true;
		}


		public ICommand RegenerateRowsCommand
		{
			get
			{
				return this._regenerateRowsCommand ?? (this._regenerateRowsCommand = new
				RelayCommand(this.RegenerateRowsCommandExecuted, this.RegenerateRowsCommandCanExecute));
			}
		}

		private ICommand _regenerateRowsCommand;

		/// <summary>
		/// The modifiers must be captured before DeleteRows removes the rows they are read from.
		/// The generator receives them, then the result is saved, rebuilt and announced.
		/// </summary>
		private void RegenerateRowsCommandExecuted(object param)
		{
			// Backup
			var rowModifiers = this.Room.PriceRows.Select(o => PriceModifierInfo.Get(o)).Where(o => o != null).ToList();

			// Delete rows
			this.DeleteRows();

			// Generate rows again
			var rowGenerator = new RoomRowGenerator(this.Room, this.PricingDatabase, rowModifiers, true, this.AdjustSellerPriceToMatchFusionPrice);
			rowGenerator.Generate();

			this.PricingDatabase.SaveChanges();
			this.ProvideRows();

			Messenger.Send(PricingRowsRegenerated, this.Room.PricingIdentifier);
		}

		private bool RegenerateRowsCommandCanExecute(object param)
		{
			return !this._isReadOnly;
		}

		public ICommand AddRowCommand
		{
			get
			{
				return this._addRowCommand ?? (this._addRowCommand = new
				RelayCommand(this.AddRowCommandExecuted, this.AddRowCommandCanExecute));
			}
		}

		private ICommand _addRowCommand;

		/// <summary>
		/// Needs a selected row. The new unit row has amount 1, multiplier 1, the room's VAT and
		/// the given price. Its parent group is the nearest group found by walking up from the
		/// selection, including the selection itself.
		/// </summary>
		public void AddRow(string name, double price)
		{
			if (this.ActiveItem == null)
			{
				string message = LanguageDictionary.Current.Translate<string>("Loc.Sales.RowProvider.SelectLocationWhereToAddAdditionalRow", "Text", "Please select the location in pricing where you want to add the row");
				// This uses the service locator's message service, not the one passed to the
				// constructor.
				Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(message);
				return;
			}

			var unitRow = this.PricingDatabase.CreatePriceRowUnit();
			unitRow.Room = this.Room;
			unitRow.Header = name;
			unitRow.Amount = 1;
			unitRow.SellerMultiplier = 1;
			unitRow.Vat = this.Room.Vat;
			unitRow.OnePiecePrice = price;

			var parent = this.ActiveItem;

			// Find parent group
			while (!(parent is PriceRowGroupViewModel) && parent != null)
			{
				parent = parent.Parent;
			}

			var groupParent = parent as PriceRowGroupViewModel;
			if (groupParent != null)
			{
				unitRow.Parent = groupParent.GroupPriceRow;
			}

			// Find index where we will add the row - top level -> place it before "Subtotal 1" row
			int index;
			// At top level the row goes just before the first total row, Subtotal 1, which keeps
			// it above the subtotal.
			if (groupParent == null)
			{
				var subTotalAndTotal = this.PriceRows.OfType<PriceRowTotalViewModel>().FirstOrDefault(); // we will have "Subtotal 1" and "Total" rows - get 'Subtotal 1' so we paste before it
				if (subTotalAndTotal == null)
				{
					throw new InvalidOperationException("OMG! No subtotal row!");
				}

				index = this.PriceRows.IndexOf(subTotalAndTotal);
			} // Group parent -> place it before latest in PriceRows list parented by the groupParent
			else
			{
				// Inside a group the row goes after the group's last descendant, or right after
				// the group when it is empty. Example: a group at index 3 with descendants at 4
				// and 5 gives index 6.
				var lastNested = this.PriceRows.Where(o => this.IsChildOf(groupParent, o)).LastOrDefault();
				if (lastNested == null) // this is e.g. new user generated group
				{
					index = this.PriceRows.IndexOf(groupParent) + 1;
				} // group already contains something
				else
				{
					index = this.PriceRows.IndexOf(lastNested) + 1;
				}
			}

			var vm = new PriceRowUnitViewModel(unitRow, parent, this);
			// Top-level rows leave Level unset.
			if (groupParent != null)
			{
				vm.Level = groupParent.Level + 1;
			}

			this.PriceRows.Insert(index, vm);
			this.PricingDatabase.SaveChanges();
		}

		/// <summary>
		/// Creates an absolute additional row with a fixed price, FusionPrice as its base and user
		/// modifier 1. It is inserted just before the last total row, so it sits among the other
		/// additional rows.
		/// </summary>
		public void AddAdditionalRow(string name, double price)
		{
			var additionRow = this.PricingDatabase.CreatePriceRowAdditional();
			additionRow.Room = this.Room;
			additionRow.Header = name;
			additionRow.CalcMode = AdditionalRowCalcMode.Absolute;
			additionRow.CalcBase = AdditionalRowCalcBase.FusionPrice;
			additionRow.AdditionalRow = null;
			additionRow.FixedPrice = price;
			additionRow.Vat = this.Room.Vat;
			additionRow.UserModifier = 1;

			// Find index where we will add the row
			var total = this.PriceRows.OfType<PriceRowTotalViewModel>().LastOrDefault(); // we will have "Subtotal 1" and "Total" rows, get "Total"
			var index = this.PriceRows.IndexOf(total);

			var vm = new PriceRowAdditionalViewModel(additionRow, this);
			this.PriceRows.Insert(index, vm);

			this.Refresh();
			this.PricingDatabase.SaveChanges();
		}

		public IRoom MainRoom
		{
			get { return this.Room; }
		}

		/// <summary>
		/// Inserts an unnamed row priced 0 at the selected location.
		/// </summary>
		private void AddRowCommandExecuted(object param)
		{
			this.AddRow(string.Empty, 0);
		}

		private bool AddRowCommandCanExecute(object param)
		{
			return !this._isReadOnly;
		}

		private ICommand _addPricingGroupCommand;

		public ICommand AddPricingGroupCommand
		{
			get
			{
				return this._addPricingGroupCommand ?? (this._addPricingGroupCommand = new RelayCommand(this.AddPricingGroupExecuted, this.AddPricingGroupCanExecute));
			}
		}

		/// <summary>
		/// Placement follows the same rules as AddRow. The group is flagged IsManuallyAdded, which
		/// is what lets DeleteRowCommandCanExecute allow deleting it later.
		/// </summary>
		public void AddPricingGroup(string name)
		{
			if (this.ActiveItem == null)
			{
				string message = LanguageDictionary.Current.Translate<string>("Loc.Sales.RowProvider.SelectLocationWhereToAddAdditionalRow", "Text", "Please select the location in pricing where you want to add the row");
				Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(message);
				return;
			}

			var groupRow = this.PricingDatabase.CreatePriceRowGroup();
			groupRow.Room = this.Room;
			groupRow.Header = name;
			groupRow.Vat = this.Room.Vat;

			var parent = this.ActiveItem;

			// Find parent group
			while (!(parent is PriceRowGroupViewModel) && parent != null)
			{
				parent = parent.Parent;
			}

			var groupParent = parent as PriceRowGroupViewModel;
			if (groupParent != null)
			{
				groupRow.Parent = groupParent.GroupPriceRow;
			}

			// Find index where we will add the row - top level -> place it before "Subtotal 1" row
			int index;
			if (groupParent == null)
			{
				// First throws InvalidOperationException when no total row exists.
				var subTotalAndTotal = this.PriceRows.OfType<PriceRowTotalViewModel>().First(); // we will have "Subtotal 1" and "Total" rows - get 'Subtotal 1' so we paste before it
				index = this.PriceRows.IndexOf(subTotalAndTotal);
			} // Group parent -> place it before latest in PriceRows list parented by the groupParent
			else
			{
				var lastNested = this.PriceRows.LastOrDefault(o => this.IsChildOf(groupParent, o));
				if (lastNested == null) // this is e.g. new user generated group
				{
					index = this.PriceRows.IndexOf(groupParent) + 1;
				} // group already contains something
				else
				{
					index = this.PriceRows.IndexOf(lastNested) + 1;
				}
			}

			var vm = new PriceRowGroupViewModel(groupRow, parent, this)
			{
				Level = groupParent == null ? 0 : groupParent.Level + 1,
				Background = parent is PriceRowGroupViewModel ? this.GroupBackground : this.TopLevelGroupBackground,
				ReadOnlyBackground = parent is PriceRowGroupViewModel ? this.GroupBackground : this.TopLevelGroupBackground,
				SelectedBackground = this.SelectedGroupBackground,
				SelectedReadOnlyBackground = this.SelectedGroupBackground,
				IsManuallyAdded = true
			};

			this.PriceRows.Insert(index, vm);
			this.PricingDatabase.SaveChanges();
		}

		private void AddPricingGroupExecuted(object param)
		{
			string namePrompt = LanguageDictionary.Current.Translate<string>("Loc.Sales.RoomRowPRovider.NamePricingGroup", "Text", "Name of the new pricing group");
			string name = Services.Get<Common.UI.ServiceLocator.IDialog>().ShowPromptDialog(namePrompt, string.Empty);
			// A null prompt result becomes an empty name, so the group is still created.
			this.AddPricingGroup(name ?? string.Empty);
		}

		private bool AddPricingGroupCanExecute(object param)
		{
			return !this._isReadOnly;
		}
		#endregion

		#region INotifyPropertyChanged Members

		protected void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Read only by ProvideRows. A change takes effect on the next rebuild and raises no
		/// notification.
		/// </summary>
		public bool IsPartOfUnion { get; set; }
		#endregion
	}
}
