/*
 * Holds three sizes, X, Y and Z, plus an IsFixed flag as an EF complex type embedded in owning
 * entities rather than stored as an entity of its own. On top of the generated properties it adds
 * a zero test, a value comparison, text formatting and copying. Every setter reports its change
 * through ComplexObject, so an embedding entity's change tracking sees edits made to these values.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;

namespace NormeRa.PelviVan.Data
{
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmComplexType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "Dimensions")]
    public partial class Dimensions : ComplexObject
    {
        public bool IsZero
        {
            // Uses exact comparison, so a value such as 0.00001 counts as non-zero here even
            // though ToString(true) hides anything at or below 0.0001.
            get { return X == 0d && Y == 0d && Z == 0d; }
        }

        /// <summary>
        /// Compares IsFixed as well as all three sizes using exact double equality. A null argument
        /// throws.
        /// </summary>
        public bool EqualsDim(Dimensions dim)
        {
            return IsFixed == dim.IsFixed && X == dim.X && Y == dim.Y && Z == dim.Z;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Example: X 1200, Y 0, Z 30.6 gives "1200 x 0 x 31", or "1200 x 31" when omitZeroes is
        /// true. F0 rounds to whole numbers in the current culture, and if all three values are
        /// zero, omitting zeroes yields an empty string.
        /// </summary>
        public string ToString(bool omitZeroes)
        {
            double[] values = { X, Y, Z };
            IEnumerable<double> shown = omitZeroes
                ? values.Where(o => Math.Abs(o) > 0.0001)
                : values;
            return string.Join(" x ", shown.Select(o => o.ToString("F0")));
        }

        public Dimensions Clone()
        {
            // The copy is a new standalone complex object that is not attached to any entity, so
            // it can be assigned to another owner.
            return new Dimensions
            {
                IsFixed = IsFixed,
                X = X,
                Y = Y,
                Z = Z
            };
        }

        #region Factory Method

        /// <summary>
        /// Create a new Dimensions object.
        /// </summary>
        /// <param name="x">Initial value of the X property.</param>
        /// <param name="y">Initial value of the Y property.</param>
        /// <param name="z">Initial value of the Z property.</param>
        /// <param name="isFixed">Initial value of the IsFixed property.</param>
        public static Dimensions CreateDimensions(global::System.Double x, global::System.Double y, global::System.Double z, global::System.Boolean isFixed)
        {
            // Every column of this complex type is set, so the factory fully defines the instance.
            Dimensions dimensions = new Dimensions();
            dimensions.X = x;
            dimensions.Y = y;
            dimensions.Z = z;
            dimensions.IsFixed = isFixed;
            return dimensions;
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
                OnXChanging(value);
                ReportPropertyChanging("X");
                // Reporting through ComplexObject forwards the change to the owning entity when
                // one is attached.
                _X = StructuralObject.SetValidValue(value, "X");
                ReportPropertyChanged("X");
                OnXChanged();
            }
        }
        private global::System.Double _X;
        partial void OnXChanging(global::System.Double value);
        partial void OnXChanged();
    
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
                OnYChanging(value);
                ReportPropertyChanging("Y");
                _Y = StructuralObject.SetValidValue(value, "Y");
                ReportPropertyChanged("Y");
                OnYChanged();
            }
        }
        private global::System.Double _Y;
        partial void OnYChanging(global::System.Double value);
        partial void OnYChanged();
    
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
                OnZChanging(value);
                ReportPropertyChanging("Z");
                _Z = StructuralObject.SetValidValue(value, "Z");
                ReportPropertyChanged("Z");
                OnZChanged();
            }
        }
        private global::System.Double _Z;
        partial void OnZChanging(global::System.Double value);
        partial void OnZChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsFixed
        {
            get
            {
                return _IsFixed;
            }
            set
            {
                OnIsFixedChanging(value);
                ReportPropertyChanging("IsFixed");
                _IsFixed = StructuralObject.SetValidValue(value, "IsFixed");
                ReportPropertyChanged("IsFixed");
                OnIsFixedChanged();
            }
        }
        private global::System.Boolean _IsFixed;
        partial void OnIsFixedChanging(global::System.Boolean value);
        partial void OnIsFixedChanged();

        #endregion
    }
}
