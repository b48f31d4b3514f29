/*
 * Maps one additional pricing row in an Entity Framework ObjectContext model. The row belongs to a
 * transaction settings snapshot and has a collection of PriceRowAdditional entities. Two integer
 * columns, CalculationModeCode and PercentCalculationBase, are also exposed as enums through
 * wrapper properties. VatPercent falls back to the VAT from the shared public settings when it is
 * null. The explicit IAdditionalRow implementation is a read-only view of the same columns,
 * because every setter it declares discards its value. Each scalar setter runs its partial
 * Changing hook, reports the change to the change tracker, stores the validated value, reports the
 * property as changed and then runs its Changed hook.
 */
using System;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using ZALRIRO.Common.Utils;
using NormeRa.Pricing.Database;

namespace NormeRa.PelviVan.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="AdditionalPricingRow")]
    public partial class AdditionalPricingRow : EntityObject, IAdditionalRow, ICloneable
    {
        #region Conversion Methods
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public AdditionalRowCalcMode CalculationMode
        {
            // The cast is unchecked, so a stored code with no matching AdditionalRowCalcMode
            // member still comes back as an undefined enum value instead of throwing.
            get { return (AdditionalRowCalcMode) CalculationModeCode; }
            // Writing the enum stores its integer value through CalculationModeCode's setter, so
            // change notifications are raised for CalculationModeCode and both views always agree.
            set { CalculationModeCode = (int) value; }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public AdditionalRowCalcBase PercentCalculationBaseHelper
        {
            // A newly constructed row reads as whichever AdditionalRowCalcBase member has the
            // value 3, because _PercentCalculationBase starts at 3 before anything is assigned.
            get { return (AdditionalRowCalcBase) PercentCalculationBase; }
            // Stores the enum's integer value through PercentCalculationBase's setter, so change
            // tracking records it under that column name.
            set { PercentCalculationBase = (int) value; }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public double CalculatedVat
        {
            get
            {
                // Null-coalescing means a row-specific VatPercent always wins, including 0, and
                // only null falls back to IPublicSettings, which is resolved on every read. For
                // example, VatPercent 7 gives 7, while null gives whatever the settings hold at
                // that moment.
                return VatPercent ?? Services
                   .Get<IPublicSettings>()
                   .Vat;
            }
        }

        /// <summary>
        /// The VAT if it's custom, or NULL
        /// </summary>
        public double? CustomVat
        {
            // Alias for VatPercent in which null means the row has no custom VAT; assigning it
            // goes through VatPercent's setter and its change tracking.
            get { return this.VatPercent; }
            set { this.VatPercent = value; }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public object Clone()
        {
            // The copy gets a fresh Guid so it can be added as a separate entity.
            // TransactionSettingsSnapshotId and both navigation relations are not copied, so the
            // clone belongs to no snapshot until the caller sets one. The return type is object
            // because of ICloneable, so callers must cast.
            return new AdditionalPricingRow
            {
                Id = Guid.NewGuid(),
                Name = Name,
                DefaultPrice = DefaultPrice,
                IsEnabled = IsEnabled,
                IsLocked = IsLocked,
                CalculationModeCode = CalculationModeCode,
                GroupScope = GroupScope,
                PythonScript = PythonScript,
                PercentCalculationBase = PercentCalculationBase,
                CustomVat = CustomVat
            };
        }
        #region IAdditionalRow interface

        /// <summary>
        /// These interface members read the entity's columns live, but their setters do nothing, so
        /// code that assigns through an IAdditionalRow reference leaves this entity unchanged.
        /// </summary>
        AdditionalRowCalcMode IAdditionalRow.CalcMode
        {
            get { return (AdditionalRowCalcMode) CalculationModeCode; }
            set { }
        }

        AdditionalRowCalcBase IAdditionalRow.CalcBase
        {
            get { return (AdditionalRowCalcBase) PercentCalculationBase; }
            set { }
        }

        /// <summary>
        /// FixedPrice and Percentage both map onto the single DefaultPrice column, so a
        /// DefaultPrice of 15 reads as FixedPrice 15 and as Percentage 15.
        /// </summary>
        double IAdditionalRow.FixedPrice
        {
            get { return DefaultPrice; }
            set { }
        }


        string IAdditionalRow.GroupScope
        {
            get { return GroupScope; }
            set { }
        }

        string IAdditionalRow.Name
        {
            get { return Name; }
            set { }
        }

        double IAdditionalRow.Percentage
        {
            get { return DefaultPrice; }
            set { }
        }

        /// <summary>
        /// PricingIdentifier returns the same Name value as IAdditionalRow.Name, so renaming a row
        /// also changes its identifier as seen through the interface.
        /// </summary>
        string IAdditionalRow.PricingIdentifier
        {
            get { return Name; }
            set { }
        }

        string IAdditionalRow.PythonScript
        {
            get { return PythonScript; }
            set { }
        }

        /// <summary>
        /// Exposes the raw VatPercent without CalculatedVat's settings fallback, so interface
        /// consumers receive null for rows with no custom VAT. This member has a getter only.
        /// </summary>
        double? IAdditionalRow.Vat
        {
            get { return VatPercent; }
        }

        #endregion
        #endregion

        #region Factory Method

        /// <summary>
        /// Create a new AdditionalPricingRow object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="defaultPrice">Initial value of the DefaultPrice property.</param>
        /// <param name="isEnabled">Initial value of the IsEnabled property.</param>
        /// <param name="isLocked">Initial value of the IsLocked property.</param>
        /// <param name="calculationModeCode">Initial value of the CalculationModeCode property.</param>
        /// <param name="transactionSettingsSnapshotId">Initial value of the TransactionSettingsSnapshotId property.</param>
        public static AdditionalPricingRow CreateAdditionalPricingRow(global::System.Guid id, global::System.String name, global::System.Double defaultPrice, global::System.Boolean isEnabled, global::System.Boolean isLocked, global::System.Int32 calculationModeCode, global::System.Guid transactionSettingsSnapshotId)
        {
            // Only the non-nullable columns are set here. PercentCalculationBase keeps its
            // initializer value 3, VatPercent, PythonScript and GroupScope stay null, and only the
            // snapshot's foreign-key scalar is assigned, not the navigation reference.
            AdditionalPricingRow additionalPricingRow = new AdditionalPricingRow();
            additionalPricingRow.Id = id;
            additionalPricingRow.Name = name;
            additionalPricingRow.DefaultPrice = defaultPrice;
            additionalPricingRow.IsEnabled = isEnabled;
            additionalPricingRow.IsLocked = isLocked;
            additionalPricingRow.CalculationModeCode = calculationModeCode;
            additionalPricingRow.TransactionSettingsSnapshotId = transactionSettingsSnapshotId;
            return additionalPricingRow;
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
                // Unlike the other setters in this class, Id skips the hooks and notifications
                // entirely when the value is unchanged.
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
                // Passing false marks Name as non-nullable, so SetValidValue throws if null is
                // assigned.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double DefaultPrice
        {
            get
            {
                return _DefaultPrice;
            }
            set
            {
                OnDefaultPriceChanging(value);
                ReportPropertyChanging("DefaultPrice");
                _DefaultPrice = StructuralObject.SetValidValue(value, "DefaultPrice");
                ReportPropertyChanged("DefaultPrice");
                OnDefaultPriceChanged();
            }
        }
        private global::System.Double _DefaultPrice;
        partial void OnDefaultPriceChanging(global::System.Double value);
        partial void OnDefaultPriceChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 PercentCalculationBase
        {
            get
            {
                return _PercentCalculationBase;
            }
            set
            {
                OnPercentCalculationBaseChanging(value);
                ReportPropertyChanging("PercentCalculationBase");
                _PercentCalculationBase = StructuralObject.SetValidValue(value, "PercentCalculationBase");
                ReportPropertyChanged("PercentCalculationBase");
                OnPercentCalculationBaseChanged();
            }
        }
        /// <summary>
        /// The initializer gives rows created in code a calculation base of 3 before the factory or
        /// a caller assigns one.
        /// </summary>
        private global::System.Int32 _PercentCalculationBase = 3;
        partial void OnPercentCalculationBaseChanging(global::System.Int32 value);
        partial void OnPercentCalculationBaseChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> VatPercent
        {
            get
            {
                return _VatPercent;
            }
            set
            {
                OnVatPercentChanging(value);
                ReportPropertyChanging("VatPercent");
                // The nullable value is stored as given, and null here is what makes CalculatedVat
                // use the shared settings VAT.
                _VatPercent = StructuralObject.SetValidValue(value, "VatPercent");
                ReportPropertyChanged("VatPercent");
                OnVatPercentChanged();
            }
        }
        private Nullable<global::System.Double> _VatPercent;
        partial void OnVatPercentChanging(Nullable<global::System.Double> value);
        partial void OnVatPercentChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                OnIsEnabledChanging(value);
                ReportPropertyChanging("IsEnabled");
                _IsEnabled = StructuralObject.SetValidValue(value, "IsEnabled");
                ReportPropertyChanged("IsEnabled");
                OnIsEnabledChanged();
            }
        }
        private global::System.Boolean _IsEnabled;
        partial void OnIsEnabledChanging(global::System.Boolean value);
        partial void OnIsEnabledChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsLocked
        {
            get
            {
                return _IsLocked;
            }
            set
            {
                OnIsLockedChanging(value);
                ReportPropertyChanging("IsLocked");
                _IsLocked = StructuralObject.SetValidValue(value, "IsLocked");
                ReportPropertyChanged("IsLocked");
                OnIsLockedChanged();
            }
        }
        private global::System.Boolean _IsLocked;
        partial void OnIsLockedChanging(global::System.Boolean value);
        partial void OnIsLockedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PythonScript
        {
            get
            {
                return _PythonScript;
            }
            set
            {
                OnPythonScriptChanging(value);
                ReportPropertyChanging("PythonScript");
                // Passing true allows null, so a row may have no script.
                _PythonScript = StructuralObject.SetValidValue(value, true, "PythonScript");
                ReportPropertyChanged("PythonScript");
                OnPythonScriptChanged();
            }
        }
        private global::System.String _PythonScript;
        partial void OnPythonScriptChanging(global::System.String value);
        partial void OnPythonScriptChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 CalculationModeCode
        {
            get
            {
                return _CalculationModeCode;
            }
            set
            {
                OnCalculationModeCodeChanging(value);
                ReportPropertyChanging("CalculationModeCode");
                _CalculationModeCode = StructuralObject.SetValidValue(value, "CalculationModeCode");
                ReportPropertyChanged("CalculationModeCode");
                OnCalculationModeCodeChanged();
            }
        }
        private global::System.Int32 _CalculationModeCode;
        partial void OnCalculationModeCodeChanging(global::System.Int32 value);
        partial void OnCalculationModeCodeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TransactionSettingsSnapshotId
        {
            get
            {
                return _TransactionSettingsSnapshotId;
            }
            set
            {
                OnTransactionSettingsSnapshotIdChanging(value);
                ReportPropertyChanging("TransactionSettingsSnapshotId");
                // Only the scalar foreign key changes here. The TransactionSettingsSnapshot
                // navigation property further down is resolved separately through the relationship
                // manager.
                _TransactionSettingsSnapshotId = StructuralObject.SetValidValue(value, "TransactionSettingsSnapshotId");
                ReportPropertyChanged("TransactionSettingsSnapshotId");
                OnTransactionSettingsSnapshotIdChanged();
            }
        }
        private global::System.Guid _TransactionSettingsSnapshotId;
        partial void OnTransactionSettingsSnapshotIdChanging(global::System.Guid value);
        partial void OnTransactionSettingsSnapshotIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String GroupScope
        {
            get
            {
                return _GroupScope;
            }
            set
            {
                OnGroupScopeChanging(value);
                ReportPropertyChanging("GroupScope");
                // Passing true allows a null GroupScope, and Clone copies it as is.
                _GroupScope = StructuralObject.SetValidValue(value, true, "GroupScope");
                ReportPropertyChanged("GroupScope");
                OnGroupScopeChanged();
            }
        }
        private global::System.String _GroupScope;
        partial void OnGroupScopeChanging(global::System.String value);
        partial void OnGroupScopeChanged();
    
        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "PriceRowAdditional_AdditionalPricingRow", "PriceRowAdditional")]
        public EntityCollection<global::NormeRa.PelviVan.Data.PriceRowAdditional> PriceRowAdditional
        {
            get
            {
                // Returns the collection tracked by the relationship manager. The relationship and
                // role name strings must match the model's association exactly or the lookup
                // fails.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.PriceRowAdditional>("NormeRa.PelviVan.Data.Model.PriceRowAdditional_AdditionalPricingRow", "PriceRowAdditional");
            }
            set
            {
                // Assigning null is ignored; a non-null collection is handed to
                // InitializeRelatedCollection to set up the relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.PriceRowAdditional>("NormeRa.PelviVan.Data.Model.PriceRowAdditional_AdditionalPricingRow", "PriceRowAdditional", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionSettingsSnapshotAdditionalPricingRow", "TransactionSettingsSnapshot")]
        public global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot TransactionSettingsSnapshot
        {
            get
            {
                // Returns the referenced snapshot, which is null when the reference has not been
                // set or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotAdditionalPricingRow", "TransactionSettingsSnapshot").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotAdditionalPricingRow", "TransactionSettingsSnapshot").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot> TransactionSettingsSnapshotReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotAdditionalPricingRow", "TransactionSettingsSnapshot");
            }
            set
            {
                // A null reference is ignored; a non-null one initializes the relationship through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotAdditionalPricingRow", "TransactionSettingsSnapshot", value);
                }
            }
        }

        #endregion
    }
}
