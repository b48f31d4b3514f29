/*
 * Wraps the short stored in DeliveryAddressCode in a value type with named codes, ready-made
 * instances and a localized display text. Implicit conversions in both directions make a short and
 * the wrapper interchangeable, so no range check ever happens. An unknown code survives until
 * something switches on it.
 */
using System;
using System.Collections.Generic;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data
{
    public struct SupplierDeliveryAddressType
    {
        /// <summary>
        /// A default-constructed value has code 0, so it stands for the customer delivery address.
        /// </summary>
        public const short CustomerDeliveryAddressCode = 0;
        public const short ResellerAddressCode = 1;

        private Int16 _typeCode;
        #region Values
        public static readonly SupplierDeliveryAddressType CustomerDeliveryAddress = (SupplierDeliveryAddressType)CustomerDeliveryAddressCode;
        public static readonly SupplierDeliveryAddressType ResellerAddress = (SupplierDeliveryAddressType)ResellerAddressCode;

        /// <summary>
        /// Lists the two known choices in code order.
        /// </summary>
        public static readonly IList<SupplierDeliveryAddressType> Values = new List<SupplierDeliveryAddressType> { CustomerDeliveryAddress, ResellerAddress };
        #endregion

        public SupplierDeliveryAddressType(short typeCode) { this._typeCode = typeCode; }
        public static implicit operator Int16(SupplierDeliveryAddressType type) { return type._typeCode; }
        public static implicit operator SupplierDeliveryAddressType(Int16 typeCode) { return new SupplierDeliveryAddressType(typeCode); }

        public override string ToString() { return Display; }

        public string Display
        {
            get
            {
                // Unknown codes get a translated "Unknown" text instead of an exception, unlike
                // GetReportDeliveryAddress, which throws on them.
                switch (this._typeCode)
                {
                    case CustomerDeliveryAddressCode: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Common.SupplierDeliveryAddressType.CustomerDeliveryAddress", "Text", "Customer delivery address");
                    case ResellerAddressCode: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Common.SupplierDeliveryAddressType.ResellerAddress", "Text", "Reseller address");

                    default: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Common.SupplierDeliveryAddressType.Unknown", "Text", "Unknown");
                }
            }
        }
    }
}
