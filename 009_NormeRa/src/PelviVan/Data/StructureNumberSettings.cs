/*
 * Holds per-structure-number settings as an Entity Framework ObjectContext entity: nullable
 * override values, foreign key Guids, a PriceModifiers complex object, and navigation links to
 * StructureNumber, FusionCatalogue, Group and Supplier. Scalar setters report each change to the
 * context through ReportPropertyChanging and ReportPropertyChanged around
 * StructuralObject.SetValidValue. The PriceModifiers accessor records whether its complex value
 * has been read or set yet. PricingType presents the stored integer PricingTypeCode as a nullable
 * enum and writes back through that tracked setter. ShouldBeDuplicatedWhenDuplicatingSnapshot
 * reads the navigation, nullable and PriceModifiers values to decide whether a row must be carried
 * into a duplicated snapshot.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.Objects.DataClasses;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace NormeRa.PelviVan.Data
{	
	#region Entities

	/// <summary>
    /// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="StructureNumberSettings")]
	[Serializable()]
	[DataContract(IsReference=true)]
	public partial class StructureNumberSettings : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
	{

        /// <summary>
        /// Carries no EdmScalarProperty attribute, so its stored value lives in PricingTypeCode.
        /// This wrapper casts in both directions and keeps null as null. The int-to-enum cast does
        /// no range check: PricingTypeCode 2 reads back as (PricingType)2 whether or not
        /// PricingType names that value, and setting null stores null in PricingTypeCode.
        /// </summary>
        public PricingType? PricingType
        {
            get { return PricingTypeCode == null ? null : (PricingType?)PricingTypeCode.Value; }
            set
            {
                // Assigning goes through the PricingTypeCode setter, so the context records the
                // change under PricingTypeCode, not PricingType.
                PricingTypeCode = value == null ? null : (int?)value.Value;
            }
        }

        /// <summary>
        /// Returns true when no FusionCatalogue is related; otherwise returns true only if at least
        /// one of the listed overrides is non-null, and the chain stops at the first one found.
        /// FusionCatalogue, Group and Supplier are tested through their navigation properties as
        /// the relationship manager currently holds them, not through the FusionCatalogue_Id,
        /// Group_Id and SupplierId scalars. Example: a row with a FusionCatalogue, Order 3 and
        /// everything else null returns true, but with Order also null it returns false. Reading
        /// PriceModifiers here goes through its getter, which marks the complex property
        /// initialized.
        /// </summary>
        public bool ShouldBeDuplicatedWhenDuplicatingSnapshot()
        {
            //If this row is a custom custom one, that is not associated with a FusionCatalogue,
            //then settings are required to resolve the relation of the structure numbers for the snapshot that is being duplicated.
            if (FusionCatalogue == null) return true;

		    //Else, check if the object holds any relevant property, and return true if it does.
		    return DefaultShowCode != null ||
		           DefaultRemoved != null ||
		           DefaultPrinted != null ||
		           PriceModifiers.FactoryDiscount1 != null ||
		           PriceModifiers.FactoryDiscount2 != null ||
		           PriceModifiers.FactoryDiscount3 != null ||
		           PriceModifiers.SellerMultiplier != null ||
		           IgnoreOnImport != null ||
		           Group != null ||
		           Supplier != null ||
		           PricingTypeCode != null ||
		           Order != null;
		}

		#region Factory Method
		
		/// <summary>
        /// Create a new StructureNumberSettings object.
        /// </summary>
        /// <param name="id">Initial value of Id.</param>
        /// <param name="structureNumber_Id">Initial value of StructureNumber_Id.</param>
        /// <param name="priceModifiers">Initial value of PriceModifiers.</param>
        public static StructureNumberSettings CreateStructureNumberSettings(global::System.Guid id, global::System.Guid structureNumber_Id, global::NormeRa.PelviVan.Data.PriceModifiers priceModifiers)
        {
            // A fresh object has every override null and no FusionCatalogue, so
            // ShouldBeDuplicatedWhenDuplicatingSnapshot returns true for it until a
            // FusionCatalogue is linked.
            StructureNumberSettings structureNumberSettings = new StructureNumberSettings();
            structureNumberSettings.Id = id;
            structureNumberSettings.StructureNumber_Id = structureNumber_Id;
            // VerifyComplexObjectIsNotNull rejects a null priceModifiers, so the factory needs a
            // PriceModifiers instance. All nullable overrides and the optional foreign keys are
            // left null.
            structureNumberSettings.PriceModifiers = StructuralObject.VerifyComplexObjectIsNotNull(priceModifiers, "PriceModifiers");
            return structureNumberSettings;
        }
        #endregion
        #region Primitive Properties
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMember()]
		public global::System.Guid Id
		{
			get
			{
				return _Id;
			}
			set
			{
				// Only the key setter compares first, so reassigning the current Id raises no
				// notifications. Every other setter in this class reports a change even when the
				// value is the same.
				if (_Id != value)
				{
					OnIdChanging(value);
					ReportPropertyChanging("Id");
					_Id = StructuralObject.SetValidValue(value, "Id");
					ReportPropertyChanged("Id");
					OnIdChanged();
				}
			}
		}
		private global::System.Guid _Id;
		partial void OnIdChanging(global::System.Guid value);
		partial void OnIdChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Boolean> DefaultShowCode
		{
			// False is still a value: DefaultShowCode set to false is non-null and on its own
			// makes the duplicate check return true.
			get
			{
				return _DefaultShowCode;
			}
			set
			{
				// Hook, changing notification, store, changed notification, hook: every scalar
				// setter in this class follows this sequence. For a nullable value type,
				// SetValidValue accepts null, which here means no override is set.
				OnDefaultShowCodeChanging(value);
					ReportPropertyChanging("DefaultShowCode");
				_DefaultShowCode = StructuralObject.SetValidValue(value, "DefaultShowCode");
					ReportPropertyChanged("DefaultShowCode");
				OnDefaultShowCodeChanged();
			}
		}
		private global::System.Nullable<global::System.Boolean> _DefaultShowCode;
		partial void OnDefaultShowCodeChanging(global::System.Nullable<global::System.Boolean> value);
		partial void OnDefaultShowCodeChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Boolean> DefaultPrinted
		{
			get
			{
				return _DefaultPrinted;
			}
			set
			{
				OnDefaultPrintedChanging(value);
					ReportPropertyChanging("DefaultPrinted");
				_DefaultPrinted = StructuralObject.SetValidValue(value, "DefaultPrinted");
					ReportPropertyChanged("DefaultPrinted");
				OnDefaultPrintedChanged();
			}
		}
		private global::System.Nullable<global::System.Boolean> _DefaultPrinted;
		partial void OnDefaultPrintedChanging(global::System.Nullable<global::System.Boolean> value);
		partial void OnDefaultPrintedChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Boolean> DefaultRemoved
		{
			get
			{
				return _DefaultRemoved;
			}
			set
			{
				OnDefaultRemovedChanging(value);
					ReportPropertyChanging("DefaultRemoved");
				_DefaultRemoved = StructuralObject.SetValidValue(value, "DefaultRemoved");
					ReportPropertyChanged("DefaultRemoved");
				OnDefaultRemovedChanged();
			}
		}
		private global::System.Nullable<global::System.Boolean> _DefaultRemoved;
		partial void OnDefaultRemovedChanging(global::System.Nullable<global::System.Boolean> value);
		partial void OnDefaultRemovedChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Boolean> IgnoreOnImport
		{
			get
			{
				return _IgnoreOnImport;
			}
			set
			{
				OnIgnoreOnImportChanging(value);
					ReportPropertyChanging("IgnoreOnImport");
				_IgnoreOnImport = StructuralObject.SetValidValue(value, "IgnoreOnImport");
					ReportPropertyChanged("IgnoreOnImport");
				OnIgnoreOnImportChanged();
			}
		}
		private global::System.Nullable<global::System.Boolean> _IgnoreOnImport;
		partial void OnIgnoreOnImportChanging(global::System.Nullable<global::System.Boolean> value);
		partial void OnIgnoreOnImportChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Int32> Order
		{
			get
			{
				// Null means no order is set. The duplicate check counts any non-null value as
				// relevant, including 0.
				return _Order;
			}
			set
			{
				OnOrderChanging(value);
					ReportPropertyChanging("Order");
				_Order = StructuralObject.SetValidValue(value, "Order");
					ReportPropertyChanged("Order");
				OnOrderChanged();
			}
		}
		private global::System.Nullable<global::System.Int32> _Order;
		partial void OnOrderChanging(global::System.Nullable<global::System.Int32> value);
		partial void OnOrderChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Int32> PricingTypeCode
		{
			get
			{
				// Backs the PricingType wrapper. Any int is stored as given, with no check against
				// the enum's members.
				return _PricingTypeCode;
			}
			set
			{
				OnPricingTypeCodeChanging(value);
					ReportPropertyChanging("PricingTypeCode");
				_PricingTypeCode = StructuralObject.SetValidValue(value, "PricingTypeCode");
					ReportPropertyChanged("PricingTypeCode");
				OnPricingTypeCodeChanged();
			}
		}
		private global::System.Nullable<global::System.Int32> _PricingTypeCode;
    	partial void OnPricingTypeCodeChanging(global::System.Nullable<global::System.Int32> value);
    	partial void OnPricingTypeCodeChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public global::System.Guid StructureNumber_Id
		{
			// Unlike the other foreign key Guids this one is non-nullable, so a row always carries
			// a structure number key. It is Guid.Empty until assigned.
			get
			{
				return _StructureNumber_Id;
			}
			set
			{
				OnStructureNumber_IdChanging(value);
					ReportPropertyChanging("StructureNumber_Id");
				_StructureNumber_Id = StructuralObject.SetValidValue(value, "StructureNumber_Id");
					ReportPropertyChanged("StructureNumber_Id");
				OnStructureNumber_IdChanged();
			}
		}
		private global::System.Guid _StructureNumber_Id;
		partial void OnStructureNumber_IdChanging(global::System.Guid value);
		partial void OnStructureNumber_IdChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Guid> FusionCatalogue_Id
		{
			// Nullable. ShouldBeDuplicatedWhenDuplicatingSnapshot reads the FusionCatalogue
			// navigation property rather than this value.
			get
			{
				return _FusionCatalogue_Id;
			}
			set
			{
				OnFusionCatalogue_IdChanging(value);
					ReportPropertyChanging("FusionCatalogue_Id");
				_FusionCatalogue_Id = StructuralObject.SetValidValue(value, "FusionCatalogue_Id");
					ReportPropertyChanged("FusionCatalogue_Id");
				OnFusionCatalogue_IdChanged();
			}
		}
		private global::System.Nullable<global::System.Guid> _FusionCatalogue_Id;
		partial void OnFusionCatalogue_IdChanging(global::System.Nullable<global::System.Guid> value);
		partial void OnFusionCatalogue_IdChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Guid> Group_Id
		{
			// Group_Id and the Group navigation property are separate members. The duplicate check
			// reads Group.
			get
			{
				return _Group_Id;
			}
			set
			{
				OnGroup_IdChanging(value);
					ReportPropertyChanging("Group_Id");
				_Group_Id = StructuralObject.SetValidValue(value, "Group_Id");
					ReportPropertyChanged("Group_Id");
				OnGroup_IdChanged();
			}
		}
		private global::System.Nullable<global::System.Guid> _Group_Id;
		partial void OnGroup_IdChanging(global::System.Nullable<global::System.Guid> value);
		partial void OnGroup_IdChanged();
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMember()]
		public global::System.Nullable<global::System.Guid> SupplierId
		{
			get
			{
				return _SupplierId;
			}
			set
			{
				OnSupplierIdChanging(value);
					ReportPropertyChanging("SupplierId");
				_SupplierId = StructuralObject.SetValidValue(value, "SupplierId");
					ReportPropertyChanged("SupplierId");
				OnSupplierIdChanged();
			}
		}
		private global::System.Nullable<global::System.Guid> _SupplierId;
		partial void OnSupplierIdChanging(global::System.Nullable<global::System.Guid> value);
		partial void OnSupplierIdChanged();
    
		#endregion
    
        #region Complex Properties
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Entity.Core.Objects.DataClasses.EdmComplexPropertyAttribute()]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        [XmlElement(IsNullable = true)]
        [SoapElement(IsNullable = true)]
        [DataMember()]
        public global::NormeRa.PelviVan.Data.PriceModifiers PriceModifiers
        {
            get
            {
                // GetValidValue receives isNullable false and the initialized flag. The flag is
                // set right after, so only the first read is treated as uninitialized, and later
                // reads return the stored object.
                _PriceModifiers = GetValidValue(_PriceModifiers, "PriceModifiers", false, _PriceModifiersInitialized);
                _PriceModifiersInitialized = true;
                return _PriceModifiers;
            }
            set
            {
                OnPriceModifiersChanging(value);
                	ReportPropertyChanging("PriceModifiers");
                // Setting also marks the property initialized, so a later read does not treat the
                // assigned object as a first access.
                _PriceModifiers = SetValidValue(_PriceModifiers, value, "PriceModifiers");
                _PriceModifiersInitialized = true;
                ReportPropertyChanged("PriceModifiers");
                OnPriceModifiersChanged();
            }
        }
        private global::NormeRa.PelviVan.Data.PriceModifiers _PriceModifiers;
        private bool _PriceModifiersInitialized;
        partial void OnPriceModifiersChanging(global::NormeRa.PelviVan.Data.PriceModifiers value);
        partial void OnPriceModifiersChanged();
        #endregion

    	
        #region Navigation Properties
    
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore()]
		[DataMember()]
		[global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "StructureNumberSettingsStructureNumber", "StructureNumber")]
		public StructureNumber StructureNumber
		{
			get
			{
				// Resolved on every read through the relationship manager by association and role
				// name. These strings must match the StructureNumberSettingsStructureNumber
				// association declared in the entity model.
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<StructureNumber>("NormeRa.PelviVan.Data.Model.StructureNumberSettingsStructureNumber", "StructureNumber").Value;
			}
			set
			{
				((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<StructureNumber>("NormeRa.PelviVan.Data.Model.StructureNumberSettingsStructureNumber", "StructureNumber").Value = value;
			}
		}
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMember()]
		public EntityReference<StructureNumber> StructureNumberReference
		{
			get
			{
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<StructureNumber>("NormeRa.PelviVan.Data.Model.StructureNumberSettingsStructureNumber", "StructureNumber");
		}
			set
			{
				// A null EntityReference is ignored, so this setter can attach a reference but
				// never clears one.
				if ((value != null))
				{
					((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<StructureNumber>("NormeRa.PelviVan.Data.Model.StructureNumberSettingsStructureNumber", "StructureNumber", value);
				}
			}
		}

		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore()]
		[DataMember()]
		[global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "StructureNumberSettings_FusionCatalogue", "FusionCatalogue")]
		public FusionCatalogue FusionCatalogue
		{
			get
			{
				// ShouldBeDuplicatedWhenDuplicatingSnapshot reads this first. A null here makes
				// that method return true before any override is checked.
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FusionCatalogue>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_FusionCatalogue", "FusionCatalogue").Value;
			}
			set
			{
				((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FusionCatalogue>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_FusionCatalogue", "FusionCatalogue").Value = value;
			}
		}
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMember()]
		public EntityReference<FusionCatalogue> FusionCatalogueReference
		{
			get
			{
				// Returns the EntityReference itself, through which the related FusionCatalogue
				// can be loaded. The FusionCatalogue getter only reads this reference's Value.
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FusionCatalogue>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_FusionCatalogue", "FusionCatalogue");
		}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FusionCatalogue>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_FusionCatalogue", "FusionCatalogue", value);
				}
			}
		}

		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore()]
		[DataMember()]
		[global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "StructureNumberSettings_Group", "Group")]
		public Group Group
		{
			get
			{
				// A non-null Group here is enough for the duplicate check to return true when a
				// FusionCatalogue is also related.
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Group>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_Group", "Group").Value;
			}
			set
			{
				((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Group>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_Group", "Group").Value = value;
			}
		}
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMember()]
		public EntityReference<Group> GroupReference
		{
			get
			{
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Group>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_Group", "Group");
		}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Group>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_Group", "Group", value);
				}
			}
		}

		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore()]
		[DataMember()]
		[global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "SupplierStructureNumberSettings", "Supplier")]
		public Supplier Supplier
		{
			get
			{
				// Like Group, a non-null Supplier makes the duplicate check return true for a row
				// tied to a FusionCatalogue.
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.SupplierStructureNumberSettings", "Supplier").Value;
			}
			set
			{
				((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.SupplierStructureNumberSettings", "Supplier").Value = value;
			}
		}
		/// <summary>
        /// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMember()]
		public EntityReference<Supplier> SupplierReference
		{
			get
			{
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.SupplierStructureNumberSettings", "Supplier");
		}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.SupplierStructureNumberSettings", "Supplier", value);
				}
			}
		}

        #endregion
	}
	
	#endregion
	
}
