/*
 * Extension helpers that screen doubles and floats for NaN and infinity, replacing them with null
 * or zero. They also compare doubles within a tolerance and convert between multipliers and
 * percentages.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALRIRO.Common.Utils
{
    public static class MathExtensions
    {
        public static bool IsActualNumber(this double d) => !double.IsInfinity(d) && !double.IsNaN(d);
        public static bool IsActualNumber(this float d) => !float.IsInfinity(d) && !float.IsNaN(d);

        public static double? GetActualNumberOrNull(this double d) => IsActualNumber(d) ? d : (double?)null;
        public static float? GetActualNumberOrNull(this float value) => IsActualNumber(value) ? value : (float?)null;

        public static double GetActualNumberOrZero(this double d) => IsActualNumber(d) ? d : 0;
        public static double GetActualNumberOrZero(this double? d) => d.HasValue && IsActualNumber(d.Value) ? d.Value : 0.0;
        /// <summary>
        /// Decimal has no NaN or infinity, so only null maps to zero.
        /// </summary>
        public static decimal GetActualNumberOrZero(this decimal? d) => d ?? 0;

        public static float GetActualNumberOrZero(this float value) => IsActualNumber(value) ? value : 0f;

        public static double? GetActualNumberOrNull(this double? d) => d.HasValue && IsActualNumber(d.Value) ? d : null;

        /// <summary>
        /// The tolerance is inclusive: 1.0 and 1.000005 count as equal under the default.
        /// </summary>
        public static bool AlmostEquals(this double double1, double double2, double precision = 0.00001)
        {
            return System.Math.Abs(double1 - double2) <= precision;
        }
        
        /// <summary>
        /// Returns true when max minus min is within the precision, so [2.0, 2.000001] gives true
        /// and [1, 2] gives false. Null and fewer than two values also give true; the sequence may
        /// be enumerated three times.
        /// </summary>
        public static bool AreAlmostDistinct(this IEnumerable<double> values, double precision = 0.00001)
        {
            // Values are invariant if their count is zero or one,
            if (values == null || values.Count() < 2) {
                return true;
            }
            // or when the max-min-diff is below the specified precision.
            var ordered = values.Min();
            return values.Max() - ordered <= precision;
        }

        public static bool IsInfinityOrNaN(this double value) => double.IsNaN(value) || double.IsInfinity(value);

        // Multiplier: (1-Percent)
        // Percent: (1-Multiplier)*-100
        // eg DB Value: 0.2 => DM Value: 0.8 and vs.

        public static double MultiplierToDiscountPercent(this double value) => (1 - value) * 100;
        /// <summary>
        /// Inverse of MultiplierToDiscountPercent: a 20 percent discount gives multiplier 0.8, and
        /// 0.8 gives back 20.
        /// </summary>
        public static double DiscountPercentToMultiplier(this double value) => 1 - value / 100;

        /// <summary>
        /// Signed percent change: multiplier 1.2 gives 20 and 0.8 gives -20; PercentToMultiplier
        /// maps 20 back to 1.2.
        /// </summary>
        public static double MultiplierToPercent(this double value) => (1 - value) * -100;
        public static double PercentToMultiplier(this double value) => 1 + value / 100;
    }
}
