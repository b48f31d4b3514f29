/*
 * Entity Framework entity for a named price list with an active flag. It reaches its Price
 * entities and FusionCatalogue entities through two one-to-many collection navigation properties,
 * both resolved by relationship name through the RelationshipManager. Instances come from the
 * static factory, and the scalar setters report each change to the change tracker.
 */
namespace NormeRa.PelviVan.Data
{
	using System;
	using System.Data.Entity.Core.Objects.DataClasses;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	[Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="PriceList")]
	[DataContract(IsReference=true)]
	public class PriceList : EntityObject
	{
		private Guid _Id;
		private string _Name;
		private bool _IsActive;

		/// <summary>
		/// Sets the key, the name and the active flag. A null name is rejected; both collections
		/// start empty.
		/// </summary>
		public static PriceList CreatePriceList(global::System.Guid id, global::System.String name, global::System.Boolean isActive)
		{
			var priceList = new PriceList();
			priceList.Id = id;
			priceList.Name = name;
			priceList.IsActive = isActive;
			return priceList;
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Guid Id
		{
			get { return _Id; }
			set
			{
				// The key setter reports a change only when the Guid differs. Name and IsActive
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
		public string Name
		{
			get { return _Name; }
			set
			{
				ReportPropertyChanging("Name");
				// Passing false as isNullable makes SetValidValue reject null, so Name can be
				// empty but never null.
				_Name = StructuralObject.SetValidValue(value, false, "Name");
				ReportPropertyChanged("Name");
			}
		}

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public bool IsActive
		{
			get { return _IsActive; }
			set
			{
				ReportPropertyChanging("IsActive");
				_IsActive = StructuralObject.SetValidValue(value, "IsActive");
				ReportPropertyChanged("IsActive");
			}
		}

		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "PriceList_Price", "Price")]
		public EntityCollection<Price> Prices
		{
			// Returns the EntityCollection of related prices from the RelationshipManager. Adding
			// to or removing from it records the relationship change.
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Price>("NormeRa.PelviVan.Data.Model.PriceList_Price", "Price");
			}
			set
			{
				// Assigning null is ignored; any other collection initializes the relationship
				// end.
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Price>("NormeRa.PelviVan.Data.Model.PriceList_Price", "Price", value);
				}
			}
		}

		[XmlIgnoreAttribute()]
		[SoapIgnoreAttribute()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "PriceList_FusionCatalogue", "FusionCatalogue")]
		public EntityCollection<FusionCatalogue> FusionCatalogues
		{
			// Same pattern as Prices, for the related fusion catalogues on the
			// PriceList_FusionCatalogue relationship.
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FusionCatalogue>("NormeRa.PelviVan.Data.Model.PriceList_FusionCatalogue", "FusionCatalogue");
			}
			set
			{
				if (value != null)
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FusionCatalogue>("NormeRa.PelviVan.Data.Model.PriceList_FusionCatalogue", "FusionCatalogue", value);
				}
			}
		}
	}
}
