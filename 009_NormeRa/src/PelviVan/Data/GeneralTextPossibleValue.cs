/*
 * Entity Framework entity holding one allowed text value for a GeneralText, linked to it through
 * the GeneralTextGeneralTextPossibleValue relationship. Instances come from the static factory,
 * and the scalar setters report each change to the change tracker.
 */
namespace NormeRa.PelviVan.Data
{
	using System;
	using System.ComponentModel;
	using System.Data.Entity.Core.Objects.DataClasses;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	[Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="GeneralTextPossibleValue")]
	[DataContract(IsReference=true)]
	public class GeneralTextPossibleValue : EntityObject
	{
		private Guid _Id;
		private string _Value;

		/// <summary>
		/// Sets the key and the text. A null value is rejected, and the GeneralText link is left
		/// for the caller to assign.
		/// </summary>
		public static GeneralTextPossibleValue CreateGeneralTextPossibleValue(global::System.Guid id, global::System.String value)
		{
			var generalTextPossibleValue = new GeneralTextPossibleValue();
			generalTextPossibleValue.Id = id;
			generalTextPossibleValue.Value = value;
			return generalTextPossibleValue;
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Guid Id
		{
			get { return _Id; }
			set
			{
				// The key setter reports a change only when the Guid differs, unlike Value, which
				// reports on every assignment.
				if (_Id != value)
				{
					ReportPropertyChanging("Id");
					_Id = StructuralObject.SetValidValue(value, "Id");
					ReportPropertyChanged("Id");
				}
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string Value
		{
			get { return _Value; }
			set
			{
				ReportPropertyChanging("Value");
				// Passing false as isNullable makes SetValidValue reject null, so Value can be
				// empty text but never null.
				_Value = StructuralObject.SetValidValue(value, false, "Value");
				ReportPropertyChanged("Value");
			}
		}

		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralTextGeneralTextPossibleValue", "GeneralText")]
		public GeneralText GeneralText
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextPossibleValue", "GeneralText").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextPossibleValue", "GeneralText").Value = value;
			}
		}

		/// <summary>
		/// Exposes the EntityReference object itself. Assigning null is ignored.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<GeneralText> GeneralTextReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextPossibleValue", "GeneralText");
			}
			set
			{
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextPossibleValue", "GeneralText", value);
				}
			}
		}
	}
}
