/*
 * Builds price rows for a union by running RoomRowGenerator over each of its rooms, then adding
 * the union's own additional rows and user-added rows. Room generation skips room additional rows,
 * and every row is stamped with the union. Only modifiers whose RoomIdentifier is null are matched
 * to union-level rows.
 */
using ZALRIRO.Common.Utils;
using NormeRa.Pricing.Database;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NormeRa.Pricing
{
	public class UnionRowGenerator
	{
		private IPricingDatabase _pricingDatabase;
		private IEnumerable<PriceModifierInfo> _priceModifiers;
		private readonly bool _adjustSellerTotalToMatchFusionPrice;

		public UnionRowGenerator(IUnion union, IPricingDatabase pricingDatabase, IEnumerable<PriceModifierInfo> priceModifiers,
			bool adjustSellerTotalToMatchFusionPrice)
		{
			// Union and database are required, while priceModifiers may be null, which the
			// null-conditional calls below allow for.
			if (union == null)
				throw new System.ArgumentNullException("union", "union is null.");

			if (pricingDatabase == null)
				throw new System.ArgumentNullException("pricingDatabase", "pricingDatabase is null.");

			Union = union;
			_pricingDatabase = pricingDatabase;
			_priceModifiers = priceModifiers;
			_adjustSellerTotalToMatchFusionPrice = adjustSellerTotalToMatchFusionPrice;
		}

		public IUnion Union { get; private set; }

		public Collection<IPriceRowBase> Generate()
		{
			var allRows = new Collection<IPriceRowBase>();

			foreach (var room in Union.Rooms)
			{
				// Passing false leaves room-level additional rows out; the union's own additional
				// rows are added below instead.
				var generator = new RoomRowGenerator(room, _pricingDatabase, _priceModifiers, false, _adjustSellerTotalToMatchFusionPrice);
				var rows = generator.Generate();
				foreach (var row in rows)
					row.Union = Union;

				foreach (var row in rows)
					allRows.Add(row);
			}

			foreach (var additonalRow in Union.AllAdditionalRows)
			{
				var additionalPriceRow = RoomRowGenerator.CreatePriceRowAdditional(additonalRow, _pricingDatabase, null, Union);
				// The first union-level modifier with the same full identifier is applied exactly,
				// and it is not consumed, so it is matched again for any later row with the same
				// identifier.
				var priceModifier = _priceModifiers?.FirstOrDefault(o => o.RoomIdentifier == null && o.FullPriceModifierIdentifier == PriceModifierInfo.GetFullIdentifier(additionalPriceRow));
				priceModifier?.Apply(additionalPriceRow, false, _adjustSellerTotalToMatchFusionPrice);
				allRows.Add(additionalPriceRow);
			}

			// Room rows already carry the union; this pass also stamps the union's additional
			// rows.
			foreach (var row in allRows)
				row.Union = Union;

			if (_priceModifiers != null)
			{
				// Modifiers without a room identifier belong to the union; only those with a
				// user-added header become rows. Unlike room rows, no CreatedOn is set.
				foreach (var priceModifier in _priceModifiers.Where(o => o.RoomIdentifier == null && o.UserAddedRowHeader != null))
				{
					var userAddedPriceRow = RoomRowGenerator.CreatePriceRowUserAdded(allRows, priceModifier, _pricingDatabase, null, Union, _adjustSellerTotalToMatchFusionPrice);
					allRows.Add(userAddedPriceRow);
				}
			}

			return allRows;
		}
	}
}
