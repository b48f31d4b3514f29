using System;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NormeRa.PelviVan.Data
{
    [EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Unit")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Unit : EntityObject
    {
        #region Factory Method

        public static Unit CreateUnit(Guid id, string name, int qty, string description, Dimensions dimensions, UnitPrice price, double installUnits, double manufacturingUnits, string index, string handedness, int fusionId, double cargoUnits, int structureNumber, bool isGraphicItem, Catalogue catalogue, bool isRemoved, short linkType, int annotationNumber, Coordinates coordinates)
        {
            Unit unit = new Unit();
            unit.Id = id;
            unit.Name = name;
            unit.Qty = qty;
            unit.Description = description;
            unit.Dimensions = StructuralObject.VerifyComplexObjectIsNotNull(dimensions, "Dimensions");
            unit.Price = StructuralObject.VerifyComplexObjectIsNotNull(price, "Price");
            unit.InstallUnits = installUnits;
            unit.ManufacturingUnits = manufacturingUnits;
            unit.Index = index;
            unit.Handedness = handedness;
            unit.FusionId = fusionId;
            unit.CargoUnits = cargoUnits;
            unit.StructureNumber = structureNumber;
            unit.IsGraphicItem = isGraphicItem;
            unit.Catalogue = StructuralObject.VerifyComplexObjectIsNotNull(catalogue, "Catalogue");
            unit.IsRemoved = isRemoved;
            unit.LinkType = linkType;
            unit.AnnotationNumber = annotationNumber;
            unit.Coordinates = StructuralObject.VerifyComplexObjectIsNotNull(coordinates, "Coordinates");
            return unit;
        }

        #endregion

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid Id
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
        private Guid _Id;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string OrderCode
        {
            get
            {
                return _OrderCode;
            }
            set
            {
                ReportPropertyChanging("OrderCode");
                _OrderCode = StructuralObject.SetValidValue(value, false, "OrderCode");
                ReportPropertyChanged("OrderCode");
            }
        }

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
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                ReportPropertyChanging("Qty");
                _Qty = StructuralObject.SetValidValue(value, "Qty");
                ReportPropertyChanged("Qty");
            }
        }
        private int _Qty;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
            }
        }
        private string _Description;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public double InstallUnits
        {
            get
            {
                return _InstallUnits;
            }
            set
            {
                ReportPropertyChanging("InstallUnits");
                _InstallUnits = StructuralObject.SetValidValue(value, "InstallUnits");
                ReportPropertyChanged("InstallUnits");
            }
        }
        private double _InstallUnits;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public double ManufacturingUnits
        {
            get
            {
                return _ManufacturingUnits;
            }
            set
            {
                ReportPropertyChanging("ManufacturingUnits");
                _ManufacturingUnits = StructuralObject.SetValidValue(value, "ManufacturingUnits");
                ReportPropertyChanged("ManufacturingUnits");
            }
        }
        private double _ManufacturingUnits;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Index
        {
            get
            {
                return _Index;
            }
            set
            {
                ReportPropertyChanging("Index");
                _Index = StructuralObject.SetValidValue(value, false, "Index");
                ReportPropertyChanged("Index");
            }
        }
        private string _Index;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Handedness
        {
            get
            {
                return _Handedness;
            }
            set
            {
                ReportPropertyChanging("Handedness");
                _Handedness = StructuralObject.SetValidValue(value, false, "Handedness");
                ReportPropertyChanged("Handedness");
            }
        }
        private string _Handedness;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> NeedsSeparatePricingRow
        {
            get
            {
                return _NeedsSeparatePricingRow;
            }
            set
            {
                ReportPropertyChanging("NeedsSeparatePricingRow");
                _NeedsSeparatePricingRow = StructuralObject.SetValidValue(value, "NeedsSeparatePricingRow");
                ReportPropertyChanged("NeedsSeparatePricingRow");
            }
        }
        private Nullable<bool> _NeedsSeparatePricingRow;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> Printed
        {
            get
            {
                return _Printed;
            }
            set
            {
                ReportPropertyChanging("Printed");
                _Printed = StructuralObject.SetValidValue(value, "Printed");
                ReportPropertyChanged("Printed");
            }
        }
        private Nullable<bool> _Printed;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int FusionId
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
        private int _FusionId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public double CargoUnits
        {
            get
            {
                return _CargoUnits;
            }
            set
            {
                ReportPropertyChanging("CargoUnits");
                _CargoUnits = StructuralObject.SetValidValue(value, "CargoUnits");
                ReportPropertyChanged("CargoUnits");
            }
        }
        private double _CargoUnits;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int StructureNumber
        {
            get
            {
                return _StructureNumber;
            }
            set
            {
                ReportPropertyChanging("StructureNumber");
                _StructureNumber = StructuralObject.SetValidValue(value, "StructureNumber");
                ReportPropertyChanged("StructureNumber");
            }
        }
        private int _StructureNumber;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool IsGraphicItem
        {
            get
            {
                return _IsGraphicItem;
            }
            set
            {
                ReportPropertyChanging("IsGraphicItem");
                _IsGraphicItem = StructuralObject.SetValidValue(value, "IsGraphicItem");
                ReportPropertyChanged("IsGraphicItem");
            }
        }
        private bool _IsGraphicItem;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool IsRemoved
        {
            get
            {
                return _IsRemoved;
            }
            set
            {
                ReportPropertyChanging("IsRemoved");
                _IsRemoved = StructuralObject.SetValidValue(value, "IsRemoved");
                ReportPropertyChanged("IsRemoved");
            }
        }
        private bool _IsRemoved;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public short LinkType
        {
            get
            {
                return _LinkType;
            }
            set
            {
                ReportPropertyChanging("LinkType");
                _LinkType = StructuralObject.SetValidValue(value, "LinkType");
                ReportPropertyChanged("LinkType");
            }
        }
        private short _LinkType;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<short> DeliveryTimeDays
        {
            get
            {
                return _DeliveryTimeDays;
            }
            set
            {
                ReportPropertyChanging("DeliveryTimeDays");
                _DeliveryTimeDays = StructuralObject.SetValidValue(value, "DeliveryTimeDays");
                ReportPropertyChanged("DeliveryTimeDays");
            }
        }
        private Nullable<short> _DeliveryTimeDays;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int AnnotationNumber
        {
            get
            {
                return _AnnotationNumber;
            }
            set
            {
                ReportPropertyChanging("AnnotationNumber");
                _AnnotationNumber = StructuralObject.SetValidValue(value, "AnnotationNumber");
                ReportPropertyChanged("AnnotationNumber");
            }
        }
        private int _AnnotationNumber;

        #endregion

        #region Complex Properties

        [EdmComplexPropertyAttribute()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlElement(IsNullable=true)]
        [SoapElement(IsNullable=true)]
        [DataMemberAttribute()]
        public Dimensions Dimensions
        {
            get
            {
                _Dimensions = GetValidValue(_Dimensions, "Dimensions", false, _DimensionsInitialized);
                _DimensionsInitialized = true;
                return _Dimensions;
            }
            set
            {
                ReportPropertyChanging("Dimensions");
                _Dimensions = SetValidValue(_Dimensions, value, "Dimensions");
                _DimensionsInitialized = true;
                ReportPropertyChanged("Dimensions");
            }
        }
        private Dimensions _Dimensions;
        private bool _DimensionsInitialized;

        [EdmComplexPropertyAttribute()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlElement(IsNullable=true)]
        [SoapElement(IsNullable=true)]
        [DataMemberAttribute()]
        public UnitPrice Price
        {
            get
            {
                _Price = GetValidValue(_Price, "Price", false, _PriceInitialized);
                _PriceInitialized = true;
                return _Price;
            }
            set
            {
                ReportPropertyChanging("Price");
                _Price = SetValidValue(_Price, value, "Price");
                _PriceInitialized = true;
                ReportPropertyChanged("Price");
            }
        }
        private UnitPrice _Price;
        private bool _PriceInitialized;

        [EdmComplexPropertyAttribute()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlElement(IsNullable=true)]
        [SoapElement(IsNullable=true)]
        [DataMemberAttribute()]
        public Catalogue Catalogue
        {
            get
            {
                _Catalogue = GetValidValue(_Catalogue, "Catalogue", false, _CatalogueInitialized);
                _CatalogueInitialized = true;
                return _Catalogue;
            }
            set
            {
                ReportPropertyChanging("Catalogue");
                _Catalogue = SetValidValue(_Catalogue, value, "Catalogue");
                _CatalogueInitialized = true;
                ReportPropertyChanged("Catalogue");
            }
        }
        private Catalogue _Catalogue;
        private bool _CatalogueInitialized;

        [EdmComplexPropertyAttribute()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlElement(IsNullable=true)]
        [SoapElement(IsNullable=true)]
        [DataMemberAttribute()]
        public Coordinates Coordinates
        {
            get
            {
                _Coordinates = GetValidValue(_Coordinates, "Coordinates", false, _CoordinatesInitialized);
                _CoordinatesInitialized = true;
                return _Coordinates;
            }
            set
            {
                ReportPropertyChanging("Coordinates");
                _Coordinates = SetValidValue(_Coordinates, value, "Coordinates");
                _CoordinatesInitialized = true;
                ReportPropertyChanged("Coordinates");
            }
        }
        private Coordinates _Coordinates;
        private bool _CoordinatesInitialized;

        #endregion

        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionUnit", "Transaction")]
        public Transaction Transaction
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnit", "Transaction").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnit", "Transaction").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Transaction> TransactionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnit", "Transaction");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Transaction>("NormeRa.PelviVan.Data.Model.TransactionUnit", "Transaction", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UnitUnit", "Unit1")]
        public EntityCollection<Unit> Children
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Unit>("NormeRa.PelviVan.Data.Model.UnitUnit", "Unit1");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Unit>("NormeRa.PelviVan.Data.Model.UnitUnit", "Unit1", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UnitUnit", "Unit")]
        public Unit Parent
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.UnitUnit", "Unit").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.UnitUnit", "Unit").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Unit> ParentReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.UnitUnit", "Unit");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Unit>("NormeRa.PelviVan.Data.Model.UnitUnit", "Unit", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "PriceRowUnit", "PriceRow")]
        private EntityCollection<PriceRowBasic> PriceRows
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PriceRowBasic>("NormeRa.PelviVan.Data.Model.PriceRowUnit", "PriceRow");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PriceRowBasic>("NormeRa.PelviVan.Data.Model.PriceRowUnit", "PriceRow", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UnitGroup", "Group")]
        public Group PricingGroup
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Group>("NormeRa.PelviVan.Data.Model.UnitGroup", "Group").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Group>("NormeRa.PelviVan.Data.Model.UnitGroup", "Group").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Group> PricingGroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Group>("NormeRa.PelviVan.Data.Model.UnitGroup", "Group");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Group>("NormeRa.PelviVan.Data.Model.UnitGroup", "Group", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "PriceRowStandardUnit", "PriceRowStandard")]
        public EntityCollection<PriceRowStandard> PriceRowStandard
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PriceRowStandard>("NormeRa.PelviVan.Data.Model.PriceRowStandardUnit", "PriceRowStandard");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PriceRowStandard>("NormeRa.PelviVan.Data.Model.PriceRowStandardUnit", "PriceRowStandard", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "UnitDLTType", "DLTType")]
        public DLTType DLTType
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DLTType>("NormeRa.PelviVan.Data.Model.UnitDLTType", "DLTType").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DLTType>("NormeRa.PelviVan.Data.Model.UnitDLTType", "DLTType").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<DLTType> DLTTypeReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DLTType>("NormeRa.PelviVan.Data.Model.UnitDLTType", "DLTType");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DLTType>("NormeRa.PelviVan.Data.Model.UnitDLTType", "DLTType", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DltTypeDefaultsUnit", "DltTypeDefaults")]
        public DltTypeDefaults DltTypeDefaults
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsUnit", "DltTypeDefaults").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsUnit", "DltTypeDefaults").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<DltTypeDefaults> DltTypeDefaultsReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsUnit", "DltTypeDefaults");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsUnit", "DltTypeDefaults", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "Unit_UnitParameterReplacement", "UnitParameterReplacement")]
        public EntityCollection<UnitParameterReplacement> UnitParameterReplacements
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UnitParameterReplacement>("NormeRa.PelviVan.Data.Model.Unit_UnitParameterReplacement", "UnitParameterReplacement");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UnitParameterReplacement>("NormeRa.PelviVan.Data.Model.Unit_UnitParameterReplacement", "UnitParameterReplacement", value);
                }
            }
        }

        #endregion
    }
}
