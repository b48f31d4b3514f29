using System.Collections.Generic;
using System.Linq;

namespace ZALRIRO.Common.Utils
{
    public class PriceHelper
    {
        /// <summary>
        /// Splits the total in proportion to the summands, rounded to 4 places; the last part
        /// absorbs the rounding rest, for example a total of 1 over 1, 1, 1 gives 0.3333, 0.3333,
        /// 0.3334.
        /// </summary>
        public static List<double> BalanceProportionally(double total, params double[] summands)
        {
            if (summands.Length == 0)
            {
                return new List<double>();
            }

            // We should first round the total because in error cases the price may have
            // more precision than 4 decimal places, leading to unwanted side effects.
            total = System.Math.Round(total, 4);
            
            var retVal = new List<double>();
            var sum = summands.Sum();
            
            // A zero sum would divide by zero, so the total is split evenly instead.
            if (summands.All(d => d.AlmostEquals(0.0, 0.0001)) || sum.AlmostEquals(0.0, 0.0001))
            {
                // divide total to all children if summands are 0
                for (var i = 0; i < summands.Length; i++)
                {
                    retVal.Add(System.Math.Round(total / summands.Length, 4));
                }
            }
            else
            {
                foreach (var summand in summands)
                {
                    retVal.Add((System.Math.Round(summand * total / sum, 4)));
                }
            }

            var summandSum = retVal.Sum();
            if (total.AlmostEquals(summandSum,0.0001).Equals(false))
            {
                // The rest is put on the last part only, so that part can differ slightly from its
                // exact share.
                retVal[retVal.Count-1] += System.Math.Round((total - summandSum), 4);
            }

            return retVal;
        }
    }
}
