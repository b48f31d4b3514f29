/*
 * Builds the flat, ordered list of pricing row view models for a union and keeps it in step with
 * the pricing database. ProvideRows lays out, for each room, a header row followed by that room's
 * rows taken from a RoomRowProvider, then union-level unit rows, a subtotal, an empty row,
 * additional rows and a final total. It then validates the rows and stores the union total. The
 * total getters throw until ProvideRows has filled PriceRows, and the query and Python helpers all
 * filter that same collection by room, group and row type. Commands delete, regenerate, refresh or
 * add rows by writing through PricingDatabase and then either rebuilding the list or notifying its
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using Tomers.WPF.Localization;
using IUnion = NormeRa.Pricing.Database.IUnion;

namespace NormeRa.Pricing
{
    /// <summary>
    /// Row provider for a whole union; it raises PropertyChanged for PriceRows and ActiveItem so
    /// bindings pick up a rebuilt list or a new selection.
    /// </summary>
    public class UnionRowProvider : IRowProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed at construction; it disables the editing commands and is handed on to every
        /// RoomRowProvider built in ProvideRows.
        /// </summary>
        private readonly bool _isReadOnly;
        /// <summary>
        /// Set for the duration of Refresh so that a nested Refresh call returns at once instead of
        /// starting a second pass.
        /// </summary>
        private bool _refreshing;
        private ObservableCollection<PriceRowViewModel> _priceRows;
        private PriceRowViewModel _activeItem;
        private ICommand _deleteRowCommand;
        private ICommand _regenerateRowsCommand;
        private ICommand _addRowCommand;
        private ICommand _deleteRowsCommand;
        private ICommand _refreshRowsCommand;
        /// <summary>
        /// May be null; ShowMessage and the delete-all confirmation then skip the dialog.
        /// </summary>
        private IMessage _messageService;

        /// <summary>
        /// Editable provider with no message service.
        /// </summary>
        public UnionRowProvider(IUnion union, IPricingDatabase pricingDatabase)
            : this(union, pricingDatabase, null, false)
        {
        }

        /// <summary>
        /// Both union and database are required and throw ArgumentNullException when null; the
        /// message service is optional.
        /// </summary>
        public UnionRowProvider(IUnion union, IPricingDatabase pricingDatabase, IMessage messageService, bool isReadOnly)
        {
            _isReadOnly = isReadOnly;

            if (union == null)
            {
                throw new ArgumentNullException("union", "union is null.");
            }

            if (pricingDatabase == null)
            {
                throw new ArgumentNullException("pricingDatabase", "pricingDatabase is null.");
            }

            Union = union;
            PricingDatabase = pricingDatabase;
            _messageService = messageService;
            ProcessRefresh = true;
            // Created once here; ValidatePricing clears and refills this same instance, so bound
            // views keep the collection.
            Warnings = new ObservableCollection<string>();
        }

		/// <summary>
		/// Rebuilds the whole row list from the database each time it is called; nothing from the
		/// previous PriceRows is reused.
		/// </summary>
		public void ProvideRows()
		{

			var priceRows = new Collection<PriceRowViewModel>();
            double unionTotal;

			foreach (var room in Union.Rooms)
			{
				// Each room starts with a non-editable header row in fixed colours, which later
				// query helpers exclude as an empty row.
				var roomHeaderVM = new PriceRowEmptyViewModel(this)
				{
					Header = room.Name,
					Background = "#88A53E",
					ReadOnlyBackground = "#88A53E",
					SelectedReadOnlyBackground = "#627A25"
				};

				priceRows.Add(roomHeaderVM);

				// The room's rows come from a separate RoomRowProvider sharing this database,
				// message service and read-only flag; the two flags below are set on it before its
				// ProvideRows call.
				var roomRowProvider = new RoomRowProvider(room, this.PricingDatabase, this._messageService, true, this._isReadOnly, false);
				roomRowProvider.CanUserEditFactoryDiscounts = this.CanUserEditFactoryDiscounts;
				roomRowProvider.AdjustSellerPriceToMatchFusionPrice = this.AdjustSellerPriceToMatchFusionPrice;
				roomRowProvider.ProvideRows();

				var roomRows = roomRowProvider.PriceRows;
				foreach (var priceRow in roomRows)
				{
					// The rows move one level deeper because they now sit under the room header,
					// and RowProvider is switched to this provider so their later calls go to the
					// union list and not to the room provider.
					priceRow.Level += 1;
					priceRow.RowProvider = this;
					priceRows.Add(priceRow);
				}

				// The last row is always room subtotal
				var roomSubtotalRow = roomRows.OfType<PriceRowTotalViewModel>().LastOrDefault();
				if (roomSubtotalRow == null)
				{
					// Room subtotals are recoloured and looked up later by GetRoomTotal, so a room
					// whose rows contain no total row stops the build.
					throw new InvalidOperationException("Cannot find room subtotal row!");
				}

				// The room subtotal takes the room provider's group colours so it matches the rows
				// it sums.
				roomSubtotalRow.ReadOnlyBackground = roomRowProvider.GroupBackground;
				roomSubtotalRow.SelectedReadOnlyBackground = roomRowProvider.SelectedGroupBackground;
			}

			// Union-level unit rows are the ones with no room; they are sorted by creation time
			// and then by header, so rows added at the same moment appear alphabetically.
			var unionRows = Union.PriceRows.OfType<IPriceRowUnit>().OrderBy(o => o.CreatedOn).ThenBy(o => o.Header).Where(o => o.Room == null);
			foreach (var item in unionRows)
			{
				priceRows.Add(new PriceRowUnitViewModel(item, null, this));
			}

			// Subtotal
			priceRows.Add(new PriceRowTotalViewModel(null, false, this)
			{
				Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionUnionRowProvider.Subtotal1", "Text", "Subtotal 1"),
				ShowDetailsTotals = true
			});

			// Add empty row
			priceRows.Add(new PriceRowEmptyViewModel(this));

			// Add here additional price rows
			var additionalRows = Union.PriceRows.OfType<IPriceRowAdditional>().OrderBy(o => o.Header);
			foreach (var item in additionalRows)
			{
				// Additional rows are sorted by header only, and sit between the empty row and the
				// final total.
				priceRows.Add(new PriceRowAdditionalViewModel(item, this));
			}

			// This is so called 'final' subtotal!
			priceRows.Add(new PriceRowTotalViewModel(null, true, this)
			{
				Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionUnionRowProvider.FinalTotal", "Text", "Total")
			});

			// Roles have (sometimes) changed. We need to recalculate
			this.PriceRows = new ObservableCollection<PriceRowViewModel>(priceRows);


			// Validate, that sums are OK, according to settings of sellerRole / customerRole
			this.ValidatePricing();

            // GetUnionTotal reads the last total row whose RoomScope is null, so it needs the list
            // assigned just above.
            unionTotal = this.GetUnionTotal();

            // The cached total is written with SaveChangesSilent only when it differs exactly, so
            // a rebuild that changes nothing does no write.
            if (this.Union.CachedTotal != unionTotal)
            {
                this.Union.CachedTotal = unionTotal;
                this.PricingDatabase.SaveChangesSilent();
            }
		}

		/// <summary>
		/// Resets user modifiers in other rows. It's called when some row's calc base depends on another one's
		/// user modifier. To ensure, that base is always not modified by user, we have to reset it's modifier
		/// inherited from dependant rows. This has to be done in generator also
		/// </summary>
		/// <param name="dependencyPriceRow">Dependency price row.</param>
		public void ResetDependentRowUserModifiers(PriceRowViewModel dependencyPriceRow)
		{
			// Before the first build there are no rows to reset, so the call does nothing.
			if (this.PriceRows == null)
			{
				return;
			}

		    // Only percentage-mode additional rows whose resolved scope contains the given row
		    // depend on it; absolute rows are left alone.
		    foreach (var dependant in this.PriceRows.OfType<PriceRowAdditionalViewModel>().Where(o => o.PriceRowAdditional.CalcMode == 
                AdditionalRowCalcMode.Percentage && o.ResolveScope().Contains(dependencyPriceRow)))
		    {
                // The modifier goes back to 1, the same value AddAdditionalRow gives new rows.
                dependant.PriceRowAdditional.UserModifier = 1d;
                // The dependency row's cache is cleared once for each matching dependant, so its
                // next read recalculates.
                dependencyPriceRow.ResetCache();
		    }
		}

		/// <summary>
		/// Walks the Parent chain upward from assumedChild; a row is not its own child, and a
		/// top-level row is a child of nothing. For example, with group G containing subgroup S
		/// containing row R, IsChildOf(G, R) reaches S and then G and returns true.
		/// </summary>
		private bool IsChildOf(PriceRowViewModel parent, PriceRowViewModel assumedChild)
		{
			// Iterate backwards from child to parent
			PriceRowViewModel upParent = assumedChild.Parent;
			while (upParent != null)
			{
				if (upParent == parent)
				{
					return true;
				}

				upParent = upParent.Parent;
			}

			return false;
		}

		/// <summary>
		/// Finds the single total row whose RoomScope has the room's PricingIdentifier;
		/// SingleOrDefault throws if two rows match, and a null Total is returned as 0.
		/// </summary>
		public double GetRoomTotal(IRoom room)
		{
			if (this.PriceRows == null)
			{
				throw new InvalidOperationException("Call ProvideRows first");
			}

			var result = this.PriceRows.OfType<PriceRowTotalViewModel>().SingleOrDefault(o => o.RoomScope != null && o.RoomScope.PricingIdentifier == room.PricingIdentifier);
			if (result == null)
			{
				throw new InvalidOperationException("Cannot find room total row");
			}

			return result.Total.GetValueOrDefault();
		}

		/// <summary>
		/// Same lookup as GetRoomTotal, returning the row's ProfitMoney, with null as 0.
		/// </summary>
		public double GetRoomSellerProfit(IRoom room)
		{
			if (this.PriceRows == null)
			{
				throw new InvalidOperationException("Call ProvideRows first");
			}

			var result = this.PriceRows.OfType<PriceRowTotalViewModel>().SingleOrDefault(o => o.RoomScope != null && o.RoomScope.PricingIdentifier == room.PricingIdentifier);
			if (result == null)
			{
				throw new InvalidOperationException("Cannot find room total row");
			}

			return result.ProfitMoney.GetValueOrDefault();
		}

		/// <summary>
		/// Uses the last total row with no room scope, the one ProvideRows appends last; a null
		/// Total gives 0.
		/// </summary>
		public double GetUnionTotal()
		{
			if (this.PriceRows == null)
			{
				throw new InvalidOperationException("Call ProvideRows first");
			}

			var result = this.PriceRows.OfType<PriceRowTotalViewModel>().LastOrDefault(o => o.RoomScope == null);
			if (result == null)
			{
				throw new InvalidOperationException("Cannot find room total row");
			}

			return result.Total.GetValueOrDefault();
		}

		/// <summary>
		/// Same lookup as GetUnionTotal, returning ProfitMoney instead of Total.
		/// </summary>
		public double GetUnionProfit()
		{
			if (this.PriceRows == null)
			{
				throw new InvalidOperationException("Call ProvideRows first");
			}

			var result = this.PriceRows.OfType<PriceRowTotalViewModel>().LastOrDefault(o => o.RoomScope == null);
			if (result == null)
			{
				throw new InvalidOperationException("Cannot find room total row");
			}

			return result.ProfitMoney.GetValueOrDefault();
		}

		/// <summary>
		/// Sums the Total of every additional row, counting null totals as 0; with no additional
		/// rows the result is 0.
		/// </summary>
		public double GetAdditionalRowsTotal()
		{
			if (this.PriceRows == null)
			{
				throw new InvalidOperationException("Call ProvideRows first");
			}

			return this.GetAdditionalRows().Sum(o => o.Total.GetValueOrDefault());
		}

		/// <summary>
		/// Filters PriceRows directly, so it needs ProvideRows to have run first.
		/// </summary>
		public IEnumerable<PriceRowAdditionalViewModel> GetAdditionalRows()
		{
			return this.PriceRows.OfType<PriceRowAdditionalViewModel>();
		}

        public IPythonDatabaseFactory GetPythonDatabaseFactory()
        {
            return this.PricingDatabase.CreatePythonDatabaseFactory();
        }

		public void ValidatePricing()
		{
			// Cleared first so that warnings from earlier runs don't pile up with the new ones.
			this.Warnings.Clear();

			var warnings = RowProviderValidator.ValidateRows(this.PriceRows);
			foreach (var item in warnings)
			{
				this.Warnings.Add(item);
			}

            // Additionaly, one special check
            this.CheckThatFusionTotalMatches();
		}

        // Checks whether Fusion price calculated from units
        // matches with price calculated from pricing rows
        private void CheckThatFusionTotalMatches()
        {
            foreach (var room in this.Union.Rooms)
            {
                // Only top-level units are summed, each priced by CalculateUnitFusionPrice with
                // the room's full unit list.
                double totalFromUnitsInRoom = room.AllUnits.Where(o => o.Parent == null).Sum(o => RoomRowProvider.CalculateUnitFusionPrice(o, room.AllUnits));
                // Unit rows with no unit were added by hand and have no counterpart among the
                // room's units, so they are left out, as in the room view.
                double totalFromRows =
                    this.GetScopeRows(room, null, false).Where(o => !(o is PriceRowUnitViewModel unitRow && unitRow.UnitPriceRow.Unit == null)).Sum(o => o.FusionTotal.GetValueOrDefault());

                // A tolerance of 0.001 absorbs floating-point drift: 100.0004 against 100.0
                // passes, while 100.002 against 100.0 adds a warning.
                if (Math.Abs(totalFromRows - totalFromUnitsInRoom) > 0.001)
                {
                    string txt = LanguageDictionary.Current.Translate<string>("Loc.Sales.RowProvider.WarningSuspiciousRoomFusionPrice", "Text", "Fusion price calculated from units ({0:0.000}) differs from Fusion price in pricing ({1:0.000}) - consider revising pricing rules in room {2}!");
                    // The arguments follow the placeholders: {0} is the unit-based price, {1} the
                    // price from the rows and {2} the room name.
                    this.Warnings.Add(txt.FormatEx(totalFromUnitsInRoom, totalFromRows, room.Name));
                }
            }
        }

		public ObservableCollection<string> Warnings { get; private set; }

        /// <summary>
        /// Starts from unit and group rows only, because additional, total and empty rows (room
        /// headers included) are removed. Room matching is by reference on Room. The group filter
        /// keeps rows that descend from any group with that header, in any room, and additional
        /// rows are appended last regardless of room or group. ToList returns a snapshot that later
        /// changes to PriceRows don't affect.
        /// </summary>
        public IEnumerable<PriceRowViewModel> GetScopeRows(IRoom room, string groupName, bool includeAdditionalRowsIfAny)
		{
			var rows = this.PriceRows.Where(o => !(o is PriceRowAdditionalViewModel) && !(o is PriceRowTotalViewModel) && !(o is PriceRowEmptyViewModel));
			if (room != null)
			{
				rows = rows.Where(o => o.Room == room);
			}

			if (groupName != null)
			{
				var groupRows = this.PriceRows.OfType<PriceRowGroupViewModel>().Where(o => o.GroupPriceRow.Header == groupName);
				rows = rows.Where(o => groupRows.Any(g => this.IsChildOf(g, o)));
			}

			if (includeAdditionalRowsIfAny)
			{
				rows = rows.Concat(this.PriceRows.OfType<PriceRowAdditionalViewModel>());
			}

            return rows.ToList();
		}

		/// <summary>
		/// Lazy iterator: yields each room's units whose IsRemoved is false, room by room, and
		/// reads the union only while it is enumerated.
		/// </summary>
		public IEnumerable<IUnit> GetAllActiveUnits()
		{
			foreach (var item in this.Union.Rooms)
			{
				foreach (var unitItem in item.AllUnits.Where(o => o.IsRemoved == false))
				{
					yield return unitItem;
				}
			}
		}

		public double GetPythonTotal(AdditionalRowCalcBase priceToGet)
		{
            // Each scope row gives its price for the requested base; rows with no price count as
            // 0.
            return this.GetScopeRows(null, null, false).Sum(o => o.GetPrice(priceToGet).GetValueOrDefault());
		}

#region GetPythonGroupTotal(...)
        public double GetPythonGroupTotal(string groupName, AdditionalRowCalcBase priceToGet)
        {
            return this.GetGroupRowVms(groupName).Sum(o => o.GetPrice(priceToGet).GetValueOrDefault());
        }

        public double GetPythonGroupCargoUnitsTotal(string groupName)
        {
            return this.GetGroupRowVms(groupName).Sum(o => o.CargoUnitTotal.GetValueOrDefault());
        }

        public double GetPythonGroupInstallUnitsTotal(string groupName)
        {
            return this.GetGroupRowVms(groupName).Sum(o => o.InstallUnitTotal.GetValueOrDefault());
        }

        public double GetPythonGroupManufacturingUnitsTotal(string groupName)
        {
            return this.GetGroupRowVms(groupName).Sum(o => o.ManufacturingUnitTotal.GetValueOrDefault());
        }

        /// <summary>
        /// Every group row with the given header calls GetScopeRows for that header, and each such
        /// call already returns the rows under all same-named groups. With two groups named "X",
        /// the same rows would come back twice, so Distinct keeps each row once. The result is lazy
        /// and is evaluated again on every enumeration.
        /// </summary>
        private IEnumerable<PriceRowViewModel> GetGroupRowVms(string groupName)
        {
            var groupRows = this.PriceRows.OfType<PriceRowGroupViewModel>().Where(o => o.Header == groupName).SelectMany(groupRowVm => this.GetScopeRows(null, groupRowVm.GroupPriceRow.Header, false));

            var distinct = groupRows.Distinct();

            return distinct;
        }
#endregion

#region GetPythonXXXXTotal()
        public double GetPythonCargoUnitsTotal()
        {
            // If a line relates to price row unit which has no unit => member ignores.
            return this.GetScopeRows(null, null, false).Sum(o => o.CargoUnitTotal.GetValueOrDefault());
        }

        /// <summary>
        /// Covers the same scope as the other totals: unit and group rows of every room plus
        /// union-level unit rows, but no additional, total or empty rows.
        /// </summary>
        public double GetPythonInstallUnitsTotal()
        {
            return this.GetScopeRows(null, null, false).Sum(o => o.InstallUnitTotal.GetValueOrDefault());
        }

        public double GetPythonManufacturingUnitsTotal()
        {
            // If a line relates to price row unit which has no unit => member ignores.
            return this.GetScopeRows(null, null, false).Sum(o => o.ManufacturingUnitTotal.GetValueOrDefault());
        }
#endregion

		/// <summary>
		/// Customer price is the union's final total; it throws, like GetUnionTotal, before
		/// ProvideRows.
		/// </summary>
		public double GetTotalCustomerPrice()
		{
			return this.GetUnionTotal();
		}

		public double GetTotalProfit()
		{
			return this.GetUnionProfit();
		}

		public string GetCustomerPostalCode()
		{
			// Reads the main room's postal code directly, so the union must have a main room.
			return this.Union.MainRoom.CustomerPostalCode;
		}

		public ProfitCalculationBase ProfitCalculationBase { get; set; }

		#region Implementation of IRowProvider
		/// <summary>
		/// Re-notifies every row and then saves. Setting ProcessRefresh to false suspends this
		/// entirely, and the _refreshing flag turns nested calls into no-ops.
		/// </summary>
		public void Refresh()
		{
			if (_refreshing || this.ProcessRefresh == false)
			{
				return;
			}

			_refreshing = true;

			foreach (var currentRow in PriceRows)
			{
				currentRow.Notify();
			}

			PricingDatabase.SaveChanges();

			_refreshing = false;
		}

		/// <summary>
		/// Without a message service the message is dropped silently.
		/// </summary>
		public void ShowMessage(string message)
		{
		    if (_messageService == null)
		    {
		        return;
		    }

			_messageService.ShowDialog(message);
		}
		#endregion

		public bool AdjustSellerPriceToMatchFusionPrice { get; set; }

		/// <summary>
		/// Checked by Refresh; setting it to false makes Refresh a no-op until it is set back to
		/// true.
		/// </summary>
		public bool ProcessRefresh { get; set; }

		public bool CanUserEditFactoryDiscounts { get; set; }

        public bool IsReadOnly
        {
            get { return this._isReadOnly; }
        }

		public IPricingDatabase PricingDatabase { get; set; }

		public IUnion Union { get; set; }

		public ObservableCollection<PriceRowViewModel> PriceRows
		{
			get { return this._priceRows; }
			set
			{
				this._priceRows = value;
				this.OnPropertyChanged("PriceRows");
			}
		}

		public PriceRowViewModel ActiveItem
		{
			get { return this._activeItem; }
			set
			{
				this._activeItem = value;
				this.OnPropertyChanged("ActiveItem");
			}
		}

		public bool ThrowExceptions { get; set; }

	    /// <summary>
	    /// The command is created on first access and then reused, so CanExecute keeps pointing at
	    /// this provider.
	    /// </summary>
	    public ICommand DeleteRowsCommand
		{
			get
			{
				return this._deleteRowsCommand ?? 
					(this._deleteRowsCommand = new RelayCommand(this.DeleteRowsCommandExecuted, this.DeleteRowsCommandCanExecute));
			}
		}

		private void DeleteRowsCommandExecuted(object param)
		{
		    // Without a message service there is no dialog, and all rows are deleted without
		    // confirmation.
		    bool confirmDelete = true;
		    if (_messageService != null)
		    {
                var buttonContent = new ButtonTranslations()
                {
                    Yes = LanguageDictionary.Current.Translate<string>("Loc.Sales.RowProvider.ConfirmDeleteAllRows.YesDelete", "Text", "Yes, delete rows"),
                    No = LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonCancel", "Content", "Cancel")
                };

                confirmDelete = _messageService.ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.RowProvider.ConfirmDeleteAllRows", "Text", "Are you sure you want to delete all pricing rows?"), MessageType.Information, CommonButtonTypes.YesNoButtons, buttonContent) == MessageWindowResult.Yes;				
		    }
            
			if (confirmDelete)
			{
				this.DeleteRows();
			}
		}

		private bool DeleteRowsCommandCanExecute(object param)
		{
			return this._isReadOnly == false;
		}

		/// <summary>
		/// Iterates a copy of Union.PriceRows, so the loop is unaffected if deletion removes items
		/// from that collection. It then clears the view list, saves and rebuilds, which leaves
		/// only what ProvideRows builds from the rooms plus the totals and empty row.
		/// </summary>
		private void DeleteRows()
		{
			foreach (var item in this.Union.PriceRows.ToList())
			{
				this.PricingDatabase.DeletePriceRow(item);
			}

			this.PriceRows.Clear();
			this.PricingDatabase.SaveChanges();

			this.ProvideRows();
		}

		public ICommand DeleteRowCommand
		{
			get
			{
				return this._deleteRowCommand ??
						(this._deleteRowCommand = new RelayCommand(this.DeleteRowCommandExecuted, this.DeleteRowCommandCanExecute));
			}
		}

		private void DeleteRowCommandExecuted(object param)
		{
			if (this.ActiveItem != null)
			{
				// The selection is captured before the loop because removing rows from PriceRows
				// may change ActiveItem through bindings.
				var selectedVm = this.ActiveItem;

				// Maybe this item is (sub)root. Hence, we have to remove
				// all children in all levels
				foreach (var item in this.PriceRows.Where(o => this.IsChildOf(selectedVm, o)).ToList())
				{
					this.DeleteFromDatabase(item.Data);
					this.PriceRows.Remove(item);
				}

				this.DeleteFromDatabase(selectedVm.Data);
				this.PriceRows.Remove(selectedVm);

				// Saves the deletions and then re-notifies the remaining rows so that totals
				// recalculate.
				this.PricingDatabase.SaveChanges();
				this.Refresh();

			}
		}

		/// <summary>
		/// Deletes the row and all of it's descendants from database
		/// </summary>
		/// <param name="data">Data associated with rows.</param>
		private void DeleteFromDatabase(object data)
		{
			if (data == null)
			{
				return;
			}

			var priceRowBase = data as IPriceRowBase;
			if (priceRowBase != null)
			{
				this.PricingDatabase.DeletePriceRow(priceRowBase);
				return;
			}

			var enumerable = data as System.Collections.IEnumerable;
			if (enumerable == null)
			{
				return;
			}

			foreach (var subItem in enumerable.Cast<object>().ToList())
			{
				this.DeleteFromDatabase(subItem);
			}
		}

		/// <summary>
		/// Only additional rows and unit rows that have no unit can be deleted, and only when the
		/// provider is not read-only.
		/// </summary>
		private bool DeleteRowCommandCanExecute(object param)
		{
			if (this._isReadOnly)
				return false;

			if (this.ActiveItem == null)
			{
				return false;
			}

			if (this.ActiveItem is PriceRowAdditionalViewModel)
			{
				return true;
			}

			var unitRow = this.ActiveItem as PriceRowUnitViewModel;

			// We cannot allow to delete a row connected with unit
			if (unitRow != null && unitRow.UnitPriceRow.Unit == null)
			{
				return true;
			}

			return false;
		}

		public ICommand RefreshRowsCommand
		{
			get
			{
				return this._refreshRowsCommand ??
						(this._refreshRowsCommand = new RelayCommand(this.RefreshRowsCommandExecuted, this.RefreshRowsCommandCanExecute));
			}
		}

		private void RefreshRowsCommandExecuted(object param)
		{
			this.ProvideRows();
		}

		/// <summary>
		/// Always enabled, even in read-only mode, because it only rebuilds the view.
		/// </summary>
		private bool RefreshRowsCommandCanExecute(object param)
		{
			return true;
		}

		public ICommand RegenerateRowsCommand
		{
			get
			{
				return this._regenerateRowsCommand ??
						(this._regenerateRowsCommand = new RelayCommand(this.RegenerateRowsCommandExecuted, this.RegenerateRowsCommandCanExecute));
			}
		}

		private void RegenerateRowsCommandExecuted(object param)
		{
			// Modifier info is captured from the existing rows before DeleteRows removes them, so
			// the generator can apply it to the new rows; rows for which Get returns null are
			// skipped.
			var list = this.Union.PriceRows.Select(o => PriceModifierInfo.Get(o)).Where(o => o != null).ToList();

			// DeleteRows already saves and rebuilds once, and the list is then rebuilt again after
			// generation.
			this.DeleteRows();

			var gen = new UnionRowGenerator(this.Union, this.PricingDatabase, list, this.AdjustSellerPriceToMatchFusionPrice);
			gen.Generate();
			this.PricingDatabase.SaveChanges();

			this.ProvideRows();
		}

		private bool RegenerateRowsCommandCanExecute(object param)
		{
			return this._isReadOnly == false;
		}

		public ICommand AddRowCommand
		{
			get
			{
				return this._addRowCommand ?? 
					(this._addRowCommand = new RelayCommand(this.AddRowCommandExecuted, this.AddRowCommandCanExecute));
			}
		}

		/// <summary>
		/// Adds a unit row under the nearest group above the selection, or at union level when
		/// there is none; it needs a selection, and it reports that need through the service
		/// locator's IMessage.
		/// </summary>
		public void AddRow(string name, double price)
		{
			if (this.ActiveItem == null)
			{
				var messageService = Services.Get<IMessage>();
				var message = LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.RowProvider.SelectLocationWhereToAddAdditionalRow",
						"Text",
						"Please select the location in pricing where you want to add the row");

				messageService.ShowDialog(message);
				return;
			}

			var newRowDb = this.PricingDatabase.CreatePriceRowUnit();
			newRowDb.Union = this.Union;
			newRowDb.Header = name;
			// The new row starts as one piece at the given price, with a seller multiplier of 1
			// and the union's VAT.
			newRowDb.Amount = 1d;
			newRowDb.SellerMultiplier = 1d;
			newRowDb.Vat = this.Union.Vat;
			newRowDb.OnePiecePrice = price;

			var parentRow = this.ActiveItem;
			// Climbs from the selection to the nearest group ancestor; parentRow ends up as that
			// group or as null.
			while (parentRow is PriceRowGroupViewModel == false && parentRow != null)
			{
				parentRow = parentRow.Parent;
			}

			var groupParent = parentRow as PriceRowGroupViewModel;
			if (groupParent != null)
			{
				newRowDb.Parent = groupParent.GroupPriceRow;
				newRowDb.Room = groupParent.Room;
			}

			int rowIndex;

			if (groupParent == null)
			{
				// At union level the row goes just above the first total row that has no room
				// scope.
				var roomSubtotalRow = this.PriceRows.OfType<PriceRowTotalViewModel>().FirstOrDefault(o => o.RoomScope == null);
				if (roomSubtotalRow == null)
				{
					throw new InvalidOperationException("OMG! No subtotal row!");
				}
				
				rowIndex = PriceRows.IndexOf(roomSubtotalRow);
			}
			else
			{
				// Find last child
                var lastChildInGroup = this.PriceRows.LastOrDefault(o => this.IsChildOf(groupParent, o));
				if (lastChildInGroup != null)
				{
					// Inside a group the row goes after its last descendant; for example, a group
					// at index 5 with descendants at 6 to 8 gives index 9.
					rowIndex = this.PriceRows.IndexOf(lastChildInGroup) + 1;
				}
				else
				{
					// There are no children yet. Simple, just insert it under group row.
					rowIndex = PriceRows.IndexOf(groupParent) + 1;
				}
			}

			// parentRow is either the found group or null, so the new row gets a parent only
			// inside a group.
			var newRowVm = new PriceRowUnitViewModel(newRowDb, parentRow, this);
			
			// Indentation
			if (groupParent != null)
			{
				// One level below its group; at union level the default level is kept.
				newRowVm.Level = groupParent.Level + 1;
			}

			// We are selecting an 'empty' row. Insert our new row just above it
			PriceRows.Insert(rowIndex, newRowVm);
			this.PricingDatabase.SaveChanges();
		}


		/// <summary>
		/// Creates an absolute-mode additional row with a fixed price and a modifier of 1, and
		/// places it just above the last total row, after any existing additional rows.
		/// </summary>
		public void AddAdditionalRow(string name, double price)
		{
			// Adds at the end, above subtotal row
			var additionalRowDb = PricingDatabase.CreatePriceRowAdditional();
			additionalRowDb.Union = this.Union;
			additionalRowDb.Header = name;
			additionalRowDb.CalcMode = AdditionalRowCalcMode.Absolute;
			additionalRowDb.CalcBase = AdditionalRowCalcBase.FusionPrice;
			additionalRowDb.AdditionalRow = null;
			additionalRowDb.FixedPrice = price;
			additionalRowDb.Vat = Union.Vat;
        	additionalRowDb.UserModifier = 1d;

			var subtotalVm = PriceRows.OfType<PriceRowTotalViewModel>().LastOrDefault();
			var subtotalRowIndex = PriceRows.IndexOf(subtotalVm);

			var rowVm = new PriceRowAdditionalViewModel(additionalRowDb, this);
			this.PriceRows.Insert(subtotalRowIndex, rowVm);

			// Refresh notifies every row and saves; the explicit save afterwards still persists
			// the row if Refresh returned early.
			this.Refresh();

			this.PricingDatabase.SaveChanges();
		}

		/// <summary>
		/// Returns null when there is no union instead of throwing.
		/// </summary>
		public IRoom MainRoom
		{
			get
			{
				if (this.Union == null)
				{
					return null;
				}

				return this.Union.MainRoom;
			}
		}

		private void AddRowCommandExecuted(object param)
		{
			// The toolbar command adds a row with an empty name and a price of 0, to be filled in
			// by the user.
			this.AddRow(string.Empty, 0);
		}

		private bool AddRowCommandCanExecute(object param)
		{
			return this._isReadOnly == false;
		}
#region INotifyPropertyChanged member

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local first, so a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
#endregion
	}
}
