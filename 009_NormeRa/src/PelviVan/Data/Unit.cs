/*
 * Exposes a sales unit to the pricing engine through IUnit and derives the values that a unit does
 * not set for itself. Explicit per-unit values win: NeedsSeparatePricingRow, PricingGroup and
 * Printed. When they are not set, the code falls back to rules taken from the unit's structure
 * number and Fusion catalogue. Both of those lookups are computed once per instance and then
 * cached. Quantities and prices are gathered recursively over the Parent/Children tree.
 * ArchiveClone copies a whole unit tree into another context with the derived values frozen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.Pricing.Database;
using System.Globalization;
using System.Diagnostics;
using System.Data.Entity;
using System.Runtime.Caching;
using NormeRa.UserManagement;

namespace NormeRa.PelviVan.Data
{
	[DebuggerDisplay("Unit: OrderCode = {OrderCode}; Name = {Name}")]
	public partial class Unit : NormeRa.Pricing.Database.IUnit
	{
        /// <summary>
        /// Backing field for OrderCode. Its empty start value means a new unit reports an empty
        /// code, not null, before one is assigned.
        /// </summary>
        private string _OrderCode = "";

        /// <summary>
        /// Index and Description are mapped as non-nullable strings, so a new unit starts with
        /// empty values for both.
        /// </summary>
        public Unit()
        {
            Index = string.Empty;
            Description = string.Empty;
        }

        /// <summary>
        /// Pre-seeds both caches as already loaded, so the calculated getters return these values
        /// without querying the snapshot or a context. A null passed here is returned as null and
        /// is not looked up again.
        /// </summary>
        internal Unit(StructureNumber cachedStructureNumber, FusionCatalogue cachedFusionCatalogue) : this()
        {
            _cachedCalculatedStructureNumber = new CachedCalculatedStuff<StructureNumber>() { AlreadyLoaded = true, Data = cachedStructureNumber };
            _cachedCalculatedFusionCatalogue = new CachedCalculatedStuff<FusionCatalogue>() { AlreadyLoaded = true, Data = cachedFusionCatalogue };
        }

        /// <summary>
        /// A struct held in fields, so the getters update it in place through the field.
        /// AlreadyLoaded separates "not yet computed" from "computed and found null".
        /// </summary>
        [Serializable]
        private struct CachedCalculatedStuff<T> where T : class
		{
			public bool AlreadyLoaded;
			public T Data;
		}

		private CachedCalculatedStuff<StructureNumber> _cachedCalculatedStructureNumber;
		private CachedCalculatedStuff<FusionCatalogue> _cachedCalculatedFusionCatalogue;

        public enum LinkTypes : short
        {
            Default = 0,
            ManuallyAdded = 1,
            /// <summary>
            /// The value the Fusion order export writes for a unit linked to its parent with a status
            /// other than normal (an extruded part).
            /// </summary>
            Extrude = 1
        }

		/// <summary>
		/// Resolves this unit's StructureNumber against the transaction's settings snapshot, and
		/// uses the context's default when no entry matches. SingleOrDefault throws if two snapshot
		/// entries share the number.
		/// </summary>
		public StructureNumber GetCalculatedStructureNumber()
		{
			if (!_cachedCalculatedStructureNumber.AlreadyLoaded)
			{
                if (Transaction.TransactionSettingsSnapshot == null)
                {
                    // Returned without caching, so a later call retries once a snapshot is
                    // present.
                    return null;
                }
				StructureNumber structureNumber = Transaction.TransactionSettingsSnapshot.StructureNumbers.SingleOrDefault(o => o.Number == StructureNumber);
				if (structureNumber == null)
				{
					//Fallback
                    ISalesDataContext context;
                    try
                    {
                        context = this.GetContext();
                    }
                    catch
                    {
                        // A unit whose context cannot be obtained gets null, which is also left
                        // uncached so the lookup is retried on the next call.
                        return null;
                    }
					structureNumber = context.GetDefaultStructureNumber(Transaction.TransactionSettingsSnapshot);
				}
				_cachedCalculatedStructureNumber.Data = structureNumber;
				_cachedCalculatedStructureNumber.AlreadyLoaded = true;
			}
			return _cachedCalculatedStructureNumber.Data;
		}

		public FusionCatalogue GetCalculatedFusionCatalogue()
		{
            // A detached unit gets null without touching either cache, so attaching it later still
            // allows a real lookup.
            if (this.EntityState == System.Data.Entity.EntityState.Detached)
            {
                return null;
            }
            ISalesDataContext context = this.GetContext();
			return GetCalculatedFusionCatalogue(context);
		}
		
		/// <summary>
		/// The full catalogue list is shared process-wide through MemoryCache.Default under one key
		/// for 15 seconds. Only the first unit that misses queries the context. The per-instance
		/// result is cached in the list overload, so after the first call the process cache expiry
		/// no longer affects this unit.
		/// </summary>
		public FusionCatalogue GetCalculatedFusionCatalogue(ISalesDataContext context)
		{
			if (!_cachedCalculatedFusionCatalogue.AlreadyLoaded)
			{
				ObjectCache cache = MemoryCache.Default;
				List<FusionCatalogue> allFusionCatalogue = cache["FusionCatalogues"] as List<FusionCatalogue>;
				if (allFusionCatalogue == null)
				{
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(15);
					allFusionCatalogue = context.GetQuery<FusionCatalogue>().ToList();
					cache.Set("FusionCatalogues", allFusionCatalogue, policy);
				}
                
                return GetCalculatedFusionCatalogue(allFusionCatalogue);
			}
			return _cachedCalculatedFusionCatalogue.Data;
		}

        /// <summary>
        /// Walks Parent links to the top of the tree. A unit with no parent is its own root.
        /// </summary>
        public Unit GetRootUnit()
        {
            Unit root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            return root;
        }

        /// <summary>
        /// True when either the catalogue Id or its Version differs from the root unit's catalogue.
        /// </summary>
        public bool IsCatalogueDifferentFromRoot()
        {
            var root = GetRootUnit();
            return root.Catalogue.Id != this.Catalogue.Id || root.Catalogue.Version != this.Catalogue.Version;
        }

        /// <summary>
        /// Unlike CalculatedPricingType, this ignores the NeedsSeparatePricingRow override and
        /// always uses the structure-number rule. It falls back to PriceByProduct when no structure
        /// number is found.
        /// </summary>
        private PricingType GetCalculatedPricingType()
        {
            var structureNumber = GetCalculatedStructureNumber();
            var fusionCatalogue = GetCalculatedFusionCatalogue();
            return structureNumber?.CalculatedPricingMode(fusionCatalogue).CalculatedValue ?? PricingType.PriceByProduct;
        }

		/// <summary>
		/// Matches the catalogue whose FusionId equals this unit's Catalogue.Id. SingleOrDefault
		/// throws on duplicates, and a miss is cached as null.
		/// </summary>
		public FusionCatalogue GetCalculatedFusionCatalogue(IEnumerable<FusionCatalogue> allFusionCatalogues)
		{
			if (!_cachedCalculatedFusionCatalogue.AlreadyLoaded)
			{
				FusionCatalogue fusionCatalogue = allFusionCatalogues.SingleOrDefault(o => o.FusionId == this.Catalogue.Id);
				
				_cachedCalculatedFusionCatalogue.Data = fusionCatalogue;
				_cachedCalculatedFusionCatalogue.AlreadyLoaded = true;
			}
			return _cachedCalculatedFusionCatalogue.Data;
		}

        /// <summary>
        /// If this unit has no customer price, the whole subtree yields null. Enumerable.Sum over
        /// nullable doubles skips nulls, so an unpriced child adds nothing. For example, an own
        /// price of 10 with children at 5 and null gives 15.
        /// </summary>
        public double? GetCustomerUnitPriceWithSubunitsTotal()
        {
            double? price = GetCustomerUnitPriceWithoutSubunits();
            if (!price.HasValue)
            {
                return null;
            }

            double? priceSum = Children.Sum(o => o.GetCustomerUnitPriceWithSubunitsTotal());
            return price + priceSum;
        }

        /// <summary>
        /// Only the first standard price row is read. A unit with no rows has no customer price.
        /// </summary>
        public double? GetCustomerUnitPriceWithoutSubunits()
        {
            if (PriceRowStandard.Any())
            {
                return PriceRowStandard.First().CustomerPrice;
            }
            return null;
        }

        /// <summary>
        /// Sums RetailEur for this unit and every descendant without multiplying by Qty, which is
        /// why the result is per piece.
        /// </summary>
        public double GetFusionUnitPriceWithSibunitsPerPiece()
        {
            double price = this.Price.RetailEur;
            if (Children != null)
            {
                price += Children.Sum(o => o.GetFusionUnitPriceWithSibunitsPerPiece());
            }
            return price;
        }

		#region NormeRa.Pricing methods
		/// <summary>
		/// An explicit flag wins. Otherwise a separate row is needed only when the derived pricing
		/// mode is PriceByProduct, including the fallback case where no structure number is found.
		/// </summary>
		public bool CalculatedNeedsSeparatePricingRow
		{
			get
			{
                if (NeedsSeparatePricingRow.HasValue)
                {
                    return NeedsSeparatePricingRow.Value;
                }

                var structureNumber = GetCalculatedStructureNumber();
                var fusionCatalogue = GetCalculatedFusionCatalogue();
                return (structureNumber?.CalculatedPricingMode(fusionCatalogue).CalculatedValue ?? PricingType.PriceByProduct) == PricingType.PriceByProduct;
            }
		}

		/// <summary>
		/// An explicitly assigned group wins. Otherwise the group comes from the structure number,
		/// and it is null when that number cannot be resolved.
		/// </summary>
		public Group CalculatedGroup
		{
			get
			{
                if (PricingGroup != null)
                {
                    return PricingGroup;
                }

                var structureNumber = GetCalculatedStructureNumber();
                var fusionCatalogue = GetCalculatedFusionCatalogue();
                return structureNumber?.CalculatedGroup(fusionCatalogue).CalculatedValue;
            }
		}

        public string FilteredDescription
        {
            get
            {
                int index = Description.LastIndexOf('@');
                if (index > 0)
                {
                    return Description.Substring(0, index);
                }
                return Description;
            }
        }

        /// <summary>
        /// Uses the supplied context for the catalogue lookup instead of resolving one from the
        /// entity.
        /// </summary>
        public Supplier GetCalculatedSupplier(ISalesDataContext context)
        {
            var structureNumber = GetCalculatedStructureNumber();
            var fusionCatalogue = GetCalculatedFusionCatalogue(context);
            return context.SupplierRepository.GetSupplierFor(structureNumber, fusionCatalogue);
        }

        /// <summary>
        /// A removed unit is never printed, even with Printed set. Callers that already hold the
        /// catalogue list can pass it to skip the context lookup. Whichever path runs first fills
        /// the cache that later calls use.
        /// </summary>
        public bool GetCalculatedPrinted(IEnumerable<FusionCatalogue> allFusionCatalogues = null)
		{
            if (IsRemoved) return false;

            if (Printed != null) return Printed.Value;

            var structureNumber = GetCalculatedStructureNumber();
            var fusionCatalogue = allFusionCatalogues != null ? GetCalculatedFusionCatalogue(allFusionCatalogues) : GetCalculatedFusionCatalogue();
            return structureNumber?.CalculatedPrinted(fusionCatalogue).CalculatedValue ?? true;
		}

        public bool CalculatedPrinted => GetCalculatedPrinted();

        /// <summary>
        /// Maps the explicit flag directly: true gives PriceByProduct, false gives IncludedInGroup.
        /// </summary>
        public PricingType CalculatedPricingType
        {
            get
            {
                if (NeedsSeparatePricingRow.HasValue)
                {
                    return NeedsSeparatePricingRow.Value ? PricingType.PriceByProduct : PricingType.IncludedInGroup;
                }

                var structureNumber = GetCalculatedStructureNumber();
                var fusionCatalogue = GetCalculatedFusionCatalogue();
                return structureNumber?.CalculatedPricingMode(fusionCatalogue).CalculatedValue ?? PricingType.PriceByProduct;
            }
        }

		/// <summary>
		/// The IUnit members are read-only views of the entity. Their setters are empty, so values
		/// written by the pricing engine are discarded.
		/// </summary>
		IUnit IUnit.Parent
		{
			get
			{
				return Parent;
			}
			set { }
		}

		/// <summary>
		/// The pricing engine receives the quantity multiplied through the tree, not the unit's own
		/// Qty.
		/// </summary>
		double IUnit.Amount
		{
			get
			{
				return CalculatedQty;
			}
			set { }
		}

		double IUnit.CargoUnits
		{
			get
			{
				return CargoUnits;
			}
			set { }
		}

		double IUnit.InstallUnits
		{
			get
			{
				return InstallUnits;
			}
			set { }
		}

		double IUnit.ManufacturingUnits
		{
			get
			{
				return ManufacturingUnits;
			}
			set { }
		}

	    /// <summary>
	    /// Multiplies Qty up the parent chain, and the root multiplies by the transaction quantity,
	    /// or 1 with no transaction. For example, a root with Qty 2 in a transaction of quantity 3
	    /// with a child of Qty 4 gives the child 2·3·4 = 24.
	    /// </summary>
	    public int CalculatedQty
	    {
	        get
	        {
                if (Parent == null)
                {
                    return Qty * (this.Transaction?.Quantity ?? 1);
                }
                else
                {
                    return Qty * Parent.CalculatedQty;
                }
            }
        }

		/// <summary>
		/// Customer discount is not taken from this entity and is always reported as 0.
		/// </summary>
		double IUnit.CustomerDiscount
		{
			get
			{
				return 0;
			}
			set { }
		}

		double IUnit.FactoryDiscount1
		{
			get
			{
				return GetCalculatedPriceModifierValue(o => o.FactoryDiscount1, 0); ;
			}
			set { }
		}

		double IUnit.FactoryDiscount2
		{
			get
			{
				return GetCalculatedPriceModifierValue(o => o.FactoryDiscount2, 0);
			}
			set { }
		}

		double IUnit.FactoryDiscount3
		{
			get
			{
				return GetCalculatedPriceModifierValue(o => o.FactoryDiscount3, 0);
			}
			set { }
		}

		double IUnit.SellerMultiplier
		{
			get
			{
				return GetCalculatedPriceModifierValue(o => o.SellerMultiplier, 1);
			}
			set { }
		}

		double IUnit.BuyingTerm1
		{
			get
			{
				return GetCalculatedPriceModifierValue(o => o.BuyingTerm1, 0);
			}
			set { }
		}

		double IUnit.BuyingTerm2
		{
			get
			{
				return GetCalculatedPriceModifierValue(o => o.BuyingTerm2, 0);
			}
			set { }
		}

        /// <summary>
        /// Modifier defaults are 0 for discounts and buying terms and 1 for the seller multiplier.
        /// </summary>
        private double GetCalculatedPriceModifierValue(Func<PriceModifiers, double?> getterFunc, double defaultValue)
        {
            var pricingType = GetCalculatedPricingType();
            // For group-included pricing, a setting specific to the logged-in user's group wins
            // when its value is non-null. Otherwise the group-wide modifiers apply, and
            // defaultValue is used with no group.
            if (pricingType == PricingType.IncludedInGroup)
            {
                double value = defaultValue;
                var group = CalculatedGroup;
                if (group != null)
                {
                    UserGroupSpecificGroupSettings userGroupSetting = null;
                    // Any failure while resolving the logged-in user's group is swallowed, so the
                    // code quietly uses the group-wide modifiers.
                    try
                    {
                        var userGroupId = ZALRIRO.Common.Utils.Services.Get<ILoginService>().LoggedInUser.Group.Id;
                        userGroupSetting = group.UserGroupSpecificGroupSettings.FirstOrDefault(o => o.UserGroup != null && o.UserGroup.Id == userGroupId);
                    }
                    catch (Exception)
                    {
                    }
                    if (userGroupSetting != null && getterFunc(userGroupSetting.PriceModifiers) != null)
                    {
                        value = getterFunc(userGroupSetting.PriceModifiers) ?? defaultValue;
                    }
                    else
                    {
                        value = getterFunc(group.PriceModifiers) ?? defaultValue;
                    }
                }
                return value;
            }
            else
            {
                // For per-product pricing, the modifier comes from the structure number's rules,
                // and defaultValue is used when the number cannot be resolved.
                var structureNumber = GetCalculatedStructureNumber();
                var fusionCatalogue = GetCalculatedFusionCatalogue();
                double value = defaultValue;
                if (structureNumber != null)
                {
                    value = structureNumber.CalculatedPriceModifierValue(getterFunc, defaultValue, fusionCatalogue).CalculatedValue;
                }
                return value;
            }
        }

		IGroup IUnit.Group
		{
			get
			{
				return CalculatedGroup;
            }
			set { }
		}

		string IUnit.Name
		{
			get
			{
				return Name;
			}
			set { }
		}

		/// <summary>
		/// Divides Retail by 100, so a stored 12345 becomes 123.45.
		/// </summary>
		double IUnit.OnePiecePrice
		{
			get
			{
				return this.Price.Retail / 100.0;
			}
			set { }
		}

		/// <summary>
		/// Formatted with the invariant culture so the identifier does not change with the thread
		/// culture.
		/// </summary>
		string IUnit.PricingIdentifier
		{
			get
			{
				return this.FusionId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			set { }
		}

		bool IUnit.RequiresSeparateRow
		{
			get
			{
				return CalculatedNeedsSeparatePricingRow;
			}
			set { }
		}

		IRoom IUnit.Room
		{
			get
			{
				return this.Transaction;
			}
			set { }
		}

		/// <summary>
		/// Read straight from the transaction, so a unit with no Transaction throws here.
		/// </summary>
		double IUnit.Vat
		{
			get
			{
				return Transaction.Vat;
			}
		}
		#endregion

        /// <summary>
        /// Reads the related DLTType's key from the reference's EntityKey without loading the
        /// entity. Only single-part keys are handled, and any other shape yields null.
        /// </summary>
        public Guid? DltTypeId
        {
            get
            {
                if (this.DLTTypeReference != null && this.DLTTypeReference.EntityKey != null && this.DLTTypeReference.EntityKey.EntityKeyValues != null)
                {
                    if (this.DLTTypeReference.EntityKey.EntityKeyValues.Length == 1)
                    {
                        var val = this.DLTTypeReference.EntityKey.EntityKeyValues.First().Value;
                        if (val != null)
                        {
                            return (Guid?)val;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Placeholders are matched case-sensitively. The {dltentry} value becomes null when there
        /// is no DLTType or when reading its entry throws.
        /// </summary>
        private static readonly Dictionary<string, Func<Unit, string>> ReportVariableReplaceFunctions = new Dictionary<string, Func<Unit, string>> {
            {"{name}", u => u.Name},
            {"{code}", u => u.OrderCode},
            {"{productCode}", u => u.Name},
            {"{orderCode}", u => u.OrderCode},
            {"{description}", u => u.FilteredDescription},
            {"{dltentry}", u => {
                if (u.DLTType == null)
                {
                    return null;
                }
                try
                {
                    return u.DLTType.DLTEntry.Name;
                }
                catch (Exception)
                {
                    return null;
                }
            }}
        };

        /// <summary>
        /// Each placeholder is replaced in turn. String.Replace with a null replacement removes the
        /// placeholder, so a missing value leaves nothing behind.
        /// </summary>
        public string ToReportDisplayString(string format)
        {
            string result = format;
            foreach (var c in ReportVariableReplaceFunctions)
            {
                result = result.Replace(c.Key, c.Value(this));
            }
            return result;
        }

        #region ArchiveClone
        /// <summary>
        /// Looks for a group with the same Name and Order in the destination context. If none
        /// exists, it creates one and attaches it to the first settings snapshot there; First
        /// throws when the context has no snapshot. The new group is only added to the context, not
        /// saved.
        /// </summary>
        private Group ArchiveCloneFindOrCreateGroupByName(Group sourceGroup, ISalesDataContext context)
        {
            if (sourceGroup == null)
            {
                return null;
            }

            var group = context.GetQuery<Group>().FirstOrDefault(o => o.Name == sourceGroup.Name && o.Order == sourceGroup.Order);
            if (group == null)
            {
                group = new Group
                {
                    Id = Guid.NewGuid(),
                    Name = sourceGroup.Name,
                    Order = sourceGroup.Order,
                    TransactionSettingsSnapshot = context.GetQuery<TransactionSettingsSnapshot>().First()
                };
                context.AddObject(group);
            }
            return group;
        }

        /// <summary>
        /// Tries to clone as much as it possibly can.
        /// </summary>
        /// <returns></returns>
        public Unit ArchiveClone(Transaction transaction, ISalesDataContext destinationContext, Dictionary<Unit, Unit> srcToDescUnitMap)
        {
            // Gives the copy a new Id, turns null strings into empty ones, and freezes Printed and
            // the pricing group to their calculated values. Because of this, the archived unit no
            // longer depends on structure-number rules.
            var unit = new Unit
            {
                Transaction = transaction,
                Catalogue = this.Catalogue?.ArchiveClone(),
                CargoUnits = this.CargoUnits,
                Description = this.Description ?? string.Empty,
                Dimensions = this.Dimensions?.Clone(),
                DLTType = this.DLTType?.Clone(),
                DltTypeDefaults = this.DltTypeDefaults?.Clone(),
                FusionId = this.FusionId,
                Id = Guid.NewGuid(),
                Handedness = this.Handedness ?? string.Empty,
                Index = this.Index ?? string.Empty,
                InstallUnits = this.InstallUnits,
                IsGraphicItem = this.IsGraphicItem,
                IsRemoved = this.IsRemoved,
                ManufacturingUnits = this.ManufacturingUnits,
                Name = this.Name ?? string.Empty,
                NeedsSeparatePricingRow = this.NeedsSeparatePricingRow,
                OrderCode = this.OrderCode ?? string.Empty,
                Price = this.Price?.Clone(),
                Qty = this.Qty,
                LinkType = this.LinkType,
                Printed = this.CalculatedPrinted,
                PricingGroup = ArchiveCloneFindOrCreateGroupByName(this.CalculatedGroup, destinationContext),
                StructureNumber = this.StructureNumber,
                DeliveryTimeDays = this.DeliveryTimeDays,
                AnnotationNumber = this.AnnotationNumber
            };
            // Registered before the children are cloned so that the map covers the whole tree.
            // Dictionary.Add throws if the same source unit is cloned twice into one map.
            srcToDescUnitMap.Add(this, unit);

            //E.g. Coordinates are ignored

            foreach (Unit child in this.Children)
            {
                // Children are cloned recursively into the same transaction and destination
                // context, and each one is added to the new unit's Children.
                var subunit = child.ArchiveClone(transaction, destinationContext, srcToDescUnitMap);
                unit.Children.Add(subunit);
            }

            foreach (UnitParameterReplacement child in this.UnitParameterReplacements)
            {
                // Parameter replacements are copied through their own ArchiveClone and attached to
                // the new unit.
                var param = child.ArchiveClone();
                unit.UnitParameterReplacements.Add(param);
            }

            return unit;
        }
        #endregion
    }

}
