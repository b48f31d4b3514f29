/*
 * Entity Framework entity for a named variable that belongs to an extra toolbar button. It holds a
 * display name, a separate PythonName and the Guid of its owning button, and exposes that button
 * as a navigation property on the ExtraToolbarButton_ExtraToolbarButtonVariable relationship.
 * Instances come from the static factory, and every scalar setter reports its change to the change
 * tracker.
 */
namespace NormeRa.PelviVan.Data
{
	using System;
	using System.ComponentModel;
	using System.Data.Entity.Core.Objects.DataClasses;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	[Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="ExtraToolbarButtonVariable")]
	[DataContract(IsReference=true)]
	public class ExtraToolbarButtonVariable : EntityObject
	{
		/// <summary>
		/// Backing fields, written only through the property setters so change tracking sees each
		/// write.
		/// </summary>
		private Guid _Id;
		private string _DisplayName;
		private string _PythonName;
		private Guid _ExtraToolbarButtonId;

		/// <summary>
		/// Fills all four scalars in one call. A null displayName or pythonName is rejected by the
		/// setters; the navigation property is left unset.
		/// </summary>
		public static ExtraToolbarButtonVariable CreateExtraToolbarButtonVariable(global::System.Guid id, global::System.String displayName, global::System.String pythonName, global::System.Guid extraToolbarButtonId)
		{
			var extraToolbarButtonVariable = new ExtraToolbarButtonVariable();
			extraToolbarButtonVariable.Id = id;
			extraToolbarButtonVariable.DisplayName = displayName;
			extraToolbarButtonVariable.PythonName = pythonName;
			extraToolbarButtonVariable.ExtraToolbarButtonId = extraToolbarButtonId;
			return extraToolbarButtonVariable;
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Guid Id
		{
			get { return _Id; }
			set
			{
				// The key setter reports a change only when the Guid differs. The other setters
				// report on every assignment.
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
		public string DisplayName
		{
			get { return _DisplayName; }
			set
			{
				ReportPropertyChanging("DisplayName");
				// Passing false as isNullable makes SetValidValue reject null, so both name
				// properties can be empty but not null.
				_DisplayName = StructuralObject.SetValidValue(value, false, "DisplayName");
				ReportPropertyChanged("DisplayName");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string PythonName
		{
			get { return _PythonName; }
			set
			{
				ReportPropertyChanging("PythonName");
				_PythonName = StructuralObject.SetValidValue(value, false, "PythonName");
				ReportPropertyChanged("PythonName");
			}
		}

		/// <summary>
		/// Key of the owning button stored as a plain Guid. The navigation property below reaches
		/// the button object itself.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public Guid ExtraToolbarButtonId
		{
			get { return _ExtraToolbarButtonId; }
			set
			{
				ReportPropertyChanging("ExtraToolbarButtonId");
				_ExtraToolbarButtonId = StructuralObject.SetValidValue(value, "ExtraToolbarButtonId");
				ReportPropertyChanged("ExtraToolbarButtonId");
			}
		}

		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "ExtraToolbarButton_ExtraToolbarButtonVariable", "ExtraToolbarButton")]
		public ExtraToolbarButton ExtraToolbarButton
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExtraToolbarButton>("NormeRa.PelviVan.Data.Model.ExtraToolbarButton_ExtraToolbarButtonVariable", "ExtraToolbarButton").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExtraToolbarButton>("NormeRa.PelviVan.Data.Model.ExtraToolbarButton_ExtraToolbarButtonVariable", "ExtraToolbarButton").Value = value;
			}
		}

		/// <summary>
		/// Exposes the EntityReference object itself. Assigning null is ignored; any other value
		/// initializes the relationship end.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<ExtraToolbarButton> ExtraToolbarButtonReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExtraToolbarButton>("NormeRa.PelviVan.Data.Model.ExtraToolbarButton_ExtraToolbarButtonVariable", "ExtraToolbarButton");
			}
			set
			{
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ExtraToolbarButton>("NormeRa.PelviVan.Data.Model.ExtraToolbarButton_ExtraToolbarButtonVariable", "ExtraToolbarButton", value);
				}
			}
		}
	}
}
