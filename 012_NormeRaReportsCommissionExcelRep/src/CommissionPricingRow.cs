/*
 * Models one line of a commission pricing tree, copied from a price row view model, with nested
 * child rows. Totals are stored as nullable doubles. Discounts and the seller multiplier are
 * computed on each read from those totals: they return null when an input is missing and 0 when
 * the divisor is zero. Merge folds another row into this one by summing totals, appending comments
 * and taking on its children, so grouped rows can be combined.
 */
using NormeRa.Pricing;
using NormeRa.Pricing.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeRa.Reports.Commission.ExcelReports
{
	public class CommissionPricingRow
	{
		public CommissionPricingRow()
		{
			Children = new List<CommissionPricingRow>();
			Comments = new List<string>();
		}
		public CommissionPricingRow(PriceRowViewModel priceRowViewModel)
		{
			Children = new List<CommissionPricingRow>();
			Header = priceRowViewModel.Header;
			// Indents the header by five spaces per level; for example, level 2 puts ten spaces
			// before the header.
			HeaderPadded = new string(' ', priceRowViewModel.Level * 5) + priceRowViewModel.Header;
			FusionTotal = priceRowViewModel.FusionTotal;
			CustomerTotal = priceRowViewModel.Total;
			FactoryTotal1 = priceRowViewModel.FactoryTotal1;
			FactoryTotal2 = priceRowViewModel.FactoryTotal2;
			FactoryTotal3 = priceRowViewModel.FactoryTotal3;
			FactoryTotal3 = priceRowViewModel.FactoryTotal3;
			ProfitAbsolute = priceRowViewModel.ProfitMoney;
			SellerTotal = priceRowViewModel.SellerTotal;

			// Starts the list with the source comment, which may be blank; the Comment property
			// drops blanks.
			Comments = new List<string>() { priceRowViewModel.Comment };
			PriceRow = priceRowViewModel;
		}

		public List<CommissionPricingRow> Children { get; set; }
		public string Header { get; set; }
		public CommissionGroupPath GroupPath { get; set; }
		public string HeaderPadded { get; set; }
		public double? FusionTotal { get; set; }
		public PriceRowViewModel PriceRow { get; set; }
		public object CustomerDiscount
		{
			get
			{
				if (this.FusionTotal == null || this.CustomerTotal == null)
					return null;

				if (this.FusionTotal == 0) return 0;

				// This is the fraction taken off the fusion total; for example, fusion 200 and
				// customer 150 give 0.25.
				return (this.FusionTotal - this.CustomerTotal) / this.FusionTotal;
			}
		}
		public double? CustomerTotal { get; set; }

		public double? FactoryDiscount1
		{
			get
			{
				if (this.FactoryTotal1 == null || this.FusionTotal == null) return null;
				if (this.FusionTotal == 0) return 0;

				// For example, factory total 1 of 80 against a fusion total of 100 gives a
				// discount of 0.2.
				return 1 - (this.FactoryTotal1 / this.FusionTotal);
			}
		}
		public double? FactoryDiscount2
		{
			get
			{
				// Each later factory discount is measured against the previous factory total, not
				// the fusion total.
				if (this.FactoryTotal2 == null || this.FactoryTotal1 == null) return null;
				if (this.FactoryTotal1 == 0) return 0;

				return 1 - (this.FactoryTotal2 / this.FactoryTotal1);
			}
		}

		public double? FactoryDiscount3
		{
			get
			{
				if (this.FactoryTotal3 == null || this.FactoryTotal2 == null) return null;
				if (this.FactoryTotal2 == 0) return 0;

				return 1 - (this.FactoryTotal3 / this.FactoryTotal2);
			}
		}
		public double? FactoryTotal1 { get; set; }
		public double? FactoryTotal2 { get; set; }
		public double? FactoryTotal3 { get; set; }

		/// <summary>
		/// Profit, tuyệt đối.
		/// </summary>
		public object ProfitAbsolute { get; set; }

		public double? BuyingTerm1
		{
			get { return null; }
			set { }
		}

		public double? BuyingTerm2
		{
			get { return null; }
			set { }
		}

		/// <summary>
		/// Multiplier từ FactoryTotal3 -> SellerTotal
		/// </summary>
		public double? SellerMultiplier
		{
			get
			{
				if (this.SellerTotal == null || this.FactoryTotal3 == null) return null;
				if (this.FactoryTotal3 == 0) return 0;

				// For example, a seller total of 150 over a factory total 3 of 100 gives 1.5.
				return this.SellerTotal / this.FactoryTotal3;
			}
		}

		public double? SellerTotal { get; set; }

		public string Comment
		{
			get
			{
				// Joins the non-blank comments, each only once, with a comma and a space.
				return string.Join(", ", this.Comments.Where(o => !string.IsNullOrWhiteSpace(o)).Distinct());
			}
		}
		public List<string> Comments { get; set; }

		public void Merge(CommissionPricingRow otherRow)
		{
			this.FusionTotal = AddNullableDoubles(this.FusionTotal, otherRow.FusionTotal);
			this.CustomerTotal = AddNullableDoubles(this.CustomerTotal, otherRow.CustomerTotal);
			this.FactoryTotal1 = AddNullableDoubles(this.FactoryTotal1, otherRow.FactoryTotal1);
			this.FactoryTotal2 = AddNullableDoubles(this.FactoryTotal2, otherRow.FactoryTotal2);
			this.FactoryTotal3 = AddNullableDoubles(this.FactoryTotal3, otherRow.FactoryTotal3);
			this.SellerTotal = AddNullableDoubles(this.SellerTotal, otherRow.SellerTotal);
			this.ProfitAbsolute = AddNullableDoubles(ToNullableDouble(this.ProfitAbsolute), ToNullableDouble(otherRow.ProfitAbsolute));

			this.Comments.AddRange(otherRow.Comments);

			this.BuyingTerm1 = PreferNonNullValue(this.BuyingTerm1, otherRow.BuyingTerm1);
			this.BuyingTerm2 = PreferNonNullValue(this.BuyingTerm2, otherRow.BuyingTerm2);

			this.Children.AddRange(otherRow.Children);
			// Re-sorts the children after every merge: rows with fewer children come first, then
			// rows are ordered by header.
			this.Children = this.Children.OrderBy(o => o.Children.Count).ThenBy(o => o.Header).ToList(); //sort thế này để bên ngoài ổn hơn

		}
		private double? AddNullableDoubles(double? a, double? b)
		{
			// Returns null only when both are null; otherwise a missing side counts as 0, so null
			// plus 5 gives 5.
			if (a == null && b == null) return null;

			return a.GetValueOrDefault() + b.GetValueOrDefault();
		}

		private double? ToNullableDouble(object value)
		{
			if (value == null) return null;

			return Convert.ToDouble(value);
		}

		private double? PreferNonNullValue(double? a, double? b)
		{
			if (a != null)
				return a;

			return b;
		}
	}
}
