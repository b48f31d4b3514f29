namespace NormeRa.PelviVan.Data
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="TransactionStateReport")]
    [global::System.Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public class TransactionStateReport : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new TransactionStateReport object.
        /// </summary>
        public static TransactionStateReport CreateTransactionStateReport(global::System.Guid id, global::System.Guid reportGuid, bool canExecute)
        {
            TransactionStateReport transactionStateReport = new TransactionStateReport();
            transactionStateReport.Id = id;
            transactionStateReport.ReportGuid = reportGuid;
            transactionStateReport.CanExecute = canExecute;
            return transactionStateReport;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
                    this.ReportPropertyChanging("Id");
                    _Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ReportGuid
        {
            get
            {
                return _ReportGuid;
            }
            set
            {
                this.ReportPropertyChanging("ReportGuid");
                _ReportGuid = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportGuid");
                this.ReportPropertyChanged("ReportGuid");
            }
        }
        private global::System.Guid _ReportGuid;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool CanExecute
        {
            get
            {
                return _CanExecute;
            }
            set
            {
                this.ReportPropertyChanging("CanExecute");
                _CanExecute = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "CanExecute");
                this.ReportPropertyChanged("CanExecute");
            }
        }
        private bool _CanExecute;
    
        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionState_TransactionStateReport", "TransactionState")]
        public global::NormeRa.PelviVan.Data.TransactionState TransactionState
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateReport", "TransactionState").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateReport", "TransactionState").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::NormeRa.PelviVan.Data.TransactionState> TransactionStateReference
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateReport", "TransactionState");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.TransactionState>("NormeRa.PelviVan.Data.Model.TransactionState_TransactionStateReport", "TransactionState", value);
                }
            }
        }

        #endregion
    }

    #endregion

}
