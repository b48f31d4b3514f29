using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Tomers.WPF.Localization;

namespace NormeRa.Pricing.Database
{
	/// <summary>
	/// How an additional row gets its amount. Stored as an int (CalculationModeCode), so the
	/// numbers must stay as they are.
	/// </summary>
	public enum AdditionalRowCalcMode
	{
		/// <summary>No calculation; archived rows keep their frozen total.</summary>
		Nothing = 0,
		/// <summary>A fixed price.</summary>
		Absolute = 1,
		/// <summary>A percentage of the rows in scope, taken on CalcBase.</summary>
		Percentage = 2,
		/// <summary>The result of the row's Python script.</summary>
		Python = 3,
		/// <summary>The settings screen's name for Absolute.</summary>
		Fixed = Absolute,
		/// <summary>The settings screen's name for Percentage.</summary>
		Percent = Percentage
	}

	/// <summary>
	/// Which price of the rows in scope a percentage is taken on. Stored as an int
	/// (PercentCalculationBase, default 3 = CustomerPrice).
	/// </summary>
	public enum AdditionalRowCalcBase
	{
		FusionPrice = 0,
		FactoryPrice = 1,
		SellerPrice = 2,
		CustomerPrice = 3,
		/// <summary>The settings screen's default for new rows: the Fusion total carried through the
		/// factory discounts and the seller multiplier to the customer, the same as the stored
		/// default 3.</summary>
		FusionTotalPlusFactoryPlusSeller = CustomerPrice,
		/// <summary>The price the reports show to the customer.</summary>
		GeneralPrice = CustomerPrice
	}

	/// <summary>
	/// What a row's profit is measured against: Total minus the Fusion price or minus the factory
	/// price. Stored by name in the global settings; the numbers match the service's enum.
	/// </summary>
	public enum ProfitCalculationBase
	{
		FusionPrice = 0,
		FactoryPrice = 1,
		/// <summary>The default setting: the seller's profit over the price the seller pays the
		/// factory.</summary>
		ProfitByCurrentSellerPrice = FactoryPrice
	}

	/// <summary>
	/// Display texts for the pricing enums.
	/// </summary>
	public static class PricingEnums
	{
		/// <summary>
		/// Translates "Loc.NormeRa.Pricing.{Enum}.{Member}". A value with several names uses the
		/// first declared one; without a translation the member name is shown in words.
		/// </summary>
		public static string Localize(Enum value)
		{
			var type = value.GetType();
			var field = type.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(o => o.GetValue(null).Equals(value));
			string name = field != null ? field.Name : value.ToString();
			string defaultText = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
			return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Pricing." + type.Name + "." + name, "Text", defaultText);
		}

		/// <summary>
		/// One entry per distinct value of T (aliases collapse into one), in value order.
		/// </summary>
		public static Dictionary<T, string> GetEnumDictionary<T>(Func<T, string> getText) where T : struct, Enum
		{
			return Enum.GetValues(typeof(T)).Cast<T>().Distinct().ToDictionary(o => o, getText);
		}
	}
}
