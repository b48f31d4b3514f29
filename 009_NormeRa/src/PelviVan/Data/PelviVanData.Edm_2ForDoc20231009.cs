/*
 * Defines three Entity Framework entity classes whose scalar columns sit in private fields behind
 * change-reporting properties, while every association is read and written through the entity's
 * RelationshipManager rather than a field. Each scalar setter runs in a fixed order: the partial
 * Changing hook, ReportPropertyChanging, the validated write, ReportPropertyChanged, then the
 * partial Changed hook. On top of the mapped members, DLTType converts itself and its colors into
 * a service transfer object, derives distinct color names and deep-copies itself. GeneralText
 * exposes typed views over its raw int and byte columns. GeneralTextValue formats its string Value
 * as a date or week when its owning GeneralText marks it that way, and copies itself together with
 * that owner for archiving.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NormeRa.PelviVan.Data
{
    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="DLTType")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class DLTType : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Builds the service transfer object from the scalar Id, the complex DLTEntry's Id and
        /// Name, and one ColorCom per related Color, mapping FusionId to the transfer Id. Only
        /// colors already present in the Colors collection are included; an empty collection gives
        /// an empty array, not null.
        /// </summary>
        public PelviVan.NormeRaService.DltTypeCom ToDltTypeCom() =>
            new PelviVan.NormeRaService.DltTypeCom
            {
                Id = DLTTypeId,
                DltEntryId = DLTEntry.Id,
                Description = Description,
                DltEntryName = DLTEntry.Name,
                Colors = Colors.Select(c => new PelviVan.NormeRaService.ColorCom
                {
                    Id = c.FusionId,
                    Name = c.Name,
                    Type = c.Type,
                    Index = c.Index
                }).ToArray()
            };

        /// <summary>
        /// Maps each color name through FilteredColorName and then removes duplicates. For example,
        /// names "Red;1", "Red;2" and "Blue" give "Red" and "Blue". The sequence is lazy and is
        /// evaluated again against the current Colors collection on each enumeration.
        /// </summary>
        public IEnumerable<string> FilteredColorNames => Colors.Select(o => FilteredColorName(o.Name)).Distinct();

        /// <summary>
        /// Cuts a color name at its last semicolon, so "A;B;C" becomes "A;B". A name containing no
        /// semicolon is returned unchanged. A null name throws, because LastIndexOf is called on
        /// it.
        /// </summary>
        string FilteredColorName(string colorName)
        {
            var lastCommaIdx = colorName.LastIndexOf(';');
            // A semicolon at index 0 does not count, so ";X" is kept as it is rather than being
            // reduced to an empty string. LastIndexOf returns -1 when there is no semicolon, which
            // also fails this test.
            if (lastCommaIdx > 0)
            {
                return colorName.Substring(0, lastCommaIdx);
            }

            return colorName;
        }

        /// <summary>
        /// Clone, a special case but generated manually.
        /// </summary>
        /// <returns></returns>
        public DLTType Clone()
        {
            // The copy gets a fresh Guid key, so it can sit next to the source in the same
            // context. DltTypeDefaults is not copied.
            var result = new DLTType
            {
                Id = Guid.NewGuid(),
                DLTTypeId = DLTTypeId,
                Description = Description,
                PartOfPriceTable = PartOfPriceTable,
                DLTEntry = (DLTEntry != null) ? (DLTEntry)DLTEntry.Clone() : null,
            };

            // Each related color is cloned through Color.Clone and added to the new collection, so
            // the copy owns separate Color objects rather than sharing the source's.
            foreach (var color in Colors)
            {
                result.Colors.Add((Color)color.Clone());
            }
			
			return result;
        }
        /// <summary>
        /// Create a new DLTType object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="dLTEntry">Initial value of the DLTEntry property.</param>
        /// <param name="dLTTypeId">Initial value of the DLTTypeId property.</param>
        /// <param name="partOfPriceTable">Initial value of the PartOfPriceTable property.</param>
        public static DLTType CreateDLTType(global::System.Guid id, global::System.String description, global::NormeRa.PelviVan.Data.DLTEntry dLTEntry, global::System.Int32 dLTTypeId, global::System.Boolean partOfPriceTable)
        {
            // Goes through the parameterless constructor and then assigns each non-nullable column
            // through its property setter, so every assignment raises the usual change
            // notifications.
            DLTType dLTType = new DLTType();
            dLTType.Id = id;
            dLTType.Description = description;
            // A null dLTEntry is rejected by the framework helper before anything is stored,
            // because the complex DLTEntry property is not nullable.
            dLTType.DLTEntry = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.VerifyComplexObjectIsNotNull(dLTEntry, "DLTEntry");
            dLTType.DLTTypeId = dLTTypeId;
            dLTType.PartOfPriceTable = partOfPriceTable;
            return dLTType;
        }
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
                // Only the key setter compares against the current value first. Assigning the Id
                // it already has raises no notifications and calls neither hook. The other setters
                // in this file always report a change, even when the value is the same.
                if (_Id != value)
                {
                    OnIdChanging(value);
                    // The change must be reported before the field is overwritten and confirmed
                    // after it, so that the state manager sees the property going from its old
                    // value to its new one.
                    ReportPropertyChanging("Id");
                    _Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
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
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                // The false argument marks the column as non-nullable, so the framework rejects a
                // null Description here rather than at save time.
                _Description = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 DLTTypeId
        {
            get
            {
                return _DLTTypeId;
            }
            set
            {
                // Unlike Id, there is no equality check here, so setting DLTTypeId to its current
                // value still reports a change.
                OnDLTTypeIdChanging(value);
                ReportPropertyChanging("DLTTypeId");
                _DLTTypeId = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "DLTTypeId");
                ReportPropertyChanged("DLTTypeId");
                OnDLTTypeIdChanged();
            }
        }
        private global::System.Int32 _DLTTypeId;
        partial void OnDLTTypeIdChanging(global::System.Int32 value);
        partial void OnDLTTypeIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean PartOfPriceTable
        {
            get
            {
                return _PartOfPriceTable;
            }
            set
            {
                OnPartOfPriceTableChanging(value);
                ReportPropertyChanging("PartOfPriceTable");
                _PartOfPriceTable = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "PartOfPriceTable");
                ReportPropertyChanged("PartOfPriceTable");
                OnPartOfPriceTableChanged();
            }
        }
        private global::System.Boolean _PartOfPriceTable;
        partial void OnPartOfPriceTableChanging(global::System.Boolean value);
        partial void OnPartOfPriceTableChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmComplexPropertyAttribute()]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        [global::System.Xml.Serialization.XmlElement(IsNullable=true)]
        [global::System.Xml.Serialization.SoapElement(IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::NormeRa.PelviVan.Data.DLTEntry DLTEntry
        {
            get
            {
                // Each read goes through the framework's complex-object helper, which receives the
                // current field, the non-nullable flag and whether the field has been set before.
                // Whatever the helper returns is written back into the field.
                _DLTEntry = GetValidValue(_DLTEntry, "DLTEntry", false, _DLTEntryInitialized);
                // After the first read the flag stays true, and later reads hand the helper the
                // stored object as already initialized.
                _DLTEntryInitialized = true;
                return _DLTEntry;
            }
            set
            {
                OnDLTEntryChanging(value);
                ReportPropertyChanging("DLTEntry");
                // The complex-type overload of SetValidValue takes both the old and the new
                // object, so the framework can swap the stored complex instance. The flag then
                // records that an explicit value now exists.
                _DLTEntry = SetValidValue(_DLTEntry, value, "DLTEntry");
                _DLTEntryInitialized = true;
                ReportPropertyChanged("DLTEntry");
                OnDLTEntryChanged();
            }
        }
        private global::NormeRa.PelviVan.Data.DLTEntry _DLTEntry;
        /// <summary>
        /// Shared by the DLTEntry getter and setter. It starts false and becomes true after the
        /// first access of either kind.
        /// </summary>
        private bool _DLTEntryInitialized;
        partial void OnDLTEntryChanging(global::NormeRa.PelviVan.Data.DLTEntry value);
        partial void OnDLTEntryChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DLTTypeColor", "Color")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.Color> Colors
        {
            get
            {
                // Nothing for colors is stored in the entity itself. Every read asks the
                // relationship manager for the collection of the DLTTypeColor association, seen
                // from the Color end.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.Color>("NormeRa.PelviVan.Data.Model.DLTTypeColor", "Color");
            }
            set
            {
                // A null assignment is ignored, so the collection already held by the relationship
                // manager stays in place. A non-null collection is handed to
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.Color>("NormeRa.PelviVan.Data.Model.DLTTypeColor", "Color", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "DltTypeDefaultsDLTType", "DltTypeDefaults")]
        public global::NormeRa.PelviVan.Data.DltTypeDefaults DltTypeDefaults
        {
            get
            {
                // Returns the Value of the related reference for the DltTypeDefaultsDLTType
                // association. Assigning sets that same reference's Value, which can also be null.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsDLTType", "DltTypeDefaults").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsDLTType", "DltTypeDefaults").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::NormeRa.PelviVan.Data.DltTypeDefaults> DltTypeDefaultsReference
        {
            get
            {
                // Exposes the EntityReference object itself, which DltTypeDefaults also reads its
                // Value from, so both properties see the same relationship.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsDLTType", "DltTypeDefaults");
            }
            set
            {
                // As with Colors, a null reference object is ignored rather than clearing the
                // association.
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.DltTypeDefaults>("NormeRa.PelviVan.Data.Model.DltTypeDefaultsDLTType", "DltTypeDefaults", value);
                }
            }
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="GeneralText")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class GeneralText : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        public const int DeliveryTermsNumber = 19;
        public const int DeliveryMethodNumber = 23;
        public const int PaymentTermsNumber = 22;
        /// <summary>
        /// The defaults go through the helper-type properties, which convert into the raw Type and
        /// Location columns. Every assignment in this constructor raises the normal property change
        /// notifications.
        /// </summary>
        public GeneralText()
        {
            FieldType = Data.Helpers.FieldType.String;
            FieldLocation = new Data.Helpers.FieldLocation(Data.Helpers.FieldLocation.LocationEnum.general);
            // Runs after the FieldLocation assignment, so whatever integer the FieldLocation
            // conversion produced is replaced. A new instance therefore starts with Location 0 and
            // with Type taken from FieldType.String.
            Location = 0;
        }

        /// <summary>
        /// Holds no state of its own. Each read converts the int Type column into the helper type,
        /// and each write converts back and goes through the Type setter, so it reports a change to
        /// "Type".
        /// </summary>
        public Data.Helpers.FieldType FieldType
        {
            get { return (Data.Helpers.FieldType)Type; }
            set { Type = (int)value; }
        }
        /// <summary>
        /// Same pattern as FieldType, over the int Location column. A new FieldLocation instance is
        /// built by the conversion on every read, so changing the returned object does not write
        /// back to Location.
        /// </summary>
        public Data.Helpers.FieldLocation FieldLocation
        {
            get { return (Data.Helpers.FieldLocation)Location; }
            set { Location = (int)value; }
        }
        /// <summary>
        /// Typed view over the byte Scope column. Writes go through the Scope setter and its change
        /// notifications.
        /// </summary>
        public GeneralTextScope FieldScope
        {
            get { return (GeneralTextScope)Scope; }
            set { Scope = (byte)value; }
        }

        /// <summary>
        /// Copies the scalar columns under a new Guid key. None of the associations (values,
        /// possible values, the default value, user and user group values) is copied. The
        /// constructor defaults are set first and are then overwritten by the copied Type and
        /// Location.
        /// </summary>
        public GeneralText ArchiveClone()
        {
            return new GeneralText
            {
                Id = Guid.NewGuid(),
                Name = Name,
                Number = Number,
                Order = Order,
                Scope = Scope,
                Type = Type,
                ShowOnMainTab = ShowOnMainTab,
                Location = Location,
                Title = Title,
                EditableInUnions = EditableInUnions
            };
        }

        /// <summary>
        /// Create a new GeneralText object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="number">Initial value of the Number property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="order">Initial value of the Order property.</param>
        /// <param name="showOnMainTab">Initial value of the ShowOnMainTab property.</param>
        /// <param name="location">Initial value of the Location property.</param>
        /// <param name="scope">Initial value of the Scope property.</param>
        /// <param name="editableInUnions">Initial value of the EditableInUnions property.</param>
        public static GeneralText CreateGeneralText(global::System.Guid id, global::System.Int32 number, global::System.String name, global::System.Int32 order, global::System.Boolean showOnMainTab, global::System.Int32 location, global::System.Byte scope, global::System.Boolean editableInUnions)
        {
            // Because the constructor runs first, Type keeps its FieldType.String default, since
            // this factory takes no type argument. Location is overwritten by the location
            // parameter.
            GeneralText generalText = new GeneralText();
            generalText.Id = id;
            generalText.Number = number;
            generalText.Name = name;
            generalText.Order = order;
            generalText.ShowOnMainTab = showOnMainTab;
            generalText.Location = location;
            generalText.Scope = scope;
            generalText.EditableInUnions = editableInUnions;
            return generalText;
        }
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
                    // Key changes follow the same ordered hook and notification sequence as the
                    // DLTType key. Assigning an equal Guid does nothing.
                    OnIdChanging(value);
                    ReportPropertyChanging("Id");
                    _Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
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
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Number
        {
            get
            {
                return _Number;
            }
            set
            {
                OnNumberChanging(value);
                ReportPropertyChanging("Number");
                _Number = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Number");
                ReportPropertyChanged("Number");
                OnNumberChanged();
            }
        }
        private global::System.Int32 _Number;
        partial void OnNumberChanging(global::System.Int32 value);
        partial void OnNumberChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // Name is a non-nullable string column, so a null Name is rejected here. Title
                // below passes true and accepts null.
                _Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Order
        {
            get
            {
                return _Order;
            }
            set
            {
                OnOrderChanging(value);
                ReportPropertyChanging("Order");
                _Order = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Order");
                ReportPropertyChanged("Order");
                OnOrderChanged();
            }
        }
        private global::System.Int32 _Order;
        partial void OnOrderChanging(global::System.Int32 value);
        partial void OnOrderChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean ShowOnMainTab
        {
            get
            {
                return _ShowOnMainTab;
            }
            set
            {
                OnShowOnMainTabChanging(value);
                ReportPropertyChanging("ShowOnMainTab");
                _ShowOnMainTab = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "ShowOnMainTab");
                ReportPropertyChanged("ShowOnMainTab");
                OnShowOnMainTabChanged();
            }
        }
        private global::System.Boolean _ShowOnMainTab;
        partial void OnShowOnMainTabChanging(global::System.Boolean value);
        partial void OnShowOnMainTabChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Title
        {
            get
            {
                return _Title;
            }
            set
            {
                OnTitleChanging(value);
                ReportPropertyChanging("Title");
                _Title = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Title");
                ReportPropertyChanged("Title");
                OnTitleChanged();
            }
        }
        private global::System.String _Title;
        partial void OnTitleChanging(global::System.String value);
        partial void OnTitleChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Location
        {
            get
            {
                return _Location;
            }
            set
            {
                OnLocationChanging(value);
                ReportPropertyChanging("Location");
                // Location is the raw storage behind FieldLocation. Writing either one changes the
                // other's result on its next read.
                _Location = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Location");
                ReportPropertyChanged("Location");
                OnLocationChanged();
            }
        }
        private global::System.Int32 _Location;
        partial void OnLocationChanging(global::System.Int32 value);
        partial void OnLocationChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Type
        {
            get
            {
                return _Type;
            }
            set
            {
                OnTypeChanging(value);
                ReportPropertyChanging("Type");
                // Raw storage behind FieldType, which DisplayValue and AlternativeValue in
                // GeneralTextValue read through their GeneralText reference to choose date
                // handling.
                _Type = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Type");
                ReportPropertyChanged("Type");
                OnTypeChanged();
            }
        }
        private global::System.Int32 _Type;
        partial void OnTypeChanging(global::System.Int32 value);
        partial void OnTypeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte Scope
        {
            get
            {
                return _Scope;
            }
            set
            {
                OnScopeChanging(value);
                ReportPropertyChanging("Scope");
                // Raw byte storage behind FieldScope.
                _Scope = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Scope");
                ReportPropertyChanged("Scope");
                OnScopeChanged();
            }
        }
        private global::System.Byte _Scope;
        partial void OnScopeChanging(global::System.Byte value);
        partial void OnScopeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean EditableInUnions
        {
            get
            {
                return _EditableInUnions;
            }
            set
            {
                OnEditableInUnionsChanging(value);
                ReportPropertyChanging("EditableInUnions");
                _EditableInUnions = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "EditableInUnions");
                ReportPropertyChanged("EditableInUnions");
                OnEditableInUnionsChanged();
            }
        }
        private global::System.Boolean _EditableInUnions;
        partial void OnEditableInUnionsChanging(global::System.Boolean value);
        partial void OnEditableInUnionsChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralTextGeneralTextValue", "GeneralTextValue")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.GeneralTextValue> GeneralTextValue
        {
            get
            {
                // The same association that GeneralTextValue.GeneralText reads from the other end.
                // These are the value rows that point to this text.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.GeneralTextValue>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextValue", "GeneralTextValue");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.GeneralTextValue>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextValue", "GeneralTextValue", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralTextGeneralTextPossibleValue", "GeneralTextPossibleValue")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.GeneralTextPossibleValue> GeneralTextPossibleValues
        {
            get
            {
                // Holds the possible values linked to this text. GeneralTextDefaultValue below
                // uses a separate association, and nothing in this code requires the default to be
                // one of these members.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.GeneralTextPossibleValue>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextPossibleValue", "GeneralTextPossibleValue");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.GeneralTextPossibleValue>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextPossibleValue", "GeneralTextPossibleValue", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralText_GeneralTextDefaultPossibleValue", "GeneralTextPossibleValue")]
        public global::NormeRa.PelviVan.Data.GeneralTextPossibleValue GeneralTextDefaultValue
        {
            get
            {
                // Single reference through the GeneralText_GeneralTextDefaultPossibleValue
                // association. Reading returns the reference's current Value, and writing replaces
                // it.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.GeneralTextPossibleValue>("NormeRa.PelviVan.Data.Model.GeneralText_GeneralTextDefaultPossibleValue", "GeneralTextPossibleValue").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.GeneralTextPossibleValue>("NormeRa.PelviVan.Data.Model.GeneralText_GeneralTextDefaultPossibleValue", "GeneralTextPossibleValue").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::NormeRa.PelviVan.Data.GeneralTextPossibleValue> GeneralTextDefaultValueReference
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.GeneralTextPossibleValue>("NormeRa.PelviVan.Data.Model.GeneralText_GeneralTextDefaultPossibleValue", "GeneralTextPossibleValue");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.GeneralTextPossibleValue>("NormeRa.PelviVan.Data.Model.GeneralText_GeneralTextDefaultPossibleValue", "GeneralTextPossibleValue", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralTextUserGeneralTextValue", "UserGeneralTextValue")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.UserGeneralTextValue> UserGeneralTextValues
        {
            get
            {
                // Per-user values for this text, kept through their own association and separate
                // from the GeneralTextValue rows.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.UserGeneralTextValue>("NormeRa.PelviVan.Data.Model.GeneralTextUserGeneralTextValue", "UserGeneralTextValue");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.UserGeneralTextValue>("NormeRa.PelviVan.Data.Model.GeneralTextUserGeneralTextValue", "UserGeneralTextValue", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralTextUserGroupGeneralTextValue", "UserGroupGeneralTextValue")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<global::NormeRa.PelviVan.Data.UserGroupGeneralTextValue> UserGroupGeneralTextValues
        {
            get
            {
                // Per-user-group values for this text, kept through a further association of the
                // same kind.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::NormeRa.PelviVan.Data.UserGroupGeneralTextValue>("NormeRa.PelviVan.Data.Model.GeneralTextUserGroupGeneralTextValue", "UserGroupGeneralTextValue");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::NormeRa.PelviVan.Data.UserGroupGeneralTextValue>("NormeRa.PelviVan.Data.Model.GeneralTextUserGroupGeneralTextValue", "UserGroupGeneralTextValue", value);
                }
            }
        }
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="GeneralTextValue")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class GeneralTextValue : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, Data.Helpers.IGeneralTextValue
    {
        /// <summary>
        /// Value is a non-nullable column, so starting from an empty string keeps a fresh instance
        /// valid before any value is assigned. As a result, DisplayValue on a new date field gives
        /// null rather than throwing.
        /// </summary>
        public GeneralTextValue()
        {
            Value = string.Empty;
        }

        /// <summary>
        /// Reads Number and Name from the related GeneralText, so that reference must be set; a
        /// null GeneralText throws here. The transfer Title is filled from the text's Name column,
        /// not its Title column.
        /// </summary>
        internal NormeRaService.GeneralTextCom ToGeneralTextCom()
        {
            return new NormeRaService.GeneralTextCom
            {
                Number = GeneralText.Number,
                Title = GeneralText.Name,
                Value = Value,
            };
        }

        /// <summary>
        /// The name that should be displayed in the GUI.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                // The date branch is chosen purely from the owning GeneralText's FieldType, read
                // through the relationship. A value with no GeneralText throws on this line.
                if (GeneralText.FieldType.TypeInt == 1)
                {
                    DateTime date;
                    // The stored string is parsed with the invariant culture, which matches how
                    // the AsDateValue setter writes it, independent of the user's culture.
                    if (DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        // The "d" short-date pattern of the current UI culture is applied. The
                        // same stored string therefore shows in month/day/year order for one
                        // culture and day.month.year order for another.
                        return date.ToString("d", CultureInfo.CurrentCulture);
                    }

                    // A date field whose Value is empty or unparsable shows as null rather than as
                    // the raw text.
                    return null;
                }

                // Every other field type shows the stored string unchanged.
                return Value;
            }
        }

		/// <summary>
        /// Alternative representation if values should behave differently in GUI versus in output documents etc.
        /// </summary>
        public string AlternativeValue
        {
            get
            {
                // For date fields, the parsed date is turned into a week number and year. For
                // other fields, DisplayValue is returned, which here is just Value. Like
                // DisplayValue, this requires GeneralText to be set.
                if (GeneralText.FieldType.TypeInt == 1)
                {
                    // An empty or unparsable date gives no week, as DisplayValue gives null for it.
                    if (AsDateValue == null)
                        return null;
                    // The date is parsed a second time through AsDateValue. The week and year come
                    // from the shared TimeTools helper and are joined as "Week/Year", for example
                    // week 5 gives "5/" followed by the year that helper reports.
                    var weekAndYear = ZALRIRO.Common.Utils.TimeTools.GetWeekNumberAndYear(AsDateValue.Value);
                    return $"{weekAndYear.Week}/{weekAndYear.Year}";
                }

                return DisplayValue;
            }
        }

        /// <summary>
        /// The value handled as a DateTime.
        /// </summary>
        public DateTime? AsDateValue
        {
            // The parse is attempted whatever the field type, so a non-date field whose text
            // happens to parse also yields a date here.
            get
            {
                DateTime date;
                if (DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    return date;
                }

                return null;
            }
            set
            {
                // A null assignment is ignored and leaves the previous Value in place, so this
                // property cannot clear a date.
                if (!value.HasValue)
                {
                    return;
                }
                // The invariant general format writes month/day/year plus a time to whole seconds.
                // The getter reads it back with the same culture, so a stored date round-trips,
                // but fractions of a second are dropped.
                Value = value.Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Creates a new key and copies Value and Index. The linked GeneralText is replaced by its
        /// own ArchiveClone, so each archived value gets a separate copy of its text definition.
        /// Transaction is not copied.
        /// </summary>
        public GeneralTextValue ArchiveClone()
        {
            return new GeneralTextValue
            {
                Id = Guid.NewGuid(),
                Value = Value,
                Index = Index,
                GeneralText = GeneralText == null ? null : GeneralText.ArchiveClone()
            };
        }
        
		/// <summary>
        /// Create a new GeneralTextValue object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        /// <param name="index">Initial value of the Index property.</param>
        public static GeneralTextValue CreateGeneralTextValue(global::System.Guid id, global::System.String value, global::System.Int32 index)
        {
            // The constructor sets Value to an empty string first. Passing a null value here is
            // then rejected by the Value setter.
            GeneralTextValue generalTextValue = new GeneralTextValue();
            generalTextValue.Id = id;
            generalTextValue.Value = value;
            generalTextValue.Index = index;
            return generalTextValue;
        }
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
                    OnIdChanging(value);
                    ReportPropertyChanging("Id");
                    _Id = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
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
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
                // Non-nullable, like the other required strings. A null Value is rejected, and the
                // empty string from the constructor stands in until a real value is set.
                _Value = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Value");
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private global::System.String _Value;
        partial void OnValueChanging(global::System.String value);
        partial void OnValueChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Index
        {
            get
            {
                return _Index;
            }
            set
            {
                OnIndexChanging(value);
                ReportPropertyChanging("Index");
                // Index is copied by ArchiveClone and given to the factory, but no other code in
                // this file reads it.
                _Index = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, "Index");
                ReportPropertyChanged("Index");
                OnIndexChanged();
            }
        }
        private global::System.Int32 _Index;
        partial void OnIndexChanging(global::System.Int32 value);
        partial void OnIndexChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "TransactionGeneralText", "Transaction")]
        public global::NormeRa.PelviVan.Data.Transaction Transaction
        {
            get
            {
                // Reads the Transaction end of the TransactionGeneralText association through the
                // relationship manager. Assigning null sets the reference's Value to null.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.TransactionGeneralText", "Transaction").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.TransactionGeneralText", "Transaction").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::NormeRa.PelviVan.Data.Transaction> TransactionReference
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.TransactionGeneralText", "Transaction");
            }
            set
            {
                // A null reference object is ignored, keeping the existing reference.
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.Transaction>("NormeRa.PelviVan.Data.Model.TransactionGeneralText", "Transaction", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.Xml.Serialization.SoapIgnore]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("NormeRa.PelviVan.Data.Model", "GeneralTextGeneralTextValue", "GeneralText")]
        public global::NormeRa.PelviVan.Data.GeneralText GeneralText
        {
            get
            {
                // The owning text definition, which DisplayValue, AlternativeValue and
                // ToGeneralTextCom all read from. It is the other end of
                // GeneralText.GeneralTextValue.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextValue", "GeneralText").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextValue", "GeneralText").Value = value;
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<global::NormeRa.PelviVan.Data.GeneralText> GeneralTextReference
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::NormeRa.PelviVan.Data.GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextValue", "GeneralText");
            }
            set
            {
                // As with the other reference properties, a null EntityReference assignment is
                // ignored.
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::NormeRa.PelviVan.Data.GeneralText>("NormeRa.PelviVan.Data.Model.GeneralTextGeneralTextValue", "GeneralText", value);
                }
            }
        }
    }

    #endregion
    
}
