/*
 * Base for a source of pricing rows. Subclasses generate rows, describe the columns and save.
 * Refresh calls Refresh on every row and then raises Refreshed, so listeners see values that have
 * already been updated. The helper methods aggregate across every row sharing an Id, averaging the
 * multipliers and summing the subtotals, totals and additional-percent multipliers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRIRO.Common.Utils;

namespace Common.Utils.Pricing
{
    public abstract class PriceRowProviderBase : IPriceRowProvider
    {
        /// <summary>
        /// Sums within this tolerance of zero are reported as exactly 0, so 0.000001 becomes 0.
        /// </summary>
        public const double AlmostZero = 0.00001;

        public IEnumerable<IPriceRow> Rows { get; set; }
        public string GroupPropertyName => null;

        public abstract IEnumerable<IPriceRow> GenerateRows();
        public abstract IEnumerable<IColumnDescription> GetColumns();

        public abstract void Save();

        public virtual void Refresh()
        {
            if (Rows != null)
            {
                foreach (var row in Rows)
                {
                    row.Refresh();
                }
            }

            Refreshed?.Invoke(this, new EventArgs());
        }

        public event EventHandler Refreshed;

        public double GetMultiplier1(int id)
        {
            // Rows without a Multiplier1 value are left out so they do not pull the average down.
            // Values of 0.9 and 1.1 average to 1.0, and when no row qualifies the result is a
            // neutral 1.
            var rows = Rows.Where(r => r.Id == id && r.Multiplier1.Value.HasValue);

            if (!rows.Any())
                return 1;

            return rows.Sum(r => r.Multiplier1.Value.GetActualNumberOrZero()) / rows.Count();
        }

        public double GetSubtotalPrice(int id)
        {
            var rows = Rows.Where(r => r.Id == id);
            var value = rows.Sum(r => r.Subtotal.Value.GetActualNumberOrZero());
            if (value.AlmostEquals(0, AlmostZero))
                return 0;

            return value.GetActualNumberOrZero();
        }

        public double GetMultiplier2(int id)
        {
            var rows = Rows.Where(r => r.Id == id && r.Multiplier2.Value.HasValue);
            if (!rows.Any())
                return 1;

            // Each value is divided by the count before summing, which gives the same average: 1.2
            // and 1.4 give 0.6 + 0.7 = 1.3.
            return rows.Sum(r => r.Multiplier2.Value.GetActualNumberOrZero() / rows.Count());
        }

        public double GetTotalMultiplier(int id)
        {
            // Only additional-percent rows contribute. Two such rows at 0.05 and 0.1 give 0.15,
            // and no matching rows give 0.
            var rows = Rows.OfType<PriceRowAdditionalPercent>().Where(r => r.Id == id);
            var value = rows.Sum(r => r.TotalMultiplier);
            if (value.AlmostEquals(0, AlmostZero))
                return 0;

            return value;
        }

        public double GetTotalPrice(int id)
        {
            var rows = Rows.Where(r => r.Id == id);
            // Missing totals count as zero through GetActualNumberOrZero.
            var value = rows.Sum(r => r.Total.Value.GetActualNumberOrZero());
            if (value.AlmostEquals(0, AlmostZero))
                return 0;

            return value;
        }
    }
}
