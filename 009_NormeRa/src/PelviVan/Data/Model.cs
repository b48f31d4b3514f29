/*
 * Defines entity classes for an Entity Framework ObjectContext model. GlobalSetting stores one
 * key/value pair per row, and its constants spell out the keys. Group forms a tree of pricing
 * groups linked through the self-referencing GroupGroup association. Every persisted scalar
 * property reports changes to the change tracker through ReportPropertyChanging and
 * ReportPropertyChanged. Navigation properties read and write through the entity's
 * RelationshipManager, so related objects live there rather than in fields. Group adds its own
 * behaviour: it seeds default price modifiers on construction, copies itself with Duplicate,
 * exposes a read-only IGroup view, and turns a subtree into NormeRaService.GroupCom objects with a
 * transaction's group-level extra prices converted to amounts without VAT.
 */
namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="GlobalSetting")]
    public class GlobalSetting : EntityObject
    {
        #region settings keys

        /// <summary>
        /// These strings are matched against GlobalSetting.Key, so a setting read or written under
        /// a differently spelled key finds no row; use the constants rather than repeating the
        /// text.
        /// </summary>
        public const string CurrencyKey = "currency";
        public const string VatKey = "vat";
        public const string ShowTransactionErpStatus = "show_transaction_erp_status";
        public const string ProfitCalculationBaseKey = "profit_calculation_base";
        public const string ZeroPriceUnitsAction = "zero_price_units_action";
        public const string GraphicalUnitsAction = "graphical_units_action";
        public const string SendAttachmentsWithTransactions = "send_attachments_with_transactions";
        public const string OfferValidUntilDays = "offer_valid_until_days";
        public const string SendButtonText = "send_button_text";
        public const string ResetPricingColumnsKey = "reset_pricing_columns";
        public const string SendingDoesNotLockTransactions = "sending_does_not_lock_transactions";
        public const string OverwriteFusionGeneralTextValues = "overwrite_fusion_general_text_values";
        public const string AdjustSellerPriceToMatchFusionPrice = "adjust_seller_price_to_match_fusion_price";
        public const string OwnDeliveryTimeDays = "own_delivery_time_days";
        public const string ShowDeliveryTimeDaysAsWeeksInReports = "show_delivery_time_days_as_weeks_in_reports";
        public const string HideDeliveryTimeDayInReports = "hide_delivery_time_days_in_reports";
        /// <summary>
        /// The four import keys name settings whose Value is free text; this class stores that text
        /// as it is and neither compiles nor checks it as a pattern.
        /// </summary>
        public const string ImportIgnoreUnitsByNameRegex = "import_ignore_units_by_name_regex";
        public const string ImportIgnoreUnitsByDescriptionRegex = "import_ignore_units_by_description_regex";
        public const string ImportIgnoreUnitsByOrderCodeRegex = "import_ignore_units_by_order_code_regex";
        public const string ImportIgnoreUnitsByDltEntryRegex = "import_ignore_units_by_dlt_entry_regex";

        #region Pricing columns settings keys

        /// <summary>
        /// Visibility, enabled and header keys come in three parallel sets of fifteen, one key per
        /// pricing column in each set, differing only in their suffix.
        /// </summary>
        public const string PricingColumnsVisibilityFusionPriceKey = "pricing_columns_fusion_price_visible";
        public const string PricingColumnsVisibilityFactoryDiscount1Key = "pricing_columns_factory_discount_visible";
        public const string PricingColumnsVisibilityFactoryDiscount2Key = "pricing_columns_factory_discount_2_visible";
        public const string PricingColumnsVisibilityFactoryDiscount3Key = "pricing_columns_factory_discount_3_visible";
        public const string PricingColumnsVisibilityFactoryTotalKey = "pricing_columns_factory_total_visible";
        public const string PricingColumnsVisibilitySellerMultiplierKey = "pricing_columns_seller_multiplier_visible";
        public const string PricingColumnsVisibilitySellerTotalKey = "pricing_columns_seller_total_visible";
        public const string PricingColumnsVisibilityCustomerDiscountKey = "pricing_columns_customer_discount_visible";
        public const string PricingColumnsVisibilityVatKey = "pricing_columns_vat_visible";
        public const string PricingColumnsVisibilityProfitEuroKey = "pricing_columns_profit_euro_visible";
        public const string PricingColumnsVisibilityProfitPercentKey = "pricing_columns_profit_percent_visible";
        public const string PricingColumnsVisibilityCargoUnitsKey = "pricing_columns_cargo_units_visible";
        public const string PricingColumnsVisibilityInstallUnitsKey = "pricing_columns_install_units_visible";
        public const string PricingColumnsVisibilityCommentKey = "pricing_columns_comment_visible";
        public const string PricingColumnsVisibilityManufacturingUnitsKey = "pricing_columns_manufacturing_units_visible";

        /// <summary>
        /// Yields the fifteen visibility keys lazily, so every enumeration starts again from the
        /// first key. The order is fixed and is the same column order used by
        /// PricingColumnEnabledSettingKeys and PricingColumnHeaderSettingKeys, with manufacturing
        /// units placed just before comment even though the constants above are declared the other
        /// way round.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> PricingColumnVisibilitySettingKeys
        {
            get
            {
                yield return PricingColumnsVisibilityFusionPriceKey;
                yield return PricingColumnsVisibilityFactoryDiscount1Key;
                yield return PricingColumnsVisibilityFactoryDiscount2Key;
                yield return PricingColumnsVisibilityFactoryDiscount3Key;
                yield return PricingColumnsVisibilityFactoryTotalKey;
                yield return PricingColumnsVisibilitySellerMultiplierKey;
                yield return PricingColumnsVisibilitySellerTotalKey;
                yield return PricingColumnsVisibilityCustomerDiscountKey;
                yield return PricingColumnsVisibilityVatKey;
                yield return PricingColumnsVisibilityProfitEuroKey;
                yield return PricingColumnsVisibilityProfitPercentKey;
                yield return PricingColumnsVisibilityCargoUnitsKey;
                yield return PricingColumnsVisibilityInstallUnitsKey;
                yield return PricingColumnsVisibilityManufacturingUnitsKey;
                yield return PricingColumnsVisibilityCommentKey;
            }
        }

        /// <summary>
        /// Enabled keys for the same fifteen columns; like every setting the Value is a string, and
        /// nothing in this class turns it into a flag.
        /// </summary>
        public const string PricingColumnsEnabledFusionPriceKey = "pricing_columns_fusion_price_enabled";
        public const string PricingColumnsEnabledFactoryDiscount1Key = "pricing_columns_factory_discount_enabled";
        public const string PricingColumnsEnabledFactoryDiscount2Key = "pricing_columns_factory_discount_2_enabled";
        public const string PricingColumnsEnabledFactoryDiscount3Key = "pricing_columns_factory_discount_3_enabled";
        public const string PricingColumnsEnabledFactoryTotalKey = "pricing_columns_factory_total_enabled";
        public const string PricingColumnsEnabledSellerMultiplierKey = "pricing_columns_seller_multiplier_enabled";
        public const string PricingColumnsEnabledSellerTotalKey = "pricing_columns_seller_total_enabled";
        public const string PricingColumnsEnabledCustomerDiscountKey = "pricing_columns_customer_discount_enabled";
        public const string PricingColumnsEnabledVatKey = "pricing_columns_vat_enabled";
        public const string PricingColumnsEnabledProfitEuroKey = "pricing_columns_profit_euro_enabled";
        public const string PricingColumnsEnabledProfitPercentKey = "pricing_columns_profit_percent_enabled";
        public const string PricingColumnsEnabledCargoUnitsKey = "pricing_columns_cargo_units_enabled";
        public const string PricingColumnsEnabledInstallUnitsKey = "pricing_columns_install_units_enabled";
        public const string PricingColumnsEnabledManufacturingUnitsKey = "pricing_columns_manufacturing_units_enabled";
        public const string PricingColumnsEnabledCommentKey = "pricing_columns_comment_enabled";

        /// <summary>
        /// Uses the same column order as PricingColumnVisibilitySettingKeys, so the n-th key here
        /// and the n-th key there name the same column; adding a column means adding its key at the
        /// same position in all three sequences.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> PricingColumnEnabledSettingKeys
        {
            get
            {
                yield return PricingColumnsEnabledFusionPriceKey;
                yield return PricingColumnsEnabledFactoryDiscount1Key;
                yield return PricingColumnsEnabledFactoryDiscount2Key;
                yield return PricingColumnsEnabledFactoryDiscount3Key;
                yield return PricingColumnsEnabledFactoryTotalKey;
                yield return PricingColumnsEnabledSellerMultiplierKey;
                yield return PricingColumnsEnabledSellerTotalKey;
                yield return PricingColumnsEnabledCustomerDiscountKey;
                yield return PricingColumnsEnabledVatKey;
                yield return PricingColumnsEnabledProfitEuroKey;
                yield return PricingColumnsEnabledProfitPercentKey;
                yield return PricingColumnsEnabledCargoUnitsKey;
                yield return PricingColumnsEnabledInstallUnitsKey;
                yield return PricingColumnsEnabledManufacturingUnitsKey;
                yield return PricingColumnsEnabledCommentKey;
            }
        }

        /// <summary>
        /// Header keys for the same fifteen columns, one per column.
        /// </summary>
        public const string PricingColumnsHeaderFusionPriceKey = "pricing_columns_fusion_price_header";
        public const string PricingColumnsHeaderFactoryDiscount1Key = "pricing_columns_factory_discount_header";
        public const string PricingColumnsHeaderFactoryDiscount2Key = "pricing_columns_factory_discount_2_header";
        public const string PricingColumnsHeaderFactoryDiscount3Key = "pricing_columns_factory_discount_3_header";
        public const string PricingColumnsHeaderFactoryTotalKey = "pricing_columns_factory_total_header";
        public const string PricingColumnsHeaderSellerMultiplierKey = "pricing_columns_seller_multiplier_header";
        public const string PricingColumnsHeaderSellerTotalKey = "pricing_columns_seller_total_header";
        public const string PricingColumnsHeaderCustomerDiscountKey = "pricing_columns_customer_discount_header";
        public const string PricingColumnsHeaderVatKey = "pricing_columns_vat_header";
        public const string PricingColumnsHeaderProfitEuroKey = "pricing_columns_profit_euro_header";
        public const string PricingColumnsHeaderProfitPercentKey = "pricing_columns_profit_percent_header";
        public const string PricingColumnsHeaderCargoUnitsKey = "pricing_columns_cargo_units_header";
        public const string PricingColumnsHeaderInstallUnitsKey = "pricing_columns_install_units_header";
        public const string PricingColumnsHeaderManufacturingUnitsKey = "pricing_columns_manufacturing_units_header";
        public const string PricingColumnsHeaderCommentKey = "pricing_columns_comment_header";

        /// <summary>
        /// Third sequence in the shared column order. For example, position nine in each sequence
        /// is the VAT key of that set: fusion price, three factory discounts, factory total, seller
        /// multiplier, seller total and customer discount come first.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> PricingColumnHeaderSettingKeys
        {
            get
            {
                yield return PricingColumnsHeaderFusionPriceKey;
                yield return PricingColumnsHeaderFactoryDiscount1Key;
                yield return PricingColumnsHeaderFactoryDiscount2Key;
                yield return PricingColumnsHeaderFactoryDiscount3Key;
                yield return PricingColumnsHeaderFactoryTotalKey;
                yield return PricingColumnsHeaderSellerMultiplierKey;
                yield return PricingColumnsHeaderSellerTotalKey;
                yield return PricingColumnsHeaderCustomerDiscountKey;
                yield return PricingColumnsHeaderVatKey;
                yield return PricingColumnsHeaderProfitEuroKey;
                yield return PricingColumnsHeaderProfitPercentKey;
                yield return PricingColumnsHeaderCargoUnitsKey;
                yield return PricingColumnsHeaderInstallUnitsKey;
                yield return PricingColumnsHeaderManufacturingUnitsKey;
                yield return PricingColumnsHeaderCommentKey;
            }
        }

        #endregion

        #endregion


        /// <summary>
        /// Create a new GlobalSetting object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="key">Initial value of the Key property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        public static GlobalSetting CreateGlobalSetting(global::System.Guid id, global::System.String key, global::System.String value)
        {
            // Uses the property setters rather than the fields, so each value passes the same
            // checks as a later assignment. A null key or value is rejected with an exception, and
            // the new object raises property change reports as the values are set.
            return new GlobalSetting
            {
                Id = id, Key = key, Value = value
            };
        }

        

        /// <summary>
        /// Gets or sets the Id property for this GlobalSetting.
        /// </summary>
        [DataMember()]
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Assigning an equal Guid is a no-op, so an unchanged key property raises no
                // change reports; Key and Value below report on every assignment, even of an equal
                // value.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    // The call sits between the changing and changed reports, so the tracker sees
                    // the old Id before the field is replaced and the new one after.
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        /// <summary>
        /// Gets or sets the Key property for this GlobalSetting.
        /// </summary>
        [DataMember()]
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Key
        {
            get
            {
                return _Key;
            }
            set
            {
                // There is no equality check here, so writing the same key again still raises both
                // change reports.
                ReportPropertyChanging("Key");
                // The false argument marks the column as not nullable, so assigning null throws
                // instead of storing it.
                _Key = StructuralObject.SetValidValue(value, false, "Key");
                ReportPropertyChanged("Key");
            }
        }
        private global::System.String _Key;

        /// <summary>
        /// Gets or sets the Value property for this GlobalSetting.
        /// </summary>
        [DataMember()]
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Value
        {
            get
            {
                return _Value;
            }
            set
            {
                ReportPropertyChanging("Value");
                // Same non-null rule as Key. The value is kept as text whatever the setting holds,
                // and nothing in this class converts it to a number or flag.
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
            }
        }
        private global::System.String _Value;
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Group")]
    public class Group : EntityObject, NormeRa.Pricing.Database.IGroup
    {
        /// <summary>
        /// Builds a copy of one group with a new Id, the same Name and Order, and modifiers
        /// produced by PriceModifiers.Duplicate, leaving TransactionSettingsSnapshotId at
        /// default(Guid). Only the user-group-specific settings are copied along. Children, Parent,
        /// explicitly assigned units, price rows and structure number settings are not, so the
        /// result is a single group, not a subtree.
        /// </summary>
        public static Group Duplicate(Group group)
        {
            // CreateGroup runs every setter and rejects a null result from
            // PriceModifiers.Duplicate, so a copy always ends up with a modifiers object.
            var groupCopy = CreateGroup(System.Guid.NewGuid(), group.Name, PriceModifiers.Duplicate(group.PriceModifiers), group.Order, default(Guid));
            // Each user-group-specific setting of the source produces exactly one new setting on
            // the copy.
            foreach (var userGroupSpecificGroupSettings in group.UserGroupSpecificGroupSettings)
            {
                // The new setting gets a fresh Id and its own modifiers from Duplicate, but refers
                // to the same UserGroup object as the source setting. Assigning Group ties it to
                // the copy rather than to the source.
                var userGroupSpecificGroupSettingsCopy = new UserGroupSpecificGroupSettings
                {
                    Id = Guid.NewGuid(),
                    PriceModifiers = Data.PriceModifiers.Duplicate(userGroupSpecificGroupSettings.PriceModifiers),
                    UserGroup = userGroupSpecificGroupSettings.UserGroup,
                    Group = groupCopy
                };

                // The setting is also added through the copy's collection, so the copy lists it
                // from its side of the association as well.
                groupCopy.UserGroupSpecificGroupSettings.Add(userGroupSpecificGroupSettingsCopy);
            }

            // The caller gets the new group with no Parent set and decides where it belongs in the
            // tree.
            return groupCopy;
        }

        /// <summary>
        /// Reading PriceModifiers in the constructor creates the complex object on first access, so
        /// every new Group starts with these defaults. CreateGroup then replaces them with the
        /// modifiers it is given, because object initializers run after the constructor.
        /// </summary>
        public Group()
            :base()
        {
            // The three factory discounts and both buying terms start at zero.
            PriceModifiers.FactoryDiscount1 = 0f;
            PriceModifiers.FactoryDiscount2 = 0f;
            PriceModifiers.FactoryDiscount3 = 0f;
            // The seller multiplier is the only default not set to zero.
            PriceModifiers.SellerMultiplier = 1f;
            PriceModifiers.BuyingTerm1 = 0f;
            PriceModifiers.BuyingTerm2 = 0f;
        }

        /// <summary>
        /// IGroup is implemented explicitly, so code working through the interface gets a read-only
        /// view. Each getter forwards to the entity property and each setter discards its value,
        /// leaving the entity and its tracked state untouched. Children can be returned directly
        /// because EntityCollection&lt;Group&gt; is an IEnumerable&lt;Group&gt;, which converts
        /// covariantly to IEnumerable&lt;IGroup&gt;.
        /// </summary>
        IEnumerable<NormeRa.Pricing.Database.IGroup> NormeRa.Pricing.Database.IGroup.Children
        {
            get { return this.Children; }
            // The setter is empty, so assigning Children through IGroup has no effect.
            set { }
        }

        string NormeRa.Pricing.Database.IGroup.Name
        {
            get { return this.Name; }
            set { }
        }

        NormeRa.Pricing.Database.IGroup NormeRa.Pricing.Database.IGroup.Parent
        {
            get { return this.Parent; }
            set { }
        }

        /// <summary>
        /// PricingIdentifier has no storage of its own; it returns Name, so renaming a group also
        /// changes the identifier seen through IGroup.
        /// </summary>
        string NormeRa.Pricing.Database.IGroup.PricingIdentifier
        {
            get { return this.Name; }
            set { }
        }

        int NormeRa.Pricing.Database.IGroup.Order
        {
            get { return this.Order; }
            set { }
        }


        #region Model

        /// <summary>
        /// Climbs the Parent chain to the group that has no parent, and returns this group itself
        /// when it is already a root. The loop stops only when Parent is null, so it relies on the
        /// Parent links ending at a root.
        /// </summary>
        public Group GetUltimateParent()
        {
            Group ret = this;

            // For a group two levels below its root, the loop runs twice: child to parent, parent
            // to root. It then stops because the root's Parent is null.
            while (ret.Parent != null)
            {
                ret = ret.Parent;
            }

            return ret;
        }


        #endregion

        /// <summary>
        /// Generates an instance of GroupCom for communication with the ws.
        /// </summary>
        public NormeRaService.GroupCom GenerateGroupCom(Transaction transaction, double vat)
        {
            // Builds the service object recursively. Id, Name, modifiers and user-group settings
            // come from this group, Children is filled by calling this method on each child with
            // the same transaction and vat, and AdditionalPrices is set only when a transaction is
            // given.
            var groupCom = new NormeRaService.GroupCom();
            groupCom.Id = this.Id;
            groupCom.Name = this.Name;

            // The modifiers are sent in their service form from ToPriceModifiersCom rather than as
            // the entity's complex object.
            groupCom.PriceModifiers = this.PriceModifiers.ToPriceModifiersCom();

            // ToArray runs the projection right away, so the GroupCom holds a fixed array instead
            // of a deferred query over the entity collection.
            groupCom.UserGroupSpecificGroupSettings = this.UserGroupSpecificGroupSettings.Select(o => o.ToUserGroupSpecificGroupSettingsCom()).ToArray();

            // Recursion covers the whole subtree below this group, so the nesting of the result
            // matches the nesting of Children.
            groupCom.Children = this.Children.Select(o => o.GenerateGroupCom(transaction, vat)).ToArray();

            // With a null transaction AdditionalPrices is never assigned here, and the GroupCom
            // keeps whatever value it was created with.
            if (transaction != null)
            {
                // Picks the transaction's standard price rows that have no Unit and whose parent
                // row is a PriceRowWithGroup pointing at this group. Groups are compared by Id, so
                // a different Group object with the same Id also matches. Rows with a unit, rows
                // whose parent is not a group row, and group rows with no Group are left out.
                var standardPriceRows = transaction.PriceRows.OfType<PriceRowStandard>()
                    .Where(o => o.Unit == null && o.Parent is PriceRowWithGroup && ((PriceRowWithGroup)o.Parent).Group != null && ((PriceRowWithGroup)o.Parent).Group.Id == this.Id);

                // Turns a VAT percentage into a divisor: vat 24 gives 1.24, and vat 0 gives 1,
                // which leaves prices as they are.
                double vatMultiplier = 1 + vat / 100;

                // Each matching row becomes one additional price carrying the row's header and
                // comment. Its customer price is divided by the VAT divisor, so a row with
                // CustomerPrice 124 and vat 24 is sent as 100.
                groupCom.AdditionalPrices = standardPriceRows.Select(o => new NormeRaService.AdditionalPriceCom()
                {
                    Name = o.Header,
                    Value = o.CustomerPrice / vatMultiplier,
                    Comment = o.Comment
                }).ToArray();
            }

            return groupCom;
        }


        /// <summary>
        /// Create a new Group object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="priceModifiers">Initial value of the PriceModifiers property.</param>
        /// <param name="order">Initial value of the Order property.</param>
        /// <param name="transactionSettingsSnapshotId">Initial value of the TransactionSettingsSnapshotId property.</param>
        public static Group CreateGroup(global::System.Guid id, global::System.String name, global::NormeRa.PelviVan.Data.PriceModifiers priceModifiers, global::System.Int32 order, global::System.Guid transactionSettingsSnapshotId)
        {
            // Every value goes through its property setter, so a null name is rejected.
            // VerifyComplexObjectIsNotNull throws on a null priceModifiers, so a group is never
            // built without modifiers.
            return new Group
            {
                Id = id,
                Name = name,
                PriceModifiers = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.VerifyComplexObjectIsNotNull(priceModifiers, "PriceModifiers"),
                Order = order,
                TransactionSettingsSnapshotId = transactionSettingsSnapshotId,
            };
        }
        

        /// <summary>
        /// Gets or sets the Id property for this Group.
        /// </summary>
        [DataMember()]
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // As on GlobalSetting, only a different Guid triggers change reports; Name, Order
                // and the snapshot Id report on every assignment.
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
        /// Gets or sets the Name property for this Group.
        /// </summary>
        [DataMember()]
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Same non-null rule as GlobalSetting.Key. The value is also what IGroup returns
                // for both Name and PricingIdentifier.
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// Gets or sets the Order property for this Group.
        /// </summary>
        [DataMember()]
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 Order
        {
            get
            {
                return _Order;
            }
            set
            {
                // Order is a plain int with no range check here; Duplicate carries it over
                // unchanged, and IGroup.Order returns it as it is.
                ReportPropertyChanging("Order");
                _Order = StructuralObject.SetValidValue(value, "Order");
                ReportPropertyChanged("Order");
            }
        }
        private global::System.Int32 _Order;

        /// <summary>
        /// Gets or sets the TransactionSettingsSnapshotId property for this Group.
        /// </summary>
        [DataMember()]
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid TransactionSettingsSnapshotId
        {
            get
            {
                return _TransactionSettingsSnapshotId;
            }
            set
            {
                // This is a non-nullable Guid column, and Duplicate leaves it at default(Guid) on
                // its copies. The TransactionSettingsSnapshot navigation property below is read
                // through the relationship manager, not from this field.
                ReportPropertyChanging("TransactionSettingsSnapshotId");
                _TransactionSettingsSnapshotId = StructuralObject.SetValidValue(value, "TransactionSettingsSnapshotId");
                ReportPropertyChanged("TransactionSettingsSnapshotId");
            }
        }
        private global::System.Guid _TransactionSettingsSnapshotId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmComplexProperty()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), XmlElement(IsNullable = true), SoapElement(IsNullable = true)]
        [DataMember()]
        public global::NormeRa.PelviVan.Data.PriceModifiers PriceModifiers
        {
            get
            {
                // Creates the complex object lazily on the first read. GetValidValue, told the
                // property is not nullable, makes and attaches an instance when none exists yet,
                // and the flag stops that work on later reads. This is why the constructor can set
                // modifier values without creating PriceModifiers first.
                _PriceModifiers = base.GetValidValue(_PriceModifiers, "PriceModifiers", false, _PriceModifiersInitialized);
                _PriceModifiersInitialized = true;
                return _PriceModifiers;
            }
            set
            {
                this.ReportPropertyChanging("PriceModifiers");
                // base.SetValidValue swaps in the new complex object for this entity. The flag is
                // set too, so a later read keeps the assigned object instead of creating one.
                _PriceModifiers = base.SetValidValue(_PriceModifiers, value, "PriceModifiers");
                _PriceModifiersInitialized = true;
                this.ReportPropertyChanged("PriceModifiers");
            }
        }
        private global::NormeRa.PelviVan.Data.PriceModifiers _PriceModifiers;
        private bool _PriceModifiersInitialized;

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GroupGroup", "Group1")]
        public EntityCollection<global::NormeRa.PelviVan.Data.Group> Children
        {
            get
            {
                // Children sit on the Group1 end of the self-referencing GroupGroup association,
                // whose other end, Group, is Parent; adding a child here and setting that child's
                // Parent describe the same link.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupGroup", "Group1");
            }
            set
            {
                // A null assignment is ignored, so the collection cannot be replaced or cleared by
                // assigning null.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupGroup", "Group1", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GroupGroup", "Group")]
        public global::NormeRa.PelviVan.Data.Group Parent
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupGroup", "Group").Value;
            }
            // Assigns the reference's Value; assigning null removes the link and makes this group
            // a root as far as GetUltimateParent is concerned.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupGroup", "Group").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<global::NormeRa.PelviVan.Data.Group> ParentReference
        {
            get
            {
                // Returns the EntityReference itself, which offers members such as IsLoaded and
                // Load, while Parent returns only its Value; both use the same end of GroupGroup.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupGroup", "Group");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.GroupGroup", "Group", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UnitGroup", "Unit")]
        public EntityCollection<global::NormeRa.PelviVan.Data.Unit> ExplicitlyAssignedUnits
        {
            get
            {
                // Units tied to this group directly through the UnitGroup association;
                // GenerateGroupCom does not include them in what it sends.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.Unit>("NormeRa.PelviVan.Data.Model.UnitGroup", "Unit");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.Unit>("NormeRa.PelviVan.Data.Model.UnitGroup", "Unit", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "PriceRowWithGroup_Group", "PriceRowWithGroup")]
        public EntityCollection<global::NormeRa.PelviVan.Data.PriceRowWithGroup> PriceRowWithGroup
        {
            get
            {
                // Price rows related to this group through their own association. GenerateGroupCom
                // does not read this collection; it searches the transaction's rows by group Id
                // instead.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.PriceRowWithGroup>("NormeRa.PelviVan.Data.Model.PriceRowWithGroup_Group", "PriceRowWithGroup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.PriceRowWithGroup>("NormeRa.PelviVan.Data.Model.PriceRowWithGroup_Group", "PriceRowWithGroup", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionSettingsSnapshot_Group", "TransactionSettingsSnapshot")]
        public global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot TransactionSettingsSnapshot
        {
            get
            {
                // The snapshot reached through the TransactionSettingsSnapshot_Group association;
                // Duplicate sets neither this nor the Id field on its copies.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_Group", "TransactionSettingsSnapshot").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_Group", "TransactionSettingsSnapshot").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot> TransactionSettingsSnapshotReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_Group", "TransactionSettingsSnapshot");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_Group", "TransactionSettingsSnapshot", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "StructureNumberSettings_Group", "StructureNumberSettings")]
        public EntityCollection<global::NormeRa.PelviVan.Data.StructureNumberSettings> StructureNumberSettings
        {
            get
            {
                // Structure number settings related to this group; Duplicate does not copy them.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.StructureNumberSettings>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_Group", "StructureNumberSettings");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.StructureNumberSettings>("NormeRa.PelviVan.Data.Model.StructureNumberSettings_Group", "StructureNumberSettings", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GroupUserGroupSpecificGroupSettings", "UserGroupSpecificGroupSettings")]
        public EntityCollection<global::NormeRa.PelviVan.Data.UserGroupSpecificGroupSettings> UserGroupSpecificGroupSettings
        {
            get
            {
                // These are the settings Duplicate copies one by one and GenerateGroupCom converts
                // with ToUserGroupSpecificGroupSettingsCom.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.UserGroupSpecificGroupSettings>("NormeRa.PelviVan.Data.Model.GroupUserGroupSpecificGroupSettings", "UserGroupSpecificGroupSettings");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.UserGroupSpecificGroupSettings>("NormeRa.PelviVan.Data.Model.GroupUserGroupSpecificGroupSettings", "UserGroupSpecificGroupSettings", value);
                }
            }
        }

        #endregion

    }

    #endregion

}
