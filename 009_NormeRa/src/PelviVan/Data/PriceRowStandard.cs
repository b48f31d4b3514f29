/*
 * Entity Framework entity for one standard price row, holding nullable price and unit-count
 * columns, a PriceModifiers complex value with discounts and terms, and a Unit navigation
 * reference. The read-only price properties chain from piece price times amount, through three
 * factory discounts and the seller multiplier, to the customer price. The explicit IPriceRowUnit
 * members expose the nullable columns as plain doubles, and most of their setters write through
 * the public properties and then call ResetCachedTotal. ArchiveClone builds a detached copy of the
 * row with a new id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NormeRa.PelviVan.Data
{
	[Serializable]
	[EdmEntityType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "PriceRowStandard")]
	[DataContract(IsReference = true)]
	public class PriceRowStandard : PriceRowBasic, NormeRa.Pricing.Database.IPriceRowUnit
	{
		/// <summary>
		/// Backing store for the complex property; the flag beside it records whether GetValidValue
		/// has already run for this instance.
		/// </summary>
		private PriceModifiers _PriceModifiers;
		private bool _PriceModifiersInitialized;

		/// <summary>
		/// Each step feeds the next, discounts are percentages, a null discount counts as 0 and a
		/// null multiplier as 1. Example: price 10, amount 3 gives 30; FactoryDiscount1 10 gives
		/// 27; no other factory discounts and no multiplier keep 27; Discount 5 gives 25.65. A null
		/// price or amount makes every stage 0.
		/// </summary>
		public double FusionPrice => OnePiecePrice.GetValueOrDefault() * Amount.GetValueOrDefault();
		public double FactoryPrice1 => FusionPrice * (1 - PriceModifiers.FactoryDiscount1.GetValueOrDefault() / 100);
		public double FactoryPrice2 => FactoryPrice1 * (1 - PriceModifiers.FactoryDiscount2.GetValueOrDefault() / 100);
		public double FactoryPrice3 => FactoryPrice2 * (1 - PriceModifiers.FactoryDiscount3.GetValueOrDefault() / 100);
		public double SellerPrice => FactoryPrice3 * PriceModifiers.SellerMultiplier.GetValueOrDefault(1);
		public double CustomerPrice => SellerPrice * (1 - Discount.GetValueOrDefault() / 100);

		double NormeRa.Pricing.Database.IPriceRowUnit.Amount
		{
			get { return Amount.GetValueOrDefault(); }
			set
			{
				Amount = value;
				// Writing through the public property raises the change notifications before the
				// cached total is reset.
				ResetCachedTotal();
			}
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.CargoUnits
		{
			get { return CargoUnits.GetValueOrDefault(); }
			set
			{
				CargoUnits = value;
				ResetCachedTotal();
			}
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.InstallUnits
		{
			get { return InstallUnits.GetValueOrDefault(); }
			set
			{
				InstallUnits = value;
				ResetCachedTotal();
			}
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.ManufacturingUnits
		{
			get { return ManufacturingUnits.GetValueOrDefault(); }
			set
			{
				ManufacturingUnits = value;
				ResetCachedTotal();
			}
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.CustomerDiscount
		{
			get { return Discount.GetValueOrDefault(); }
			set
			{
				Discount = value;
				ResetCachedTotal();
			}
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.FactoryDiscount1
		{
			get { return PriceModifiers.FactoryDiscount1.GetValueOrDefault(); }
			set
			{
				PriceModifiers.FactoryDiscount1 = value;
				ResetCachedTotal();
			}
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.FactoryDiscount2
		{
			get { return PriceModifiers.FactoryDiscount2.GetValueOrDefault(); }
			set
			{
				PriceModifiers.FactoryDiscount2 = value;
				ResetCachedTotal();
			}
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.FactoryDiscount3
		{
			get { return PriceModifiers.FactoryDiscount3.GetValueOrDefault(); }
			set
			{
				PriceModifiers.FactoryDiscount3 = value;
				ResetCachedTotal();
			}
		}

		/// <summary>
		/// The buying terms are not read by any price formula here, and their setters do not call
		/// ResetCachedTotal.
		/// </summary>
		public double BuyingTerm1
		{
			get { return PriceModifiers.BuyingTerm1.GetValueOrDefault(); }
			set { PriceModifiers.BuyingTerm1 = value; }
		}

		public double BuyingTerm2
		{
			get { return PriceModifiers.BuyingTerm2.GetValueOrDefault(); }
			set { PriceModifiers.BuyingTerm2 = value; }
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.OnePiecePrice
		{
			get { return OnePiecePrice.GetValueOrDefault(); }
			set
			{
				OnePiecePrice = value;
				ResetCachedTotal();
			}
		}

		bool NormeRa.Pricing.Database.IPriceRowUnit.RequiresSeparateRow
		{
			// A row with no Unit assigned always counts as needing its own row; otherwise the
			// unit's calculated flag decides.
			get { return Unit == null || Unit.CalculatedNeedsSeparatePricingRow; }
			set { }
		}

		double NormeRa.Pricing.Database.IPriceRowUnit.SellerMultiplier
		{
			get { return PriceModifiers.SellerMultiplier.GetValueOrDefault(1); }
			set
			{
				PriceModifiers.SellerMultiplier = value;
				ResetCachedTotal();
			}
		}

		/// <summary>
		/// Explicit implementation for interface <see cref="IPriceRowUnit.Unit"/>.
		/// Because <see cref="Unit"/> is already used with a different type.
		/// </summary>
		NormeRa.Pricing.Database.IUnit NormeRa.Pricing.Database.IPriceRowUnit.Unit
		{
			get { return Unit; }
			// The cast throws InvalidCastException when the given IUnit is not this model's Unit
			// type.
			set { Unit = (Unit)value; }
		}

		public override PriceRowBasic ArchiveClone(TransactionUnion unionOwner, Transaction transactionOwner, NormeRa.Pricing.IRowProvider rowProvider, ISalesDataContext destinationContext, Dictionary<Unit, Unit> sourceToDestUnitMap)
		{
			// A fresh Guid keeps the archived copy's key distinct from the source row's.
			PriceRowStandard ret = new PriceRowStandard { Id = Guid.NewGuid() };
			// Copy the base data.
			ret.ArchiveCopyDataFrom(this, unionOwner, transactionOwner, rowProvider, destinationContext, sourceToDestUnitMap);
			// Copy the simple properties. Make sure to copy non-nullable properties too.
			ret.Discount = Discount;
			ret.Amount = Amount;
			ret.CargoUnits = CargoUnits;
			ret.InstallUnits = InstallUnits;
			ret.ManufacturingUnits = ManufacturingUnits;
			ret.OnePiecePrice = OnePiecePrice;
			ret.IsUserAdded = IsUserAdded;
			// Unit is not copied because its value is read from the current row provider.
			ret.Unit = null;
			// Copy the relation properties.
			ret.PriceModifiers = PriceModifiers == null ? null : PriceModifiers.Clone();
			return ret;
		}

		/// <summary>
		/// Sets only the required members; the other columns keep their field defaults of 0 or
		/// false.
		/// </summary>
		public static PriceRowStandard CreatePriceRowStandard(Guid id, string header, bool isAutoGenerated, DateTime createdOn, PriceModifiers priceModifiers)
		{
			return new PriceRowStandard
			{
				Id = id,
				Header = header,
				IsAutoGenerated = isAutoGenerated,
				CreatedOn = createdOn,
				PriceModifiers = StructuralObject.VerifyComplexObjectIsNotNull(priceModifiers, "PriceModifiers")
			};
		}

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public double? OnePiecePrice
		{
			get { return _OnePiecePrice; }
			set
			{
				// The Changing call must come before the write so change tracking can capture the
				// old value, and Changed after it so the new one is recorded.
				ReportPropertyChanging("OnePiecePrice");
				_OnePiecePrice = StructuralObject.SetValidValue(value, "OnePiecePrice");
				ReportPropertyChanged("OnePiecePrice");
			}
		}

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public double? Discount
		{
			get { return _Discount; }
			set
			{
				ReportPropertyChanging("Discount");
				_Discount = StructuralObject.SetValidValue(value, "Discount");
				ReportPropertyChanged("Discount");
			}
		}

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public double? Amount
		{
			get { return _Amount; }
			set
			{
				ReportPropertyChanging("Amount");
				_Amount = StructuralObject.SetValidValue(value, "Amount");
				ReportPropertyChanged("Amount");
			}
		}

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public double? CargoUnits
		{
			get { return _CargoUnits; }
			set
			{
				ReportPropertyChanging("CargoUnits");
				_CargoUnits = StructuralObject.SetValidValue(value, "CargoUnits");
				ReportPropertyChanged("CargoUnits");
			}
		}

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public double? InstallUnits
		{
			get { return _InstallUnits; }
			set
			{
				ReportPropertyChanging("InstallUnits");
				_InstallUnits = StructuralObject.SetValidValue(value, "InstallUnits");
				ReportPropertyChanged("InstallUnits");
			}
		}

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public double? ManufacturingUnits
		{
			get { return _ManufacturingUnits; }
			set
			{
				ReportPropertyChanging("ManufacturingUnits");
				_ManufacturingUnits = StructuralObject.SetValidValue(value, "ManufacturingUnits");
				ReportPropertyChanged("ManufacturingUnits");
			}
		}

		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public bool? IsUserAdded
		{
			get { return _IsUserAdded; }
			set
			{
				ReportPropertyChanging("IsUserAdded");
				_IsUserAdded = StructuralObject.SetValidValue(value, "IsUserAdded");
				ReportPropertyChanged("IsUserAdded");
			}
		}

		[EdmComplexProperty]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlElement(IsNullable = true)]
		[SoapElement(IsNullable = true)]
		[DataMember]
		public PriceModifiers PriceModifiers
		{
			get
			{
				// On the first read the flag is false, which lets GetValidValue supply an instance
				// for a null complex value and tie it to this entity; setting the flag stops that
				// from repeating on later reads.
				_PriceModifiers = GetValidValue(_PriceModifiers, "PriceModifiers", false, _PriceModifiersInitialized);
				_PriceModifiersInitialized = true;
				return _PriceModifiers;
			}
			set
			{
				ReportPropertyChanging("PriceModifiers");
				// SetValidValue detaches the old complex object from this entity and attaches the
				// new one before the flag is set.
				_PriceModifiers = SetValidValue(_PriceModifiers, value, "PriceModifiers");
				_PriceModifiersInitialized = true;
				ReportPropertyChanged("PriceModifiers");
			}
		}

		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "PriceRowStandardUnit", "Unit")]
		public Unit Unit
		{
			// The value comes from the relationship manager's reference for PriceRowStandardUnit,
			// so it is null when no unit is related or the reference has not been loaded.
			get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.PriceRowStandardUnit", "Unit").Value; }
			set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.PriceRowStandardUnit", "Unit").Value = value; }
		}

		[Browsable(false)]
		[DataMember]
		public EntityReference<Unit> UnitReference
		{
			get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.PriceRowStandardUnit", "Unit"); }
			set
			{
				// A null reference is ignored; a non-null one is handed to
				// InitializeRelatedReference for this relationship.
				if (value != null)
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.PriceRowStandardUnit", "Unit", value);
			}
		}

		/// <summary>
		/// New rows start at zero or false rather than null, so the price chain and the interface
		/// getters read 0 until values are set.
		/// </summary>
		private double? _OnePiecePrice = 0;
		private double? _Discount = 0;
		private double? _Amount = 0;
		private double? _CargoUnits = 0;
		private double? _InstallUnits = 0;
		private double? _ManufacturingUnits = 0;
		private bool? _IsUserAdded = false;
	}
}
