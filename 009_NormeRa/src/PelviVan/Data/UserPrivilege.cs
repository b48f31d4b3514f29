/*
 * Entity for a permission identified by a string key, with constants for the known keys and a
 * localized label for each. Display tries the translation for the key first, then the stored Name,
 * then the Key, then a fixed text. The Key is the entity key, so rows are matched on those exact
 * strings. Privileges are linked to user groups through a navigation collection read from the
 * relationship manager.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using NormeRa.UserManagement;

namespace NormeRa.PelviVan.Data
{
    [EdmEntityType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "UserPrivilege")]
    [Serializable()]
    [DataContract(IsReference = true)] //This allows circular references
    public class UserPrivilege : EntityObject, IPrivilege
    {
        /// <summary>
        /// These strings are what the Key holds. A constant's name does not always match its
        /// string: BasicUserInformationEditing is "Settings_BasicUserInformation" and
        /// SettingExportImport is "Settings_SettingsExportImport", so go by the string.
        /// </summary>
        public const string UserManagement = "Settings_UserManagement";
        public const string GroupEditing = "Settings_GroupEditing";
        public const string StructureNumberEditing = "Settings_StructureNumberEditing";
        public const string GeneralTextEditing = "Settings_GeneralTextEditing";
        public const string AdditionalRowEditing = "Settings_AdditionalRowEditing";
        public const string TransactionNumbersEditing = "Settings_TransactionNumbersEditing";
        public const string BasicUserInformationEditing = "Settings_BasicUserInformation";
        public const string FuturaPlanUserEditing = "Settings_FuturaPlanUserEditing";
        public const string OrderFactoryDiscountEditing = "Settings_OrderFactoryDiscountEditing";
        public const string ResetPricingColumnsEditing = "Settings_ResetPricingColumnsEditing";
        public const string OverrideTransactionOwnerOnImport = "General_OverrideTransactionOwnerOnImport";
        public const string EditTransactionOwner = "General_EditTransactionOwner";
        public const string FusionCatalogueEditing = "Settings_FusionCatalogueEditing";
        public const string EditUnitAmounts = "General_EditUnitAmounts";
        public const string GlobalSettingsEditing = "Settings_GlobalSettingsEditing";
        public const string SettingExportImport = "Settings_SettingsExportImport";

        /// <summary>
        /// The explicit interface members forward to the entity properties, so IPrivilege users see
        /// the same Key and Name.
        /// </summary>
        string IPrivilege.Key => Key;

        string IPrivilege.Name => Name;
        
        public string Display
        { 
            // For a key with no translation case and a null Name, the Key itself is shown.
            get { return LocalizePrivilege(Key) ?? Name ?? Key ?? "unknown privilege"; }
        }

        /// <summary>
        /// Returns the translated label for a known key, with the English text passed last as the
        /// default. Any other key, including null, matches no case and gives null, so callers can
        /// fall back.
        /// </summary>
        public static string LocalizePrivilege(string key)
        {
            switch (key)
            {
                case UserManagement:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.UserManagement", "Text", "User management");
                case GroupEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.GroupEditing", "Text", "Group editing");
                case StructureNumberEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.StructureNumberEditing", "Text", "Structure number editing");
                case GeneralTextEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.GeneralTextEditing", "Text", "General text editing");
                case AdditionalRowEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.AdditionalRowEditing", "Text", "Additional row editing");
                case TransactionNumbersEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.TransactionNumbersEditing", "Text", "Transaction numbers editing");
                case BasicUserInformationEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.BasicUserInformationEditing", "Text", "Basic user information editing"); 
                case FuturaPlanUserEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.FuturaPlanUserEditing", "Text", "Futura Plan user editing");
                case OrderFactoryDiscountEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.OrderFactoryDiscountEditing", "Text", "Order factory discount editing");
                case ResetPricingColumnsEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.ResetPricingColumnsEditing", "Text", "Reset pricing columns editing"); 
                case OverrideTransactionOwnerOnImport:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.General.OverrideTransactionOwnerOnImport", "Text", "Override transaction owner on import");
                case EditTransactionOwner:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.General.EditTransactionOwner", "Text", "Edit transaction owner");
                case FusionCatalogueEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.FusionCatalogueEditing", "Text", "Fusion catalogue editing");
                case EditUnitAmounts:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.General.EditUnitAmounts", "Text", "Edit unit amounts");
                case GlobalSettingsEditing:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.GlobalSettingsEditing", "Text", "Global settings editing");
                case SettingExportImport:
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.SettingExportImport", "Text", "Setting export import");
                // This key has a case here but no constant in the class.
                case "Settings_LogoEditing":
                    return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.UserPrivileges.Settings.LogoEditing", "Text", "Logo editing");
            }

            return null;
        }

        #region Factory Method
    
        /// <summary>
        /// Create a new UserPrivilege object.
        /// </summary>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="key">Initial value of the Key property.</param>
        public static UserPrivilege CreateUserPrivilege(string name, string key)
        {
            UserPrivilege userPrivilege = new UserPrivilege();
            userPrivilege.Name = name;
            userPrivilege.Key = key;
            return userPrivilege;
        }

        #endregion
        #region Primitive Properties
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // Name is non-nullable, so a null value throws instead of being stored.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.String Key
        {
            get
            {
                return _Key;
            }
            set
            {
                // A change to Key is reported only when the value differs.
                if (_Key != value)
                {
                    ReportPropertyChanging("Key");
                    _Key = StructuralObject.SetValidValue(value, false, "Key");
                    ReportPropertyChanged("Key");
                }
            }
        }
        private global::System.String _Key;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "UserPrivilege_UserGroup", "UserGroup")]
        public EntityCollection<UserGroup> UserGroups
        {
            get
            {
                // The user groups linked to this privilege, read through the relationship manager.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserGroup>("NormeRa.PelviVan.Data.Model.UserPrivilege_UserGroup", "UserGroup");
            }
            set
            {
                // A null assignment is ignored.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserGroup>("NormeRa.PelviVan.Data.Model.UserPrivilege_UserGroup", "UserGroup", value);
                }
            }
        }

        #endregion

    }
}
