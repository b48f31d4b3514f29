namespace NormeRa.PelviVan.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Entity;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using NormeRa.PelviVan.Data.Helpers;
    using Tomers.WPF.Localization;

    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "TransactionAttachment")]
    [DataContractAttribute(IsReference = true)]
    public class TransactionAttachment : EntityObject
    {
        public DbFile GetAttachment()
        {
            return DbFile;
        }

        public void SetAttachment(DbFile value)
        {
            DbFile = value;
        }

        public bool ShouldBeSentToSupplier(Supplier supplier)
        {
            if (supplier == null)
            {
                throw new ArgumentNullException("supplier");
            }
            if (Supplier != null && Supplier != supplier)
            {
                return SupplierId == supplier.Id;
            }
            return true;
        }

        public TransactionAttachment ArchiveClone(IQueryable<DbFile> existingFiles)
        {
            return new TransactionAttachment
            {
                Id = Guid.NewGuid(),
                Filename = Filename,
                SentDate = SentDate,
                DbFile = DbFile == null ? null : DbFile.ArchiveClone(existingFiles),
                Supplier = Supplier == null ? null : Supplier.ArchiveClone()
            };
        }

        public static TransactionAttachment CreateTransactionAttachment(global::System.Guid id, string filename)
        {
            return new TransactionAttachment { Id = id, Filename = filename };
        }

        #region Primitive Properties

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
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Filename
        {
            get
            {
                return _Filename;
            }
            set
            {
                ReportPropertyChanging("Filename");
                _Filename = StructuralObject.SetValidValue(value, false, "Filename");
                ReportPropertyChanged("Filename");
            }
        }
        private string _Filename;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> SentDate
        {
            get
            {
                return _SentDate;
            }
            set
            {
                ReportPropertyChanging("SentDate");
                _SentDate = StructuralObject.SetValidValue(value, "SentDate");
                ReportPropertyChanged("SentDate");
            }
        }
        private global::System.Nullable<global::System.DateTime> _SentDate;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> SupplierId
        {
            get
            {
                return _SupplierId;
            }
            set
            {
                ReportPropertyChanging("SupplierId");
                _SupplierId = StructuralObject.SetValidValue(value, "SupplierId");
                ReportPropertyChanged("SupplierId");
            }
        }
        private global::System.Nullable<global::System.Guid> _SupplierId;

        #endregion

        #region Navigation Properties
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DbFileTransactionAttachment", "DbFile")]
        private DbFile DbFile
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DbFile>("NormeRa.PelviVan.Data.Model.DbFileTransactionAttachment", "DbFile").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DbFile>("NormeRa.PelviVan.Data.Model.DbFileTransactionAttachment", "DbFile").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        private EntityReference<DbFile> DbFileReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DbFile>("NormeRa.PelviVan.Data.Model.DbFileTransactionAttachment", "DbFile");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DbFile>("NormeRa.PelviVan.Data.Model.DbFileTransactionAttachment", "DbFile", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Transaction_TransactionAttachment", "Transaction")]
        public Transaction Transaction
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_TransactionAttachment", "Transaction").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_TransactionAttachment", "Transaction").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Transaction> TransactionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_TransactionAttachment", "Transaction");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_TransactionAttachment", "Transaction", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "SupplierTransactionAttachment", "Supplier")]
        public Supplier Supplier
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.SupplierTransactionAttachment", "Supplier").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.SupplierTransactionAttachment", "Supplier").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Supplier> SupplierReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.SupplierTransactionAttachment", "Supplier");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Supplier>("NormeRa.PelviVan.Data.Model.SupplierTransactionAttachment", "Supplier", value);
                }
            }
        }

        #endregion


    }
    
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "TransactionSentLogMessage")]
    [DataContractAttribute(IsReference = true)]
    public class TransactionSentLogMessage : LogMessage
    {
        public TransactionSentLogMessage()
        {
        }

        public TransactionSentLogMessage(string supplierName)
        {
            if (supplierName == null)
            {
                throw new ArgumentNullException("supplierName");
            }
            Id = Guid.NewGuid();
            Date = DateTime.Now;
            SupplierName = supplierName;
        }

        public override string LogString
        {
            get
            {
                string format = string.Empty;
                if (Message == "*")
                {
                    format = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.LogMessage.TransactionOrderInfoNotice", "Text", "Order information notice '{0}'.");
                }
                else if (Message == "+")
                {
                    format = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.LogMessage.TransactionOfferInfoNotice", "Text", "Offer information notice '{0}'.");
                }
                else
                {
                    format = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.LogMessage.TransactionSent", "Text", "Sent to supplier '{0}'.");
                }
                return string.Format(format, SupplierName);
            }
        }

        public override LogMessage Copy()
        {
            return new TransactionSentLogMessage
            {
                Id = Guid.NewGuid(),
                Date = Date,
                Message = Message,
                SupplierName = SupplierName
            };
        }

        public override object ArchiveClone()
        {
            return base.ArchiveClone();
        }

        public static TransactionSentLogMessage CreateTransactionSentLogMessage(global::System.Guid id, global::System.DateTime date)
        {
            return new TransactionSentLogMessage { Id = id, Date = date };
        }

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SupplierName
        {
            get
            {
                return _SupplierName;
            }
            set
            {
                ReportPropertyChanging("SupplierName");
                _SupplierName = StructuralObject.SetValidValue(value, true, "SupplierName");
                ReportPropertyChanged("SupplierName");
            }
        }
        private string _SupplierName;

        #endregion

    }
    
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "UnitParameterReplacement")]
    [DataContractAttribute(IsReference = true)]
    public class UnitParameterReplacement : EntityObject
    {
        public UnitParameterReplacement ArchiveClone()
        {
            return new UnitParameterReplacement
            {
                Id = Guid.NewGuid(),
                ParameterId = ParameterId,
                Value = Value
            };
        }

        public static UnitParameterReplacement CreateUnitParameterReplacement(global::System.Guid id, int parameterId, double value, global::System.Guid unitId)
        {
            return new UnitParameterReplacement { Id = id, ParameterId = parameterId, Value = value, UnitId = unitId };
        }

        #region Primitive Properties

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
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int ParameterId
        {
            get
            {
                return _ParameterId;
            }
            set
            {
                ReportPropertyChanging("ParameterId");
                _ParameterId = StructuralObject.SetValidValue(value, "ParameterId");
                ReportPropertyChanged("ParameterId");
            }
        }
        private int _ParameterId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public double Value
        {
            get
            {
                return _Value;
            }
            set
            {
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
            }
        }
        private double _Value;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UnitId
        {
            get
            {
                return _UnitId;
            }
            set
            {
                ReportPropertyChanging("UnitId");
                _UnitId = StructuralObject.SetValidValue(value, "UnitId");
                ReportPropertyChanged("UnitId");
            }
        }
        private global::System.Guid _UnitId;

        #endregion

        #region Navigation Properties
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Unit_UnitParameterReplacement", "Unit")]
        public Unit Unit
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.Unit_UnitParameterReplacement", "Unit").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.Unit_UnitParameterReplacement", "Unit").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Unit> UnitReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.Unit_UnitParameterReplacement", "Unit");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.Unit_UnitParameterReplacement", "Unit", value);
                }
            }
        }

        #endregion


    }
    
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "UserGeneralTextValue")]
    [DataContractAttribute(IsReference = true)]
    public class UserGeneralTextValue : EntityObject, IGeneralTextValue
    {
        public static UserGeneralTextValue CreateUserGeneralTextValue(global::System.Guid id, string value)
        {
            return new UserGeneralTextValue { Id = id, Value = value };
        }

        #region Primitive Properties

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
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
            }
        }
        private string _Value;

        #endregion

        #region Navigation Properties
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralTextUserGeneralTextValue", "GeneralText")]
        public GeneralText GeneralText
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextUserGeneralTextValue", "GeneralText").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextUserGeneralTextValue", "GeneralText").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<GeneralText> GeneralTextReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextUserGeneralTextValue", "GeneralText");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextUserGeneralTextValue", "GeneralText", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UserUserGeneralTextValue", "User")]
        public User User
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.UserUserGeneralTextValue", "User").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.UserUserGeneralTextValue", "User").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<User> UserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.UserUserGeneralTextValue", "User");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("NormeRa.PelviVan.Data.Model.UserUserGeneralTextValue", "User", value);
                }
            }
        }

        #endregion

    }
    
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "UserGroupGeneralTextValue")]
    [DataContractAttribute(IsReference = true)]
    public class UserGroupGeneralTextValue : EntityObject, IGeneralTextValue
    {
        public static UserGroupGeneralTextValue CreateUserGroupGeneralTextValue(global::System.Guid id, string value)
        {
            return new UserGroupGeneralTextValue { Id = id, Value = value };
        }

        #region Primitive Properties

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
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
            }
        }
        private string _Value;

        #endregion

        #region Navigation Properties
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralTextUserGroupGeneralTextValue", "GeneralText")]
        public GeneralText GeneralText
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextUserGroupGeneralTextValue", "GeneralText").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextUserGroupGeneralTextValue", "GeneralText").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<GeneralText> GeneralTextReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextUserGroupGeneralTextValue", "GeneralText");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextUserGroupGeneralTextValue", "GeneralText", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UserGroupUserGroupGeneralTextValue", "UserGroup")]
        public UserGroup UserGroup
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("NormeRa.PelviVan.Data.Model.UserGroupUserGroupGeneralTextValue", "UserGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("NormeRa.PelviVan.Data.Model.UserGroupUserGroupGeneralTextValue", "UserGroup").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<UserGroup> UserGroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UserGroup>("NormeRa.PelviVan.Data.Model.UserGroupUserGroupGeneralTextValue", "UserGroup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<UserGroup>("NormeRa.PelviVan.Data.Model.UserGroupUserGroupGeneralTextValue", "UserGroup", value);
                }
            }
        }

        #endregion

    }
}
