/*
 * Complex type holding three price values inside an owning entity, with matching Eur properties
 * that divide each value by 100. Every setter reports the change, even when the value stays the
 * same, and Clone and the factory both build new instances through those setters.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;

namespace NormeRa.PelviVan.Data
{
    [EdmComplexType(NamespaceName = "NormeRa.PelviVan.Data.Model", Name = "UnitPrice")]
    [DataContract(IsReference = true)] //This allows circular references
    [Serializable()]
    public class UnitPrice : ComplexObject
    {
        /// <summary>
        /// Plain floating-point division with no rounding: a Retail of 12345 gives 123.45.
        /// </summary>
        public double RetailEur { get { return Retail / 100; } }
        public double BasicEur { get { return Basic / 100; } }
        public double TradeEur { get { return Trade / 100; } }


        public UnitPrice Clone()
        {
            // Builds a new instance with the same three values; the object initializer runs the
            // setters, so the copy raises its own change notifications.
            return new UnitPrice { Retail = this.Retail, Basic = this.Basic, Trade = this.Trade };
        }
        #region Factory Method
    
        /// <summary>
        /// Create a new UnitPrice object.
        /// </summary>
        /// <param name="retail">Initial value of the Retail property.</param>
        /// <param name="basic">Initial value of the Basic property.</param>
        /// <param name="trade">Initial value of the Trade property.</param>
        public static UnitPrice CreateUnitPrice(double retail, double basic, double trade)
        {
            UnitPrice unitPrice = new UnitPrice();
            unitPrice.Retail = retail;
            unitPrice.Basic = basic;
            unitPrice.Trade = trade;
            return unitPrice;
        }

        #endregion
        #region Primitive Properties
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Double Retail
        {
            get
            {
                return _Retail;
            }
            set
            {
                ReportPropertyChanging("Retail");
                // Reports the change on every assignment, with no check for an equal value.
                _Retail = StructuralObject.SetValidValue(value, "Retail");
                ReportPropertyChanged("Retail");
            }
        }
        private global::System.Double _Retail;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Double Basic
        {
            get
            {
                return _Basic;
            }
            set
            {
                ReportPropertyChanging("Basic");
                _Basic = StructuralObject.SetValidValue(value, "Basic");
                ReportPropertyChanged("Basic");
            }
        }
        private global::System.Double _Basic;
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Double Trade
        {
            get
            {
                return _Trade;
            }
            set
            {
                ReportPropertyChanging("Trade");
                _Trade = StructuralObject.SetValidValue(value, "Trade");
                ReportPropertyChanged("Trade");
            }
        }
        private global::System.Double _Trade;

        #endregion

    }
}
