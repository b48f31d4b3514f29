using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.Reporting;

namespace NormeRa.PelviVan.Data {
    
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Dealer")]
    public class Dealer : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, global::System.ICloneable {
        public static Dealer CreateDealer() {
            return new Dealer() { Address = new Address() };
        }
        private Dealer()
        {
            Id = Guid.NewGuid();
            Email = string.Empty;
            Name = string.Empty;
            Phone = string.Empty;
            VatNum = string.Empty;
            Fax = string.Empty;
        }

        public void CopyDataFrom(Dealer input)
        {
            Address.CopyDataFrom(input.Address);
            Email = input.Email;
            Name = input.Name;
            Phone = input.Phone;
            VatNum = input.VatNum;
            Fax = input.Fax;
        }

        internal static void Delete(Dealer dealer, NormeRa.PelviVan.Data.ISalesDataContext context)
        {
            Address.Delete(dealer.Address, context);
            context.DeleteObject(dealer);
        }

        public global::NormeRa.PelviVan.NormeRaService.DealerCom ToDealerCom()
        {
            return new global::NormeRa.PelviVan.NormeRaService.DealerCom
            {
                Address = Address.ToAddressCom(),
                Email = Email,
                Name = Name,
                Phone = Phone,
                Fax = Fax,
            };
        }

