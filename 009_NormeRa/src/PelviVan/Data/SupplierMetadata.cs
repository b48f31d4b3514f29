/*
 * Maps a supplier metadata row, a Key/Value pair of strings, onto an Entity Framework
 * EntityObject. The entry points to its Supplier through the non-nullable SupplierId foreign key,
 * and can also be tied to a Transaction and a TransactionUnion through nullable ids. Scalar
 * setters follow the same tracking order as Supplier's. Each relationship appears twice: as the
 * related entity and as its EntityReference, both read from the RelationshipManager.
 */
namespace NormeRa.PelviVan.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="SupplierMetadata")]
    public partial class SupplierMetadata : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new SupplierMetadata object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        /// <param name="key">Initial value of the Key property.</param>
        /// <param name="supplierId">Initial value of the SupplierId property.</param>
        public static SupplierMetadata CreateSupplierMetadata(global::System.Guid id, global::System.String value, global::System.String key, global::System.Guid supplierId)
        {
            // The factory sets the SupplierId foreign key but not the Supplier navigation
            // property. It leaves TransactionId and TransactionUnionId null.
            return new SupplierMetadata
            {
                Id = id,
                Value = value,
                Key = key,
                SupplierId = supplierId
            };
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// Id is the entity key that identifies this entry in change tracking.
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
                // The equality check means assigning the same Guid reports no change. Every other
                // setter here reports on each assignment.
                if (_Id != value)
                {
                    OnIdChanging(value);
                    // The old value must still be in the field when ReportPropertyChanging runs,
                    // so the order of these three lines matters.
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
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Value
        {
            get
            {
                return _Value;
            }
            set
            {
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                // false rejects null, so Value must be at least an empty string.
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private global::System.String _Value;
        partial void OnValueChanging(global::System.String value);
        partial void OnValueChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Key
        {
            get
            {
                return _Key;
            }
            set
            {
                OnKeyChanging(value);
                ReportPropertyChanging("Key");
                // Also non-nullable. Display compares it with SendingTermsKey exactly, so a key
                // such as "Sending_Terms" is shown raw.
                _Key = StructuralObject.SetValidValue(value, false, "Key");
                ReportPropertyChanged("Key");
                OnKeyChanged();
            }
        }
        private global::System.String _Key;
        partial void OnKeyChanging(global::System.String value);
        partial void OnKeyChanged();
    
        /// <summary>
        /// null means no transaction is linked, and SetValidValue accepts it because the type is
        /// nullable.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> TransactionId
        {
            get
            {
                return _TransactionId;
            }
            set
            {
                OnTransactionIdChanging(value);
                ReportPropertyChanging("TransactionId");
                _TransactionId = StructuralObject.SetValidValue(value, "TransactionId");
                ReportPropertyChanged("TransactionId");
                OnTransactionIdChanged();
            }
        }
        private Nullable<global::System.Guid> _TransactionId;
        partial void OnTransactionIdChanging(Nullable<global::System.Guid> value);
        partial void OnTransactionIdChanged();
    
        /// <summary>
        /// Non-nullable foreign key to the owning supplier. Until it is assigned it holds
        /// Guid.Empty.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid SupplierId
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
        private global::System.Guid _SupplierId;
        partial void OnSupplierIdChanging(global::System.Guid value);
        partial void OnSupplierIdChanged();
    
        /// <summary>
        /// Nullable like TransactionId. null means no transaction union is linked.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> TransactionUnionId
        {
            get
            {
                return _TransactionUnionId;
            }
            set
            {
                OnTransactionUnionIdChanging(value);
                ReportPropertyChanging("TransactionUnionId");
                _TransactionUnionId = StructuralObject.SetValidValue(value, "TransactionUnionId");
                ReportPropertyChanged("TransactionUnionId");
                OnTransactionUnionIdChanged();
            }
        }
        private Nullable<global::System.Guid> _TransactionUnionId;
        partial void OnTransactionUnionIdChanging(Nullable<global::System.Guid> value);
        partial void OnTransactionUnionIdChanged();
    
        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionSupplierMetadata", "Transaction")]
        public Transaction Transaction
        {
            get
            {
                // Returns the Value of the reference. That is null when nothing is linked or the
                // transaction has not been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionSupplierMetadata", "Transaction").Value;
            }
            // Setting Value links the given transaction or replaces the current one, and null
            // removes the link. Unlike the Reference setters, null is not ignored here.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionSupplierMetadata", "Transaction").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Transaction> TransactionReference
        {
            // Returns the EntityReference itself, which offers Load and IsLoaded for fetching the
            // transaction on demand. BrowsableAttribute(false) hides it from property grids, but
            // it stays in the data contract.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionSupplierMetadata", "Transaction");
            }
            set
            {
                // A null reference is ignored. A non-null one goes to InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionSupplierMetadata", "Transaction", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Supplier_SupplierMetadata", "Supplier")]
        public Supplier Supplier
        {
            get
            {
                // Uses Supplier_SupplierMetadata, the same relationship as
                // Supplier.SupplierMetadata, so changing this side also updates that collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.Supplier_SupplierMetadata", "Supplier").Value;
            }
            // Assigning null unlinks the supplier, unlike SupplierReference, whose setter ignores
            // null.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.Supplier_SupplierMetadata", "Supplier").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Supplier> SupplierReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.Supplier_SupplierMetadata", "Supplier");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.Supplier_SupplierMetadata", "Supplier", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionUnionSupplierMetadata", "TransactionUnion")]
        public TransactionUnion TransactionUnion
        {
            get
            {
                // Reads the union's Value, which is null when none is linked or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.TransactionUnionSupplierMetadata", "TransactionUnion").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.TransactionUnionSupplierMetadata", "TransactionUnion").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<TransactionUnion> TransactionUnionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.TransactionUnionSupplierMetadata", "TransactionUnion");
            }
            set
            {
                // As with the other references, null is ignored and the link stays.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.TransactionUnionSupplierMetadata", "TransactionUnion", value);
                }
            }
        }
        #endregion
    }
}
