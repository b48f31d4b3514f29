/*
 * A catalogue reference stored as an Entity Framework complex type inside its owner, holding an
 * integer id, a name and a version string. ArchiveClone gives an archived owner its own instance
 * carrying the same three values, since one complex object cannot serve two owners.
 */
#pragma warning disable 1591

namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;

    /// <summary>
    /// The Fusion catalogue a transaction or unit was drawn from (the order file's CatalogueId).
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Catalogue")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Catalogue : ComplexObject
    {
        /// <summary>
        /// A complex object belongs to one owner, so an archived transaction or unit gets its own
        /// copy.
        /// </summary>
        public Catalogue ArchiveClone()
        {
            // Copies Id, Name and Version through their setters, so Name and Version must be
            // non-null here; those setters reject null, as they are declared non-nullable.
            return new Catalogue
            {
                Id = Id,
                Name = Name,
                Version = Version
            };
        }

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                ReportPropertyChanging("Id");
                // Unlike an entity key, this Id reports the change on every assignment, even when
                // the value is the same.
                _Id = StructuralObject.SetValidValue(value, "Id");
                ReportPropertyChanged("Id");
            }
        }
        private global::System.Int32 _Id;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // The false argument makes SetValidValue throw on null, which keeps the
                // non-nullable mapping of Name and Version.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Version
        {
            get
            {
                return _Version;
            }
            set
            {
                ReportPropertyChanging("Version");
                _Version = StructuralObject.SetValidValue(value, false, "Version");
                ReportPropertyChanged("Version");
            }
        }
        private global::System.String _Version;

        #endregion
    }
}
#pragma warning restore 1591
