/*
 * Maps the Supplier row onto an Entity Framework EntityObject. Each column is a property backed by
 * a private field, and each relationship is a navigation property served by the entity's
 * RelationshipManager. Every scalar setter keeps one order: partial Changing hook,
 * ReportPropertyChanging, validation and assignment through StructuralObject.SetValidValue,
 * ReportPropertyChanged, partial Changed hook. The class attributes tie the type to the model's
 * Supplier entity and to data-contract serialization, with IsReference=true so shared and cyclic
 * references survive.
 */
namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Supplier")]
    public partial class Supplier : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Supplier object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="serviceUrl">Initial value of the ServiceUrl property.</param>
        /// <param name="useCurrentUserCredentials">Initial value of the UseCurrentUserCredentials property.</param>
        /// <param name="isDefault">Initial value of the IsDefault property.</param>
        /// <param name="enableSecurity">Initial value of the EnableSecurity property.</param>
        /// <param name="noNotificationsForReports">Initial value of the NoNotificationsForReports property.</param>
        /// <param name="supplierTypeCode">Initial value of the SupplierTypeCode property.</param>
        /// <param name="deliveryAddressCode">Initial value of the DeliveryAddressCode property.</param>
        public static Supplier CreateSupplier(global::System.Guid id, global::System.String name, global::System.String serviceUrl, global::System.Boolean useCurrentUserCredentials, global::System.Boolean isDefault, global::System.Boolean enableSecurity, global::System.Boolean noNotificationsForReports, global::System.Int16 supplierTypeCode, global::System.Int16 deliveryAddressCode)
        {
            // The initializer first runs the parameterless constructor, which sets Name and
            // ServiceUrl to "", and then overwrites both. Username and Password are not
            // parameters, so they stay null, and ResellerNumber keeps its field initializer "".
            return new Supplier
            {
                Id = id,
                Name = name,
                ServiceUrl = serviceUrl,
                UseCurrentUserCredentials = useCurrentUserCredentials,
                IsDefault = isDefault,
                EnableSecurity = enableSecurity,
                NoNotificationsForReports = noNotificationsForReports,
                SupplierTypeCode = supplierTypeCode,
                DeliveryAddressCode = deliveryAddressCode
            };
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// EntityKeyProperty=true makes Id the entity key, the value that identifies this row to
        /// change tracking and to every relationship.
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
                // Only Id checks for an equal value before reporting, so assigning the same Guid
                // does nothing. All other setters report a change on every assignment, even an
                // unchanged one.
                if (_Id != value)
                {
                    OnIdChanging(value);
                    // ReportPropertyChanging has to run before the field changes so change
                    // tracking still sees the old value. ReportPropertyChanged afterwards records
                    // the new one.
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }
        private global::System.Guid _Id;
        /// <summary>
        /// If no part of the class implements these partial hooks, the compiler drops them along
        /// with their calls, so they cost nothing.
        /// </summary>
        partial void OnIdChanging(global::System.Guid value);
        partial void OnIdChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // Passing false marks Name as non-nullable, so SetValidValue throws on null. An
                // empty string is accepted, which is why the constructor uses "".
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ServiceUrl
        {
            get
            {
                return _ServiceUrl;
            }
            set
            {
                OnServiceUrlChanging(value);
                ReportPropertyChanging("ServiceUrl");
                // Non-nullable like Name. The value "-" is stored as given, and IsActiveSupplier
                // treats it the same as an empty URL.
                _ServiceUrl = StructuralObject.SetValidValue(value, false, "ServiceUrl");
                ReportPropertyChanged("ServiceUrl");
                OnServiceUrlChanged();
            }
        }
        private global::System.String _ServiceUrl;
        partial void OnServiceUrlChanging(global::System.String value);
        partial void OnServiceUrlChanged();
    
        /// <summary>
        /// Username and Password are the only nullable strings in this class. Their setters pass
        /// true, so null is stored as is.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Username
        {
            get
            {
                return _Username;
            }
            set
            {
                OnUsernameChanging(value);
                ReportPropertyChanging("Username");
                // true is the nullability flag. Changing it to false would make assigning null
                // throw.
                _Username = StructuralObject.SetValidValue(value, true, "Username");
                ReportPropertyChanged("Username");
                OnUsernameChanged();
            }
        }
        private global::System.String _Username;
        partial void OnUsernameChanging(global::System.String value);
        partial void OnUsernameChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Password
        {
            get
            {
                return _Password;
            }
            set
            {
                OnPasswordChanging(value);
                ReportPropertyChanging("Password");
                _Password = StructuralObject.SetValidValue(value, true, "Password");
                ReportPropertyChanged("Password");
                OnPasswordChanged();
            }
        }
        private global::System.String _Password;
        partial void OnPasswordChanging(global::System.String value);
        partial void OnPasswordChanged();
    
        /// <summary>
        /// When true, GetCalculatedResellerNumber takes the number from the given user and ignores
        /// ResellerNumber.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean UseCurrentUserCredentials
        {
            get
            {
                return _UseCurrentUserCredentials;
            }
            set
            {
                OnUseCurrentUserCredentialsChanging(value);
                ReportPropertyChanging("UseCurrentUserCredentials");
                // Value types need no nullability flag, so this SetValidValue overload takes only
                // the value and the property name.
                _UseCurrentUserCredentials = StructuralObject.SetValidValue(value, "UseCurrentUserCredentials");
                ReportPropertyChanged("UseCurrentUserCredentials");
                OnUseCurrentUserCredentialsChanged();
            }
        }
        private global::System.Boolean _UseCurrentUserCredentials;
        partial void OnUseCurrentUserCredentialsChanging(global::System.Boolean value);
        partial void OnUseCurrentUserCredentialsChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsDefault
        {
            get
            {
                return _IsDefault;
            }
            set
            {
                OnIsDefaultChanging(value);
                ReportPropertyChanging("IsDefault");
                _IsDefault = StructuralObject.SetValidValue(value, "IsDefault");
                ReportPropertyChanged("IsDefault");
                OnIsDefaultChanged();
            }
        }
        private global::System.Boolean _IsDefault;
        partial void OnIsDefaultChanging(global::System.Boolean value);
        partial void OnIsDefaultChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean EnableSecurity
        {
            get
            {
                return _EnableSecurity;
            }
            set
            {
                OnEnableSecurityChanging(value);
                ReportPropertyChanging("EnableSecurity");
                _EnableSecurity = StructuralObject.SetValidValue(value, "EnableSecurity");
                ReportPropertyChanged("EnableSecurity");
                OnEnableSecurityChanged();
            }
        }
        private global::System.Boolean _EnableSecurity;
        partial void OnEnableSecurityChanging(global::System.Boolean value);
        partial void OnEnableSecurityChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean NoNotificationsForReports
        {
            get
            {
                return _NoNotificationsForReports;
            }
            set
            {
                OnNoNotificationsForReportsChanging(value);
                ReportPropertyChanging("NoNotificationsForReports");
                _NoNotificationsForReports = StructuralObject.SetValidValue(value, "NoNotificationsForReports");
                ReportPropertyChanged("NoNotificationsForReports");
                OnNoNotificationsForReportsChanged();
            }
        }
        private global::System.Boolean _NoNotificationsForReports;
        partial void OnNoNotificationsForReportsChanging(global::System.Boolean value);
        partial void OnNoNotificationsForReportsChanged();
    
        /// <summary>
        /// Non-nullable, so the field starts as "" instead of null. CreateSupplier never sets it,
        /// so a supplier built that way keeps "" until it is assigned.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ResellerNumber
        {
            get
            {
                return _ResellerNumber;
            }
            set
            {
                OnResellerNumberChanging(value);
                ReportPropertyChanging("ResellerNumber");
                _ResellerNumber = StructuralObject.SetValidValue(value, false, "ResellerNumber");
                ReportPropertyChanged("ResellerNumber");
                OnResellerNumberChanged();
            }
        }
        private global::System.String _ResellerNumber = "";
        partial void OnResellerNumberChanging(global::System.String value);
        partial void OnResellerNumberChanged();
    
        /// <summary>
        /// Holds a SupplierType code: 0 service, 1 report based, 2 disabled. The column accepts any
        /// short, but IsActiveSupplier and GetImplementation throw on any other value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int16 SupplierTypeCode
        {
            get
            {
                return _SupplierTypeCode;
            }
            set
            {
                OnSupplierTypeCodeChanging(value);
                ReportPropertyChanging("SupplierTypeCode");
                _SupplierTypeCode = StructuralObject.SetValidValue(value, "SupplierTypeCode");
                ReportPropertyChanged("SupplierTypeCode");
                OnSupplierTypeCodeChanged();
            }
        }
        private global::System.Int16 _SupplierTypeCode;
        partial void OnSupplierTypeCodeChanging(global::System.Int16 value);
        partial void OnSupplierTypeCodeChanged();
    
        /// <summary>
        /// Holds a SupplierDeliveryAddressType code: 0 customer delivery address, 1 reseller
        /// address. DeliveryAddressType reads and writes this same field.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int16 DeliveryAddressCode
        {
            get
            {
                return _DeliveryAddressCode;
            }
            set
            {
                OnDeliveryAddressCodeChanging(value);
                ReportPropertyChanging("DeliveryAddressCode");
                _DeliveryAddressCode = StructuralObject.SetValidValue(value, "DeliveryAddressCode");
                ReportPropertyChanged("DeliveryAddressCode");
                OnDeliveryAddressCodeChanged();
            }
        }
        private global::System.Int16 _DeliveryAddressCode;
        partial void OnDeliveryAddressCodeChanging(global::System.Int16 value);
        partial void OnDeliveryAddressCodeChanged();
    
        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Supplier_FusionCatalogue", "FusionCatalogue")]
        public EntityCollection<FusionCatalogue> FusionCatalogue
        {
            // Navigation properties are left out of XML and SOAP serialization but included in
            // data-contract serialization.
            get
            {
                // No field holds the collection. Each read asks the RelationshipManager using the
                // fully qualified relationship name and the target role, and both strings must
                // match the model.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FusionCatalogue>("NormeRa.PelviVan.Data.Model.Supplier_FusionCatalogue", "FusionCatalogue");
            }
            set
            {
                // Assigning null is silently ignored and the current collection stays. A non-null
                // collection is passed to InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FusionCatalogue>("NormeRa.PelviVan.Data.Model.Supplier_FusionCatalogue", "FusionCatalogue", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "SupplierStructureNumberSettings", "StructureNumberSettings")]
        public EntityCollection<StructureNumberSettings> StructureNumberSettings
        {
            get
            {
                // The name string repeats the attribute's namespace and relationship name joined
                // with a dot. Renaming one without the other breaks the lookup.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StructureNumberSettings>("NormeRa.PelviVan.Data.Model.SupplierStructureNumberSettings", "StructureNumberSettings");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StructureNumberSettings>("NormeRa.PelviVan.Data.Model.SupplierStructureNumberSettings", "StructureNumberSettings", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Supplier_SupplierMetadata", "SupplierMetadata")]
        public EntityCollection<SupplierMetadata> SupplierMetadata
        {
            get
            {
                // These are the key/value entries whose Supplier reference points back here.
                // Setting SupplierMetadata.Supplier on an entry adds it to this collection,
                // because both ends share Supplier_SupplierMetadata.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SupplierMetadata>("NormeRa.PelviVan.Data.Model.Supplier_SupplierMetadata", "SupplierMetadata");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SupplierMetadata>("NormeRa.PelviVan.Data.Model.Supplier_SupplierMetadata", "SupplierMetadata", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "SupplierTransactionAttachment", "TransactionAttachment")]
        public EntityCollection<TransactionAttachment> TransactionAttachments
        {
            get
            {
                // The property name is plural, but the role string is the singular
                // TransactionAttachment. The role, not the property name, has to match the model.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TransactionAttachment>("NormeRa.PelviVan.Data.Model.SupplierTransactionAttachment", "TransactionAttachment");
            }
            set
            {
                // As with the other collections, null leaves the relationship untouched.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TransactionAttachment>("NormeRa.PelviVan.Data.Model.SupplierTransactionAttachment", "TransactionAttachment", value);
                }
            }
        }
        #endregion
    }
}
