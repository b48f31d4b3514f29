using System.Collections.Generic;
using System.Collections.ObjectModel;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;

namespace NormeRa.Pricing
{
	/// <summary>
	/// Builds the pricing grid of a room or a union and answers the sums that rows, additional-row
	/// scripts and reports ask for.
	/// </summary>
	public interface IRowProvider
	{
		ObservableCollection<PriceRowViewModel> PriceRows { get; }
		bool IsReadOnly { get; }
		IRoom MainRoom { get; }
		bool ProcessRefresh { get; set; }
		bool ThrowExceptions { get; set; }
		bool AdjustSellerPriceToMatchFusionPrice { get; set; }
		bool CanUserEditFactoryDiscounts { get; set; }
		ProfitCalculationBase ProfitCalculationBase { get; set; }

		void ProvideRows();
		void Refresh();
		void ResetDependentRowUserModifiers(PriceRowViewModel dependencyPriceRow);
		void ShowMessage(string message);
		void AddAdditionalRow(string name, double price);

		/// <summary>
		/// Priced rows (no additional, total or empty rows) of a room and of the groups headed
		/// groupScope; null means no filter. Additional rows are added when asked.
		/// </summary>
		IEnumerable<PriceRowViewModel> GetScopeRows(IRoom room = null, string groupScope = null, bool includeAdditionalRowsIfAny = false);
		double GetAdditionalRowsTotal();
		IEnumerable<IUnit> GetAllActiveUnits();
		string GetCustomerPostalCode();
		IPythonDatabaseFactory GetPythonDatabaseFactory();
		double GetPythonTotal(AdditionalRowCalcBase priceToGet);
		double GetPythonCargoUnitsTotal();
		double GetPythonInstallUnitsTotal();
		double GetPythonManufacturingUnitsTotal();
		double GetPythonGroupTotal(string groupName, AdditionalRowCalcBase priceToGet);
		double GetPythonGroupCargoUnitsTotal(string groupName);
		double GetPythonGroupInstallUnitsTotal(string groupName);
		double GetPythonGroupManufacturingUnitsTotal(string groupName);
		double GetTotalCustomerPrice();
		double GetTotalProfit();
	}
}
