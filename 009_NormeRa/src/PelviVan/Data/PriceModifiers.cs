/*
 * Holds six optional pricing modifiers as a complex value embedded in framework entities, with
 * change reporting on every set. Duplicate and Clone produce an independent copy. Two converters
 * map the values to decimal transfer objects of the service namespace: in one, missing values
 * become 0, and in the other they stay null.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;

namespace NormeRa.PelviVan.Data
{
	[EdmComplexType(NamespaceName="NormeRa.PelviVan.Data.Model", Name="PriceModifiers")]
	[Serializable()]
	[DataContract(IsReference=true)]
	public class PriceModifiers : ComplexObject
	{
		#region Primitive Properties
		/// <summary>
		/// Copies all six values into a new instance. The argument must be non-null, because its
		/// members are read without a check.
		/// </summary>
		public static PriceModifiers Duplicate(PriceModifiers priceModifiers)
		{
			return new PriceModifiers
			{
				FactoryDiscount1 = priceModifiers.FactoryDiscount1,
				FactoryDiscount2 = priceModifiers.FactoryDiscount2,
				FactoryDiscount3 = priceModifiers.FactoryDiscount3,
				SellerMultiplier = priceModifiers.SellerMultiplier,
				BuyingTerm1 = priceModifiers.BuyingTerm1,
				BuyingTerm2 = priceModifiers.BuyingTerm2
			};
		}

		public PriceModifiers Clone()
		{
			return Duplicate(this);
		}

		public PelviVan.NormeRaService.PriceModifiersCom ToPriceModifiersCom()
		{
			// Each double? is passed to Convert.ToDecimal(object), so a null modifier becomes 0,
			// and a NaN, infinite or out-of-range value throws OverflowException. The target
			// members BuyingTerms1 and BuyingTerms2 receive BuyingTerm1 and BuyingTerm2.
			return new PelviVan.NormeRaService.PriceModifiersCom
			{
				FactoryDiscount1 = Convert.ToDecimal(FactoryDiscount1),
				FactoryDiscount2 = Convert.ToDecimal(FactoryDiscount2),
				FactoryDiscount3 = Convert.ToDecimal(FactoryDiscount3),
				BuyingTerms1 = Convert.ToDecimal(BuyingTerm1),
				BuyingTerms2 = Convert.ToDecimal(BuyingTerm2),
				SellerMultiplier = Convert.ToDecimal(SellerMultiplier)
			};
		}

		public PelviVan.NormeRaService.PriceModifiersNullableCom ToPriceModifiersNullableCom()
		{
			// Keeps null as null so that a receiver can tell an unset modifier from zero. For
			// example, FactoryDiscount1 = null with SellerMultiplier = 1.2 gives null and 1.2,
			// where ToPriceModifiersCom would give 0 and 1.2.
			return new PelviVan.NormeRaService.PriceModifiersNullableCom
			{
				FactoryDiscount1 = FactoryDiscount1 != null
					? Convert.ToDecimal(FactoryDiscount1)
					: (decimal?)null,
				FactoryDiscount2 = FactoryDiscount2 != null
					? Convert.ToDecimal(FactoryDiscount2)
					: (decimal?)null,
				FactoryDiscount3 = FactoryDiscount3 != null
					? Convert.ToDecimal(FactoryDiscount3)
					: (decimal?)null,
				BuyingTerms1 = BuyingTerm1 != null
					? Convert.ToDecimal(BuyingTerm1)
					: (decimal?)null,
				BuyingTerms2 = BuyingTerm2 != null
					? Convert.ToDecimal(BuyingTerm2)
					: (decimal?)null,
				SellerMultiplier = SellerMultiplier != null
					? Convert.ToDecimal(SellerMultiplier)
					: (decimal?)null
			};
		}
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public Nullable<double> FactoryDiscount1
		{
			get
			{
				return _FactoryDiscount1;
			}
			set
			{
				// Like the other setters in this class, it raises both notifications even when the
				// new value equals the old one.
				ReportPropertyChanging("FactoryDiscount1");
				_FactoryDiscount1 = StructuralObject.SetValidValue(value, "FactoryDiscount1");
				ReportPropertyChanged("FactoryDiscount1");
			}
		}
		private Nullable<double> _FactoryDiscount1;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public Nullable<double> SellerMultiplier
		{
			get
			{
				return _SellerMultiplier;
			}
			set
			{
				ReportPropertyChanging("SellerMultiplier");
				_SellerMultiplier = StructuralObject.SetValidValue(value, "SellerMultiplier");
				ReportPropertyChanged("SellerMultiplier");
			}
		}
		/// <summary>
		/// Defaults to 1 while the other five default to null. A fresh instance therefore converts
		/// in ToPriceModifiersCom to a seller multiplier of 1 and zero for everything else.
		/// </summary>
		private Nullable<double> _SellerMultiplier = 1;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public Nullable<double> FactoryDiscount2
		{
			get
			{
				return _FactoryDiscount2;
			}
			set
			{
				ReportPropertyChanging("FactoryDiscount2");
				_FactoryDiscount2 = StructuralObject.SetValidValue(value, "FactoryDiscount2");
				ReportPropertyChanged("FactoryDiscount2");
			}
		}
		private Nullable<double> _FactoryDiscount2;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public Nullable<double> FactoryDiscount3
		{
			get
			{
				return _FactoryDiscount3;
			}
			set
			{
				ReportPropertyChanging("FactoryDiscount3");
				_FactoryDiscount3 = StructuralObject.SetValidValue(value, "FactoryDiscount3");
				ReportPropertyChanged("FactoryDiscount3");
			}
		}
		private Nullable<double> _FactoryDiscount3;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public Nullable<double> BuyingTerm1
		{
			get
			{
				return _BuyingTerm1;
			}
			set
			{
				ReportPropertyChanging("BuyingTerm1");
				_BuyingTerm1 = StructuralObject.SetValidValue(value, "BuyingTerm1");
				ReportPropertyChanged("BuyingTerm1");
			}
		}
		/// <summary>
		/// Exposed to the service as BuyingTerms1; the name changes only in the two converters
		/// above.
		/// </summary>
		private Nullable<double> _BuyingTerm1;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public Nullable<double> BuyingTerm2
		{
			get
			{
				return _BuyingTerm2;
			}
			set
			{
				ReportPropertyChanging("BuyingTerm2");
				_BuyingTerm2 = StructuralObject.SetValidValue(value, "BuyingTerm2");
				ReportPropertyChanged("BuyingTerm2");
			}
		}
		private Nullable<double> _BuyingTerm2;
	
		#endregion
	
	}
}
