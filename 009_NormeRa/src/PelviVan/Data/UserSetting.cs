/*
 * Entity for a user setting: a Guid key, a required string key and value, an IsSingle flag, and a
 * reference to the owning user through the UserUserSetting relationship. Scalar setters report
 * each change to the change tracker around validation. The user is reached either directly through
 * User or through UserReference, which exposes the underlying EntityReference.
 */
#pragma warning disable 1591

namespace NormeRa.PelviVan.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="UserSetting")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class UserSetting : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new UserSetting object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="key">Initial value of the Key property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        /// <param name="isSingle">Initial value of the IsSingle property.</param>
        public static UserSetting CreateUserSetting(global::System.Guid id, global::System.String key, global::System.String value, global::System.Boolean isSingle)
        {
            // Object initializers run the setters, so a null key or value makes creation throw.
            return new UserSetting {Id = id, Key = key, Value = value, IsSingle = isSingle};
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
                // Only a different Id raises change events; reassigning the current key does
                // nothing.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Key
        {
            get
            {
                return _Key;
            }
            // Unlike Id, this setter reports a change on every assignment, even when the text is
            // the same.
            set
            {
                ReportPropertyChanging("Key");
                // The false argument makes Key non-nullable, so a null key is rejected at
                // assignment.
                _Key = StructuralObject.SetValidValue(value, false, "Key");
                ReportPropertyChanged("Key");
            }
        }
        private global::System.String _Key;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                ReportPropertyChanging("Value");
                // Value is also non-nullable, so an empty setting has to be stored as an empty
                // string rather than null.
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
            }
        }
        private global::System.String _Value;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsSingle
        {
            // IsSingle has no equality guard either, so assigning the current flag still raises
            // change events.
            get
            {
                return _IsSingle;
            }
            set
            {
                ReportPropertyChanging("IsSingle");
                _IsSingle = StructuralObject.SetValidValue(value, "IsSingle");
                ReportPropertyChanged("IsSingle");
            }
        }
        private global::System.Boolean _IsSingle;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UserUserSetting", "User")]
        public User User
        {
            get
            {
                // Reads the related user through the reference's Value, which is null when no user
                // is related.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.UserUserSetting", "User").Value;
            }
            // Assigning sets the reference's Value, which changes the relationship; assigning null
            // detaches the setting from its user.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.UserUserSetting", "User").Value = value;
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<User> UserReference
        {
            get
            {
                // Returns the reference itself, so callers can call Load or inspect the
                // relationship instead of only reading the user.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.UserUserSetting", "User");
            }
            set
            {
                // A null assignment is ignored, so the existing reference object stays in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("NormeRa.PelviVan.Data.Model.UserUserSetting", "User", value);
                }
            }
        }

        #endregion

    }
    
}
#pragma warning restore 1591
