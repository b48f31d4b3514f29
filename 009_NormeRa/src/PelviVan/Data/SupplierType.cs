/*
 * Wraps the short stored in SupplierTypeCode in a value type with named codes, ready-made
 * instances and a localized display text. Implicit conversions both ways make a short and the
 * wrapper interchangeable without any range check. Display returns an "Unknown" label for other
 * codes, while Supplier's switches throw on them.
 */
using System;
using System.Collections.Generic;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data
{
    public struct SupplierType
    {
        /// <summary>
        /// Code 0 is the service type, so a default SupplierType value means NormeRaService. For
        /// that type, whether the supplier counts as active depends on ServiceUrl.
        /// </summary>
        public const short NormeRaServiceCode = 0;
        public const short ReportBasedCode = 1;
        public const short DisabledCode = 2;

        private Int16 _typeCode;
        #region Values
        public static readonly SupplierType NormeRaService = (SupplierType)NormeRaServiceCode;
        public static readonly SupplierType ReportBased = (SupplierType)ReportBasedCode;
        public static readonly SupplierType Disabled = (SupplierType)DisabledCode;

        /// <summary>
        /// Lists all three known types in code order.
        /// </summary>
        public static readonly IList<SupplierType> Values = new List<SupplierType> { NormeRaService, ReportBased, Disabled };
        #endregion

        public SupplierType(short typeCode) { this._typeCode = typeCode; }
        public static implicit operator Int16(SupplierType type) { return type._typeCode; }
        public static implicit operator SupplierType(Int16 typeCode) { return new SupplierType(typeCode); }

        public override string ToString() { return Display; }

        public string Display
        {
            get
            {
                // Codes outside 0–2 fall through to the translated "Unknown" text instead of
                // throwing.
                switch (this._typeCode)
                {
                    case NormeRaServiceCode: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Common.SupplierType.NormeRaService", "Text", "NormeRa service");
                    case ReportBasedCode: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Common.SupplierType.ReportBased", "Text", "Report based");
                    case DisabledCode: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Common.SupplierType.Disabled", "Text", "Disabled");

                    default: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Common.SupplierType.Unknown", "Text", "Unknown");
                }
            }
        }
    }
}
