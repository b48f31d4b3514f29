/*
 * Stores fifteen on/off flags for pricing columns as a complex value, with change reporting on
 * each set. Nine flags start true through field initializers and six start false. The factory
 * method sets exactly those six and leaves the other nine at their initial true. Clone copies all
 * fifteen into a new instance, so edits to one do not affect the other.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;

namespace NormeRa.PelviVan.Data
{
	/// <summary>
	/// Mapped as a complex type, so it has no key of its own and is stored as part of the owning
	/// entity. IsReference on the data contract keeps a shared instance as one object across
	/// serialization.
	/// </summary>
	[EdmComplexType(NamespaceName="NormeRa.PelviVan.Data.Model", Name="PricingColumnVisibility")]
	[Serializable()]
	[DataContract(IsReference=true)]
	public class PricingColumnVisibility : ComplexObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new PricingColumnVisibility object.
		/// </summary>
		/// <param name="cargoUnitsVisible">Initial value of the CargoUnitsVisible property.</param>
		/// <param name="cargoPriceVisible">Initial value of the CargoPriceVisible property.</param>
		/// <param name="installUnitsVisible">Initial value of the InstallUnitsVisible property.</param>
		/// <param name="installPriceVisible">Initial value of the InstallPriceVisible property.</param>
		/// <param name="manufacturingUnitsVisible">Initial value of the ManufacturingUnitsVisible property.</param>
		/// <param name="manufacturingPriceVisible">Initial value of the ManufacturingPriceVisible property.</param>
		public static PricingColumnVisibility CreatePricingColumnVisibility(global::System.Boolean cargoUnitsVisible, global::System.Boolean cargoPriceVisible, global::System.Boolean installUnitsVisible, global::System.Boolean installPriceVisible, global::System.Boolean manufacturingUnitsVisible, global::System.Boolean manufacturingPriceVisible)
		{
			// Takes six positional booleans in this order: cargo units, cargo price, install
			// units, install price, manufacturing units, manufacturing price. A swapped argument
			// still compiles, and FusionTotalVisible through ProfitMoneyVisible keep their true
			// initial values.
			return new PricingColumnVisibility
			{
				CargoUnitsVisible = cargoUnitsVisible, 
				CargoPriceVisible = cargoPriceVisible, 
				InstallUnitsVisible = installUnitsVisible, 
				InstallPriceVisible = installPriceVisible, 
				ManufacturingUnitsVisible = manufacturingUnitsVisible, 
				ManufacturingPriceVisible = manufacturingPriceVisible
			};
		}

		#endregion
		#region Primitive Properties
		
		/// <summary>
		/// Each property carries DataMember, so the serializer reads and writes through these
		/// properties and their change-reporting setters.
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool FusionTotalVisible
		{
			get
			{
				return _FusionTotalVisible;
			}
			set
			{
				// Every setter here reports changing and changed even when the value is the same,
				// so assigning an unchanged flag still notifies the change tracker.
				ReportPropertyChanging("FusionTotalVisible");
				_FusionTotalVisible = StructuralObject.SetValidValue(value, "FusionTotalVisible");
				ReportPropertyChanged("FusionTotalVisible");
			}
		}
		/// <summary>
		/// Field initializers set the nine summary and discount flags to true.
		/// DataContractSerializer creates instances without running initializers, so a flag absent
		/// from the serialized data reads false rather than true.
		/// </summary>
		private global::System.Boolean _FusionTotalVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool FactoryDiscountVisible
		{
			get
			{
				return _FactoryDiscountVisible;
			}
			set
			{
				ReportPropertyChanging("FactoryDiscountVisible");
				_FactoryDiscountVisible = StructuralObject.SetValidValue(value, "FactoryDiscountVisible");
				ReportPropertyChanged("FactoryDiscountVisible");
			}
		}
		private global::System.Boolean _FactoryDiscountVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool FactoryTotalVisible
		{
			get
			{
				return _FactoryTotalVisible;
			}
			set
			{
				ReportPropertyChanging("FactoryTotalVisible");
				_FactoryTotalVisible = StructuralObject.SetValidValue(value, "FactoryTotalVisible");
				ReportPropertyChanged("FactoryTotalVisible");
			}
		}
		private global::System.Boolean _FactoryTotalVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool SellerMultiplierVisible
		{
			get
			{
				return _SellerMultiplierVisible;
			}
			set
			{
				ReportPropertyChanging("SellerMultiplierVisible");
				_SellerMultiplierVisible = StructuralObject.SetValidValue(value, "SellerMultiplierVisible");
				ReportPropertyChanged("SellerMultiplierVisible");
			}
		}
		private global::System.Boolean _SellerMultiplierVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool SellerTotalVisible
		{
			get
			{
				return _SellerTotalVisible;
			}
			set
			{
				ReportPropertyChanging("SellerTotalVisible");
				_SellerTotalVisible = StructuralObject.SetValidValue(value, "SellerTotalVisible");
				ReportPropertyChanged("SellerTotalVisible");
			}
		}
		private global::System.Boolean _SellerTotalVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool CustomerDiscountVisible
		{
			get
			{
				return _CustomerDiscountVisible;
			}
			set
			{
				ReportPropertyChanging("CustomerDiscountVisible");
				_CustomerDiscountVisible = StructuralObject.SetValidValue(value, "CustomerDiscountVisible");
				ReportPropertyChanged("CustomerDiscountVisible");
			}
		}
		private global::System.Boolean _CustomerDiscountVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool VatVisible
		{
			get
			{
				return _VatVisible;
			}
			set
			{
				ReportPropertyChanging("VatVisible");
				_VatVisible = StructuralObject.SetValidValue(value, "VatVisible");
				ReportPropertyChanged("VatVisible");
			}
		}
		private global::System.Boolean _VatVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool ProfitPercentVisible
		{
			get
			{
				return _ProfitPercentVisible;
			}
			set
			{
				ReportPropertyChanging("ProfitPercentVisible");
				_ProfitPercentVisible = StructuralObject.SetValidValue(value, "ProfitPercentVisible");
				ReportPropertyChanged("ProfitPercentVisible");
			}
		}
		private global::System.Boolean _ProfitPercentVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool ProfitMoneyVisible
		{
			get
			{
				return _ProfitMoneyVisible;
			}
			set
			{
				ReportPropertyChanging("ProfitMoneyVisible");
				_ProfitMoneyVisible = StructuralObject.SetValidValue(value, "ProfitMoneyVisible");
				ReportPropertyChanged("ProfitMoneyVisible");
			}
		}
		private global::System.Boolean _ProfitMoneyVisible = true;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool CargoUnitsVisible
		{
			get
			{
				return _CargoUnitsVisible;
			}
			set
			{
				ReportPropertyChanging("CargoUnitsVisible");
				_CargoUnitsVisible = StructuralObject.SetValidValue(value, "CargoUnitsVisible");
				ReportPropertyChanged("CargoUnitsVisible");
			}
		}
		/// <summary>
		/// The six unit and price flags for cargo, install and manufacturing start false, the
		/// opposite of the nine flags above. New instances hide them unless the factory or a setter
		/// turns them on.
		/// </summary>
		private global::System.Boolean _CargoUnitsVisible;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool CargoPriceVisible
		{
			get
			{
				return _CargoPriceVisible;
			}
			set
			{
				ReportPropertyChanging("CargoPriceVisible");
				_CargoPriceVisible = StructuralObject.SetValidValue(value, "CargoPriceVisible");
				ReportPropertyChanged("CargoPriceVisible");
			}
		}
		private global::System.Boolean _CargoPriceVisible;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool InstallUnitsVisible
		{
			get
			{
				return _InstallUnitsVisible;
			}
			set
			{
				ReportPropertyChanging("InstallUnitsVisible");
				_InstallUnitsVisible = StructuralObject.SetValidValue(value, "InstallUnitsVisible");
				ReportPropertyChanged("InstallUnitsVisible");
			}
		}
		private global::System.Boolean _InstallUnitsVisible;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool InstallPriceVisible
		{
			get
			{
				return _InstallPriceVisible;
			}
			set
			{
				ReportPropertyChanging("InstallPriceVisible");
				_InstallPriceVisible = StructuralObject.SetValidValue(value, "InstallPriceVisible");
				ReportPropertyChanged("InstallPriceVisible");
			}
		}
		private global::System.Boolean _InstallPriceVisible;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool ManufacturingUnitsVisible
		{
			get
			{
				return _ManufacturingUnitsVisible;
			}
			set
			{
				ReportPropertyChanging("ManufacturingUnitsVisible");
				_ManufacturingUnitsVisible = StructuralObject.SetValidValue(value, "ManufacturingUnitsVisible");
				ReportPropertyChanged("ManufacturingUnitsVisible");
			}
		}
		private global::System.Boolean _ManufacturingUnitsVisible;
		
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public bool ManufacturingPriceVisible
		{
			get
			{
				return _ManufacturingPriceVisible;
			}
			set
			{
				ReportPropertyChanging("ManufacturingPriceVisible");
				_ManufacturingPriceVisible = StructuralObject.SetValidValue(value, "ManufacturingPriceVisible");
				ReportPropertyChanged("ManufacturingPriceVisible");
			}
		}
		private global::System.Boolean _ManufacturingPriceVisible;
	
		#endregion
		#region Methods
		
		/// <summary>
		/// Builds a new instance and assigns all fifteen flags through their setters, so each
		/// assignment raises change notifications on the copy. Assignment order does not matter
		/// because the flags are independent. A flag added to the class must also be added here, or
		/// the copy falls back to that flag's initial value.
		/// </summary>
		public PricingColumnVisibility Clone()
		{
			return new PricingColumnVisibility
			{
				CargoPriceVisible = CargoPriceVisible,
				InstallPriceVisible = InstallPriceVisible,
				CustomerDiscountVisible = CustomerDiscountVisible,
				CargoUnitsVisible = CargoUnitsVisible,
				InstallUnitsVisible = InstallUnitsVisible,
				ManufacturingUnitsVisible = ManufacturingUnitsVisible,
				ManufacturingPriceVisible = ManufacturingPriceVisible,
				FactoryDiscountVisible = FactoryDiscountVisible,
				FactoryTotalVisible = FactoryTotalVisible,
				FusionTotalVisible = FusionTotalVisible,
				ProfitMoneyVisible = ProfitMoneyVisible,
				ProfitPercentVisible = ProfitPercentVisible,
				SellerMultiplierVisible = SellerMultiplierVisible,
				SellerTotalVisible = SellerTotalVisible,
				VatVisible=VatVisible
			};
		}

		#endregion
	
	}
}
