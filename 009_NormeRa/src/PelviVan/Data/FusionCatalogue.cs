/*
 * Represents a catalogue identified by an integer FusionId, optionally tied to a Supplier and
 * linked to structure number settings and price lists. GetCalculatedSupplier gives the assigned
 * supplier or, failing that, the repository's default. ArchiveClone prepares a catalogue for
 * another context: it reuses an existing one with the same FusionId there, or builds a new
 * detached copy. The remaining members are entity properties and relationship accessors.
 */
namespace NormeRa.PelviVan.Data
{
    using NormeRa.PelviVan.Interfaces;
    using System;
    using System.ComponentModel;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;


    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="FusionCatalogue")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class FusionCatalogue : EntityObject
    {
        /// <summary>
        /// Falls back to the default supplier when the Supplier reference holds no value; the
        /// catalogue itself is not changed.
        /// </summary>
        public Supplier GetCalculatedSupplier(ISalesDataContext context)
        {
            return Supplier ?? context.SupplierRepository.GetDefaultSupplier();
        }
        
        /// <summary>
        /// Matches on FusionId rather than Id, so a catalogue already present in the destination is
        /// returned as is and no duplicate is made.
        /// </summary>
        public FusionCatalogue ArchiveClone(ISalesDataContext destinationContext)
        {
            // If several catalogues share the FusionId, the first one returned by the query wins.
            var existingEntity = destinationContext.GetQuery<FusionCatalogue>().FirstOrDefault(o => o.FusionId == FusionId);
            if (existingEntity != null) return existingEntity;

            // The copy gets a new Id and only FusionId and Name. SupplierId, Supplier, price lists
            // and structure number settings are left empty, and the copy is not added to the
            // destination context here.
            return new FusionCatalogue()
            {
                Id = Guid.NewGuid(),
                FusionId = FusionId,
                Name = Name,
            };
        }
        
        /// <summary>
        /// Create a new FusionCatalogue object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="fusionId">Initial value of the FusionId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static FusionCatalogue CreateFusionCatalogue(global::System.Guid id, global::System.Int32 fusionId, string name)
        {
            FusionCatalogue fusionCatalogue = new FusionCatalogue();
            fusionCatalogue.Id = id;
            fusionCatalogue.FusionId = fusionId;
            fusionCatalogue.Name = name;
            return fusionCatalogue;
        }
        #region Primitive Properties
    	
        /// <summary>
        /// Entity key. Setting the same value again raises no change notifications.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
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
        /// Unlike Id, this setter raises change notifications even when the value is unchanged.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 FusionId
        {
            get
            {
                return _FusionId;
            }
            set
            {
                OnFusionIdChanging(value);
                ReportPropertyChanging("FusionId");
                _FusionId = StructuralObject.SetValidValue(value, "FusionId");
                ReportPropertyChanged("FusionId");
                OnFusionIdChanged();
            }
        }
        private global::System.Int32 _FusionId;
        partial void OnFusionIdChanging(global::System.Int32 value);
        partial void OnFusionIdChanged();
    
        /// <summary>
        /// Cannot be null; SetValidValue throws on null because isNullable is false.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
    
        /// <summary>
        /// Nullable scalar; a catalogue may have no supplier id.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> SupplierId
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
        private Nullable<global::System.Guid> _SupplierId;
        partial void OnSupplierIdChanging(Nullable<global::System.Guid> value);
        partial void OnSupplierIdChanged();

        #endregion

    
        #region Navigation Properties

        /// <summary>
        /// Structure number settings linked to this catalogue. Assigning null is ignored.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "StructureNumberSettings_FusionCatalogue", "StructureNumberSettings")]
        public EntityCollection<StructureNumberSettings> StructureNumberSettings
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StructureNumberSettings>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_FusionCatalogue", "StructureNumberSettings");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StructureNumberSettings>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_FusionCatalogue", "StructureNumberSettings", value);
                }
            }
        }


        /// <summary>
        /// Reads and writes the Value of the supplier EntityReference; reading yields null when the
        /// reference holds no entity.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Supplier_FusionCatalogue", "Supplier")]
        public Supplier Supplier
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.Supplier_FusionCatalogue", "Supplier").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.Supplier_FusionCatalogue", "Supplier").Value = value;
            }
        }

        /// <summary>
        /// Hidden from property browsers. Assigning null is ignored, so the reference object itself
        /// cannot be cleared this way.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Supplier> SupplierReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.Supplier_FusionCatalogue", "Supplier");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.Supplier_FusionCatalogue", "Supplier", value);
                }
            }
        }


        /// <summary>
        /// Price lists linked to this catalogue. Assigning null is ignored.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "PriceList_FusionCatalogue", "PriceList")]
        public EntityCollection<PriceList> PriceLists
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PriceList>("NormeRa.PelviVan.Data.Model.PriceList_FusionCatalogue", "PriceList");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PriceList>("NormeRa.PelviVan.Data.Model.PriceList_FusionCatalogue", "PriceList", value);
                }
            }
        }

        #endregion

    }
}
