/*
 * Stores one string key/value pair against a report identifier as an Entity Framework
 * ObjectContext entity, optionally linked to a Transaction and a User through the relationship
 * manager. Every scalar setter wraps its assignment in ReportPropertyChanging and
 * ReportPropertyChanged so the context's change tracker records it. Each value passes through
 * StructuralObject.SetValidValue, which rejects null for the non-nullable Key and Value.
 * ArchiveClone copies the scalar data onto a new identity, and the factory method fills all four
 * scalars in one call; both go through the same tracked setters.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.Objects.DataClasses;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using NormeRa.Pricing.Database;
using NormeRa.Pricing;
using System.Security.Cryptography;

namespace NormeRa.PelviVan.Data
{	
	#region Entities

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="ReportSpecificValue")]
	[Serializable()]
	[DataContract(IsReference=true)]
	public partial class ReportSpecificValue : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
	{
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		public ReportSpecificValue()
		{
			// The Value setter rejects null, so Value starts as an empty string to give a new
			// entity a valid Value. Key is not initialised and stays null until something assigns
			// it.
			Value = String.Empty;
		}

        /// <summary>
        /// Copies Key, Value and ReportGuid onto a fresh instance with a newly generated Id, so the
        /// copy can exist as a separate row beside its source. The Transaction link is not copied,
        /// and User is explicitly set to null, so the copy carries no related User.
        /// </summary>
        public ReportSpecificValue ArchiveClone()
        {
            // Initializer assignments run after the constructor, in the order written, and each
            // goes through its tracked setter. Value is therefore assigned twice: first the empty
            // string, then the source's value.
            return new ReportSpecificValue
            {
                Id = Guid.NewGuid(),
                Key = Key,
                Value = Value,
                ReportGuid = ReportGuid,
                User = null
            };
        }

        /// <summary>
        /// Create a new ReportSpecificValue object.
        /// </summary>
        /// <param name="id">Initial value of Id.</param>
        /// <param name="reportGuid">Initial value of ReportGuid.</param>
        /// <param name="key">Initial value of Key.</param>
        /// <param name="value">Initial value of Value.</param>
        public static ReportSpecificValue CreateReportSpecificValue(global::System.Guid id, global::System.Guid reportGuid, global::System.String key, global::System.String value)
        {
            ReportSpecificValue reportSpecificValue = new ReportSpecificValue();
            reportSpecificValue.Id = id;
            reportSpecificValue.ReportGuid = reportGuid;
            // Key and Value go through setters that reject null, so passing null for either fails
            // here when the object is built, not later.
            reportSpecificValue.Key = key;
            reportSpecificValue.Value = value;
            return reportSpecificValue;
        }
        #region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMember()]
		public global::System.Guid Id
		{
			get
			{
				return _Id;
			}
			set
			{
				// Only the key setter compares before writing. Assigning the Id it already holds
				// raises no change notifications and leaves tracking untouched.
				if (_Id != value)
				{
					// The partial hook sees the incoming value before ReportPropertyChanging, and
					// the Changed hook runs only once the new value is stored and reported. The
					// compiler removes calls to partial methods that no part of the class
					// implements.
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
		[DataMember()]
		public global::System.Guid ReportGuid
		{
			get
			{
				return _ReportGuid;
			}
			set
			{
				// Unlike Id, this setter has no equality check, so writing the same Guid still
				// runs both hooks and both change notifications.
				OnReportGuidChanging(value);
					ReportPropertyChanging("ReportGuid");
				_ReportGuid = StructuralObject.SetValidValue(value, "ReportGuid");
					ReportPropertyChanged("ReportGuid");
				OnReportGuidChanged();
			}
		}
		private global::System.Guid _ReportGuid;
    	partial void OnReportGuidChanging(global::System.Guid value);
    	partial void OnReportGuidChanged();

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public global::System.String Key
		{
			get
			{
				return _Key;
			}
			set
			{
				OnKeyChanging(value);
					ReportPropertyChanging("Key");
				// The false argument marks Key as non-nullable, so SetValidValue throws on null
				// instead of storing it.
				_Key = StructuralObject.SetValidValue(value, false, "Key");
					ReportPropertyChanged("Key");
				OnKeyChanged();
			}
		}
		private global::System.String _Key;
    	partial void OnKeyChanging(global::System.String value);
    	partial void OnKeyChanged();

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMember()]
		public global::System.String Value
		{
			get
			{
				return _Value;
			}
			set
			{
				OnValueChanging(value);
					ReportPropertyChanging("Value");
				_Value = StructuralObject.SetValidValue(value, false, "Value");
					ReportPropertyChanged("Value");
				OnValueChanged();
			}
		}
		private global::System.String _Value;
    	partial void OnValueChanging(global::System.String value);
    	partial void OnValueChanged();
        #endregion

    	
        #region Navigation Properties
    
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore()]
		[DataMember()]
		[global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Transaction_ReportSpecificValue", "Transaction")]
		public Transaction Transaction
		{
			get
			{
				// Resolves the reference on every read by association and role name. These strings
				// must match the names declared in the entity model.
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_ReportSpecificValue", "Transaction").Value;
			}
			set
			{
				((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_ReportSpecificValue", "Transaction").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMember()]
		public EntityReference<Transaction> TransactionReference
		{
			get
			{
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_ReportSpecificValue", "Transaction");
		}
			set
			{
				// A null reference is ignored rather than cleared. A non-null one is handed to
				// InitializeRelatedReference, which ties that reference to this entity's
				// relationship manager.
				if ((value != null))
				{
					((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.Transaction_ReportSpecificValue", "Transaction", value);
				}
			}
		}

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore()]
		[DataMember()]
		[global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "ReportSpecificValue_User", "User")]
		public User User
		{
			get
			{
				// Same pattern as Transaction, on the ReportSpecificValue_User association.
				// ArchiveClone sets this to null through the setter.
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.ReportSpecificValue_User", "User").Value;
			}
			set
			{
				((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.ReportSpecificValue_User", "User").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMember()]
		public EntityReference<User> UserReference
		{
			get
			{
				return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("NormeRa.PelviVan.Data.Model.ReportSpecificValue_User", "User");
		}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("NormeRa.PelviVan.Data.Model.ReportSpecificValue_User", "User", value);
				}
			}
		}

        #endregion
	}
	
	#endregion
    
}
