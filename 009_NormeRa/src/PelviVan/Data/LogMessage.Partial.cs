/*
 * Maps log entries to the Entity Framework model as an entity keyed by a Guid, with a required
 * date, an optional text and optional links to one Transaction and one TransactionUnion. Scalar
 * setters wrap each store in ReportPropertyChanging and ReportPropertyChanged so change tracking
 * sees the new value. The navigation properties hold no fields of their own: each resolves its
 * relationship by name and role through the entity's RelationshipManager, so the single-entity
 * property and its matching Reference property read and write the same underlying link.
 */
using System;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NormeRa.PelviVan.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "LogMessage")]
    public partial class LogMessage : EntityObject
    {
        #region Factories
        #pragma warning disable 1591

        /// <summary>
        /// Builds an entity with only the two non-nullable scalars set; Message stays null and no
        /// relationships are attached.
        /// </summary>
        public static LogMessage CreateLogMessage(global::System.Guid id, global::System.DateTime date)
        {
            return new LogMessage
            {
                Id = id,
                Date = date
            };
        }

        #pragma warning restore 1591
        #endregion //Factories

        #region Simple Properties

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Guid Id
        {
            get { return _Id; }
            set
            {
                // Only a differing key raises change notifications, so assigning the current key
                // again is a no-op for change tracking.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private Guid _Id;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public DateTime Date
        {
            get { return _Date; }
            set
            {
                // Unlike Id, Date reports a change on every assignment, including one that repeats
                // the current value.
                ReportPropertyChanging("Date");
                _Date = StructuralObject.SetValidValue(value, "Date");
                ReportPropertyChanged("Date");
            }
        }
        private DateTime _Date;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Message
        {
            get { return _Message; }
            set
            {
                ReportPropertyChanging("Message");
                // The true argument allows null here, matching IsNullable = true on this property.
                _Message = StructuralObject.SetValidValue(value, true, "Message");
                ReportPropertyChanged("Message");
            }
        }
        private string _Message;

        #endregion

        #region Navigation Properties

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "LogMessage_Transaction", "Transaction")]
        public Transaction Transaction
        {
            get
            {
                // Returns the related Transaction, or null when nothing is linked, by looking up
                // the reference for the "Transaction" role of LogMessage_Transaction.
                return ((IEntityWithRelationships) this).RelationshipManager
                    .GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.LogMessage_Transaction", "Transaction").Value;
            }
            set
            {
                ((IEntityWithRelationships) this).RelationshipManager
                    .GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.LogMessage_Transaction", "Transaction").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<Transaction> TransactionReference
        {
            get
            {
                // Exposes the reference object itself, which callers can use to load or inspect
                // the link rather than only its target.
                return ((IEntityWithRelationships) this).RelationshipManager
                    .GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.LogMessage_Transaction", "Transaction");
            }
            set
            {
                // A null assignment is ignored and leaves the current reference in place; a
                // non-null one is attached as this entity's reference for the relationship.
                if (value != null)
                {
                    ((IEntityWithRelationships) this).RelationshipManager
                        .InitializeRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.LogMessage_Transaction", "Transaction", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("NormeRa.PelviVan.Data.Model", "LogMessage_TransactionUnion", "TransactionUnion")]
        public TransactionUnion TransactionUnion
        {
            get
            {
                // Same lookup as Transaction, but against the LogMessage_TransactionUnion
                // relationship and its "TransactionUnion" role.
                return ((IEntityWithRelationships) this).RelationshipManager
                    .GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.LogMessage_TransactionUnion", "TransactionUnion").Value;
            }
            set
            {
                ((IEntityWithRelationships) this).RelationshipManager
                    .GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.LogMessage_TransactionUnion", "TransactionUnion").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<TransactionUnion> TransactionUnionReference
        {
            get
            {
                return ((IEntityWithRelationships) this).RelationshipManager
                    .GetRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.LogMessage_TransactionUnion", "TransactionUnion");
            }
            set
            {
                // As with TransactionReference, only non-null references are attached; null is
                // ignored.
                if (value != null)
                {
                    ((IEntityWithRelationships) this).RelationshipManager
                        .InitializeRelatedReference<TransactionUnion>("NormeRa.PelviVan.Data.Model.LogMessage_TransactionUnion", "TransactionUnion", value);
                }
            }
        }

        #endregion
    }
}
