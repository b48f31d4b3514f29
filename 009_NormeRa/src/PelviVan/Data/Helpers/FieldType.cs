using System;
using System.Collections.ObjectModel;
using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Helpers
{
    /// <summary>
    /// The kind of a general text field, stored as an int in GeneralText.Type. Conversion from any
    /// int is explicit and unchecked, so an unknown stored number still comes through.
    /// </summary>
    public struct FieldType
    {
        /// <summary>
        /// Persisted codes: 0 is free text, 1 is a date and 2 is a choice among possible values.
        /// </summary>
        public const int StringCode = 0;
        public const int DateCode = 1;
        public const int SelectionCode = 2;

        private readonly int _typeInt;

        #region Values
        public static readonly FieldType String = (FieldType)StringCode;
        public static readonly FieldType Date = (FieldType)DateCode;
        public static readonly FieldType Selection = (FieldType)SelectionCode;

        /// <summary>
        /// The types offered when a general text is edited, in code order.
        /// </summary>
        public static Collection<FieldType> AllFieldTypes
        {
            get { return new Collection<FieldType> { String, Date, Selection }; }
        }
        #endregion

        public FieldType(int typeInt) { _typeInt = typeInt; }

        public int TypeInt { get { return _typeInt; } }

        public static explicit operator int(FieldType type) { return type._typeInt; }
        public static explicit operator FieldType(int typeInt) { return new FieldType(typeInt); }

        public static bool operator ==(FieldType left, FieldType right) { return left._typeInt == right._typeInt; }
        public static bool operator !=(FieldType left, FieldType right) { return left._typeInt != right._typeInt; }
        public override bool Equals(object obj) { return obj is FieldType && ((FieldType)obj)._typeInt == _typeInt; }
        public override int GetHashCode() { return _typeInt; }

        /// <summary>
        /// ToString is localised display text, so it should not be parsed back into a code.
        /// </summary>
        public override string ToString() { return Display; }

        public string Display
        {
            get
            {
                switch (_typeInt)
                {
                    case StringCode: return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.FieldType.String", "Text", "Text");
                    case DateCode: return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.FieldType.Date", "Text", "Date");
                    case SelectionCode: return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.FieldType.Selection", "Text", "Selection");
                    default: return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.FieldType.Unknown", "Text", "Unknown");
                }
            }
        }
    }
}
