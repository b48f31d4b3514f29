/*
 * Describes a row with no numeric content. InitialPrice, both multipliers, Subtotal and Total
 * return null, and the adjustable, editable and part-of-multiplier flags read false. Every
 * overridden setter throws, so none of these can be changed on this row.
 */
using System;

namespace Common.Utils.Pricing
{
    public class PriceRowEmpty : PriceRowBase
    {
        public PriceRowEmpty(IPriceRowProvider priceRowProvider) : base(priceRowProvider)
        {
        }

        /// <summary>
        /// With these cells null, Change1, Change1Percent, ProfitPercent2 and Change2 in the base
        /// class return null rather than a number.
        /// </summary>
        public override IPriceCellValue<double?> InitialPrice
        {
            get => null;
            set { throw new InvalidOperationException(); }
        }

        public override bool IsAdjustable
        {
            get => false;
            set { throw new InvalidOperationException(); }
        }

        public override bool IsEditable
        {
            get => false;
            set { throw new InvalidOperationException(); }
        }

        public override bool IsPartOfMultiplier
        {
            get => false;
            set { throw new InvalidOperationException(); }
        }

        public override IPriceCellValue<double?> Multiplier1
        {
            get => null;
            set { throw new InvalidOperationException(); }
        }

        public override IPriceCellValue<double?> Multiplier2
        {
            get => null;
            set { throw new InvalidOperationException(); }
        }

        public override IPriceCellValue<double?> Subtotal
        {
            get => null;
            set { throw new InvalidOperationException(); }
        }

        public override IPriceCellValue<double?> Total
        {
            get => null;
            set { throw new InvalidOperationException(); }
        }

        public override bool IsPropertyEditable(string property)
        {
            return false;
        }
    }
}
