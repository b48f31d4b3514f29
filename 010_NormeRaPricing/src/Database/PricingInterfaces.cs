using System;
using System.Collections.Generic;
using Common.Utils.Python;

namespace NormeRa.Pricing.Database
{
	/// <summary>
	/// A room (one transaction) as pricing sees it: its units, groups, additional rows and the
	/// price rows generated from them.
	/// </summary>
	public interface IRoom
	{
		IEnumerable<IAdditionalRow> AllAdditionalRows { get; set; }
		IEnumerable<IGroup> AllGroups { get; set; }
		IEnumerable<IUnit> AllUnits { get; set; }
		IEnumerable<IPriceRowBase> PriceRows { get; set; }
		IUnion Union { get; set; }
		string Name { get; set; }
		string PricingIdentifier { get; set; }
		string CustomerPostalCode { get; }
		double Vat { get; }
		double? CachedTotal { get; set; }
	}

	/// <summary>
	/// Several rooms priced together; the main room supplies the customer data.
	/// </summary>
	public interface IUnion
	{
		IEnumerable<IAdditionalRow> AllAdditionalRows { get; set; }
		IEnumerable<IPriceRowBase> PriceRows { get; set; }
		IEnumerable<IRoom> Rooms { get; set; }
		IRoom MainRoom { get; }
		double Vat { get; }
		double? CachedTotal { get; set; }
	}

	/// <summary>
	/// A product of a room with the prices and discounts its price row starts from.
	/// </summary>
	public interface IUnit
	{
		IUnit Parent { get; set; }
		IGroup Group { get; set; }
		IRoom Room { get; set; }
		string Name { get; set; }
		string PricingIdentifier { get; set; }
		double Amount { get; set; }
		double OnePiecePrice { get; set; }
		double CargoUnits { get; set; }
		double InstallUnits { get; set; }
		double ManufacturingUnits { get; set; }
		double CustomerDiscount { get; set; }
		double FactoryDiscount1 { get; set; }
		double FactoryDiscount2 { get; set; }
		double FactoryDiscount3 { get; set; }
		double SellerMultiplier { get; set; }
		double BuyingTerm1 { get; set; }
		double BuyingTerm2 { get; set; }
		bool RequiresSeparateRow { get; set; }
		double Vat { get; }
		bool IsRemoved { get; }
	}

	/// <summary>
	/// A pricing group; groups form a tree and are shown in Order.
	/// </summary>
	public interface IGroup
	{
		IEnumerable<IGroup> Children { get; set; }
		IGroup Parent { get; set; }
		int Order { get; set; }
		string Name { get; set; }
		string PricingIdentifier { get; set; }
	}

	/// <summary>
	/// A stored price row. A row belongs to a room, to a union, or to both.
	/// </summary>
	public interface IPriceRowBase
	{
		IEnumerable<IPriceRowBase> Children { get; set; }
		IPriceRowBase Parent { get; set; }
		IRoom Room { get; set; }
		IUnion Union { get; set; }
		double Vat { get; set; }
		string Header { get; set; }
		string Comment { get; set; }
		DateTime CreatedOn { get; set; }
	}

	/// <summary>
	/// A price row of one unit, or a row the user added (Unit is null then).
	/// </summary>
	public interface IPriceRowUnit : IPriceRowBase
	{
		IUnit Unit { get; set; }
		bool RequiresSeparateRow { get; set; }
		double Amount { get; set; }
		double OnePiecePrice { get; set; }
		double CargoUnits { get; set; }
		double InstallUnits { get; set; }
		double ManufacturingUnits { get; set; }
		double CustomerDiscount { get; set; }
		double FactoryDiscount1 { get; set; }
		double FactoryDiscount2 { get; set; }
		double FactoryDiscount3 { get; set; }
		double SellerMultiplier { get; set; }
		double BuyingTerm1 { get; set; }
		double BuyingTerm2 { get; set; }
	}

	/// <summary>
	/// A group header row; Group is null for the "ungrouped" row and for groups the user added.
	/// </summary>
	public interface IPriceRowGroup : IPriceRowBase
	{
		IGroup Group { get; set; }
	}

	/// <summary>
	/// An additional (final) row priced by CalcMode; AdditionalRow is null when the user added it.
	/// </summary>
	public interface IPriceRowAdditional : IPriceRowBase
	{
		IAdditionalRow AdditionalRow { get; set; }
		AdditionalRowCalcMode CalcMode { get; set; }
		AdditionalRowCalcBase CalcBase { get; set; }
		double FixedPrice { get; set; }
		double Percentage { get; set; }
		double UserModifier { get; set; }
		string GroupScope { get; set; }
		string PythonScript { get; set; }
	}

	/// <summary>
	/// An additional row defined in the settings, from which additional price rows are made.
	/// Vat is null when the row has no VAT of its own.
	/// </summary>
	public interface IAdditionalRow
	{
		AdditionalRowCalcMode CalcMode { get; set; }
		AdditionalRowCalcBase CalcBase { get; set; }
		double FixedPrice { get; set; }
		double Percentage { get; set; }
		string GroupScope { get; set; }
		string Name { get; set; }
		string PricingIdentifier { get; set; }
		string PythonScript { get; set; }
		double? Vat { get; }
	}

	/// <summary>
	/// Creates, deletes and saves price rows in the program's database.
	/// </summary>
	public interface IPricingDatabase
	{
		IPriceRowGroup CreatePriceRowGroup();
		IPriceRowUnit CreatePriceRowUnit();
		IPriceRowAdditional CreatePriceRowAdditional();
		IPythonDatabaseFactory CreatePythonDatabaseFactory();
		void DeletePriceRow(IPriceRowBase priceRow);
		void SaveChanges();
		void SaveChangesSilent();
	}

	/// <summary>
	/// Handed to additional-row Python scripts as "databaseFactory" to open database connections.
	/// </summary>
	public interface IPythonDatabaseFactory
	{
		PythonDatabaseHelper GetDefaultDatabase();
		PythonDatabaseHelper GetDatabase(string provider, string connectionString);
	}
}
