namespace NormeRa.PelviVan.NormeRaService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionCom", Namespace="http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.TransactionComErrors))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.TransactionComState))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(object[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Guid[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.ComBase))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.AdditionalPriceCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.AdditionalPriceCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.CustomerCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.AddressCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.DealerCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.HandlerCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.GeneralTextCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.GeneralTextCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.LogEntryCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.LogEntryCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.RoomCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.RoomCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.DltTypeCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.DltTypeCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.ColorCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.ColorCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.GroupCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.GroupCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.PriceModifiersCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.UserGroupSpecificGroupSettingsCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.UserGroupSpecificGroupSettingsCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.PriceModifiersNullableCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.UnitCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.UnitCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.CoordinatesCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.DimensionsCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.ParameterValueCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.ParameterValueCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.TransactionCom.ProfitCalculationBase))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.SupplierMetadataCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.SupplierMetadataCom))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.TransactionCom.TransactionType))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.DltNotificationCom[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NormeRa.PelviVan.NormeRaService.DltNotificationCom))]
    public class TransactionCom : NormeRa.PelviVan.NormeRaService.ComBase {
        
        [System.Runtime.Serialization.OptionalField()]
        private object[] AdditionalParametersField;
        
        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.AdditionalPriceCom[] AdditionalPricesField;

        [System.Runtime.Serialization.OptionalField()]
        private string CommentField;

        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.CustomerCom CustomerField;

        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.DealerCom DealerField;

        [System.Runtime.Serialization.OptionalField()]
        private string DeliveryMethodField;

        [System.Runtime.Serialization.OptionalField()]
        private string DeliveryTermsField;

        [System.Runtime.Serialization.OptionalField()]
        private float DepositField;

        [System.Runtime.Serialization.OptionalField()]
        private System.DateTime DepositDateField;

        [System.Runtime.Serialization.OptionalField()]
        private System.Guid GuidField;

        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.HandlerCom HandlerField;

        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.LogEntryCom[] LogEntriesField;

        [System.Runtime.Serialization.OptionalField()]
        private System.Guid MainRoomIdField;

        [System.Runtime.Serialization.OptionalField()]
        private long NumberField;

        [System.Runtime.Serialization.OptionalField()]
        private System.DateTime OfferExpirationDateField;

        [System.Runtime.Serialization.OptionalField()]
        private string PaymentTermsField;

        [System.Runtime.Serialization.OptionalField()]
        private System.Guid[] PreviousVersionsField;

        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.RoomCom[] RoomsField;

        [System.Runtime.Serialization.OptionalField()]
        private TransactionCom.ProfitCalculationBase SellerProfitCalculationBaseField;

        [System.Runtime.Serialization.OptionalField()]
        private string StateField;

        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.SupplierMetadataCom[] SupplierMetadataField;

        [System.Runtime.Serialization.OptionalField()]
        private string TitleField;

        [System.Runtime.Serialization.OptionalField()]
        private TransactionCom.TransactionType TypeField;

        [System.Runtime.Serialization.OptionalField()]
        private string UsernameField;

        [System.Runtime.Serialization.OptionalField()]
        private double VatPercentageField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object[] AdditionalParameters {
            get {
                return this.AdditionalParametersField;
            }
            set {
                if ((object.ReferenceEquals(this.AdditionalParametersField, value) != true)) {
                    this.AdditionalParametersField = value;
                    this.RaisePropertyChanged("AdditionalParameters");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.AdditionalPriceCom[] AdditionalPrices {
            get {
                return this.AdditionalPricesField;
            }
            set {
                if ((object.ReferenceEquals(this.AdditionalPricesField, value) != true)) {
                    this.AdditionalPricesField = value;
                    this.RaisePropertyChanged("AdditionalPrices");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Comment {
            get {
                return this.CommentField;
            }
            set {
                if ((object.ReferenceEquals(this.CommentField, value) != true)) {
                    this.CommentField = value;
                    this.RaisePropertyChanged("Comment");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.CustomerCom Customer {
            get {
                return this.CustomerField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerField, value) != true)) {
                    this.CustomerField = value;
                    this.RaisePropertyChanged("Customer");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.DealerCom Dealer {
            get {
                return this.DealerField;
            }
            set {
                if ((object.ReferenceEquals(this.DealerField, value) != true)) {
                    this.DealerField = value;
                    this.RaisePropertyChanged("Dealer");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeliveryMethod {
            get {
                return this.DeliveryMethodField;
            }
            set {
                if ((object.ReferenceEquals(this.DeliveryMethodField, value) != true)) {
                    this.DeliveryMethodField = value;
                    this.RaisePropertyChanged("DeliveryMethod");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeliveryTerms {
            get {
                return this.DeliveryTermsField;
            }
            set {
                if ((object.ReferenceEquals(this.DeliveryTermsField, value) != true)) {
                    this.DeliveryTermsField = value;
                    this.RaisePropertyChanged("DeliveryTerms");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float Deposit {
            get {
                return this.DepositField;
            }
            set {
                if ((this.DepositField.Equals(value) != true)) {
                    this.DepositField = value;
                    this.RaisePropertyChanged("Deposit");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DepositDate {
            get {
                return this.DepositDateField;
            }
            set {
                if ((this.DepositDateField.Equals(value) != true)) {
                    this.DepositDateField = value;
                    this.RaisePropertyChanged("DepositDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Guid {
            get {
                return this.GuidField;
            }
            set {
                if ((this.GuidField.Equals(value) != true)) {
                    this.GuidField = value;
                    this.RaisePropertyChanged("Guid");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.HandlerCom Handler {
            get {
                return this.HandlerField;
            }
            set {
                if ((object.ReferenceEquals(this.HandlerField, value) != true)) {
                    this.HandlerField = value;
                    this.RaisePropertyChanged("Handler");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.LogEntryCom[] LogEntries {
            get {
                return this.LogEntriesField;
            }
            set {
                if ((object.ReferenceEquals(this.LogEntriesField, value) != true)) {
                    this.LogEntriesField = value;
                    this.RaisePropertyChanged("LogEntries");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid MainRoomId {
            get {
                return this.MainRoomIdField;
            }
            set {
                if ((this.MainRoomIdField.Equals(value) != true)) {
                    this.MainRoomIdField = value;
                    this.RaisePropertyChanged("MainRoomId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Number {
            get {
                return this.NumberField;
            }
            set {
                if ((this.NumberField.Equals(value) != true)) {
                    this.NumberField = value;
                    this.RaisePropertyChanged("Number");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime OfferExpirationDate {
            get {
                return this.OfferExpirationDateField;
            }
            set {
                if ((this.OfferExpirationDateField.Equals(value) != true)) {
                    this.OfferExpirationDateField = value;
                    this.RaisePropertyChanged("OfferExpirationDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PaymentTerms {
            get {
                return this.PaymentTermsField;
            }
            set {
                if ((object.ReferenceEquals(this.PaymentTermsField, value) != true)) {
                    this.PaymentTermsField = value;
                    this.RaisePropertyChanged("PaymentTerms");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid[] PreviousVersions {
            get {
                return this.PreviousVersionsField;
            }
            set {
                if ((object.ReferenceEquals(this.PreviousVersionsField, value) != true)) {
                    this.PreviousVersionsField = value;
                    this.RaisePropertyChanged("PreviousVersions");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.RoomCom[] Rooms {
            get {
                return this.RoomsField;
            }
            set {
                if ((object.ReferenceEquals(this.RoomsField, value) != true)) {
                    this.RoomsField = value;
                    this.RaisePropertyChanged("Rooms");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TransactionCom.ProfitCalculationBase SellerProfitCalculationBase {
            get {
                return this.SellerProfitCalculationBaseField;
            }
            set {
                if ((this.SellerProfitCalculationBaseField.Equals(value) != true)) {
                    this.SellerProfitCalculationBaseField = value;
                    this.RaisePropertyChanged("SellerProfitCalculationBase");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string State {
            get {
                return this.StateField;
            }
            set {
                if ((object.ReferenceEquals(this.StateField, value) != true)) {
                    this.StateField = value;
                    this.RaisePropertyChanged("State");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.SupplierMetadataCom[] SupplierMetadata {
            get {
                return this.SupplierMetadataField;
            }
            set {
                if ((object.ReferenceEquals(this.SupplierMetadataField, value) != true)) {
                    this.SupplierMetadataField = value;
                    this.RaisePropertyChanged("SupplierMetadata");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title {
            get {
                return this.TitleField;
            }
            set {
                if ((object.ReferenceEquals(this.TitleField, value) != true)) {
                    this.TitleField = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TransactionCom.TransactionType Type {
            get {
                return this.TypeField;
            }
            set {
                if ((this.TypeField.Equals(value) != true)) {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Username {
            get {
                return this.UsernameField;
            }
            set {
                if ((object.ReferenceEquals(this.UsernameField, value) != true)) {
                    this.UsernameField = value;
                    this.RaisePropertyChanged("Username");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double VatPercentage {
            get {
                return this.VatPercentageField;
            }
            set {
                if ((this.VatPercentageField.Equals(value) != true)) {
                    this.VatPercentageField = value;
                    this.RaisePropertyChanged("VatPercentage");
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="TransactionCom.ProfitCalculationBase", Namespace="http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
        public enum ProfitCalculationBase {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            FusionPrice = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            FactoryPrice = 1,
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="TransactionCom.TransactionType", Namespace="http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
        public enum TransactionType {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Offer = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            OrderAgreement = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            FactoryOrderNotification = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            FactoryOrder = 3,
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="HandlerCom", Namespace="http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    public class HandlerCom : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerialized()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.AddressCom AddressField;
        
        [System.Runtime.Serialization.OptionalField()]
        private string EmailField;
        
        [System.Runtime.Serialization.OptionalField()]
        private string FaxField;
        
        [System.Runtime.Serialization.OptionalField()]
        private string NameField;
        
        [System.Runtime.Serialization.OptionalField()]
        private string PhoneField;
        
        [System.Runtime.Serialization.OptionalField()]
        private string ResellerNameField;
        
        [System.Runtime.Serialization.OptionalField()]
        private string ResellerNumberField;
        
        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.GeneralTextCom[] UserGeneralTextsField;
        
        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.GeneralTextCom[] UserGroupGeneralTextsField;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Guid UserGroupIdField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.AddressCom Address {
            get {
                return this.AddressField;
            }
            set {
                if ((object.ReferenceEquals(this.AddressField, value) != true)) {
                    this.AddressField = value;
                    this.RaisePropertyChanged("Address");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email {
            get {
                return this.EmailField;
            }
            set {
                if ((object.ReferenceEquals(this.EmailField, value) != true)) {
                    this.EmailField = value;
                    this.RaisePropertyChanged("Email");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Fax {
            get {
                return this.FaxField;
            }
            set {
                if ((object.ReferenceEquals(this.FaxField, value) != true)) {
                    this.FaxField = value;
                    this.RaisePropertyChanged("Fax");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Phone {
            get {
                return this.PhoneField;
            }
            set {
                if ((object.ReferenceEquals(this.PhoneField, value) != true)) {
                    this.PhoneField = value;
                    this.RaisePropertyChanged("Phone");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ResellerName {
            get {
                return this.ResellerNameField;
            }
            set {
                if ((object.ReferenceEquals(this.ResellerNameField, value) != true)) {
                    this.ResellerNameField = value;
                    this.RaisePropertyChanged("ResellerName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ResellerNumber {
            get {
                return this.ResellerNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.ResellerNumberField, value) != true)) {
                    this.ResellerNumberField = value;
                    this.RaisePropertyChanged("ResellerNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.GeneralTextCom[] UserGeneralTexts {
            get {
                return this.UserGeneralTextsField;
            }
            set {
                if ((object.ReferenceEquals(this.UserGeneralTextsField, value) != true)) {
                    this.UserGeneralTextsField = value;
                    this.RaisePropertyChanged("UserGeneralTexts");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.GeneralTextCom[] UserGroupGeneralTexts {
            get {
                return this.UserGroupGeneralTextsField;
            }
            set {
                if ((object.ReferenceEquals(this.UserGroupGeneralTextsField, value) != true)) {
                    this.UserGroupGeneralTextsField = value;
                    this.RaisePropertyChanged("UserGroupGeneralTexts");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid UserGroupId {
            get {
                return this.UserGroupIdField;
            }
            set {
                if ((this.UserGroupIdField.Equals(value) != true)) {
                    this.UserGroupIdField = value;
                    this.RaisePropertyChanged("UserGroupId");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="LogEntryCom", Namespace="http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    public class LogEntryCom : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerialized()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.DateTime DateField;
        
        [System.Runtime.Serialization.OptionalField()]
        private string MessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Date {
            get {
                return this.DateField;
            }
            set {
                if ((this.DateField.Equals(value) != true)) {
                    this.DateField = value;
                    this.RaisePropertyChanged("Date");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageField, value) != true)) {
                    this.MessageField = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PriceModifiersCom", Namespace="http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    public class PriceModifiersCom : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerialized()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalField()]
        private decimal BuyingTerms1Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private decimal BuyingTerms2Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private decimal FactoryDiscount1Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private decimal FactoryDiscount2Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private decimal FactoryDiscount3Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private decimal SellerMultiplierField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal BuyingTerms1 {
            get {
                return this.BuyingTerms1Field;
            }
            set {
                if ((this.BuyingTerms1Field.Equals(value) != true)) {
                    this.BuyingTerms1Field = value;
                    this.RaisePropertyChanged("BuyingTerms1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal BuyingTerms2 {
            get {
                return this.BuyingTerms2Field;
            }
            set {
                if ((this.BuyingTerms2Field.Equals(value) != true)) {
                    this.BuyingTerms2Field = value;
                    this.RaisePropertyChanged("BuyingTerms2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal FactoryDiscount1 {
            get {
                return this.FactoryDiscount1Field;
            }
            set {
                if ((this.FactoryDiscount1Field.Equals(value) != true)) {
                    this.FactoryDiscount1Field = value;
                    this.RaisePropertyChanged("FactoryDiscount1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal FactoryDiscount2 {
            get {
                return this.FactoryDiscount2Field;
            }
            set {
                if ((this.FactoryDiscount2Field.Equals(value) != true)) {
                    this.FactoryDiscount2Field = value;
                    this.RaisePropertyChanged("FactoryDiscount2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal FactoryDiscount3 {
            get {
                return this.FactoryDiscount3Field;
            }
            set {
                if ((this.FactoryDiscount3Field.Equals(value) != true)) {
                    this.FactoryDiscount3Field = value;
                    this.RaisePropertyChanged("FactoryDiscount3");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SellerMultiplier {
            get {
                return this.SellerMultiplierField;
            }
            set {
                if ((this.SellerMultiplierField.Equals(value) != true)) {
                    this.SellerMultiplierField = value;
                    this.RaisePropertyChanged("SellerMultiplier");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserGroupSpecificGroupSettingsCom", Namespace="http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    public class UserGroupSpecificGroupSettingsCom : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerialized()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalField()]
        private NormeRa.PelviVan.NormeRaService.PriceModifiersNullableCom PriceModifiersField;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Guid UserGroupIdField;
        
        [System.Runtime.Serialization.OptionalField()]
        private string UserGroupNameField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NormeRa.PelviVan.NormeRaService.PriceModifiersNullableCom PriceModifiers {
            get {
                return this.PriceModifiersField;
            }
            set {
                if ((object.ReferenceEquals(this.PriceModifiersField, value) != true)) {
                    this.PriceModifiersField = value;
                    this.RaisePropertyChanged("PriceModifiers");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid UserGroupId {
            get {
                return this.UserGroupIdField;
            }
            set {
                if ((this.UserGroupIdField.Equals(value) != true)) {
                    this.UserGroupIdField = value;
                    this.RaisePropertyChanged("UserGroupId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UserGroupName {
            get {
                return this.UserGroupNameField;
            }
            set {
                if ((object.ReferenceEquals(this.UserGroupNameField, value) != true)) {
                    this.UserGroupNameField = value;
                    this.RaisePropertyChanged("UserGroupName");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PriceModifiersNullableCom", Namespace="http://schemas.datacontract.org/2004/07/NormeRaService.Objects")]
    public class PriceModifiersNullableCom : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerialized()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Nullable<decimal> BuyingTerms1Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Nullable<decimal> BuyingTerms2Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Nullable<decimal> FactoryDiscount1Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Nullable<decimal> FactoryDiscount2Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Nullable<decimal> FactoryDiscount3Field;
        
        [System.Runtime.Serialization.OptionalField()]
        private System.Nullable<decimal> SellerMultiplierField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> BuyingTerms1 {
            get {
                return this.BuyingTerms1Field;
            }
            set {
                if ((this.BuyingTerms1Field.Equals(value) != true)) {
                    this.BuyingTerms1Field = value;
                    this.RaisePropertyChanged("BuyingTerms1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> BuyingTerms2 {
            get {
                return this.BuyingTerms2Field;
            }
            set {
                if ((this.BuyingTerms2Field.Equals(value) != true)) {
                    this.BuyingTerms2Field = value;
                    this.RaisePropertyChanged("BuyingTerms2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> FactoryDiscount1 {
            get {
                return this.FactoryDiscount1Field;
            }
            set {
                if ((this.FactoryDiscount1Field.Equals(value) != true)) {
                    this.FactoryDiscount1Field = value;
                    this.RaisePropertyChanged("FactoryDiscount1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> FactoryDiscount2 {
            get {
                return this.FactoryDiscount2Field;
            }
            set {
                if ((this.FactoryDiscount2Field.Equals(value) != true)) {
                    this.FactoryDiscount2Field = value;
                    this.RaisePropertyChanged("FactoryDiscount2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> FactoryDiscount3 {
            get {
                return this.FactoryDiscount3Field;
            }
            set {
                if ((this.FactoryDiscount3Field.Equals(value) != true)) {
                    this.FactoryDiscount3Field = value;
                    this.RaisePropertyChanged("FactoryDiscount3");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> SellerMultiplier {
            get {
                return this.SellerMultiplierField;
            }
            set {
                if ((this.SellerMultiplierField.Equals(value) != true)) {
                    this.SellerMultiplierField = value;
                    this.RaisePropertyChanged("SellerMultiplier");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
