/*
 * Builds the price rows for one room from its groups, units and additional rows, creating each row
 * through the pricing database. Generate walks the top-level groups depth-first, emitting a group
 * header, then its unit rows, then its child groups. It then adds an ungrouped header with its
 * units and, when GenerateAdditionalRows is set, the room's additional rows. When modifiers are
 * supplied, it reapplies them to the fresh rows and appends user-added rows. The static helpers
 * read modifiers from a room's existing rows and delete those rows, and the create helpers are
 * shared with UnionRowGenerator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing.Database;
using Tomers.WPF.Localization;

namespace NormeRa.Pricing
{
	public class RoomRowGenerator
	{
		private readonly IPricingDatabase _pricingDatabase;
		private readonly IEnumerable<PriceModifierInfo> _priceModifiers;
		/// <summary>
		/// When set, unit rows get a seller multiplier derived from their factory discounts instead
		/// of the unit's own, and the flag is passed on to every modifier Apply call.
		/// </summary>
		private readonly bool _adjustSellerTotalToMatchFusionPrice;

		public RoomRowGenerator(IRoom room, IPricingDatabase pricingDatabase, IEnumerable<PriceModifierInfo> priceModifiers, bool generateAdditionalRows
			, bool adjustSellerTotalToMatchFusionPrice)
		{
			Room = room;
			_pricingDatabase = pricingDatabase;
			_priceModifiers = priceModifiers;
			_adjustSellerTotalToMatchFusionPrice = adjustSellerTotalToMatchFusionPrice;
			GenerateAdditionalRows = generateAdditionalRows;
		}

		public bool GenerateAdditionalRows { get; set; }
		public IRoom Room { get; private set; }

		private IEnumerable<IUnit> GetAllActiveUnits(IRoom room)
		{
			return room.AllUnits.Where(o => !o.IsRemoved);
		}

		public Collection<IPriceRowBase> Generate()
		{
			var result = new Collection<IPriceRowBase>();

			// Only root groups start the walk; GenerateGroupRows recurses into children, so a
			// nested group's rows come after its parent's unit rows.
			foreach (var group in Room.AllGroups.Where(o => o.Parent == null))
			{
				var rows = GenerateGroupRows(group, null);
				foreach (var row in rows)
					result.Add(row);
			}

			// The emptiness check counts active ungrouped units before GenerateUnitRows drops
			// zero-priced ones, so the header is added whenever any such unit exists.
			var allUnitsWithoutGroup = GetAllActiveUnits(Room).Where(o => o.Group == null).ToList();
			if (allUnitsWithoutGroup.Any())
			{
				var groupWithoutGroupName = LanguageDictionary.Current.Translate<string>("Loc.Sales.Pricing.GroupNameForUnitsWithoutGroup", "Text", "Ungrouped");
				var groupWithoutGroup = CreatePriceRowGroupWithoutGroup(groupWithoutGroupName);
				result.Add(groupWithoutGroup);
				foreach (var unitRow in GenerateUnitRows(allUnitsWithoutGroup, groupWithoutGroup))
					result.Add(unitRow);
			}

			if (GenerateAdditionalRows)
			{
				foreach (var additionalRow in Room.AllAdditionalRows)
				{
					result.Add(CreatePriceRowAdditional(additionalRow, _pricingDatabase, Room, null));
				}
			}

			// Modifiers are applied to the generated rows before user-added rows are appended, so
			// the user-added rows are touched only by their own Apply call.
			if (_priceModifiers != null)
			{
				ApplyPriceModifiers(result);

				// One timestamp advanced by a second per row gives user-added rows distinct,
				// ascending CreatedOn values in modifier order: t, t+1s, t+2s for three rows.
				DateTime createdOn = DateTime.Now;

				foreach (var priceModifier in _priceModifiers.Where(o => o.UserAddedRowFusionPrice != null && o.RoomIdentifier == Room.PricingIdentifier))
				{
					var userAddedPriceRow = CreatePriceRowUserAdded(result, priceModifier, _pricingDatabase, Room, null, _adjustSellerTotalToMatchFusionPrice);
					userAddedPriceRow.CreatedOn = createdOn;
					result.Add(userAddedPriceRow);
					createdOn = createdOn.AddSeconds(1);
				}
			}

			return result;
		}


		public static void DeleteAllRows(IRoom room, IPricingDatabase database)
		{
			// The rows are copied to a list first so the loop does not enumerate PriceRows while
			// rows are deleted from it; changes are saved once at the end.
			foreach (var row in room.PriceRows.ToList())
			{
				database.DeletePriceRow(row);
			}
			database.SaveChanges();
		}

		public static List<PriceModifierInfo> GetPriceModifiers(IRoom roomWithPriceModifiers)
		{
			var result = new List<PriceModifierInfo>();

			if (roomWithPriceModifiers.PriceRows == null)
			{
				return result;
			}

			// Rows for which PriceModifierInfo.Get returns null carry no modifier and are skipped;
			// a null PriceRows yields an empty list.
			result.AddRange(roomWithPriceModifiers.PriceRows
				.Select(row => PriceModifierInfo.Get(row)).Where(pm => pm != null)
				.ToList());

			return result;
		}

		private void ApplyPriceModifiers(IEnumerable<IPriceRowBase> newRows)
		{
			// Rows with no parent group, or whose parent is the ungrouped header, share the ""
			// key, so modifiers with an empty group identifier line up with them; those rows take
			// only an exact match.
			var newRows_GroupedByGroupIdentifier = newRows.GroupBy(x => (x.Parent as IPriceRowGroup)?.Group != null ? (x.Parent as IPriceRowGroup).Group.PricingIdentifier : "")
				.ToDictionary(x => x.Key, x => x.ToList());

			// Only modifiers for this room take part, bucketed by the group identifier that the
			// row key above is compared with.
			var priceModifiers_ForThisRoom_GroupedByPricingIdentifier =
				_priceModifiers.Where(o => o.RoomIdentifier == Room.PricingIdentifier)
				.GroupBy(x => x.GroupPricingIdentifier)
				.ToDictionary(x => x.Key, x => x.ToList());

			foreach (var groupIdentifier in priceModifiers_ForThisRoom_GroupedByPricingIdentifier.Keys)
			{
				// The first modifier of a real group acts as a fallback for unit rows in that group
				// that have no modifier of their own.
				PriceModifierInfo groupModifier = priceModifiers_ForThisRoom_GroupedByPricingIdentifier[groupIdentifier].First();

				// Each exact match below removes the head of its bucket, so two rows with the same
				// full identifier take the first and then the second modifier of that bucket in
				// turn.
				var priceModifiers_GroupedByFullPricingIdentifier = priceModifiers_ForThisRoom_GroupedByPricingIdentifier[groupIdentifier]
					.GroupBy(x => x.FullPriceModifierIdentifier)
					.ToDictionary(x => x.Key, x => x.ToList());

				if (newRows_GroupedByGroupIdentifier.ContainsKey(groupIdentifier))
				{
					foreach (var newRow in newRows_GroupedByGroupIdentifier[groupIdentifier])
					{
						var newRowFullIdentifier = PriceModifierInfo.GetFullIdentifier(newRow);
						if (priceModifiers_GroupedByFullPricingIdentifier.ContainsKey(newRowFullIdentifier))
						{
							var priceModifier = priceModifiers_GroupedByFullPricingIdentifier[newRowFullIdentifier].First();
							// Exact matches pass false to Apply, while the group fallback and
							// user-added rows pass true.
							priceModifier.Apply(newRow, false, _adjustSellerTotalToMatchFusionPrice);
							priceModifiers_GroupedByFullPricingIdentifier[newRowFullIdentifier].RemoveAt(0);
						}
						else
						{
							// Group header rows, and rows under the "" key, only take an exact match
							// and never the fallback.
							if (newRow is IPriceRowUnit && groupIdentifier != "")
							{
								groupModifier.Apply(newRow, true, _adjustSellerTotalToMatchFusionPrice);
							}
						}
					}

				}
			}

		}

		private IEnumerable<IPriceRowUnit> GenerateUnitRows(IEnumerable<IUnit> units, IPriceRowBase parentRow)
		{
			foreach (var unit in units)
			{
				// A unit whose one-piece price or amount lies within 1e-06 of zero yields no row.
				if (!(Math.Abs(unit.OnePiecePrice) < 1e-06) && !(Math.Abs(unit.Amount) < 1e-06))
				{
					var unitRow = CreatePriceRowUnit(unit);
					unitRow.Parent = parentRow;
					yield return unitRow;
				}
			}
		}


		/// <summary>
		/// The returned list is a pre-order of this subtree: the group header, its direct unit
		/// rows, then each child's rows.
		/// </summary>
		private IEnumerable<IPriceRowBase> GenerateGroupRows(IGroup group, IPriceRowBase parent)
		{
			var result = new List<IPriceRowBase>();
			var groupRow = CreatePriceRowGroup(group);
			groupRow.Parent = parent;
			result.Add(groupRow);


			var units = GetAllActiveUnits(Room).Where(o => o.Group == group);
			result.AddRange(GenerateUnitRows(units, groupRow));

			foreach (var child in @group.Children)
			{
				var childGroupRows = GenerateGroupRows(child, groupRow);
				result.AddRange(childGroupRows);
			}

			// A count of one means the header has no unit rows and every child subtree came back
			// empty, so its row is deleted from the database; a group whose only child is empty is
			// pruned the same way.
			if (result.Count == 1)
			{
				_pricingDatabase.DeletePriceRow(result[0]);
				result.Clear();
			}

			return result;
		}

		internal IPriceRowGroup CreatePriceRowGroup(IGroup group)
		{
			var newRow = _pricingDatabase.CreatePriceRowGroup();
			newRow.Header = group.Name;
			newRow.Room = Room;
			newRow.Group = group;
			return newRow;
		}

		internal IPriceRowGroup CreatePriceRowGroupWithoutGroup(string header)
		{
			var newRow = _pricingDatabase.CreatePriceRowGroup();
			newRow.Header = header;
			newRow.Room = Room;
			newRow.Group = null;
			return newRow;
		}

		internal IPriceRowUnit CreatePriceRowUnit(IUnit unit)
		{
			var newRow = _pricingDatabase.CreatePriceRowUnit();
			newRow.Unit = unit;
			newRow.Header = unit.Name;
			newRow.Room = Room;
			newRow.OnePiecePrice = unit.OnePiecePrice;
			newRow.Amount = unit.Amount;
			newRow.CargoUnits = unit.CargoUnits;
			newRow.InstallUnits = unit.InstallUnits;
			newRow.ManufacturingUnits = unit.ManufacturingUnits;
			newRow.CustomerDiscount = unit.CustomerDiscount;
			newRow.FactoryDiscount1 = unit.FactoryDiscount1;
			newRow.FactoryDiscount2 = unit.FactoryDiscount2;
			newRow.FactoryDiscount3 = unit.FactoryDiscount3;
			newRow.BuyingTerm1 = unit.BuyingTerm1;
			newRow.BuyingTerm2 = unit.BuyingTerm2;
			newRow.FactoryDiscount3 = unit.FactoryDiscount3;

			if (_adjustSellerTotalToMatchFusionPrice)
			{
				// Multiplies the remaining fractions after each discount; with 20, 10 and 0 the
				// product is 0.8 × 0.9 × 1 = 0.72 and the multiplier 1/0.72 ≈ 1.389.
				var discountCalculation = (1 - unit.FactoryDiscount1 / 100.0) * (1 - unit.FactoryDiscount2 / 100.0)
					* (1 - unit.FactoryDiscount3 / 100.0);
				// Falls back to 1.0 whenever GetActualNumberOrNull returns null for the
				// reciprocal.
				newRow.SellerMultiplier = (1.0 / discountCalculation).GetActualNumberOrNull() ?? 1.0;
			}
			else
			{
				newRow.SellerMultiplier = unit.SellerMultiplier;
			}

			newRow.RequiresSeparateRow = unit.RequiresSeparateRow;
			newRow.Vat = unit.Vat;

			return newRow;
		}

		internal static IPriceRowBase CreatePriceRowUserAdded(Collection<IPriceRowBase> allGeneratedRows
			, PriceModifierInfo userAddedModifier, IPricingDatabase pricingDatabase, IRoom room, IUnion union
			, bool adjustSellerTotalToMatchFusionPrice)
		{
			// Additional-row-level entries become absolute rows on the fusion price, with the
			// modifier's fusion price as the fixed price, or 0 if it has none.
			if (userAddedModifier.UserAddedRowType == UserAddedRowType.AdditionalRowLevel)
			{
				var additionalRow = pricingDatabase.CreatePriceRowAdditional();
				additionalRow.Header = userAddedModifier.UserAddedRowHeader;
				additionalRow.FixedPrice = userAddedModifier.UserAddedRowFusionPrice ?? 0;
				additionalRow.Room = room;
				additionalRow.Union = union;
				additionalRow.AdditionalRow = null;
				additionalRow.CalcBase = AdditionalRowCalcBase.FusionPrice;
				additionalRow.CalcMode = AdditionalRowCalcMode.Absolute;
				// VAT comes from the room when one is given, otherwise from the union.
				additionalRow.Vat = room != null ? room.Vat : union.Vat;
				userAddedModifier.Apply(additionalRow, true, adjustSellerTotalToMatchFusionPrice);

				return additionalRow;
			}

			if (userAddedModifier.UserAddedRowType == UserAddedRowType.TransactionLevel)
			{
				var unitRow = pricingDatabase.CreatePriceRowUnit();
				unitRow.Amount = 1;
				unitRow.Room = room;
				unitRow.Union = union;
				// The parent is the generated row whose full identifier equals the modifier's
				// parent identifier; it is null when none matches, and SingleOrDefault throws when
				// several do.
				unitRow.Parent = allGeneratedRows.SingleOrDefault(o => PriceModifierInfo.GetFullIdentifier(o) == userAddedModifier.UserAddedRowParentIdentifier);
				unitRow.Header = userAddedModifier.UserAddedRowHeader;
				unitRow.Vat = room != null ? room.Vat : union.Vat;
				userAddedModifier.Apply(unitRow, true, adjustSellerTotalToMatchFusionPrice);

				return unitRow;
			}

			// Any row type other than the two handled above is rejected.
			throw new InvalidOperationException("Unknown UserAddedRowType");
		}

		internal static IPriceRowAdditional CreatePriceRowAdditional(IAdditionalRow additionalRow, IPricingDatabase pricingDatabase, IRoom room, IUnion union)
		{
			var newRow = pricingDatabase.CreatePriceRowAdditional();
			newRow.Room = room;
			newRow.Union = union;
			newRow.GroupScope = additionalRow.GroupScope;
			newRow.Header = additionalRow.Name;
			newRow.CalcMode = additionalRow.CalcMode;
			newRow.CalcBase = additionalRow.CalcBase;
			newRow.FixedPrice = additionalRow.FixedPrice;
			newRow.Percentage = additionalRow.Percentage;
			newRow.PythonScript = additionalRow.PythonScript;

			double roomVat = 0;

			if(room != null)
			{
				roomVat = room.Vat;
			}
			else if (union != null)
			{
				roomVat = union.Vat;
			}

			// The additional row's own VAT wins; otherwise the room's, then the union's, and 0
			// when neither is given.
			newRow.Vat = additionalRow.Vat ?? roomVat;
			newRow.UserModifier = 1.0;
			newRow.AdditionalRow = additionalRow;
			return newRow;
		}
	}
}
