/*
 * A price cell holding a nullable double that converts implicitly to double?, giving null for a
 * null cell or an empty value.
 */
namespace Common.Utils.Pricing
{
    public class PriceCellDoubleValue : PriceCellValue<double?>
    {
        public PriceCellDoubleValue()
        {

        }

        public PriceCellDoubleValue(double? value) : this()
        {
            Value = value;
        }

        public static implicit operator double? (PriceCellDoubleValue priceCellValue)
        {
            return priceCellValue?.Value;
        }
    }
}
