/*
 * Entity for a user group in the Entity Framework object model, holding a Guid key, a required
 * name, and relationship collections for users, privileges, group text values and group-specific
 * settings. Property setters report each change to the change tracker, and the collections come
 * from the entity's relationship manager. The IUserGroup members expose those collections as plain
 * sequences and add privilege checks and membership changes. They also read and write general text
 * values, where a read falls back to the text's default when the group has no value of its own.
 */
#pragma warning disable 1591

namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="UserGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class UserGroup : EntityObject, NormeRa.UserManagement.IUserGroup
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new UserGroup object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static UserGroup CreateUserGroup(global::System.Guid id, global::System.String name)
        {
            // Object initializers run the setters, so each value goes through change reporting and
            // validation, and a null name throws here.
            return new UserGroup {Id = id, Name = name};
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
                // Only a different value raises change events; reassigning the current key does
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
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // The false argument marks the name as non-nullable, so a null name is rejected at
                // assignment rather than at save time.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Members of the group, read and written through the relationship manager. XmlIgnore and
        /// SoapIgnore keep the collection out of XML and SOAP serialization, while DataMember keeps
        /// it in data contract serialization.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "User_UserGroup", "User")]
        public EntityCollection<User> Users
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<User>("NormeRa.PelviVan.Data.Model.User_UserGroup", "User");
            }
            set
            {
                // A null assignment is ignored, so the existing collection is never replaced by
                // nothing.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<User>("NormeRa.PelviVan.Data.Model.User_UserGroup", "User", value);
                }
            }
        }
    
        /// <summary>
        /// Privileges granted to the group; HasPrivilege and the add and remove methods below all
        /// act on this collection.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UserPrivilege_UserGroup", "UserPrivilege")]
        public EntityCollection<UserPrivilege> Privileges
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserPrivilege>("NormeRa.PelviVan.Data.Model.UserPrivilege_UserGroup", "UserPrivilege");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserPrivilege>("NormeRa.PelviVan.Data.Model.UserPrivilege_UserGroup", "UserPrivilege", value);
                }
            }
        }
    
        /// <summary>
        /// Group-specific general text values, read by GetGeneralTextValue and updated or extended
        /// by SetGeneralTexts.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UserGroupUserGroupGeneralTextValue", "UserGroupGeneralTextValue")]
        public EntityCollection<UserGroupGeneralTextValue> UserGroupGeneralTextValues
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserGroupGeneralTextValue>("NormeRa.PelviVan.Data.Model.UserGroupUserGroupGeneralTextValue", "UserGroupGeneralTextValue");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserGroupGeneralTextValue>("NormeRa.PelviVan.Data.Model.UserGroupUserGroupGeneralTextValue", "UserGroupGeneralTextValue", value);
                }
            }
        }
    
        /// <summary>
        /// Group-specific settings tied to this user group through the
        /// UserGroup_UserGroupSpecificGroupSettings relationship.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UserGroup_UserGroupSpecificGroupSettings", "UserGroupSpecificGroupSettings")]
        public EntityCollection<UserGroupSpecificGroupSettings> UserGroupSpecificGroupSettings
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserGroupSpecificGroupSettings>("NormeRa.PelviVan.Data.Model.UserGroup_UserGroupSpecificGroupSettings", "UserGroupSpecificGroupSettings");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserGroupSpecificGroupSettings>("NormeRa.PelviVan.Data.Model.UserGroup_UserGroupSpecificGroupSettings", "UserGroupSpecificGroupSettings", value);
                }
            }
        }

        #endregion

        #region IUserGroup Members

        /// <summary>
        /// These explicit IUserGroup members return the typed entity collections as interface
        /// sequences without copying them into a list.
        /// </summary>
        System.Collections.Generic.IEnumerable<Helpers.IGeneralTextValue> NormeRa.UserManagement.IUserGroup.UserGroupGeneralTextValues
        {
            get
            {
                return UserGroupGeneralTextValues.AsEnumerable();
            }
        }

        System.Collections.Generic.IEnumerable<NormeRa.UserManagement.IPrivilege> NormeRa.UserManagement.IUserGroup.Privileges
        {
            get
            {
                return Privileges.AsEnumerable();
            }
        }

        System.Collections.Generic.IEnumerable<NormeRa.UserManagement.IUser> NormeRa.UserManagement.IUserGroup.Users
        {
            get
            {
                return Users.AsEnumerable();
            }
        }

        public bool HasPrivilege(NormeRa.UserManagement.IPrivilege privilege)
        {
            // Matching is by Key only. SingleOrDefault throws if two privileges of the group share
            // the key, and returns null, hence false, when none does.
            return (Privileges.SingleOrDefault(o => o.Key == privilege.Key) != null);
        }

        /// <summary>
        /// Same check as above, but taking the key directly for callers that have no privilege
        /// object.
        /// </summary>
        public bool HasPrivilege(string privilegeKey)
        {
            return (Privileges.SingleOrDefault(o => o.Key == privilegeKey) != null);
        }

        /// <summary>
        /// The interface argument is cast to the concrete User entity type that the collection
        /// holds.
        /// </summary>
        public void AddUser(NormeRa.UserManagement.IUser user)
        {
            Users.Add(user as User);

        }

        public void RemoveUser(NormeRa.UserManagement.IUser user)
        {
            Users.Remove(user as User);
        }

        public void AddPrivilege(NormeRa.UserManagement.IPrivilege privilege)
        {
            Privileges.Add(privilege as UserPrivilege);
        }

        public void RemovePrivilege(NormeRa.UserManagement.IPrivilege privilege)
        {
            Privileges.Remove(privilege as UserPrivilege);
        }

        /// <summary>
        /// Returns the group's own value for the general text number, else the default of the
        /// UserGroup-scoped text with that number, else null. For example, with no group value for
        /// number 3 and a scoped text 3 whose default is "N/A", the result is "N/A".
        /// </summary>
        public string GetGeneralTextValue(int generalTextNumber, ISalesDataContext context)
        {
            // The text is matched by its Number, and the first matching group value wins.
            var result = UserGroupGeneralTextValues.FirstOrDefault(o => o.GeneralText.Number == generalTextNumber);
            if (result != null)
            {
                return result.Value;
            }
            // The fallback needs the context, because general texts that have no value for this
            // group are reached only through the repository.
            var genText = context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.UserGroup).FirstOrDefault(o => o.Number == generalTextNumber);
            if (genText != null && genText.GeneralTextDefaultValue != null)
            {
                return genText.GeneralTextDefaultValue.Value;
            }
            return null;
        }

        /// <summary>
        /// Writes each incoming value into this group. It updates the group value for the same
        /// general text Id, or creates one when the group has none.
        /// </summary>
        public void SetGeneralTexts(System.Collections.Generic.IEnumerable<NormeRa.PelviVan.Data.Helpers.IGeneralTextValue> values)
        {
            foreach (var generalTextValue in values)
            {
                // Values whose general text is already marked deleted are skipped, so no group
                // value is made for a text about to be removed.
                if (generalTextValue.GeneralText.EntityState == System.Data.Entity.EntityState.Deleted) continue;
                var userAgr = UserGroupGeneralTextValues.FirstOrDefault(o => o.GeneralText.Id == generalTextValue.GeneralText.Id);
                if (userAgr == null)
                {
                    // A new value gets a fresh Guid key and is linked both to this group and to
                    // the general text.
                    userAgr = new UserGroupGeneralTextValue();
                    userAgr.Id = Guid.NewGuid();
                    userAgr.UserGroup = this;
                    userAgr.GeneralText = generalTextValue.GeneralText;
                }
                // A null incoming value is stored as an empty string.
                userAgr.Value = generalTextValue.Value ?? string.Empty;
            }
        }

        #endregion

    }
    
}
#pragma warning restore 1591
