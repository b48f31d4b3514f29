#pragma warning disable 1591

namespace NormeRa.PelviVan.Data
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="NormeRa.PelviVan.Data.Model", Name="Coordinates")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Coordinates : ComplexObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Coordinates object.
        /// </summary>
        /// <param name="x">Initial value of the X property.</param>
        /// <param name="y">Initial value of the Y property.</param>
        /// <param name="z">Initial value of the Z property.</param>
        public static Coordinates CreateCoordinates(global::System.Double x, global::System.Double y, global::System.Double z)
        {
            // A complex type has no key of its own; its three values are stored as part of the
            // owning entity's row.
            return new Coordinates {X = x, Y = y, Z = z};
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double X
        {
            get
            {
                return _X;
            }
            set
            {
                // Changes are reported to the owning entity through the complex object, so editing
                // X marks the parent as modified.
                ReportPropertyChanging("X");
                _X = StructuralObject.SetValidValue(value, "X");
                ReportPropertyChanged("X");
            }
        }
        private global::System.Double _X;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Y
        {
            get
            {
                return _Y;
            }
            set
            {
                ReportPropertyChanging("Y");
                // Same pattern as X: the change events surround the assignment so the owner sees
                // the change.
                _Y = StructuralObject.SetValidValue(value, "Y");
                ReportPropertyChanged("Y");
            }
        }
        private global::System.Double _Y;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Z
        {
            get
            {
                return _Z;
            }
            set
            {
                ReportPropertyChanging("Z");
                // Doubles are stored as given; no range check is applied to any axis.
                _Z = StructuralObject.SetValidValue(value, "Z");
                ReportPropertyChanged("Z");
            }
        }
        private global::System.Double _Z;

        #endregion

    }
}
#pragma warning restore 1591
