/*
 * Entity for a numbered structure, which works out effective settings from its settings rows: one
 * default row with no catalogue, and rows tied to particular catalogues. Most Calculated methods
 * take a default from the default row, or a hard-coded value when it has none, and pair it through
 * ValueWithDefault with the value from the row that GetCatalogueSettings finds for a catalogue.
 * Price modifiers take a longer path through the default row's group and the logged-in user's
 * group. CalculatedSupplier takes its default from the catalogue instead. The rest is Entity
 * Framework plumbing: scalar properties that report changes, and navigation properties served by
 * the relationship manager.
 */
using System;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZALRIRO.Common.Utils;
using Common.Utils;
using NormeRa.UserManagement;

namespace NormeRa.PelviVan.Data
{
    [EdmEntityType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "StructureNumber")]
    [Serializable()]
    [DataContract(IsReference = true)] //This allows circular references
    public class StructureNumber : EntityObject
    {
        #region Inherit calculations
        /// <summary>
        /// Holds the default row once it is found; while no row is found it stays null, and the
        /// lookup runs again on each call.
        /// </summary>
        private StructureNumberSettings _cachedDefaultSettings = null;

        /// <summary>
        /// Though that structure number is not defined in current catalogue, 
        /// It can use settings from structure with the same number in linked base catalogue
        /// </summary>
        internal StructureNumberSettings GetCatalogueSettings(FusionCatalogue catalogue)
        {
            // Lookups go from most to least specific: the same catalogue object, then a catalogue
            // with the same FusionId, then one with the same Id. Each uses SingleOrDefault, which
            // throws if two rows match at that step. A null catalogue matches the default row
            // here, because that row has no catalogue.
            var originalCatalogueSettings = StructureNumberSettings.SingleOrDefault(o => o.FusionCatalogue == catalogue);
            if (originalCatalogueSettings != null) return originalCatalogueSettings;

            var updatedCatalogueInstance = StructureNumberSettings.SingleOrDefault(o => o.FusionCatalogue != null && o.FusionCatalogue.FusionId == catalogue.FusionId);
            if (updatedCatalogueInstance != null) return updatedCatalogueInstance;

            var inherFromSettings = StructureNumberSettings.SingleOrDefault(o => o.FusionCatalogue != null && o.FusionCatalogue.Id == catalogue.Id);
            if (inherFromSettings != null) return inherFromSettings;

            return null;
        }

        /// <summary>
        /// Joins number and name, for example "12 - Walls".
        /// </summary>
        public string Display { get { return $"{Number} - {Name}"; } }

        private StructureNumberSettings GetDefaultSettings()
        {
            if (_cachedDefaultSettings == null)
            {
                // The default row is the one whose catalogue is null.
                _cachedDefaultSettings = StructureNumberSettings.SingleOrDefault(o => o.FusionCatalogue == null);                    
            }
            return _cachedDefaultSettings;
        }

        /// <summary>
        /// Computes the price modifier that getterFunc selects. The default comes from the default
        /// row, its group or the user's group, and the override comes only from a catalogue row
        /// priced by product. Example for the seller multiplier, with superDefaultValue 1: a
        /// by-product default row holding 1.2 gives default 1.2; a by-product catalogue row holding
        /// 1.5 gives override 1.5; a catalogue row included in group gives no override.
        /// </summary>
        public ValueWithDefault<double> CalculatedPriceModifierValue(Func<PriceModifiers, double?> getterFunc, double superDefaultValue, FusionCatalogue catalogue)
        {            
            // Kept as-is only when there is no default row.
            double defaultValue = superDefaultValue;
            {
                var defaultSettings = GetDefaultSettings();
                if (defaultSettings != null)
                {
                    var defaultValueValue = getterFunc(defaultSettings.PriceModifiers);
                    // A by-product default row that has a value wins outright.
                    if (defaultSettings.PricingType == PricingType.PriceByProduct && defaultValueValue != null)
                    {                        
                        defaultValue = defaultValueValue.Value;
                    }
                    else if(defaultSettings.Group == null)
                    {
                        // Here a missing value gives 0, not superDefaultValue, so a seller
                        // multiplier with no value and no group comes out as 0.
                        defaultValue = defaultValueValue ?? 0;
                    }
                    else
                    {
                        UserGroupSpecificGroupSettings userGroupSgs = null;
                        // Any exception while reading the logged-in user's group is caught and
                        // leaves userGroupSgs null, so the group's own modifiers are used below.
                        try
                        {
                            var _userGroupId = Services.Get<ILoginService>().LoggedInUser.Group.Id;
                            // Picks the group's settings row for the current user's group; rows
                            // with no user group are skipped.
                            userGroupSgs = defaultSettings.Group.UserGroupSpecificGroupSettings.FirstOrDefault(o =>
                                o.UserGroup != null && o.UserGroup.Id == _userGroupId);
                        }
                        catch (Exception)
                        {
                        }

                        if (userGroupSgs != null)
                        {
                            // The user-group row's value comes first, then the group's value, then
                            // 0.
                            defaultValue = getterFunc(userGroupSgs.PriceModifiers) ??  getterFunc(defaultSettings.Group.PriceModifiers) ?? 0;
                        }
                        else
                        {
                            defaultValue = getterFunc(defaultSettings.Group.PriceModifiers) ?? 0;
                        }
                    }
                }
            }

            // Stays null unless the catalogue row is priced by product; a null from the getter on
            // that row also leaves no override.
            double? overriddenValue = null;
            
            {
                StructureNumberSettings localSettings = GetCatalogueSettings(catalogue);
                if (localSettings != null)
                {
                    if (localSettings.PricingType == PricingType.PriceByProduct)
                    {
                        overriddenValue = getterFunc(localSettings.PriceModifiers);
                    }
                }
            }

            // Pairs the override, which may be null, with the default; ValueWithDefault decides
            // how the two are used.
            return new ValueWithDefault<double>(overriddenValue, defaultValue);
        }

        /// <summary>
        /// "P1", was previously saved as Inherit1
        /// </summary>
        public ValueWithDefault<double> CalculatedFactoryDiscountPercent1(FusionCatalogue catalogue)
        {
            return CalculatedPriceModifierValue(o => o.FactoryDiscount1, 0, catalogue);
        }
        
        /// <summary>
        /// "P2", was previously saved as Inherit2
        /// </summary>
        public ValueWithDefault<double> CalculatedFactoryDiscountPercent2(FusionCatalogue catalogue)
        {
            return CalculatedPriceModifierValue(o => o.FactoryDiscount2, 0, catalogue);
        }
        
        /// <summary>
        /// "P3", was previously saved as Inherit3
        /// </summary>
        public ValueWithDefault<double> CalculatedFactoryDiscountPercent3(FusionCatalogue catalogue)
        {
            return CalculatedPriceModifierValue(o => o.FactoryDiscount3, 0, catalogue);
        }

        /// <summary>
        /// "Kertoimet", was previously saved as Multiplier
        /// ("default" value is 1 instead of 0)
        /// </summary>
        public ValueWithDefault<double> CalculatedSellerMultiplier(FusionCatalogue catalogue)
        {
            // Passes 1 as the fallback, which is used only when there is no default row.
            return CalculatedPriceModifierValue(o => o.SellerMultiplier, 1, catalogue);
        }

        /// <summary>
        /// "Ostoehto 1", was previously saved as BuyingTerm1
        /// </summary>
        public ValueWithDefault<double> CalculatedBuyingTerm1(FusionCatalogue catalogue)
        {
            return CalculatedPriceModifierValue(o => o.BuyingTerm1, 0, catalogue);
        }
        
        /// <summary>
        /// "Ostoehto 2", was previously saved as BuyingTerm2
        /// </summary>
        public ValueWithDefault<double> CalculatedBuyingTerm2(FusionCatalogue catalogue)
        {
            return CalculatedPriceModifierValue(o => o.BuyingTerm2, 0, catalogue);
        }

        /// <summary>
        /// The flag methods below share one pattern: a non-null value on the default row replaces
        /// the hard-coded default, and the override is the catalogue row's value, which is null
        /// when there is no row or no value.
        /// </summary>
        public ValueWithDefault<bool> CalculatedRemoved(FusionCatalogue catalogue)
        {
            var defaultValue = false;
            {
                var defaultSettings = GetDefaultSettings();
                if (defaultSettings != null)
                {
                    if (defaultSettings.DefaultRemoved != null)
                    {
                        defaultValue = defaultSettings.DefaultRemoved.Value;
                    }
                }
                
            }
            return new ValueWithDefault<bool>(GetCatalogueSettings(catalogue)?.DefaultRemoved, defaultValue);
        }

        public ValueWithDefault<bool> CalculatedShowCode(FusionCatalogue catalogue)
        {
            var defaultValue = false;
            {
                var defaultSettings = GetDefaultSettings();
                if (defaultSettings != null)
                {
                    if (defaultSettings.DefaultShowCode != null)
                    {
                        defaultValue = defaultSettings.DefaultShowCode.Value;
                    }
                }
            }
            return new ValueWithDefault<bool>(GetCatalogueSettings(catalogue)?.DefaultShowCode, defaultValue);
        }

        public ValueWithDefault<bool> CalculatedPrinted(FusionCatalogue catalogue)
        {
            // Printed is the flag whose hard-coded default is true.
            var defaultValue = true;
            {
                var defaultSettings = GetDefaultSettings();
                if (defaultSettings!=null)
                {
                    if (defaultSettings.DefaultPrinted != null)
                    {
                        defaultValue = defaultSettings.DefaultPrinted.Value;
                    }
                }
            }
            return new ValueWithDefault<bool>(GetCatalogueSettings(catalogue)?.DefaultPrinted, defaultValue);
        }

        public ValueWithDefault<PricingType> CalculatedPricingMode(FusionCatalogue catalogue)
        {
            // Without a default row or a pricing type on it, the default is IncludedInGroup.
            var defaultValue = PricingType.IncludedInGroup;
            {
                var defaultSettings = GetDefaultSettings();
                if (defaultSettings!=null)
                {
                    if (defaultSettings.PricingType != null)
                    {
                        defaultValue = defaultSettings.PricingType.Value;
                    }
                }
            }
            return new ValueWithDefault<PricingType>(GetCatalogueSettings(catalogue)?.PricingType, defaultValue);
        }

        public ValueWithDefault<Group> CalculatedGroup(FusionCatalogue catalogue)
        {
            // The default stays null when there is no default row or it has no group.
            Group defaultValue = null;
            {
                var defaultSettings = GetDefaultSettings();
                if (defaultSettings!=null)
                {
                    if (defaultSettings.Group != null)
                    {
                        defaultValue = defaultSettings.Group;
                    }
                }
            }
            return new ValueWithDefault<Group>(GetCatalogueSettings(catalogue)?.Group, defaultValue);
        }

        public ValueWithDefault<Supplier> CalculatedSupplier(FusionCatalogue catalogue, ISalesDataContext context)
        {
            // With no catalogue this returns null itself, not a ValueWithDefault.
            if (catalogue == null)
            {
                return null;
            }
            // Unlike the other methods, the default comes from the catalogue, not from the default
            // row; the context is passed on for that lookup.
            var defaultValue = catalogue.GetCalculatedSupplier(context);
            
            return new ValueWithDefault<Supplier>(GetCatalogueSettings(catalogue)?.Supplier, defaultValue);
        }

        public ValueWithDefault<bool> CalculatedIgnoreOnImport(FusionCatalogue catalogue)
        {

            var defaultValue = false;
            {
                var defaultSettings = GetDefaultSettings();
                if (defaultSettings!=null)
                {
                    if (defaultSettings.IgnoreOnImport != null)
                    {
                        defaultValue = defaultSettings.IgnoreOnImport.Value;
                    }
                }
            }
            return new ValueWithDefault<bool>(GetCatalogueSettings(catalogue)?.IgnoreOnImport, defaultValue);
        }

        public ValueWithDefault<int> CalculatedOrder(FusionCatalogue catalogue)
        {
            var defaultValue = 0;
            {
                var defaultSettings = GetDefaultSettings();
                if (defaultSettings!=null)
                {
                    if (defaultSettings.Order != null)
                    {
                        defaultValue = defaultSettings.Order.Value;
                    }
                }
            }
            return new ValueWithDefault<int>(GetCatalogueSettings(catalogue)?.Order, defaultValue);
        }

        #endregion Inherit calculations

        #region Factory Method

        /// <summary>
        /// Create a new StructureNumber object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="number">Initial value of the Number property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="transactionSettingsSnapshotId">Initial value of the TransactionSettingsSnapshotId property.</param>
        public static StructureNumber CreateStructureNumber(global::System.Guid id, global::System.Int32 number, global::System.String name, global::System.Guid transactionSettingsSnapshotId)
        {
            // Values go through the property setters, so each one raises its change notifications.
            StructureNumber structureNumber = new StructureNumber();
            structureNumber.Id = id;
            structureNumber.Number = number;
            structureNumber.Name = name;
            structureNumber.TransactionSettingsSnapshotId = transactionSettingsSnapshotId;
            return structureNumber;
        }

        #endregion
        #region Primitive Properties
    
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Id reports a change only when the value differs; the other setters report on
                // every assignment.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Int32 Number
        {
            get
            {
                return _Number;
            }
            set
            {
                ReportPropertyChanging("Number");
                _Number = StructuralObject.SetValidValue(value, "Number");
                ReportPropertyChanged("Number");
            }
        }
        private global::System.Int32 _Number;
    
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
                // The false argument marks Name as non-nullable, so a null name throws instead of
                // being stored.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid TransactionSettingsSnapshotId
        {
            get
            {
                return _TransactionSettingsSnapshotId;
            }
            set
            {
                ReportPropertyChanging("TransactionSettingsSnapshotId");
                _TransactionSettingsSnapshotId = StructuralObject.SetValidValue(value, "TransactionSettingsSnapshotId");
                ReportPropertyChanged("TransactionSettingsSnapshotId");
            }
        }
        private global::System.Guid _TransactionSettingsSnapshotId;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "TransactionSettingsSnapshot_StructureNumber", "TransactionSettingsSnapshot")]
        public TransactionSettingsSnapshot TransactionSettingsSnapshot
        {
            get
            {
                // Reads through the relationship manager, so it reflects the related entity
                // currently loaded or attached.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_StructureNumber", "TransactionSettingsSnapshot").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_StructureNumber", "TransactionSettingsSnapshot").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<TransactionSettingsSnapshot> TransactionSettingsSnapshotReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_StructureNumber", "TransactionSettingsSnapshot");
            }
            set
            {
                // A null assignment is ignored; only non-null references are handed to the
                // relationship manager.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_StructureNumber", "TransactionSettingsSnapshot", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "StructureNumberSettingsStructureNumber", "StructureNumberSettings")]
        public EntityCollection<StructureNumberSettings> StructureNumberSettings
        {
            get
            {
                // Holds every settings row of this structure number: the default row and the
                // per-catalogue rows that the lookups above search.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StructureNumberSettings>("NormeRa.PelviVan.Data.Model.StructureNumberSettingsStructureNumber", "StructureNumberSettings");
            }
            set
            {
                // A null assignment is ignored here as well.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StructureNumberSettings>("NormeRa.PelviVan.Data.Model.StructureNumberSettingsStructureNumber", "StructureNumberSettings", value);
                }
            }
        }

        #endregion

    }
}
