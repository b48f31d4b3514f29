/*
 * A colour entity that belongs to one DLT type through the DLTTypeColor relationship. Clone makes
 * a separate entity with a new Guid key and the same name, type, index and Fusion id. It leaves
 * the relationship empty, so the copy is linked only when it joins a type's Colors. The scalar
 * properties report the change around each assignment. The two navigation properties reach the
 * same related reference through the relationship manager: one through its value, the other
 * through the reference object itself.
 */
namespace NormeRa.PelviVan.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// One colour of a DLT type, as the order file lists it under DLTType/Colours.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Color")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Color : EntityObject
    {
        /// <summary>
        /// Copies the colour values under a new key. The owning DLT type is not copied: it is set
        /// when the copy is added to the new type's Colors.
        /// </summary>
        public Color Clone()
        {
            // A new key is needed because the copy is its own entity; reusing Id would give two
            // entities the same key when both are tracked in one context.
            return new Color
            {
                Id = Guid.NewGuid(),
                Name = Name,
                Type = Type,
                Index = Index,
                FusionId = FusionId
            };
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
                // The key setter skips the change reports when the value is unchanged.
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
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Name and Type reject null because of the false argument, so Clone on a colour
                // whose Name or Type is unset fails when it assigns them.
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Type
        {
            get
            {
                return _Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value, false, "Type");
                ReportPropertyChanged("Type");
            }
        }
        private string _Type;

        /// <summary>
        /// 1-based position of the colour within its DLT type in the order file.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Index
        {
            get
            {
                return _Index;
            }
            set
            {
                ReportPropertyChanging("Index");
                _Index = StructuralObject.SetValidValue(value, "Index");
                ReportPropertyChanged("Index");
            }
        }
        private global::System.Int32 _Index;

        /// <summary>
        /// The material id in Fusion; -1 for colours stored before Fusion ids were kept.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 FusionId
        {
            get
            {
                return _FusionId;
            }
            set
            {
                ReportPropertyChanging("FusionId");
                _FusionId = StructuralObject.SetValidValue(value, "FusionId");
                ReportPropertyChanged("FusionId");
            }
        }
        /// <summary>
        /// Starts at -1, so a colour created without a FusionId reads as one that has no Fusion id.
        /// </summary>
        private global::System.Int32 _FusionId = -1;

        #endregion

        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DLTTypeColor", "DLTType")]
        public DLTType DLTType
        {
            get
            {
                // Returns the single DLT type linked through DLTTypeColor, or null when the colour
                // is not linked or the reference has not been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DLTType>("NormeRa.PelviVan.Data.Model.DLTTypeColor", "DLTType").Value;
            }
            // Assigning a type links the colour to it on this relationship; assigning null removes
            // the link.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DLTType>("NormeRa.PelviVan.Data.Model.DLTTypeColor", "DLTType").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<DLTType> DLTTypeReference
        {
            get
            {
                // Gives the reference object itself, which callers use to load the related type or
                // to check whether it is loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DLTType>("NormeRa.PelviVan.Data.Model.DLTTypeColor", "DLTType");
            }
            set
            {
                // A null assignment is ignored; any other reference is taken over through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DLTType>("NormeRa.PelviVan.Data.Model.DLTTypeColor", "DLTType", value);
                }
            }
        }

        #endregion
    }
}
