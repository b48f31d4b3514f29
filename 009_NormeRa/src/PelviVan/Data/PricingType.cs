/*
 * Value type for a pricing mode, with three fixed instances and implicit conversions to and from
 * an int code, so it can be stored and compared as a number.
 */
namespace NormeRa.PelviVan.Data
{
    public struct PricingType
    {
        public static readonly PricingType IncludedInGroup = new PricingType(0);
        public static readonly PricingType PriceByProduct = new PricingType(1);
        public static readonly PricingType Invalid = new PricingType(100);

        /// <summary>
        /// Name is translated once here, so the static instances keep the text of the language
        /// current when the type is first used.
        /// </summary>
        private PricingType(int code)
            : this()
        {
            Code = code;
            Name = GetName(code);
        }

        private string GetName(int code)
        {
            switch (code)
            {
                case 0: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.PricingType0", "Text", "Included in group");
                case 1: return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.PricingType1", "Text", "Product by product");
            }
            // Any other code, including Invalid's 100, gets "-".
            return "-";
        }

        public int Code { get; private set; }
        public string Name { get; private set; }

        public static implicit operator int(PricingType pricingType)
        {
            return pricingType.Code;
        }

        public static implicit operator PricingType(int code)
        {
            switch (code)
            {
                case 0: return IncludedInGroup;
                case 1: return PriceByProduct;
            }

            // Unknown codes become Invalid, so converting 5 and back to int gives 100.
            return Invalid;
        }
    }
}
