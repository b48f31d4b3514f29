/*
 * Maps an entity that ties a Group and a UserGroup to PriceModifiers stored as a complex property,
 * giving price modifiers for one pairing. The factory requires a non-null PriceModifiers object.
 * The conversion method flattens the related user group's Id and Name, together with the converted
 * modifiers, into a UserGroupSpecificGroupSettingsCom. Both relations are reached through Entity
 * Framework's relationship manager, so they are only available once they have been set or loaded.
 */
namespace NormeRa.PelviVan.Data
{

using System;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using NormeRa.PelviVan.NormeRaService;

    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="UserGroupSpecificGroupSettings")]
    public partial class UserGroupSpecificGroupSettings : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new UserGroupSpecificGroupSettings object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="priceModifiers">Initial value of the PriceModifiers property.</param>
        public static UserGroupSpecificGroupSettings CreateUserGroupSpecificGroupSettings(global::System.Guid id, global::NormeRa.PelviVan.Data.PriceModifiers priceModifiers)
        {
            UserGroupSpecificGroupSettings userGroupSpecificGroupSettings = new UserGroupSpecificGroupSettings();
            userGroupSpecificGroupSettings.Id = id;
            // VerifyComplexObjectIsNotNull throws when priceModifiers is null, so a row built here
            // always starts with modifiers.
            userGroupSpecificGroupSettings.PriceModifiers = StructuralObject.VerifyComplexObjectIsNotNull(priceModifiers, "PriceModifiers");
            return userGroupSpecificGroupSettings;
        }
        #endregion

        #region Conversion Methods
        public UserGroupSpecificGroupSettingsCom ToUserGroupSpecificGroupSettingsCom()
        {
            // UserGroup must be set or loaded, because a null reference makes UserGroup.Id throw;
            // Group is not included in the result.
            return new UserGroupSpecificGroupSettingsCom
            {
                UserGroupId = UserGroup.Id, UserGroupName = UserGroup.Name,
                PriceModifiers = PriceModifiers.ToPriceModifiersNullableCom()
            };
        }
        #endregion

        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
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
                // Id raises its hooks and notifications only when the value actually changes.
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
        
        #endregion
    
        #region Complex Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmComplexPropertyAttribute()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlElement(IsNullable=true)]
        [SoapElement(IsNullable=true)]
        [DataMemberAttribute()]
        public global::NormeRa.PelviVan.Data.PriceModifiers PriceModifiers
        {
            get
            {
                // The initialized flag is passed so that GetValidValue can treat the first read
                // specially, and it is set after every read or write. From then on, reads return
                // the stored object through the same call.
                _PriceModifiers = GetValidValue(_PriceModifiers, "PriceModifiers", false, _PriceModifiersInitialized);
                _PriceModifiersInitialized = true;
                return _PriceModifiers;
            }
            set
            {
                OnPriceModifiersChanging();
                ReportPropertyChanging("PriceModifiers");
                // SetValidValue replaces the complex object held for this entity. The surrounding
                // ReportPropertyChanging and ReportPropertyChanged calls let the change tracker
                // record the swap.
                _PriceModifiers = SetValidValue(_PriceModifiers, value, "PriceModifiers");
                _PriceModifiersInitialized = true;
                ReportPropertyChanged("PriceModifiers");
                OnPriceModifiersChanged();
            }
        }
        private global::NormeRa.PelviVan.Data.PriceModifiers _PriceModifiers;
        private bool _PriceModifiersInitialized;
        partial void OnPriceModifiersChanging();
        partial void OnPriceModifiersChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GroupUserGroupSpecificGroupSettings", "Group")]
        public global::NormeRa.PelviVan.Data.Group Group
        {
            get
            {
                // Returns the related Group, which is null when the reference has not been set or
                // loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupUserGroupSpecificGroupSettings", "Group").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupUserGroupSpecificGroupSettings", "Group").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<global::NormeRa.PelviVan.Data.Group> GroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupUserGroupSpecificGroupSettings", "Group");
            }
            set
            {
                // A null reference is ignored; a non-null one initializes the relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupUserGroupSpecificGroupSettings", "Group", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UserGroup_UserGroupSpecificGroupSettings", "UserGroup")]
        public global::NormeRa.PelviVan.Data.UserGroup UserGroup
        {
            get
            {
                // Returns the related UserGroup, which the conversion method reads directly. It is
                // null when the reference has not been set or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.UserGroup>("NormeRa.PelviVan.Data.Model.UserGroup_UserGroupSpecificGroupSettings", "UserGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.UserGroup>("NormeRa.PelviVan.Data.Model.UserGroup_UserGroupSpecificGroupSettings", "UserGroup").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<global::NormeRa.PelviVan.Data.UserGroup> UserGroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.UserGroup>("NormeRa.PelviVan.Data.Model.UserGroup_UserGroupSpecificGroupSettings", "UserGroup");
            }
            set
            {
                // A null reference is ignored; a non-null one is passed to
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.UserGroup>("NormeRa.PelviVan.Data.Model.UserGroup_UserGroupSpecificGroupSettings", "UserGroup", value);
                }
            }
        }

        #endregion
    }
}