        public object Clone()
        {
            Dealer result = CreateDealer();
            result.CopyDataFrom(this);
            return result;
        }
        /// <summary>
        /// Vytvoøí nový objekt Dealer.
        /// </summary>
        /// <param name="id">Poèáteèní hodnota vlastnosti Id.</param>
        /// <param name="email">Poèáteèní hodnota vlastnosti Email.</param>
        /// <param name="name">Poèáteèní hodnota vlastnosti Name.</param>
        /// <param name="phone">Poèáteèní hodnota vlastnosti Phone.</param>
        /// <param name="vatNum">Poèáteèní hodnota vlastnosti VatNum.</param>
        /// <param name="fax">Poèáteèní hodnota vlastnosti Fax.</param>
        public static Dealer CreateDealer(global::System.Guid id, global::System.String email, global::System.String name, global::System.String phone, global::System.String vatNum, global::System.String fax) {
            Dealer dealer = new Dealer();
            dealer.Id = id;
            dealer.Email = email;
            dealer.Name = name;
            dealer.Phone = phone;
            dealer.VatNum = vatNum;
            dealer.Fax = fax;
            return dealer;
        }
        /// <summary>
        /// Primární klíè
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid Id {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Email {
            get
            {
                return _Email;
            }
            set
            {
                this.ReportPropertyChanging("Email");
                _Email = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Email");
                this.ReportPropertyChanged("Email");
            }
        }
        private global::System.String _Email;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                _Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Phone {
            get
            {
                return _Phone;
            }
            set
            {
                this.ReportPropertyChanging("Phone");
                _Phone = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Phone");
                this.ReportPropertyChanged("Phone");
            }
        }
        private global::System.String _Phone;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String VatNum {
            get
            {
                return _VatNum;
            }
            set
            {
                this.ReportPropertyChanging("VatNum");
                _VatNum = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "VatNum");
                this.ReportPropertyChanged("VatNum");
            }
        }
        private global::System.String _VatNum;

        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Fax
        {
            get
            {
                return _Fax;
            }
            set
            {
                this.ReportPropertyChanging("Fax");
                _Fax = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Fax");
                this.ReportPropertyChanged("Fax");
            }
        }
        private global::System.String _Fax;
    
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Transaction_Dealer", "Transaction")]
        public global::NormeRa.PelviVan.Data.Transaction Transaction {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Dealer", "Transaction").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Dealer", "Transaction").Value = value;
            }
        }
        /// <summary>
        /// Pokud chcete používat pøi serializaci, namapujte tuto vlastnost DataMemberAttribute. Tato vlastnost pøedstavuje EntityReference, má-li se použít pro navigaci, pokud nechcete používat pøi serializaci, nebo pokud chcete získat pøístup a nastavit informace o vztazích, použijte vlastnost Transaction.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::NormeRa.PelviVan.Data.Transaction> TransactionReference {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Dealer", "Transaction");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.Transaction_Dealer", "Transaction", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Dealer_Address", "Address")]
        public global::NormeRa.PelviVan.Data.Address Address {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Address>("NormeRa.PelviVan.Data.Model.Dealer_Address", "Address").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Address>("NormeRa.PelviVan.Data.Model.Dealer_Address", "Address").Value = value;
            }
        }
        /// <summary>
        /// Pokud chcete používat pøi serializaci, namapujte tuto vlastnost DataMemberAttribute. Tato vlastnost pøedstavuje EntityReference, má-li se použít pro navigaci, pokud nechcete používat pøi serializaci, nebo pokud chcete získat pøístup a nastavit informace o vztazích, použijte vlastnost Address.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::NormeRa.PelviVan.Data.Address> AddressReference {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Address>("NormeRa.PelviVan.Data.Model.Dealer_Address", "Address");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.Address>("NormeRa.PelviVan.Data.Model.Dealer_Address", "Address", value);
                }
            }
        }
    }
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="TransactionSettingsSnapshot")]
    public class TransactionSettingsSnapshot : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, global::System.ICloneable {
        private TransactionSettingsSnapshot()
        {
        }

        /// <summary>
        /// Clone transaction settings snapshot for an archived transaction. Archived transactions have limited number of edit options therefore some data are not needed in a clone.
        /// </summary>
        /// <param name="existingSnapshots">Existing transaction settings are checked first. If there is a snapshot with the same ID, it is returned instead of a clone.</param>
        /// <returns>An updated copy of a snapshot or an existing snapshot if IDs match.</returns>
        public TransactionSettingsSnapshot ArchiveClone(IEnumerable<TransactionSettingsSnapshot> existingSnapshots)
        {
            TransactionSettingsSnapshot existingSnapshot = existingSnapshots.FirstOrDefault(o => o.Id == Id);
            if (existingSnapshot != null)
            {
                return existingSnapshot;
            }

            var castClone = (TransactionSettingsSnapshot)PrivateClone(copyStructureNumberSettings: false, copyAdditionalRows: false);
            castClone.Id = Id;
            castClone.CreatedOn = CreatedOn;
            return castClone;
        }

        private TransactionSettingsSnapshot PrivateClone(bool copyStructureNumberSettings, bool copyAdditionalRows)
        {
            var newSnapshot = CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);

            Dictionary<Group, Group> originalToNewGroupMap = new Dictionary<Group, Group>();

            var rootGroups = Groups.Where(o => o.Parent == null).ToList();
            foreach (var group in rootGroups)
            {
                DuplicateGroup(group, newSnapshot, originalToNewGroupMap);
            }

            var structureNumbers1 = StructureNumbers.ToList();
            foreach (var structureNumber in structureNumbers1)
            {
                DuplicateStructureNumber(structureNumber, newSnapshot, originalToNewGroupMap, copyStructureNumberSettings);
            }

            if (copyAdditionalRows)
            {
                foreach (var additionalRow in AdditionalPricingRows.ToList())
                {
                    var row = (AdditionalPricingRow)additionalRow.Clone();
                    newSnapshot.AdditionalPricingRows.Add(row);
                }
            }

            return newSnapshot;
        }

        public object Clone()
        {
            return PrivateClone(copyStructureNumberSettings: true, copyAdditionalRows: true);
        }

        private static Group DuplicateGroup(Group group, TransactionSettingsSnapshot snapshot, Dictionary<Group, Group> originalToNewGroupMap)
        {
            var newGroup = Group.Duplicate(group);
            newGroup.TransactionSettingsSnapshotId = snapshot.Id;
            snapshot.Groups.Add(newGroup);
            originalToNewGroupMap.Add(group, newGroup);

            foreach (var child in group.Children)
            {
                newGroup.Children.Add(DuplicateGroup(child, snapshot, originalToNewGroupMap));
            }

            return newGroup;
        }

        private static StructureNumber DuplicateStructureNumber(
            StructureNumber structureNumber,
            TransactionSettingsSnapshot snapshot,
            Dictionary<Group, Group> originalToNewGroupMap,
            bool copyStructureNumberSettings)
        {
            var newStructureNumber = NormeRa.PelviVan.Data.StructureNumber.CreateStructureNumber(Guid.NewGuid(), structureNumber.Number, structureNumber.Name, snapshot.Id);
            snapshot.StructureNumbers.Add(newStructureNumber);

            if (copyStructureNumberSettings)
            {
                foreach (var originalStructureNumberSettings in structureNumber.StructureNumberSettings)
                {
                    if (!originalStructureNumberSettings.ShouldBeDuplicatedWhenDuplicatingSnapshot())
                    {
                        continue;
                    }

                    StructureNumberSettings newStructureNumberSettings = new StructureNumberSettings();
                    newStructureNumberSettings.Id = Guid.NewGuid();
                    newStructureNumberSettings.StructureNumber = newStructureNumber;

                    newStructureNumberSettings.DefaultShowCode = originalStructureNumberSettings.DefaultShowCode;
                    newStructureNumberSettings.DefaultRemoved = originalStructureNumberSettings.DefaultRemoved;
                    newStructureNumberSettings.DefaultPrinted = originalStructureNumberSettings.DefaultPrinted;
                    newStructureNumberSettings.PriceModifiers.FactoryDiscount1 = originalStructureNumberSettings.PriceModifiers.FactoryDiscount1;
                    newStructureNumberSettings.PriceModifiers.FactoryDiscount2 = originalStructureNumberSettings.PriceModifiers.FactoryDiscount2;
                    newStructureNumberSettings.PriceModifiers.FactoryDiscount3 = originalStructureNumberSettings.PriceModifiers.FactoryDiscount3;
                    newStructureNumberSettings.PriceModifiers.SellerMultiplier = originalStructureNumberSettings.PriceModifiers.SellerMultiplier;
                    newStructureNumberSettings.FusionCatalogue = originalStructureNumberSettings.FusionCatalogue;
                    newStructureNumberSettings.Supplier = originalStructureNumberSettings.Supplier;

                    newStructureNumberSettings.IgnoreOnImport = originalStructureNumberSettings.IgnoreOnImport;
                    newStructureNumberSettings.Order = originalStructureNumberSettings.Order;
                    newStructureNumberSettings.PricingTypeCode = originalStructureNumberSettings.PricingTypeCode;

                    if (originalStructureNumberSettings.Group != null)
                    {
                        newStructureNumberSettings.Group = originalToNewGroupMap[originalStructureNumberSettings.Group];
                    }
                }
            }

            return newStructureNumber;
        }

        /// <summary>
        /// Vytvoøí nový objekt TransactionSettingsSnapshot.
        /// </summary>
        /// <param name="id">Poèáteèní hodnota vlastnosti Id.</param>
        /// <param name="createdOn">Poèáteèní hodnota vlastnosti CreatedOn.</param>
        public static TransactionSettingsSnapshot CreateTransactionSettingsSnapshot(global::System.Guid id, global::System.DateTime createdOn) {
            TransactionSettingsSnapshot transactionSettingsSnapshot = new TransactionSettingsSnapshot();
            transactionSettingsSnapshot.Id = id;
            transactionSettingsSnapshot.CreatedOn = createdOn;
            return transactionSettingsSnapshot;
        }
        /// <summary>
        /// Primární klíè
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid Id {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime CreatedOn {
            get
            {
                return _CreatedOn;
            }
            set
            {
                this.ReportPropertyChanging("CreatedOn");
                _CreatedOn = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "CreatedOn");
                this.ReportPropertyChanged("CreatedOn");
            }
        }
        private global::System.DateTime _CreatedOn;
    
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionSettingsSnapshot_StructureNumber", "StructureNumber")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.StructureNumber> StructureNumbers {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.StructureNumber>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_StructureNumber", "StructureNumber");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.StructureNumber>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_StructureNumber", "StructureNumber", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionSettingsSnapshot_Group", "Group")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.Group> Groups {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_Group", "Group");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.Group>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshot_Group", "Group", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionSettingsSnapshotAdditionalPricingRow", "AdditionalPricingRow")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.AdditionalPricingRow> AdditionalPricingRows {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.AdditionalPricingRow>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotAdditionalPricingRow", "AdditionalPricingRow");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.AdditionalPricingRow>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotAdditionalPricingRow", "AdditionalPricingRow", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionSettingsSnapshotTransaction", "Transaction")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.Transaction> Transactions {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotTransaction", "Transaction");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.TransactionSettingsSnapshotTransaction", "Transaction", value);
                }
            }
        }
    }
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="TransactionState")]
    public class TransactionState : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject {
        /// <summary>
        /// Default GUID of the transaction state used for newly created transactions.
        /// </summary>
        internal static readonly Guid DefaultStateId = Guid.Parse("f2b89856-2b52-48a8-8407-2ea88ab4c74d");

        public bool CanReportExecute(IReport report)
        {
            var stateReport = TransactionStateReports.SingleOrDefault(o => o.ReportGuid == report.ReportGuid);
            return stateReport == null || stateReport.CanExecute;
        }

        public TransactionState ArchiveClone()
        {
            return new TransactionState
            {
                Id = Guid.NewGuid(),
                CanSend = false,
                Name = Name,
                Order = Order
            };
        }

        /// <summary>
        /// Vytvoøí nový objekt TransactionState.
        /// </summary>
        /// <param name="id">Poèáteèní hodnota vlastnosti Id.</param>
        /// <param name="name">Poèáteèní hodnota vlastnosti Name.</param>
        /// <param name="order">Poèáteèní hodnota vlastnosti Order.</param>
        /// <param name="canSend">Poèáteèní hodnota vlastnosti CanSend.</param>
        public static TransactionState CreateTransactionState(global::System.Guid id, global::System.String name, global::System.Int32 order, global::System.Boolean canSend) {
            TransactionState transactionState = new TransactionState();
            transactionState.Id = id;
            transactionState.Name = name;
            transactionState.Order = order;
            transactionState.CanSend = canSend;
            return transactionState;
        }
        /// <summary>
        /// Primární klíè
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid Id {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                _Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Order {
            get
            {
                return _Order;
            }
            set
            {
                this.ReportPropertyChanging("Order");
                _Order = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Order");
                this.ReportPropertyChanged("Order");
            }
        }
        private global::System.Int32 _Order;
    
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean CanSend {
            get
            {
                return _CanSend;
            }
            set
            {
                this.ReportPropertyChanging("CanSend");
                _CanSend = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "CanSend");
                this.ReportPropertyChanged("CanSend");
            }
        }
        private global::System.Boolean _CanSend;
    
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionState_TransactionStateReport", "TransactionStateReport")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.TransactionStateReport> TransactionStateReports {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.TransactionStateReport>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateReport", "TransactionStateReport");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.TransactionStateReport>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateReport", "TransactionStateReport", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionState_Transaction", "Transaction")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.Transaction> Transactions {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.TransactionState_Transaction", "Transaction");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.TransactionState_Transaction", "Transaction", value);
                }
            }
        }
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionState_TransactionStateChangeLogMessage", "TransactionStateChangeLogMessage")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.TransactionStateChangeLogMessage> TransactionStateChangeLogMessages {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.TransactionStateChangeLogMessage>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateChangeLogMessage", "TransactionStateChangeLogMessage");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.TransactionStateChangeLogMessage>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateChangeLogMessage", "TransactionStateChangeLogMessage", value);
                }
            }
        }
    }
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="TransactionStateChangeLogMessage")]
    public class TransactionStateChangeLogMessage : LogMessage {
        private TransactionStateChangeLogMessage()
        {
        }

        public TransactionStateChangeLogMessage(Transaction transaction, TransactionState newState)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            if (newState == null)
            {
                throw new ArgumentNullException("newState");
            }

            Id = Guid.NewGuid();
            Date = DateTime.Now;
            Transaction = transaction;
            NewState = newState;
            NewStateName = newState.Name;
        }

        public override string LogString
        {
            get
            {
                return string.Format(Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>(
                    "Loc.NormeRa.PelviVan.Data.Models.LogMessage.StateChange", "Text", "State changed to '{0}'."), NewState == null ? NewStateName : NewState.Name);
            }
        }

        public override LogMessage Copy()
        {
            return PrivateCopy(copyState: true);
        }

        private LogMessage PrivateCopy(bool copyState)
        {
            var clone = new TransactionStateChangeLogMessage
            {
                Id = Guid.NewGuid(),
                Date = Date,
                Message = Message,
                NewStateName = NewStateName
            };

            if (copyState)
            {
                clone.NewState = NewState;
            }

            return clone;
        }

        public override object ArchiveClone()
        {
            return (TransactionStateChangeLogMessage)PrivateCopy(copyState: false);
        }

        /// <summary>
        /// Vytvoøí nový objekt TransactionStateChangeLogMessage.
        /// </summary>
        /// <param name="id">Poèáteèní hodnota vlastnosti Id.</param>
        /// <param name="date">Poèáteèní hodnota vlastnosti Date.</param>
        public static TransactionStateChangeLogMessage CreateTransactionStateChangeLogMessage(global::System.Guid id, global::System.DateTime date) {
            TransactionStateChangeLogMessage transactionStateChangeLogMessage = new TransactionStateChangeLogMessage();
            transactionStateChangeLogMessage.Id = id;
            transactionStateChangeLogMessage.Date = date;
            return transactionStateChangeLogMessage;
        }
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String NewStateName {
            get
            {
                return _NewStateName;
            }
            set
            {
                this.ReportPropertyChanging("NewStateName");
                _NewStateName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "NewStateName");
                this.ReportPropertyChanged("NewStateName");
            }
        }
        private global::System.String _NewStateName;
    
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionState_TransactionStateChangeLogMessage", "TransactionState")]
        public global::NormeRa.PelviVan.Data.TransactionState NewState {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateChangeLogMessage", "TransactionState").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateChangeLogMessage", "TransactionState").Value = value;
            }
        }
        /// <summary>
        /// Pokud chcete používat pøi serializaci, namapujte tuto vlastnost DataMemberAttribute. Tato vlastnost pøedstavuje EntityReference, má-li se použít pro navigaci, pokud nechcete používat pøi serializaci, nebo pokud chcete získat pøístup a nastavit informace o vztazích, použijte vlastnost NewState.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::NormeRa.PelviVan.Data.TransactionState> NewStateReference {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateChangeLogMessage", "TransactionState");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateChangeLogMessage", "TransactionState", value);
                }
            }
        }
    }
}
