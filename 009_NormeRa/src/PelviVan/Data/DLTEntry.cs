#pragma warning disable 1591

namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;

    /// <summary>
    /// The DLT entry of a DLT type (the order file's DLTType/DLTEntry: its id and name).
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="DLTEntry")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class DLTEntry : ComplexObject
    {
        /// <summary>
        /// A complex object belongs to one owner, so each cloned DLT type needs its own copy.
        /// </summary>
        public DLTEntry Clone()
        {
            return new DLTEntry
            {
                Id = Id,
                Name = Name
            };
        }

        #region Primitive Properties

        /// <summary>
        /// -1 when the type has no entry.
        /// </summary>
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
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        #endregion
    }
}
#pragma warning restore 1591
