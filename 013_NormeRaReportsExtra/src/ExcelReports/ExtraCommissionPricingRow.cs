/*
 * Holds one row of a commission pricing report, copied from a PriceRowViewModel, with child rows
 * that form a tree. Totals are copied once at construction. The discount and multiplier properties
 * are worked out on each read as ratios between successive totals, so they follow whatever the
 * totals currently hold. Merge folds another row into this one by summing totals, appending
 * comments and taking over its children, so several rows can collapse into one aggregate whose
 * ratios come from the sums. ExtraCommissionGroupPath pairs a list of parent names with an own
 * name and can be attached to a row.
 */
using NormeRa.Pricing.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeRa.Reports.Extra.ExcelReports
{
    public class ExtraCommissionGroupPath
    {
        /// <summary>
        /// A null parentPath becomes an empty list, so ParentPath is non-null after construction,
        /// while ownName is stored as given, null included.
        /// </summary>
        public ExtraCommissionGroupPath(List<string> parentPath, string ownName)
        {
            ParentPath = parentPath ?? new List<string>();
            OwnName = ownName;
        }

        public List<string> ParentPath { get; set; }
        public string OwnName { get; set; }

    }
    public class ExtraCommissionPricingRow
    {
        public ExtraCommissionPricingRow()
        {
            Children = new List<ExtraCommissionPricingRow>();
            Comments = new List<string>();
        }
        /// <summary>
        /// Expects a non-null view model. Comments starts with its single comment, which may be
        /// null or blank, and the Comment property filters those out.
        /// </summary>
        public ExtraCommissionPricingRow(PriceRowViewModel priceRowViewModel)
        {
            Children = new List<ExtraCommissionPricingRow>();
            Header = priceRowViewModel.Header;
            // Indents by five spaces per level, so Level 2 puts ten spaces before the header.
            HeaderPadded = new String(' ', priceRowViewModel.Level * 5) + priceRowViewModel.Header;
            FusionTotal = priceRowViewModel.FusionTotal;
            CustomerTotal = priceRowViewModel.Total;
            FactoryTotal1 = priceRowViewModel.FactoryTotal1;
            FactoryTotal2 = priceRowViewModel.FactoryTotal2;
            FactoryTotal3 = priceRowViewModel.FactoryTotal3;
            FactoryTotal3 = priceRowViewModel.FactoryTotal3;
            ProfitAbsolute = priceRowViewModel.ProfitMoney;
            SellerTotal = priceRowViewModel.SellerTotal;
            Comments = new List<string> { priceRowViewModel.Comment };
            PriceRow = priceRowViewModel;
        }

        public List<ExtraCommissionPricingRow> Children { get; set; }
        public string Header { get; set; }

        public ExtraCommissionGroupPath GroupPath { get; set; }

        public string HeaderPadded { get; set; }

        public double? FusionTotal { get; set; }
        public PriceRowViewModel PriceRow { get; set; }

        /// <summary>
        /// Returns object, so the result is null, a boxed int 0 when FusionTotal is zero, or a
        /// boxed double. Example: FusionTotal 200 and CustomerTotal 150 give (200 - 150) / 200 =
        /// 0.25.
        /// </summary>
        public object CustomerDiscount
        {
            get
            {
                if (FusionTotal == null || CustomerTotal == null)
                {
                    return null;
                }
                // Without this check, dividing by a zero double would give infinity or NaN rather
                // than throw.
                if (FusionTotal == 0D)
                {
                    return 0;
                }

                return (FusionTotal - CustomerTotal) / FusionTotal;
            }
        }



        public double? CustomerTotal { get; set; }

        /// <summary>
        /// One minus FactoryTotal1 over FusionTotal, so 80 over 100 gives 0.2. Discounts 2 and 3
        /// chain the same way, each from the factory total before it.
        /// </summary>
        public double? FactoryDiscount1
        {
            get
            {
                if (FactoryTotal1 == null || FusionTotal == null)
                {
                    return null;
                }
                if (FusionTotal == 0D)
                {
                    return 0D;
                }
                double num = 1;
                var result = FactoryTotal1 / FusionTotal;
                if (result == null)
                {
                    return null;
                }
                return num - result;
            }
        }

        public double? FactoryDiscount2
        {
            get
            {
                if (FactoryTotal2 == null || FactoryTotal1 == null)
                {
                    return null;
                }
                if (FactoryTotal1  == 0D)
                {
                    return 0D;
                }
                double num = 1;
                var result = FactoryTotal2 / FactoryTotal1;

                if (result == null)
                {
                    return null;
                }
                return num - result;
            }
        }

        public double? FactoryDiscount3
        {
            get
            {
                if (FactoryTotal3 == null || FactoryTotal2 == null)
                {
                    return null;
                }
                if (FactoryTotal2 == 0D)
                {
                    return 0D;
                }
                double num = 1;
                var result = FactoryTotal3 / FactoryTotal2;

                if (result == null)
                {
                    return null;
                }
                return num - result;
            }
        }

        public double? FactoryTotal1 { get; set; }

        public double? FactoryTotal2 { get; set; }

        public double? FactoryTotal3 { get; set; }
        public object ProfitAbsolute { get; set; }

        public double? BuyingTerm1 { get { return null; } set { } }

        public double? BuyingTerm2 { get { return null; } set { } }

        /// <summary>
        /// SellerTotal over FactoryTotal3, so 120 over 100 gives 1.2, with 0 returned when
        /// FactoryTotal3 is zero.
        /// </summary>
        public double? SellerMultiplier
        {
            get
            {                
                if (SellerTotal == null || FactoryTotal3 == null)
                {
                    return null;
                }
                if (FactoryTotal3 == 0D)
                {
                    return 0D;
                }
                return SellerTotal / FactoryTotal3;
            }
        }

        public double? SellerTotal { get; set; }

        /// <summary>
        /// Drops null and blank entries and repeats, so ["a", null, "a", "b"] gives "a, b".
        /// </summary>
        public string Comment
        {
            get
            {
                return string.Join(", ", Comments.Where(o => !string.IsNullOrWhiteSpace(o)).Distinct());
            }
        }

        public List<string> Comments { get; set; }

        /// <summary>
        /// Expects a non-null otherRow. Header, HeaderPadded, PriceRow and ProfitAbsolute keep this
        /// row's values.
        /// </summary>
        public void Merge(ExtraCommissionPricingRow otherRow)
        {
            this.FusionTotal = AddNullableDoubles(this.FusionTotal, otherRow.FusionTotal);
            this.CustomerTotal = AddNullableDoubles(this.CustomerTotal, otherRow.CustomerTotal);
            this.FactoryTotal1 = AddNullableDoubles(this.FactoryTotal1, otherRow.FactoryTotal1);
            this.FactoryTotal2 = AddNullableDoubles(this.FactoryTotal2, otherRow.FactoryTotal2);
            this.FactoryTotal3 = AddNullableDoubles(this.FactoryTotal3, otherRow.FactoryTotal3);
            this.SellerTotal = AddNullableDoubles(this.SellerTotal, otherRow.SellerTotal);
            this.Comments.AddRange(otherRow.Comments);
            this.BuyingTerm1 = PreferNonNullValue(BuyingTerm1, otherRow.BuyingTerm1);
            this.BuyingTerm2 = PreferNonNullValue(BuyingTerm2, otherRow.BuyingTerm2);

            this.Children.AddRange(otherRow.Children);
            // After adding, children are sorted by their own child count, fewest first, then by
            // header.
            this.Children = this.Children
                .OrderBy(o => o.Children.Count())
                .ThenBy(o => o.Header)
                .ToList();
        }

        /// <summary>
        /// A total stays null only when both sides are null, otherwise a missing side counts as
        /// zero: null plus 5 gives 5.
        /// </summary>
        private double? AddNullableDoubles(double? a, double? b)
        {
            if (a == null && b == null)
            {
                return null;
            }
            return (a ?? 0D) + (b ?? 0D);
        }

        private double? PreferNonNullValue(double? a, double? b)
        {
            return a ?? b;
        }
    }
}
