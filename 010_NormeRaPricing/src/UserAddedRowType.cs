namespace NormeRa.Pricing
{
	/// <summary>
	/// Kind of a row the user added by hand, kept in PriceModifierInfo so the row can be made again.
	/// </summary>
	public enum UserAddedRowType
	{
		/// <summary>A unit row without a unit, in the room's or union's rows.</summary>
		TransactionLevel,
		/// <summary>An additional row without a settings row behind it.</summary>
		AdditionalRowLevel
	}
}
