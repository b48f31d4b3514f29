/*
 * Defines the Transaction entity, an Entity Framework ObjectContext object whose scalar columns
 * and relationships are tracked through change notifications, and which also serves pricing code
 * as an IRoom and sending code as an ISendableOrder. Prices are computed by a RoomRowProvider over
 * a PricingDatabase built from an ISalesDataContext taken from Services. GenerateTransactionCom
 * assembles these rows, the customer, dealer, owner, supplier metadata and a single RoomCom into a
 * TransactionCom with prices net of VAT. Membership in a TransactionUnion changes the rules for
 * being sent, being editable, computing totals, collecting report units and changing owner.
 * Deletion and owner changes also reach the history, which is every other transaction sharing the
 * same TransactionNumber.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Common.UI.ServiceLocator;
using Common.Utils;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Helpers;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data
{
    /// <summary>
    /// Mapped as the "Transaction" entity of the model namespace. IsReference on the data contract
    /// makes serialization keep object identity, so a related object reached twice is written once.
    /// DebuggerDisplay shows the number and name.
    /// </summary>
    [EdmEntityType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "Transaction")]
    [DataContract(IsReference = true)]
    [Serializable]
    [DebuggerDisplay("Transaction: number: {TransactionNumber}, name: {Name}")]
    public class Transaction : EntityObject, IRoom, ISendableOrder, IValidatableObject
    {
        /// <summary>
        /// Codes stored in the int Status column. Their numeric order is relied on: IsSent treats
        /// every value from Waiting (1) upward as sent, so only NotSent (0) counts as unsent.
        /// </summary>
        public enum StatusEnum
        {
            NotSent = 0,
            Waiting = 1,
            Queued = 2,
            Calculating = 3,
            Sent = 4,
            CalculationError = 5,
            Error = 6,
            Unknown = 7
        }

        /// <summary>
        /// Chosen by the sender before sending. GenerateTransactionCom maps the four advanced types
        /// onto TransactionCom.TransactionType and leaves Type untouched for NewTransaction.
        /// AddTransactionSentLogMessage picks its log message from the same value.
        /// </summary>
        public enum SendTransactionType
        {
            // The plain send of a new order; the four below are the advanced send types.
            NewTransaction,
            FactoryOrderNotification,
            Offer,
            OrderAgreement,
            FactoryOrder,
        }

        #region Entity properties

        /// <summary>
        /// Backing fields for the mapped columns. The properties below write them through
        /// StructuralObject.SetValidValue between ReportPropertyChanging and ReportPropertyChanged,
        /// so the ObjectContext records every edit.
        /// </summary>
        private Guid _Id;
        private int _Status;
        private DateTime _DateAdded;
        private string _Name;
        private bool _IsDeleted;
        private Guid? _TransactionId;
        private long _TransactionNumber;
        private DateTime _OfferValidUntil;
        private DateTime _DepositDate;
        private double _Deposit;
        private int _TransactionUnionId;
        private string _FusionId;
        private byte[] _Image;
        private string _Comments;
        private double _Vat;
        private string _ErpState;
        private Guid _DltTypeDefaultsId;
        private double? _CachedTotal;
        private DateTime? _LastOpened;
        private int _Order;
        private short? _DeliveryTimeDays;
        private short _Quantity;
        private Catalogue _MainCatalogue;
        /// <summary>
        /// Set to true once the MainCatalogue getter or setter has run, and handed to GetValidValue
        /// on each read of that complex property.
        /// </summary>
        private bool _MainCatalogueInitialized;

        /// <summary>
        /// Entity key. Unlike the other scalar setters, this one reports a change only when the new
        /// Guid differs from the current one.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Guid Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Status
        {
            get { return _Status; }
            set
            {
                // Reports a change on every assignment, even of the same value. The resulting
                // "Status" notification makes OnPropertyChanged recompute StatusText.
                ReportPropertyChanging("Status");
                _Status = StructuralObject.SetValidValue(value, "Status");
                ReportPropertyChanged("Status");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public DateTime DateAdded
        {
            get { return _DateAdded; }
            set
            {
                ReportPropertyChanging("DateAdded");
                _DateAdded = StructuralObject.SetValidValue(value, "DateAdded");
                ReportPropertyChanged("DateAdded");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                ReportPropertyChanging("Name");
                // The false argument declares the column non-nullable, so SetValidValue rejects a
                // null name instead of storing it. FusionId and Comments follow the same rule.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsDeleted
        {
            get { return _IsDeleted; }
            set
            {
                ReportPropertyChanging("IsDeleted");
                _IsDeleted = StructuralObject.SetValidValue(value, "IsDeleted");
                ReportPropertyChanged("IsDeleted");
            }
        }

        /// <summary>
        /// Nullable. When it is null, GenerateTransactionCom sends Guid.Empty in the
        /// TransactionCom.Guid field.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? TransactionId
        {
            get { return _TransactionId; }
            set
            {
                ReportPropertyChanging("TransactionId");
                _TransactionId = StructuralObject.SetValidValue(value, "TransactionId");
                ReportPropertyChanged("TransactionId");
            }
        }

        /// <summary>
        /// Shared between a transaction and its history: GetHistory, SetOwnerPrivate and
        /// DeleteWithHistory find related rows by an equal TransactionNumber and a different Id.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public long TransactionNumber
        {
            get { return _TransactionNumber; }
            set
            {
                ReportPropertyChanging("TransactionNumber");
                _TransactionNumber = StructuralObject.SetValidValue(value, "TransactionNumber");
                ReportPropertyChanged("TransactionNumber");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public DateTime OfferValidUntil
        {
            get { return _OfferValidUntil; }
            set
            {
                ReportPropertyChanging("OfferValidUntil");
                _OfferValidUntil = StructuralObject.SetValidValue(value, "OfferValidUntil");
                ReportPropertyChanged("OfferValidUntil");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public DateTime DepositDate
        {
            get { return _DepositDate; }
            set
            {
                ReportPropertyChanging("DepositDate");
                _DepositDate = StructuralObject.SetValidValue(value, "DepositDate");
                ReportPropertyChanged("DepositDate");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public double Deposit
        {
            get { return _Deposit; }
            set
            {
                ReportPropertyChanging("Deposit");
                _Deposit = StructuralObject.SetValidValue(value, "Deposit");
                ReportPropertyChanged("Deposit");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int TransactionUnionId
        {
            get { return _TransactionUnionId; }
            set
            {
                ReportPropertyChanging("TransactionUnionId");
                _TransactionUnionId = StructuralObject.SetValidValue(value, "TransactionUnionId");
                ReportPropertyChanged("TransactionUnionId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string FusionId
        {
            get { return _FusionId; }
            set
            {
                ReportPropertyChanging("FusionId");
                _FusionId = StructuralObject.SetValidValue(value, false, "FusionId");
                ReportPropertyChanged("FusionId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public byte[] Image
        {
            get { return StructuralObject.GetValidValue(_Image); }
            set
            {
                ReportPropertyChanging("Image");
                // The true argument allows null, so a transaction can have no image; ArchiveClone
                // keeps null as null.
                _Image = StructuralObject.SetValidValue(value, true, "Image");
                ReportPropertyChanged("Image");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Comments
        {
            get { return _Comments; }
            set
            {
                ReportPropertyChanging("Comments");
                _Comments = StructuralObject.SetValidValue(value, false, "Comments");
                ReportPropertyChanged("Comments");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public double Vat
        {
            get { return _Vat; }
            set
            {
                ReportPropertyChanging("Vat");
                _Vat = StructuralObject.SetValidValue(value, "Vat");
                ReportPropertyChanged("Vat");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string ErpState
        {
            get { return _ErpState; }
            set
            {
                ReportPropertyChanging("ErpState");
                _ErpState = StructuralObject.SetValidValue(value, true, "ErpState");
                ReportPropertyChanged("ErpState");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid DltTypeDefaultsId
        {
            get { return _DltTypeDefaultsId; }
            set
            {
                ReportPropertyChanging("DltTypeDefaultsId");
                _DltTypeDefaultsId = StructuralObject.SetValidValue(value, "DltTypeDefaultsId");
                ReportPropertyChanged("DltTypeDefaultsId");
            }
        }

        /// <summary>
        /// When this has a value, GetTotalPrice returns it directly without building price rows.
        /// IRoom.CachedTotal reads and writes this same property.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? CachedTotal
        {
            get { return _CachedTotal; }
            set
            {
                ReportPropertyChanging("CachedTotal");
                _CachedTotal = StructuralObject.SetValidValue(value, "CachedTotal");
                ReportPropertyChanged("CachedTotal");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? LastOpened
        {
            get { return _LastOpened; }
            set
            {
                ReportPropertyChanging("LastOpened");
                _LastOpened = StructuralObject.SetValidValue(value, "LastOpened");
                ReportPropertyChanged("LastOpened");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Order
        {
            get { return _Order; }
            set
            {
                ReportPropertyChanging("Order");
                _Order = StructuralObject.SetValidValue(value, "Order");
                ReportPropertyChanged("Order");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public short? DeliveryTimeDays
        {
            get { return _DeliveryTimeDays; }
            set
            {
                ReportPropertyChanging("DeliveryTimeDays");
                _DeliveryTimeDays = StructuralObject.SetValidValue(value, "DeliveryTimeDays");
                ReportPropertyChanged("DeliveryTimeDays");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public short Quantity
        {
            get { return _Quantity; }
            set
            {
                ReportPropertyChanging("Quantity");
                _Quantity = StructuralObject.SetValidValue(value, "Quantity");
                ReportPropertyChanged("Quantity");
            }
        }

        /// <summary>
        /// Complex property stored inline with the entity. CreateTransaction passes its argument
        /// through VerifyComplexObjectIsNotNull, and GenerateRoomCom reads its Id, Version and
        /// Name.
        /// </summary>
        [EdmComplexProperty]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlElement(IsNullable = true)]
        [SoapElement(IsNullable = true)]
        [DataMember]
        public Catalogue MainCatalogue
        {
            get
            {
                _MainCatalogue = GetValidValue(_MainCatalogue, "MainCatalogue", false, _MainCatalogueInitialized);
                _MainCatalogueInitialized = true;
                return _MainCatalogue;
            }
            set
            {
                ReportPropertyChanging("MainCatalogue");
                _MainCatalogue = SetValidValue(_MainCatalogue, value, "MainCatalogue");
                _MainCatalogueInitialized = true;
                ReportPropertyChanged("MainCatalogue");
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "TransactionUnit", "Unit")]
        public EntityCollection<Unit> Unit
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Unit>("NormeRa.PelviVan.Data.Model.TransactionUnit", "Unit"); }
            set
            {
                // A null value is ignored, so assigning null never detaches the existing
                // collection; any other value is handed to the relationship manager. The other
                // collection and reference setters below follow this rule.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Unit>("NormeRa.PelviVan.Data.Model.TransactionUnit", "Unit", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "TransactionGeneralText", "GeneralText")]
        public EntityCollection<GeneralTextValue> GeneralTexts
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GeneralTextValue>("NormeRa.PelviVan.Data.Model.TransactionGeneralText", "GeneralText"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GeneralTextValue>("NormeRa.PelviVan.Data.Model.TransactionGeneralText", "GeneralText", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "TransactionPriceRow", "PriceRow")]
        public EntityCollection<PriceRowBasic> PriceRows
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PriceRowBasic>("NormeRa.PelviVan.Data.Model.TransactionPriceRow", "PriceRow"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PriceRowBasic>("NormeRa.PelviVan.Data.Model.TransactionPriceRow", "PriceRow", value);
                }
            }
        }

        /// <summary>
        /// A non-null union changes behavior across the class: IsSent, IsEditable,
        /// IsGeneralTextEditable, GetTotalPrice, CreateReportStringTemplate and SetOwner all branch
        /// on it.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "TransactionUnionTransaction", "TransactionUnion")]
        public TransactionUnion TransactionUnion
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.TransactionUnionTransaction", "TransactionUnion").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.TransactionUnionTransaction", "TransactionUnion").Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<TransactionUnion> TransactionUnionReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.TransactionUnionTransaction", "TransactionUnion"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.TransactionUnionTransaction", "TransactionUnion", value);
                }
            }
        }

        /// <summary>
        /// The setter is private. Callers change the owner through SetOwner, which also updates
        /// union members and history rows.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "Transaction_Owner", "User")]
        public User Owner
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.Transaction_Owner", "User").Value; }
            private set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.Transaction_Owner", "User").Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<User> OwnerReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.Transaction_Owner", "User"); }
            private set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("NormeRa.PelviVan.Data.Model.Transaction_Owner", "User", value);
                }
            }
        }

        /// <summary>
        /// Supplies the groups and additional pricing rows used by GenerateRoomCom, Preload and the
        /// IRoom members. Delete detaches it and deletes it only when the repository allows.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "TransactionSettingsSnapshotTransaction", "TransactionSettingsSnapshot")]
        public TransactionSettingsSnapshot TransactionSettingsSnapshot
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotTransaction", "TransactionSettingsSnapshot").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotTransaction", "TransactionSettingsSnapshot").Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<TransactionSettingsSnapshot> TransactionSettingsSnapshotReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotTransaction", "TransactionSettingsSnapshot"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TransactionSettingsSnapshot>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotTransaction", "TransactionSettingsSnapshot", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "Transaction_Customer", "Customer")]
        public Customer Customer
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("NormeRa.PelviVan.Data.Model.Transaction_Customer", "Customer").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("NormeRa.PelviVan.Data.Model.Transaction_Customer", "Customer").Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<Customer> CustomerReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("NormeRa.PelviVan.Data.Model.Transaction_Customer", "Customer"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Customer>("NormeRa.PelviVan.Data.Model.Transaction_Customer", "Customer", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "Transaction_Dealer", "Dealer")]
        public Dealer Dealer
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Dealer>("NormeRa.PelviVan.Data.Model.Transaction_Dealer", "Dealer").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Dealer>("NormeRa.PelviVan.Data.Model.Transaction_Dealer", "Dealer").Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<Dealer> DealerReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Dealer>("NormeRa.PelviVan.Data.Model.Transaction_Dealer", "Dealer"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Dealer>("NormeRa.PelviVan.Data.Model.Transaction_Dealer", "Dealer", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "Transaction_ReportSpecificValue", "ReportSpecificValue")]
        public EntityCollection<ReportSpecificValue> ReportSpecificValues
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ReportSpecificValue>("NormeRa.PelviVan.Data.Model.Transaction_ReportSpecificValue", "ReportSpecificValue"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ReportSpecificValue>("NormeRa.PelviVan.Data.Model.Transaction_ReportSpecificValue", "ReportSpecificValue", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "TransactionState_Transaction", "TransactionState")]
        public TransactionState State
        {
            // The setter is private. SetState is the only writer in this class: it ignores a state
            // with the same Id and can log the change.
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_Transaction", "TransactionState").Value; }
            private set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_Transaction", "TransactionState").Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<TransactionState> StateReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_Transaction", "TransactionState"); }
            private set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_Transaction", "TransactionState", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "LogMessage_Transaction", "LogMessage")]
        public EntityCollection<LogMessage> Log
        {
            // GenerateTransactionCom sends these as LogEntryCom entries, Delete removes them, and
            // ArchiveClone copies each one.
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<LogMessage>("NormeRa.PelviVan.Data.Model.LogMessage_Transaction", "LogMessage"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<LogMessage>("NormeRa.PelviVan.Data.Model.LogMessage_Transaction", "LogMessage", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "Transaction_TransactionAttachment", "TransactionAttachment")]
        public EntityCollection<TransactionAttachment> Attachments
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TransactionAttachment>("NormeRa.PelviVan.Data.Model.Transaction_TransactionAttachment", "TransactionAttachment"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TransactionAttachment>("NormeRa.PelviVan.Data.Model.Transaction_TransactionAttachment", "TransactionAttachment", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "DltTypeDefaultsTransaction", "DltTypeDefaults")]
        public DltTypeDefaults DltTypeDefaults
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsTransaction", "DltTypeDefaults").Value; }
            set { ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsTransaction", "DltTypeDefaults").Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<DltTypeDefaults> DltTypeDefaultsReference
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsTransaction", "DltTypeDefaults"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsTransaction", "DltTypeDefaults", value);
                }
            }
        }

        /// <summary>
        /// Entries keyed by supplier and Key. GenerateTransactionCom sends only those belonging to
        /// the target supplier, and AddOrUpdateSupplierMetadata keeps at most one entry per
        /// supplier and key pair that it creates.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "TransactionSupplierMetadata", "SupplierMetadata")]
        public EntityCollection<SupplierMetadata> SupplierMetadata
        {
            get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SupplierMetadata>("NormeRa.PelviVan.Data.Model.TransactionSupplierMetadata", "SupplierMetadata"); }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SupplierMetadata>("NormeRa.PelviVan.Data.Model.TransactionSupplierMetadata", "SupplierMetadata", value);
                }
            }
        }

        #endregion

        public Transaction()
        {
            // Comments is non-nullable, so it starts as an empty string instead of null; Quantity
            // starts at 1. CreateTransaction overwrites both with its arguments.
            Comments = string.Empty;
            Quantity = 1;
        }

        /// <summary>
        /// Translated text for the current Status. It stays empty until Status is first assigned,
        /// because UpdateStatusText runs only from the Status change notification.
        /// </summary>
        private string _statusText = string.Empty;
        public string StatusText
        {
            get { return _statusText; }
            private set { this._statusText = value; this.OnPropertyChanged("StatusValue"); }
        }

        /// <summary>
        /// A transaction counts as sent by its own Status or, when it is a non-main member of a
        /// union, by the union's sent state. For example, a member with Status 0 becomes sent once
        /// its union reports IsSent.
        /// </summary>
        public bool IsSent
        {
            get
            {
                // Every code from Waiting (1) to Unknown (7) qualifies, so a transaction with
                // CalculationError (5) or Error (6) is still treated as sent.
                if (Status >= (int)StatusEnum.Waiting)
                {
                    return true;
                }
                else if (TransactionUnion != null && TransactionUnion.MainTransaction != null && TransactionUnion.MainTransaction.Id != Id && TransactionUnion.IsSent) // Let transactions in a union appear as sent when main is sent
                {
                    return true;
                }

                return false;
            }
        }

        public IEnumerable<TransactionAttachment> GetCalculatedAttachmentsForSupplier(Supplier supplier)
        {
            // Materialized with ToList, so the caller gets a fixed list of attachments for which
            // ShouldBeSentToSupplier returned true.
            return Attachments.Where(o => o.ShouldBeSentToSupplier(supplier)).ToList();
        }

        /// <summary>
        /// <para>Determines wether a transaction should be shown as editable in the UI.</para>
        /// <para>Handles both not being the MainTransaction in a union and not being sent.</para>
        /// </summary>
        public bool IsEditable(bool sentTransactionAreEditable, bool editableIfInUnion)
        {
            // The union rule is checked only when editableIfInUnion is false: then any member
            // other than the union's MainTransaction, compared by reference, is read-only.
            if (editableIfInUnion == false)
            {
                if (TransactionUnion != null && TransactionUnion.MainTransaction != this) // Only the main transaction is editable if within a union
                {
                    return false;
                }
            }

            // Applies to union members as well, since IsSent lets them inherit the union's sent
            // state. Passing sentTransactionAreEditable as true skips this check.
            if (IsSent && !sentTransactionAreEditable) // Sent transactions
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// <para>Determines wether or not a GeneralText should be editable in the UI.</para>
        /// <para>Handles wether the transaction is sent and if the GeneralTest is editable in unions.</para>
        /// </summary>
        public bool IsGeneralTextEditable(GeneralText generalText, bool sentTransactionAreEditable)
        {
            // A non-main union member may edit a text only when that text has EditableInUnions
            // set; the main transaction and transactions outside unions are limited only by the
            // sent check below.
            if (TransactionUnion != null && TransactionUnion.MainTransaction != this && generalText.EditableInUnions == false)
            {
                return false;
            }

            if (IsSent && !sentTransactionAreEditable) // Sent transactions
            {
                return false;
            }

            return true;
        }

        public string Display
        {
            get
            {
                // Produces "number - name", for example TransactionNumber 1042 and Name "Kitchen"
                // give "1042 - Kitchen".
                return string.Format("{0} - {1}", TransactionNumber, Name);
            }
        }

        protected override void OnPropertyChanged(string property)
        {
            // Intercepts change notifications: a Status change refreshes StatusText, and a
            // TransactionState change raises TransactionTypeText. The base notification is always
            // raised afterwards.
            if (property == "Status")
            {
                UpdateStatusText();
            }
            if (property == "TransactionState")
            {
                UpdateTransactionTypeText();
            }

            base.OnPropertyChanged(property);
        }

        private void UpdateTransactionTypeText()
        {
            // Raises a notification only; no value is stored here, so bindings re-read
            // TransactionTypeText themselves.
            this.OnPropertyChanged("TransactionTypeText");
        }

        private void UpdateStatusText()
        {
            // The cast accepts any int, and a value outside StatusEnum falls through to
            // GetStatusText's default, giving the Unknown text.
            var newStatusText = GetStatusText((StatusEnum)Status);
            StatusText = newStatusText;
        }

        /// <summary>
        /// Count limit for attachments on one transaction.
        /// </summary>
        public const int MaxAttachments = 4;
        /// <summary>
        /// Size limit per attachment: 1 * 1024 * 1024 = 1,048,576 bytes.
        /// </summary>
        public const long MaxAttachmentSizeBytes = 1 * 1024 * 1024;

        private List<Unit> _rootUnits = null;
        public List<Unit> RootUnits
        {
            get
            {
                // Computed on first read and kept in _rootUnits, so later reads return the same
                // list, including units whose IsRemoved is set.
                return _rootUnits ?? (_rootUnits = this.Unit.Where(o => o.Parent == null).ToList());
            }
        }

        public List<Unit> GetRootUnitsIsRemovedFlagAdjusted()
        {
            // Rebuilt on every call, unlike RootUnits, and removed roots are replaced by their
            // descendants.
            var roots = this.Unit.Where(o => o.Parent == null).ToList();

            return AdjustUnitsAccortingToIsRemoved(roots);
        }

        /// <summary>
        /// Filters accepted by GetUnits.
        /// </summary>
        public enum GetUnitsOptions
        {
            All,
            ExcludeRemoved,
            ExcludeNonPrinted
        }

        public IEnumerable<Unit> GetUnits(GetUnitsOptions getUnitsMode)
        {
            switch (getUnitsMode)
            {
                case GetUnitsOptions.All:
                    return this.Unit.ToList();
                case GetUnitsOptions.ExcludeRemoved:
                    // Both this case and All copy into a list, so the caller's result does not
                    // change when the Unit collection changes.
                    return this.Unit.Where(o => o.IsRemoved == false).ToList();
                case GetUnitsOptions.ExcludeNonPrinted:
                    // Returned without ToList, so this filter is evaluated each time the caller
                    // enumerates it.
                    return this.Unit.Where(o => o.IsRemoved == false && o.CalculatedPrinted);
                default:
                    // Reached only for a value outside the three defined options.
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Replaces each removed unit in place by its own children, adjusted the same way. For
        /// example, roots [A, B, E] where B is removed and has children [C, D] become [A, C, D, E].
        /// If C were also removed with child F, the result would be [A, F, D, E].
        /// </summary>
        private List<Unit> AdjustUnitsAccortingToIsRemoved(IEnumerable<Unit> units)
        {
            var res = units.ToList();

            // Loops over a copy because res is modified inside the loop; the children inserted
            // here are not visited again at this level, since the recursive call has already
            // adjusted them.
            foreach (var unit in res.ToList())
            {
                if (unit.IsRemoved == true)
                {
                    var idx = res.IndexOf(unit);
                    if (idx == -1)
                    {
                        throw new Exception("Could not find unit in result array");
                    }
                    res.RemoveAt(idx);
                    // Inserting at the removed unit's index keeps the children in the position
                    // their parent held.
                    res.InsertRange(idx, AdjustUnitsAccortingToIsRemoved(unit.Children));
                }
            }

            return res;
        }

        public string PaymentTerms
        {
            // Value of general text number 22, or an empty string when the transaction has no
            // value for it.
            get { return GetStringGeneralTextValue(22) ?? string.Empty; }
        }

        public string DeliveryTerms
        {
            // Value of general text number 19, or an empty string when missing.
            get { return GetStringGeneralTextValue(19) ?? string.Empty; }
        }

        public string DeliveryMethod
        {
            // Value of general text number 23. Unlike the two properties above it has no fallback,
            // so it can return null.
            get { return GetStringGeneralTextValue(23); }
        }

        private string GetStringGeneralTextValue(int generalTextNumber)
        {
            // SingleOrDefault returns null when no value has this number and throws
            // InvalidOperationException when two values share it.
            var val = this.GeneralTexts.SingleOrDefault(o => o.GeneralText.Number == generalTextNumber);
            if (val == null)
            {
                return null;
            }

            return val.Value;
        }

        public static Transaction CreateTransaction(Guid id, int status, DateTime dateAdded, string name, long transactionNumber, DateTime offerValidUntil, DateTime depositDate, double deposit, Catalogue mainCatalogue, int transactionUnionId, string fusionId, string comments, double vat, System.Guid dltTypeDefaultsId, int order, short quantity)
        {
            // Fills every column declared non-nullable. Nullable columns such as TransactionId,
            // Image, ErpState, CachedTotal, LastOpened and DeliveryTimeDays keep their defaults,
            // and no relationships are set.
            var transaction = new Transaction();
            transaction.Id = id;
            transaction.Status = status;
            transaction.DateAdded = dateAdded;
            transaction.Name = name;
            transaction.TransactionNumber = transactionNumber;
            transaction.OfferValidUntil = offerValidUntil;
            transaction.DepositDate = depositDate;
            transaction.Deposit = deposit;
            // Throws when mainCatalogue is null, so no transaction can be created here without a
            // main catalogue.
            transaction.MainCatalogue = StructuralObject.VerifyComplexObjectIsNotNull(mainCatalogue, "MainCatalogue");
            transaction.TransactionUnionId = transactionUnionId;
            transaction.FusionId = fusionId;
            transaction.Comments = comments;
            transaction.Vat = vat;
            transaction.DltTypeDefaultsId = dltTypeDefaultsId;
            transaction.Order = order;
            transaction.Quantity = quantity;
            return transaction;
        }

        /// <summary>
        /// Carries no Edm attribute, so it is not part of the mapped entity state. It must be set
        /// on this instance before GenerateTransactionCom or AddTransactionSentLogMessage, both of
        /// which branch on it.
        /// </summary>
        public SendTransactionType SendType { get; set; }
        public TransactionCom GenerateTransactionCom(string username, long transactionNumber, double additionalPrices, IPublicSettings publicSettings, IEnumerable<UnitWrapper> units, Supplier supplier)
        {
            // Checked before any other work, so a null username fails without opening a data
            // context.
            if (username == null)
            {
                throw new ArgumentNullException(nameof(username));
            }

            // Header fields are copied from this transaction; DeliveryMethod may be null while
            // DeliveryTerms and PaymentTerms are never null.
            var transactionCom = new TransactionCom()
            {
                Username = username,
                Number = transactionNumber,
                Title = Name,
                MainRoomId = Id,
                Deposit = (float)Deposit,
                DepositDate = DepositDate,
                OfferExpirationDate = OfferValidUntil,
                DeliveryTerms = DeliveryTerms,
                DeliveryMethod = DeliveryMethod,
                PaymentTerms = PaymentTerms,
                Comment = Comments
            };
            var res = transactionCom;

            res.Guid = this.TransactionId ?? Guid.Empty;
            res.State = State != null ? State.Name : string.Empty;

            // Only the FactoryPrice setting is passed through as FactoryPrice; any other value of
            // the public setting is sent as FusionPrice.
            if (publicSettings.ProfitCalculationBase == Pricing.Database.ProfitCalculationBase.FactoryPrice)
            {
                res.SellerProfitCalculationBase = TransactionCom.ProfitCalculationBase.FactoryPrice;
            }
            else
            {
                res.SellerProfitCalculationBase = TransactionCom.ProfitCalculationBase.FusionPrice;
            }
            res.VatPercentage = this.Vat;

            // Turns a VAT percentage into a divisor for gross totals. For example, Vat 25 gives
            // 1.25, and a row total of 1250 is sent as 1000.
            var vatMultiplier = (1 + res.VatPercentage / 100);

            res.LogEntries = Log.Select(o => new LogEntryCom() { Date = o.Date, Message = o.LogString }).ToArray();

            // The context is disposed at the end of this block, so every step that needs the
            // database, including GenerateRoomCom, runs inside it.
            using (var context = Services.Get<ISalesDataContext>())
            {
                // The provider is told whether this transaction belongs to a union; ProvideRows
                // must run before PriceRows and the room totals are read.
                var provider = new RoomRowProvider(this, new PricingDatabase(context), null, TransactionUnion != null, true);
                provider.ProvideRows();
                var allRows = provider.PriceRows;

                var customerObservableCollection = new List<AdditionalPriceCom>();
                // Root unit rows, those without a parent, are sent as additional prices and are
                // always flagged as manually added. Additional-price rows are flagged that way
                // only when they are not linked to an AdditionalRow. Totals without a value count
                // as 0.
                var rootUnits = allRows.OfType<PriceRowUnitViewModel>().Where(o => o.Parent == null);
                customerObservableCollection.AddRange(rootUnits.Select(o => new AdditionalPriceCom() { Name = o.Header, Value = o.Total.GetValueOrDefault() / vatMultiplier, Comment = o.Comment, IsManuallyAdded = true }));
                customerObservableCollection.AddRange(allRows.OfType<PriceRowAdditionalViewModel>().Select(o => new AdditionalPriceCom() { Name = o.Header, Value = o.Total.GetValueOrDefault() / vatMultiplier, Comment = o.Comment, IsManuallyAdded = o.PriceRowAdditional.AdditionalRow == null }));
                res.AdditionalPrices = customerObservableCollection.ToArray();

                res.Customer = this.Customer.ToCustomerCom();
                res.Dealer = this.Dealer.ToDealerCom();

                // When the logged-in user is a User, its reseller number and salesperson name
                // replace the dealer's values; otherwise the values from the Dealer entity are
                // kept.
                var loggedInUser = Services.Get<ILoginService>().LoggedInUser as User;
                if (loggedInUser != null)
                {
                    res.Dealer.Number = loggedInUser.ResellerNumber;
                    res.Dealer.SellerName = loggedInUser.SalespersonName;
                }

                res.Handler = this.Owner.ToHandlerCom();

                // Matching is by supplier Id, so only metadata for the target supplier is sent.
                res.SupplierMetadata = SupplierMetadata.Where(o => o.Supplier.Id == supplier.Id).Select(o =>
                {
                    var metadata = new SupplierMetadataCom
                    {
                        Key = o.Key,
                        Value = o.Value,
                    };
                    return metadata;
                }).ToArray();

                // Exactly one room is sent and it is marked main; GenerateRoomCom itself creates
                // rooms with IsMain false.
                res.Rooms = new RoomCom[1];
                StopwatchHelper.StartNew("ROOMMMM");
                // The room total excludes additional rows, which are already sent as
                // AdditionalPrices above.
                res.Rooms[0] = GenerateRoomCom(provider.GetRoomTotalWithoutAdditionalRows(), provider.GetRoomProfitMoney(), Vat, units, context);
                res.Rooms[0].IsMain = true;
            }


            // NewTransaction matches none of these branches, so the TransactionCom keeps its
            // default Type.
            if (SendType == SendTransactionType.FactoryOrder)
            {
                res.Type = TransactionCom.TransactionType.FactoryOrder;
            }
            else if (SendType == SendTransactionType.FactoryOrderNotification)
            {
                res.Type = TransactionCom.TransactionType.FactoryOrderNotification;
            }
            else if (SendType == SendTransactionType.Offer)
            {
                res.Type = TransactionCom.TransactionType.Offer;
            }
            else if (SendType == SendTransactionType.OrderAgreement)
            {
                res.Type = TransactionCom.TransactionType.OrderAgreement;
            }

            return res;
        }

        /// <summary>
        /// Explicit IRoom implementation that reads and writes the mapped CachedTotal property.
        /// </summary>
        double? IRoom.CachedTotal { get => CachedTotal; set => CachedTotal = value; }

        /// <summary>
        /// Returns the cached total when present. Otherwise it opens a new context, builds the
        /// price rows and returns the room total; the computed value is not stored in CachedTotal.
        /// </summary>
        public double GetTotalPrice()
        {
            if (CachedTotal.HasValue)
            {
                return CachedTotal.Value;
            }

            using (var ctx = Services.Get<ISalesDataContext>())
            {
                var pricingDatabase = new PricingDatabase(ctx);

                // Totals are computed only for a standalone transaction; a union member throws
                // InvalidOperationException.
                if (TransactionUnion == null)
                {
                    var provider = new RoomRowProvider(this, pricingDatabase);
                    provider.ProvideRows();
                    return provider.GetRoomTotal();
                }
                else
                {
                    throw new InvalidOperationException("Cannot get total on a transaction that is part of a transaction union.");
                }
            }
        }

        /// <summary>
        /// Builds the room part of a send: identity, main catalogue, general texts, unit groups,
        /// net prices, DLT type defaults and one UnitCom per entry in units. A null context leaves
        /// DltTypeDefaults null and gives each unit a null DLTType list.
        /// </summary>
        public RoomCom GenerateRoomCom(double roomPrice, double sellerProfit, double vat, IEnumerable<UnitWrapper> units, ISalesDataContext context)
        {
            var roomCom = new RoomCom
            {
                RoomId = Id,
                IsMain = false,
                Name = Name,
                MainCatalogueId = MainCatalogue.Id,
                MainCatalogueVersion = MainCatalogue.Version,
                MainCatalogueName = MainCatalogue.Name,
                GeneralTexts = GeneralTexts.Select(o => o.ToGeneralTextCom()).ToArray(),
                Comment = Comments,
                Quantity = Quantity
            };

            // Room totals are divided by this to send net prices; vat is the VAT they were priced with.
            var vatMultiplier = (1 + vat / 100);

            // Only top-level groups are converted here; with no snapshot, UnitGroups is not set.
            if (TransactionSettingsSnapshot != null)
            {
                var groups = TransactionSettingsSnapshot.Groups.Where(o => o.Parent == null).Select(o => o.GenerateGroupCom(this, vat)).ToList();
                roomCom.UnitGroups = groups.ToArray();
            }

            // Both amounts are divided by the VAT multiplier, so with vat 25 a roomPrice of 2500
            // is sent as 2000.
            roomCom.CustomerPrice = roomPrice / vatMultiplier;
            roomCom.SellerProfit = sellerProfit / vatMultiplier;

            // Loads the defaults row for DltTypeDefaultsId together with its DLTTypes and their
            // Colors in one query. First throws InvalidOperationException when no row has that Id.
            roomCom.DltTypeDefaults = context != null ? context.GetQuery<DltTypeDefaults>().Include(new[] { "DLTTypes.Colors" }).Where(x => x.Id == DltTypeDefaultsId).First().DLTTypes.Select(x => x.ToDltTypeCom()).ToArray() : null;

            int cnt = 0;
            var calcedUnits = units.ToList();
            // The array is sized from the materialized units, and cnt fills it in order, so Units
            // follows the caller's order.
            roomCom.Units = new UnitCom[calcedUnits.Count];
            // The DLT types used by this transaction's units are loaded with one query and shared
            // by every ToUnitCom call, instead of one query per unit.
            var dltTypeIds = this.Unit.Select(o => o.DltTypeId).Distinct().ToList();
            var dltTypes = context != null ? context.GetQuery<DLTType>().Where(o => dltTypeIds.Contains(o.Id)).ToList() : null;

            foreach (var unit in calcedUnits)
            {
                var unitCom = unit.ToUnitCom(vat, dltTypes, context);

                roomCom.Units[cnt] = unitCom;
                cnt++;
            }

            return roomCom;
        }

        /// <summary>
        /// Deletes a transaction and all its history rows, saving after each one and reporting
        /// progress as a percentage. The silent flag chooses how the final save is made.
        /// </summary>
        public static void DeleteWithHistory(Transaction transaction, IProgressContext progress, ISalesDataContext context, bool silent)
        {
            // The history is materialized before anything is deleted, so the list does not change
            // as rows are removed and saved.
            var history = transaction.GetHistory(context).ToList();

            // Two steps per transaction, one for the delete and one for the save. For example,
            // with two history rows, fullProgress is 6 and the reports are 16.7, 33.3, 50, 66.7,
            // 83.3 and 100 percent.
            double fullProgress = (1 + history.Count) * 2;

            Delete(transaction, context);
            int actual = 1;
            progress?.UpdateProgress(100d * actual / fullProgress);
            // The main transaction is saved with a normal SaveChanges, whatever the silent flag
            // says.
            context.SaveChanges();
            actual++;
            progress?.UpdateProgress(100d * actual / fullProgress);
            foreach (var historyItem in history)
            {
                Delete(historyItem, context);
                actual++;
                progress?.UpdateProgress(100d * actual / fullProgress);
                // Each history row is saved silently; only the final save below depends on the
                // silent argument.
                context.SaveChangesSilent();
                actual++;
                progress?.UpdateProgress(100d * actual / fullProgress);
            }

            if (silent == false)
            {
                context.SaveChanges();
            }
            else
            {
                context.SaveChangesSilent();
            }
        }

        /// <summary>
        /// Deletes a transaction. Does not call save on context, so after calling this method the method SaveChanges must be called manually with a correctly handled exception afterwards.
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="context"></param>
        public static void Delete(Transaction transaction, ISalesDataContext context)
        {
            // Each collection is copied with ToList before deleting, since deleting an object
            // removes it from the relationship collection being looped over.
            foreach (var generalTextValue in transaction.GeneralTexts.ToList())
            {
                context.DeleteObject<GeneralTextValue>(generalTextValue);
            }

            foreach (var unit in transaction.Unit.ToList())
            {
                // A unit's parameter replacements are deleted before the unit itself.
                unit.UnitParameterReplacements.ToList().ForEach(context.DeleteObject<UnitParameterReplacement>);
                context.DeleteObject<Unit>(unit);
            }

            // The defaults are captured before the relationship is cleared, so DeleteIfNeeded
            // still gets the object and this transaction's Id.
            var dltDefaults = transaction.DltTypeDefaults;
            transaction.DltTypeDefaults = null; // Need to set relationship to null in order to delete
            dltDefaults?.DeleteIfNeeded(context, transaction.Id);

            foreach (var priceRow in transaction.PriceRows.ToList())
            {
                context.DeleteObject<PriceRowBasic>(priceRow);
            }

            foreach (var reportSpecificValue in transaction.ReportSpecificValues.ToList())
            {
                context.DeleteObject<ReportSpecificValue>(reportSpecificValue);
            }

            foreach (var logMessage in transaction.Log.ToList())
            {
                context.DeleteObject<LogMessage>(logMessage);
            }

            foreach (var supplierMetadata in transaction.SupplierMetadata.ToList())
            {
                context.DeleteObject<SupplierMetadata>(supplierMetadata);
            }

            foreach (var attachment in transaction.Attachments.ToList())
            {
                // Goes through RemoveAttachment so that each attachment's stored file is removed
                // along with the attachment entity.
                transaction.RemoveAttachment(context, attachment);
            }

            // Dealer and Customer are deleted together with the transaction, unlike the Owner.
            if (transaction.Dealer != null)
            {
                Dealer.Delete(transaction.Dealer, context);
            }

            if (transaction.Customer != null)
            {
                Customer.Delete(transaction.Customer, context);
            }

            // The snapshot is detached first and deleted only when the repository reports it can
            // be deleted; otherwise it stays in the database.
            var previousTransactionSettingsSnapshot = transaction.TransactionSettingsSnapshot;
            transaction.TransactionSettingsSnapshot = null;
            if (previousTransactionSettingsSnapshot != null && context.TransactionSettingsSnapshotRepository.CanDeleteSnapshot(previousTransactionSettingsSnapshot))
            {
                context.TransactionSettingsSnapshotRepository.Delete(previousTransactionSettingsSnapshot);
            }

            // Don't delete handler, leave this for future sales uses.

            context.DeleteObject<Transaction>(transaction);
        }

        public IEnumerable<Transaction> GetHistory(ISalesDataContext context)
        {
            // A deferred query of the other transactions with the same TransactionNumber, oldest
            // first. It runs each time it is enumerated and never includes this transaction.
            return context.GetQuery<Transaction>().Where(o => o.TransactionNumber == this.TransactionNumber && o.Id != this.Id).OrderBy(o => o.DateAdded);
        }

        public IEnumerable<PriceRowStandard> GetUserAdditionalRows()
        {
            // A null IsUserAdded counts as not user-added.
            return this.PriceRows.OfType<PriceRowStandard>().Where(o => o.IsUserAdded.GetValueOrDefault() == true);
        }

        /// <summary>
        /// Set by Preload so that repeated calls without force skip the queries.
        /// </summary>
        private bool _isPreloaded = false;
        public void Preload()
        {
            Preload(false);
        }

        public void Preload(bool force)
        {
            // Without force, only the first call runs the queries; Preload(true) runs them again.
            if (_isPreloaded && !force)
            {
                return;
            }

            // The flag is set before querying and reset only when an AccessViolationException is
            // caught, so any other exception leaves it set.
            _isPreloaded = true;

            var context = this.GetContext();
            try
            {
                // Units
                var units = context.GetQuery<Unit>().Where(o => o.Transaction.Id == this.Id).ToList();

                // DLTTypeDefaults and DLTTypes
                var dltTypeDefaultIds = units.Where(x => x.DltTypeDefaultsReference.EntityKey != null).SelectMany(x => x.DltTypeDefaultsReference.EntityKey.EntityKeyValues.Select(y => ((Guid?)y.Value).Value)).Distinct().ToList();
                // Collects the Ids of DLTTypes already loaded as children of the units' defaults,
                // so the query below does not fetch them again.
                var dltTypeDefaultsAlreadyFetched = new List<Guid>();
                if (dltTypeDefaultIds.Count > 0)
                {
                    var defaults = context.GetQuery<DltTypeDefaults>().Where(x => dltTypeDefaultIds.Contains(x.Id)).ToList();

                    var childTypes = context.GetQuery<DLTType>().Where(x => dltTypeDefaultIds.Contains(x.DltTypeDefaults.Id)).ToList();
                    dltTypeDefaultsAlreadyFetched.AddRange(childTypes.Select(x => x.Id));
                }
                // Each unit's DLTType Id comes from its reference key, so the related entity does
                // not need to be loaded; those already fetched through defaults are then removed.
                var dltIds = units.Select(o => (Guid)o.DLTTypeReference.EntityKey.EntityKeyValues.First().Value).ToList();
                dltIds = dltIds.Except(dltTypeDefaultsAlreadyFetched).ToList();

                var dltTypes = context.GetQuery<DLTType>().Where(o => dltIds.Contains(o.Id)).ToList();

                // Catalogues
                var fusionCatalogues = context.GetQuery<FusionCatalogue>().ToList();

                // The local lists are not read again. The effect of these queries is that the
                // entities they return are loaded into the context for later navigation.
                var structureNumbers = this.TransactionSettingsSnapshot.StructureNumbers.ToList();
                var groups = this.TransactionSettingsSnapshot.Groups.ToList();
            }
            catch (AccessViolationException ex)
            {
                // Logged as a warning, and the flag is cleared so that a later call tries again.
                Services.Get<ILogWriter>().Warning("Ignorable exception", ex);
                _isPreloaded = false;
            }
        }

        public GeneralTextValueCollection GetGeneralTextCollection(ISalesDataContext context)
        {
            // User-scope general texts in their Order, paired with this transaction's values;
            // texts without a value are paired by GeneralTextValueCollection.
            var texts = context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.User).OrderBy(o => o.Order);
            var values = this.GeneralTexts;
            return new GeneralTextValueCollection(texts, values);
        }

        /// <summary>
        /// Builds the template variables for a report: gt, ts, t, currency and the three unit
        /// totals. The general text list is indexed by text number, and ts holds this transaction's
        /// values for the given report.
        /// </summary>
        public StringTemplate CreateReportStringTemplate(List<GeneralText> generalTexts, Guid reportGuid)
        {
            var template = new StringTemplate();

            var gts = new List<NameValuePair>();
            // Max throws InvalidOperationException on an empty generalTexts list.
            var maxNumber = generalTexts.Max(o => o.Number);
            // The list gets maxNumber + 1 null slots so that it can be indexed by number. For
            // example, texts numbered 1 and 4 give five slots, where only slots 1 and 4 are
            // filled.
            for (int i = 0; i <= maxNumber; i++)
            {
                gts.Add(null);
            }
            foreach (var genText in generalTexts)
            {
                var value = GeneralTexts.SingleOrDefault(o => o.GeneralText.Number == genText.Number);
                gts[genText.Number] = new NameValuePair(genText.Name, value == null ? null : value.DisplayValue, value == null ? null : value.AlternativeValue);
            }

            // ToDictionary throws ArgumentException if two values for the same report share a Key.
            var tss = ReportSpecificValues.Where(o => o.ReportGuid == reportGuid).ToDictionary(o => o.Key, o => o.Value);

            template.AddVariable("gt", gts);
            template.AddVariable("ts", tss);
            template.AddVariable("t", this);
            template.AddVariable("currency", Services.Get<IPublicSettings>().Currency);
            IEnumerable<Unit> units;
            // A union member reports on the units of every transaction returned by the union's
            // CalculatedChildren, not just its own units; removed units are left out in both
            // cases.
            if (TransactionUnion == null)
            {
                units = GetUnits(GetUnitsOptions.ExcludeRemoved);
            }
            else
            {
                units = TransactionUnion.CalculatedChildren.SelectMany(o => o.GetUnits(GetUnitsOptions.ExcludeRemoved));
            }
            double totalCargoUnits = 0;
            double totalInstallUnits = 0;
            double totalManufacturingUnits = 0;
            // Each unit's units are weighted by its CalculatedQty. For example, CargoUnits 2 with
            // quantity 3 adds 6 to totalCargoUnits.
            foreach (var unit in units)
            {
                var unitQty = unit.CalculatedQty;
                totalCargoUnits += unit.CargoUnits * unitQty;
                totalInstallUnits += unit.InstallUnits * unitQty;
                totalManufacturingUnits += unit.ManufacturingUnits * unitQty;
            }
            template.AddVariable("totalCargoUnits", totalCargoUnits);
            template.AddVariable("totalInstallUnits", totalInstallUnits);
            template.AddVariable("totalManufacturingUnits", totalManufacturingUnits);
            return template;
        }

        IEnumerable<IAdditionalRow> IRoom.AllAdditionalRows
        {
            // Only enabled rows are exposed. The empty setter makes assignments through IRoom have
            // no effect, as for the other IRoom members below.
            get { return this.TransactionSettingsSnapshot.AdditionalPricingRows.Where(o => o.IsEnabled); }
            set { }
        }

        IEnumerable<IGroup> IRoom.AllGroups
        {
            get { return this.TransactionSettingsSnapshot.Groups; }
            set { }
        }

        IEnumerable<IUnit> IRoom.AllUnits
        {
            get { return this.Unit; }
            set { }
        }

        string IRoom.Name
        {
            get { return this.Name; }
            set { }
        }

        IEnumerable<IPriceRowBase> IRoom.PriceRows
        {
            get
            {
                // The price rows are loaded on first use. An Added entity is skipped because it
                // has no stored rows to load yet.
                if (PriceRows.IsLoaded == false && EntityState != EntityState.Added)
                {
                    PriceRows.Load();
                }

                // Rows are ordered by creation time, and rows created at the same time are ordered
                // by Header.
                return this.PriceRows.OrderBy(o => o.CreatedOn).ThenBy(o => o.Header);
            }
            set
            {
            }
        }

        string IRoom.PricingIdentifier
        {
            // Formatted with the invariant culture, so the identifier does not depend on the
            // current culture's number format.
            get { return TransactionNumber.ToString(CultureInfo.InvariantCulture); }
            set { }
        }

        IUnion IRoom.Union
        {
            get { return this.TransactionUnion; }
            set { }
        }

        /// <summary>
        /// Postal code for customer.
        /// </summary>
        string IRoom.CustomerPostalCode
        {
            get
            {
                // The delivery address code is used unless it is null, empty or whitespace; only
                // then does the billing address code apply.
                if (!String.IsNullOrWhiteSpace(Customer.DeliveryAddress.Index))
                {
                    // Kundens leveringsadresse kode
                    return Customer.DeliveryAddress.Index;
                }
                else
                {
                    // Kundens faktureringsadresse kode
                    return Customer.Address.Index;
                }
            }
        }

        double IRoom.Vat
        {
            // Read-only through IRoom; it exposes the mapped Vat value.
            get { return this.Vat; }
        }
        
        public void SetState(TransactionState newTransactionState, bool addLogMessage = true)
        {
            // Assigns a new state, optionally logging the change. A null state throws, and a state
            // with the same Id as the current one changes nothing and writes no log message.
            if (newTransactionState == null)
            {
                throw new ArgumentNullException(nameof(newTransactionState));
            }

            if (State != null && State.Id == newTransactionState.Id)
            {
                // No change
                return;
            }

            State = newTransactionState;

            if (addLogMessage)
            {
                // The log message is created with the state just assigned.
                this.Log.Add(new TransactionStateChangeLogMessage(this, State));
            }
        }

        public void RemoveAttachment(ISalesDataContext context, TransactionAttachment transactionAttachment)
        {
            // Order matters: the attachment leaves the collection, its file is captured and
            // unlinked, the entity is deleted, and the file is removed last.
            Attachments.Remove(transactionAttachment);
            // Captured before SetAttachment(null) clears the link, so the file can still be passed
            // to RemoveFile.
            var attachment = transactionAttachment.GetAttachment();

            transactionAttachment.SetAttachment(null);
            context.DeleteObject<TransactionAttachment>(transactionAttachment);

            context.DbFileRepository.RemoveFile(attachment); // Delete DB file at last if possible
        }

        /// <summary>
        /// One list is reused by every Validate call.
        /// </summary>
        private readonly List<ValidationResult> _validationErrors = new List<ValidationResult>();

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Cleared on each call, so an earlier result list is refilled by later calls because
            // Validate returns this same instance.
            this._validationErrors.Clear();
            this._validationErrors.AddRange(this.ValidateStringFields());
            // Complex properties that are EntityObjects, found by reflection, have their string
            // fields validated too, and their results are added to the same list.
            foreach (var prop in ReflectionHelper.GetComplexProperties(this))
            {
                if (prop.Value is EntityObject prop2)
                {
                    this._validationErrors.AddRange(prop2.ValidateStringFields());
                }
            }

            return this._validationErrors;
        }

        public static string GetStatusText(StatusEnum status)
        {
            // Each code maps to a localization key, with the English text used as the default for
            // that key.
            switch (status)
            {
                case StatusEnum.NotSent:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.NotSent", "Text", "Not sent");
                case StatusEnum.Waiting:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.Waiting", "Text", "Waiting");
                case StatusEnum.Queued:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.Queued", "Text", "Queued");
                case StatusEnum.Calculating:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.Calculating", "Text", "Calculating");
                case StatusEnum.Sent:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.Sent", "Text", "Sent (Ok)");
                case StatusEnum.CalculationError:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.CalculationError", "Text", "Sent (Calculation error)");
                case StatusEnum.Error:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.Error", "Text", "Processing error");
                case StatusEnum.Unknown:
                // Also reached for any int that is not a defined StatusEnum value.
                default:
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.Unknown", "Text", "Unknown");
            }
        }

        public void SetOwner(User newOwner, ISalesDataContext context)
        {
            // In a union, every transaction returned by GetAllTransactions gets the new owner;
            // otherwise only this one does. In both cases the history rows are updated as well.
            if (this.TransactionUnion != null)
            {
                foreach (var transactionInUnion in this.TransactionUnion.GetAllTransactions())
                {
                    transactionInUnion.SetOwnerPrivate(newOwner, context);
                }
            }
            else
            {
                this.SetOwnerPrivate(newOwner, context);
            }
        }

        private void SetOwnerPrivate(User newOwner, ISalesDataContext context)
        {
            // Also sets the owner on every history row with the same TransactionNumber. Nothing is
            // saved here.
            this.Owner = newOwner;
            foreach (var t in this.GetHistory(context))
            {
                t.Owner = newOwner;
            }
        }

        /// <summary>
        /// Holds one general text for the report template: its name, its display value and its
        /// alternative value, with null values when the transaction has no value for that text.
        /// </summary>
        public class NameValuePair
        {
            public NameValuePair() { }

            public NameValuePair(string name, string value, string altValue = null)
            {
                this.Name = name;
                this.Value = value;
                this.AlternativeValue = altValue;
            }

            public string Name { get; set; }
            public string Value { get; set; }
            public string AlternativeValue { get; set; }
        }

        public void AddTransactionSentLogMessage(string supplierName, ISalesDataContext context)
        {
            // Each advanced send type adds a LogMessage with a fixed key; supplierName is used
            // only by the NewTransaction branch below.
            if (SendType == SendTransactionType.Offer)
            {
                var message = new LogMessage("OfferSent");
                Log.Add(message);
            }
            else if (SendType == SendTransactionType.FactoryOrder)
            {
                var message = new LogMessage("OrderSent");
                Log.Add(message);
            }
            else if (SendType == SendTransactionType.OrderAgreement)
            {
                var message = new LogMessage("OrderAgreementSent");
                Log.Add(message);
            }
            else if (SendType == SendTransactionType.FactoryOrderNotification)
            {
                var message = new LogMessage("OrderInformationNoteSent");
                Log.Add(message);
            }
            else
            {
                // The NewTransaction case creates the message through the context and records the
                // current time and the supplier name.
                TransactionSentLogMessage message = context.CreateObject<TransactionSentLogMessage>();
                message.Id = Guid.NewGuid();
                message.Date = DateTime.Now;
                message.SupplierName = supplierName;

                Log.Add(message);
            }

            // Saves the whole context, so any other pending changes are saved along with the log
            // message.
            context.SaveChanges();
        }

        public void AddAttachmentSentLogMessage(string filename, string supplierName)
        {
            // Adds the message without saving; the caller has to save the context.
            LogMessage message = new LogMessage("TransactionAttachmentSent", new[] { filename, supplierName });
            Log.Add(message);
        }

        public Transaction ArchiveClone(User owner, TransactionSettingsSnapshot settingsSnapshot, TransactionState transactionState, ISalesDataContext sourceContext, ISalesDataContext destinationContext)
        {
            // Builds an unsaved copy of this transaction under a new Id. Owner, state and settings
            // snapshot come from the arguments; related objects are copied through their own clone
            // methods. DbFile rows for attachments are looked up in destinationContext, and
            // general texts are looked up in sourceContext.
            var transaction = new Transaction();

            transaction.Id = Guid.NewGuid();
            transaction.CachedTotal = this.CachedTotal;
            transaction.Comments = Comments;
            transaction.DateAdded = DateAdded;
            transaction.Deposit = Deposit;
            transaction.DepositDate = DepositDate;
            transaction.ErpState = ErpState;
            transaction.FusionId = FusionId;
            transaction.IsDeleted = IsDeleted;
            transaction.LastOpened = LastOpened;
            transaction.Name = Name;
            transaction.OfferValidUntil = OfferValidUntil;
            transaction.Status = Status;
            transaction.TransactionNumber = TransactionNumber;
            transaction.Vat = Vat;
            // ToList().ToArray() gives the clone its own array instead of sharing this
            // transaction's.
            transaction.Image = this.Image == null ? null : this.Image.ToList().ToArray();
            transaction.Order = this.Order;
            transaction.DeliveryTimeDays = this.DeliveryTimeDays;
            transaction.Quantity = this.Quantity;

            // Each related object is cloned only when present, so a missing dealer, customer,
            // defaults or catalogue stays null on the clone.
            transaction.MainCatalogue = this.MainCatalogue == null ? null : this.MainCatalogue.ArchiveClone();
            transaction.Dealer = this.Dealer == null ? null : (Dealer)this.Dealer.Clone();
            transaction.Customer = this.Customer == null ? null : (Customer)this.Customer.Clone();
            transaction.DltTypeDefaults = this.DltTypeDefaults == null ? null : this.DltTypeDefaults.Clone();
            transaction.Owner = owner;
            transaction.State = transactionState;
            transaction.TransactionSettingsSnapshot = settingsSnapshot;

            foreach (var logMessage in this.Log)
            {
                transaction.Log.Add((LogMessage)logMessage.ArchiveClone());
            }
            foreach (var attachment in this.Attachments)
            {
                transaction.Attachments.Add(attachment.ArchiveClone(destinationContext.GetQuery<DbFile>()));
            }
            foreach (var repSpecificValue in this.ReportSpecificValues)
            {
                transaction.ReportSpecificValues.Add(repSpecificValue.ArchiveClone());
            }
            foreach (var generalText in this.GeneralTexts)
            {
                transaction.GeneralTexts.Add(generalText.ArchiveClone());
            }
            foreach (var supplierMetadata in this.SupplierMetadata)
            {
                transaction.SupplierMetadata.Add(supplierMetadata.ArchiveClone());
            }

            // Add General texts for all GeneralTexts that is ShowOnMainTab but not existing in this transaction
            foreach (var generalText in sourceContext.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).Where(o => o.ShowOnMainTab == true).ToList())
            {
                // Every transaction-scope general text shown on the main tab gets an entry on the
                // clone, with an empty value when this transaction has none for that number.
                if (transaction.GeneralTexts.FirstOrDefault(o => o.GeneralText.Number == generalText.Number) == null)
                {
                    transaction.GeneralTexts.Add(new GeneralTextValue() { Value = string.Empty, GeneralText = generalText.ArchiveClone() }.ArchiveClone());
                }
            }

            // A single dictionary is shared by all root unit clones.
            var unitClones = new Dictionary<Unit, Unit>();
            // RootUnits returns only units without a parent, and each root's ArchiveClone gets the
            // new transaction and destinationContext.
            foreach (var unit in this.RootUnits)
            {
                transaction.Unit.Add(unit.ArchiveClone(transaction, destinationContext, unitClones));
            }

            return transaction;
        }

        /// <summary>
        /// Adds or updates a value in the supplier metadata of this transaction.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="supplier"></param>
        /// <param name="metadataKey"></param>
        /// <param name="metadataValue"></param>
        public void AddOrUpdateSupplierMetadata(ISalesDataContext context, Supplier supplier, string metadataKey, string metadataValue)
        {
            // Matching uses reference equality on Supplier together with the key. When nothing
            // matches, a new entry is created and attached to this transaction and supplier.
            var metaData = this.SupplierMetadata.FirstOrDefault(o => o.Supplier == supplier && o.Key == metadataKey);
            if (metaData == null)
            {
                metaData = context.CreateObject<SupplierMetadata>();
                metaData.Id = Guid.NewGuid();
                metaData.Transaction = this;
                metaData.Supplier = supplier;
                metaData.Key = metadataKey;
                this.SupplierMetadata.Add(metaData);
            }

            // The value is written whether the entry was found or just created, so an existing key
            // is overwritten.
            metaData.Value = metadataValue;
        }
    }
}
