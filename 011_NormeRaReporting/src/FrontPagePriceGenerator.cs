using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using NormeRa.Reporting.Proxies;
using Tomers.WPF.Localization;

namespace NormeRa.Reporting
{
	/// <summary>
	/// Builds the front page price rows as TableHelper lists: Column01 is the label, Column02 the
	/// amount with two decimals, Column10 an indent in points and Column11 a marker string passed
	/// on as is.
	/// </summary>
	public static class FrontPagePriceGenerator
	{
		/// <summary>
		/// Groups the root price groups room by room, with a bold room name row above each room's
		/// groups. VAT is taken from the main room only and used for every room.
		/// </summary>
		public static List<TableHelper> GetGroupTotalsByRoomPriceRows(UnionRowProvider provider, 
			bool groupAdditionalRowsIntoOne, string additionalRowGroupName, bool putVatAfterTotal, 
			bool excludeVat, string groupUngroupedRowsIntoSingleRow, bool showSeparatelyPricedUnitsAsOwnRows)
		{
			// Get the vat. Should be the same for all rooms.
			var mainRoom = (Transaction) provider.Union.MainRoom;
			var vat = mainRoom.Vat;
			
			var result = new List<TableHelper>();
			double finalTotal = 0d;

			// The room grouping keeps the order in which rooms first appear among the price rows,
			// not the order of Union.Rooms.
			var roomGroups = provider.PriceRows.OfType<PriceRowGroupViewModel>().Where(o => o.Parent == null)
				.GroupBy(o => o.Room).ToList();
			foreach (var roomGroup in roomGroups)
			{
				var roomGroupingRow = new TableHelper();
				roomGroupingRow.Column01 = string.Format("<b>{0}</b>", roomGroup.Key.Name);
				result.Add(roomGroupingRow);

				// Indent 10 pushes the group rows below the bold room name. The returned totals
				// already have VAT removed when excludeVat is set.
				finalTotal += GenerateUnifiedGroupTotals(provider, roomGroup, result, 
					showSeparatelyPricedUnitsAsOwnRows, excludeVat, vat, indent:10); 
			}
			
			GenerateUngroupedAdditionalAndTotalRows(provider, groupAdditionalRowsIntoOne, additionalRowGroupName,
				result, finalTotal, vat, putVatAfterTotal, excludeVat, 10, groupUngroupedRowsIntoSingleRow);		// Indent to about the same level as the groups
			
			return result;					
		}	

		/// <summary>
		/// Same summary without room headers, so groups with the same header in different rooms
		/// merge into one row. Only room and union providers carry a VAT rate; any other provider
		/// throws.
		/// </summary>
		public static List<TableHelper> GetUnifiedGroupTotalsPriceRows(IRowProvider provider, 
			bool groupAdditionalRowsIntoOne, string additionalRowGroupName, bool putVatAfterTotal,
			string groupUngroupedRowsIntoSingleRow, bool showSeparatelyPricedUnitsAsOwnRows, bool excludeVat)
		{
			double vat = 0;
			if (provider is RoomRowProvider)
			{
				vat = ((Transaction) ((RoomRowProvider) provider).Room).Vat;
			}
			else if (provider is UnionRowProvider)
			{
				var unionRowProvider = (UnionRowProvider) provider;
				vat = ((Transaction) unionRowProvider.Union.MainRoom).Vat;
			}
			else
			{
				throw new InvalidOperationException();
			}

			var result = new List<TableHelper>();
			var rootGroups = provider.PriceRows.OfType<PriceRowGroupViewModel>().Where(o => o.Parent == null);
			double finalTotal = GenerateUnifiedGroupTotals(provider, rootGroups, result, showSeparatelyPricedUnitsAsOwnRows, excludeVat, vat);
			GenerateUngroupedAdditionalAndTotalRows(provider, groupAdditionalRowsIntoOne, additionalRowGroupName,
				result, finalTotal, vat, putVatAfterTotal, excludeVat, groupUngroupedRowsIntoSingleRow: groupUngroupedRowsIntoSingleRow);
			
			return result;
		}

		/// <summary>
		/// Lazy iterator, so nothing runs until the result is enumerated. GetUnionTotal is
		/// therefore called each time the sequence is walked.
		/// </summary>
		public static IEnumerable<TableHelper> GetRoomTotalsPriceRows(UnionRowProvider unionRowProvider, 
			bool putVatAfterTotal, bool excludeVat, bool groupAdditionalRowsIntoOne, string additionalRowGroupName = null)
		{
			double unionTotal = unionRowProvider.GetUnionTotal();
			if (excludeVat)
			{
				unionTotal = ExcludeVat(unionTotal, unionRowProvider.Union.MainRoom.Vat);
			}
			double roomsTotal = 0;
			foreach (var room in unionRowProvider.Union.Rooms)
			{
				var roomTotal = unionRowProvider.GetRoomTotal(room);
				
				if (excludeVat)
				{
					roomTotal = ExcludeVat(roomTotal, unionRowProvider.Union.MainRoom.Vat);
				}
				
				yield return new TableHelper
				{
					Column01 = room.Name,
					Column02 = String.Format(CultureInfo.CurrentCulture, "{0:0.00}", roomTotal),
					Column11 = "modifiable_Selritro, modifiable_SORWP"
				};
				roomsTotal += roomTotal;
			}

			// The single "Misc" row is whatever the union total has beyond the rooms. For example,
			// a union of 1000 with rooms of 600 and 300 gives 100.
			if (groupAdditionalRowsIntoOne)
			{
				yield return new TableHelper
				{
					Column01 = additionalRowGroupName ?? LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.OtherPricingRows", "Report", 
						"Misc"),
					Column02 =  String.Format(CultureInfo.CurrentCulture, "{0:0.00}", unionTotal - roomsTotal)
				};
			}
			else
			{
				// Ungrouped unit rows and additional rows, without VAT when excludeVat is set.
				var unitRows = unionRowProvider.PriceRows.OfType<PriceRowUnitViewModel>().
					Where(o => o.Parent == null);
				foreach (var unitRow in unitRows)
				{
					// Skip useless rows.
					if (unitRow.Total.GetValueOrDefault().AlmostEquals(0, 0.00001))
					{
						continue;
					}
					
					yield return new TableHelper
					{
						Column01 = unitRow.Header,
						Column02 = (excludeVat ? ExcludeVat(unitRow.Total.GetValueOrDefault(), unionRowProvider.Union.MainRoom.Vat) : unitRow.Total.GetValueOrDefault()).ToString("F2"),
						Column11 = "excluded_Selritro, modifiable_SORWP"
					};
				}
				
				var additionalRows = unionRowProvider.GetAdditionalRows();
				
				foreach (var additionalRow in additionalRows)
				{
					// Skip useless rows.
					if (additionalRow.Total.GetValueOrDefault().AlmostEquals(0, 0.00001))
					{
						continue;
					}
					
					yield return new TableHelper
					{
						Column01 = additionalRow.Header,
						Column02 = (excludeVat ? ExcludeVat(additionalRow.Total.GetValueOrDefault(), unionRowProvider.Union.MainRoom.Vat) : additionalRow.Total.GetValueOrDefault()).ToString("F2"),
						Column11 = "excluded_Selritro, modifiable_SORWP"
					};
				}
			}

			double vat = unionRowProvider.Union.MainRoom.Vat;
			double total = unionRowProvider.GetUnionTotal();

			// Yhteensä.
			yield return new TableHelper();		// For empty row.
			TableHelper trTotal;
			
			// With VAT excluded, the total label is formatted with 0 as its percentage, and no VAT
			// row is shown.
			if (excludeVat)
			{
				string trTotalInclVat = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.TotalInclVat", "Report", "Yhteensä sis. alv {0}%");
				
				total = ExcludeVat(total, vat);
				
				trTotal = new TableHelper
				{
					Column01 = String.Format("<b>{0}</b>", trTotalInclVat.FormatEx(0)),
					Column02 = total.ToString("F2", CultureInfo.CurrentCulture)
				};
				yield return trTotal;
			}
			else
			{
				string trVat = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.Vat", "Report", "Alv {0}%");
				string trTotalInclVat = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.TotalInclVat", "Report", "Yhteensä sis. alv {0}%");
				
				var vatRow = new TableHelper
				{
					Column01 = trVat.FormatEx(vat),
					Column02 = (total - ExcludeVat(total, vat)).ToString("F2", CultureInfo.CurrentCulture)
				};
				
				// VAT before total.
				if (!putVatAfterTotal)
				{
					yield return vatRow;
				}
			
				trTotal = new TableHelper
				{
					Column01 = String.Format("<b>{0}</b>", trTotalInclVat.FormatEx(vat)),
					Column02 = total.ToString("F2", CultureInfo.CurrentCulture)
				};
				yield return trTotal;
				
				// VAT after total.
				if (putVatAfterTotal)
				{
					yield return vatRow;
				}
			}

		}

		/// <summary>
		/// Reads all rows from the price row provider and adds to the given result.
		/// This is used by both getters, thus it's an universal function.
		/// </summary>
		/// <param name="groupAdditionalRowsIntoOne">
		/// Whether all additional row values should be always grouped into one single group,
		/// including the groups that are children of another group.
		/// </param>
		/// <param name="additionalRowGroupName">
		/// The name of additional row group if all additional rows are grouped into one group.
		/// </param>
		/// <param name="result">List to add the tables to.</param>
		/// <param name="finalTotal">What the entire things have costed up to this point.</param>
		/// <param name="vat">The VAT to use, it's just value, no transformations.</param>
		/// <param name="putVatAfterTotal">True to put VAT after the total, false to put it before.</param>
		/// <param name="excludeVAT">True to exclude VAT, false to include it.</param>
		/// <param name="groupUngroupedRowsIntoSingleRow">The name of the row to group ungrouped rows into.
		/// If null, ungrouped rows aren't grouped into single, and thus preserve their title.</param>
		private static void GenerateUngroupedAdditionalAndTotalRows(IRowProvider provider,
			bool groupAdditionalRowsIntoOne, string additionalRowGroupName, List<TableHelper> result, double finalTotal, 
			double vat, bool putVatAfterTotal, bool excludeVAT, int indent = 0, string groupUngroupedRowsIntoSingleRow = "Ryhmittelemättömät")
		{
			// finalTotal is a by-value copy, so whatever this method adds to it reaches only the
			// closing total rows written here.
			var ungroupedUnitRows = provider.PriceRows.OfType<PriceRowUnitViewModel>()
				.Where(o => o.Parent == null);
			
			if (groupUngroupedRowsIntoSingleRow == null)
			{
				// Add the rows without grouping.
				foreach (var unitRow in ungroupedUnitRows)
				{
					double currentTotal = unitRow.Total.GetValueOrDefault();
				
					if (excludeVAT)
					{
						currentTotal = ExcludeVat(currentTotal, vat);
					}
				
					result.Add(new TableHelper
				   	{
				   		Column01 = unitRow.Header,
				   		Column02 = currentTotal.ToString("F2", CultureInfo.CurrentCulture),
				   		Column11 = "modifiable_SORWP",
				   	});
				
					finalTotal += currentTotal;
				}
			}
			else
			{
				// Calculate total value for all the rows.
				double currentTotal = ungroupedUnitRows.Sum(o => o.Total.GetValueOrDefault());
			
				// Add the total only if there's something to add.
				if (!currentTotal.AlmostEquals(0, 0.00001))
				{
					if (excludeVAT)
					{
						currentTotal = ExcludeVat(currentTotal, vat);
					}
				
					result.Add(new TableHelper
			    	{
			    	 	Column01 = groupUngroupedRowsIntoSingleRow,
			    	 	Column02 = currentTotal.ToString("F2", CultureInfo.CurrentCulture)
			    	});
				
					finalTotal += currentTotal;
				}
			}

			// Additional rows may be in other group than the one's they are defined into.
			// So no joins, but perform each time independently;
			if (groupAdditionalRowsIntoOne)
			{
				// Uses the provider's total for all additional rows, nested ones included. The
				// per-row branch below only looks at additional rows with no parent.
				double currentTotal = provider.GetAdditionalRowsTotal();
				if (!currentTotal.AlmostEquals(0, 0.00001))
				{
					// Do not forget to exclude VAT.
					if (excludeVAT)
					{
						currentTotal = ExcludeVat(currentTotal, vat);
					}
				
					result.Add(new TableHelper
					{
						Column01 = additionalRowGroupName,
						Column02 = currentTotal.ToString("F2", CultureInfo.CurrentCulture),
						Column11 = "excluded_Selritro, excluded_SORWP"
					});
					
					finalTotal += currentTotal;
				}
			}
			else
			{
				// Add each unique additional row as a value.
				var ungroupedAdditionalRows = provider.PriceRows.OfType<PriceRowAdditionalViewModel>()
					.Where(o => o.Parent == null).ToList();
				
				var additionalRowResults = new List<TableHelper>();
				foreach (var additionalRow in ungroupedAdditionalRows)
				{
					// Each row is priced on GeneralPrice. Zero-priced rows are dropped, and the
					// bold section header is added only if at least one row is left.
					double currentTotal = additionalRow.GetPrice(AdditionalRowCalcBase.GeneralPrice).GetValueOrDefault();
					if (!currentTotal.AlmostEquals(0, 0.00001))
					{
						if (excludeVAT)
						{
							currentTotal = ExcludeVat(currentTotal, vat);
						}
						
						var header = additionalRow.Header;
						
						additionalRowResults.Add(new TableHelper
						{
							Column01 = header,
							Column02 = currentTotal.ToString("F2", CultureInfo.CurrentCulture),
							Column10 = $"{indent}pt",
							Column11 = "excluded_Selritro, modifiable_SORWP"
						});
					
						finalTotal += currentTotal;
					}
				}

				
				// Add the additional row section if there's any rows with non-zero value.
				if (additionalRowResults.Any())
				{
					result.Add(new TableHelper
					{
						Column01 = "<b>" + additionalRowGroupName + "</b>",
						Column11 = "excluded_Selritro, excluded_SORWP"
					});
				
					result.AddRange(additionalRowResults);
				}
			}

			// Yhteensä.
			result.Add(new TableHelper());		// For empty row.

			if (excludeVAT)
			{
				string trTotalInclVat = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.TotalInclVat", "Report", "Yhteensä sis. alv {0}%");
				
				result.Add(new TableHelper
				{
					Column01 = String.Format("<b>{0}</b>", trTotalInclVat.FormatEx(0)),
					Column02 = finalTotal.ToString("F2", CultureInfo.CurrentCulture)
				});
			}
			else
			{
				string trVat = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.Vat", "Report", "Alv {0}%");
				string trTotalInclVat = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.TotalInclVat", "Report", "Yhteensä sis. alv {0}%");
				
				var vatRow = new TableHelper
				{
					Column01 = trVat.FormatEx(vat),
					Column02 = (finalTotal - ExcludeVat(finalTotal, vat)).ToString("F2", CultureInfo.CurrentCulture)
				};
				
				// VAT before total.
				if (!putVatAfterTotal)
				{
					result.Add(vatRow);
				}
			
				result.Add(new TableHelper
				 {
				 	Column01 = String.Format("<b>{0}</b>", trTotalInclVat.FormatEx(vat)),
				 	Column02 = finalTotal.ToString("F2", CultureInfo.CurrentCulture)
				 });
				
				// VAT after total.
				if (putVatAfterTotal)
				{
					result.Add(vatRow);
				}
			}
		}
		
		/// <summary>
		/// Generates all group total priced rows until the last row.
		/// </summary>
		/// <param name="indent">The indent to use to offset some rows. Default value 0.</param>
		private static double GenerateUnifiedGroupTotals(IRowProvider provider, IEnumerable<PriceRowGroupViewModel> rootGroups, List<TableHelper> result,
			bool showSeparatelyPricedUnitsAsOwnRows, 
			bool excludeVat, double vat, int indent = 0)
		{
			double currentTotal = 0;
			// Root groups are merged by Header text alone, so same-named groups in different rooms
			// or branches show as a single row.
			var groups = rootGroups.GroupBy(o => o.Header);
			
			// The unifying of the groups is done here, so just by their names.
			foreach (var groupingOfGroups in groups)
			{
				double groupTotal = 0;
				double unitsTotal = 0;
				var unitTableHelper = new List<TableHelper>();
				
				foreach (var group in groupingOfGroups)
				{
					// Scope rows are looked up by the linked group's name when there is one, and
					// by the row header otherwise.
					string groupName = group.GroupPriceRow.Group == null
						? group.GroupPriceRow.Header : group.GroupPriceRow.Group.Name;
					
					var allRowsInCurrentGroup = provider.GetScopeRows(group.Room, groupName, false).ToList();
					var unitRows = new List<PriceRowUnitViewModel>();
					
					// Optional, see if user wants to do it this way.
					if (showSeparatelyPricedUnitsAsOwnRows)
					{
						// All unit rows with unit != null.
						unitRows = allRowsInCurrentGroup.OfType<PriceRowUnitViewModel>()
							.Where(o => o.UnitPriceRow.Unit != null).ToList();

						unitsTotal += unitRows.Sum(o => o.Total.GetValueOrDefault());
						
						// All unit rows with unit != null as their own tablehelper.
						unitTableHelper.AddRange(unitRows.Select(o => new TableHelper
						{
							Column01 = o.Header,
							Column02 = (excludeVat ? ExcludeVat(o.Total.GetValueOrDefault(), vat) : o.Total.GetValueOrDefault()).ToString("F2", CultureInfo.CurrentCulture),
							Column10 = $"{indent + 10}pt"
						}));
					}

					// Everything else in the group.
					groupTotal += allRowsInCurrentGroup.Except(unitRows).Sum(o => o.Total.GetValueOrDefault());
				}

				// A group whose total is zero either way is left out; a credit (negative) group stays.
				if (!groupTotal.AlmostEquals(0, 0.0001) || !unitsTotal.AlmostEquals(0, 0.0001))
				{
					// Necessary for each case.
					if (excludeVat)
					{
						// The unit row amounts, like both totals, are without VAT.
						groupTotal = ExcludeVat(groupTotal, vat);
						unitsTotal = ExcludeVat(unitsTotal, vat);
					}
					
					// Exact values, no hide by behaviour value.
					result.Add(new TableHelper
					{
						Column01 = groupingOfGroups.Key,
						Column02 = groupTotal.ToString("F2", CultureInfo.CurrentCulture),
						Column10 = $"{indent}pt",
						Column11 = "modifiable_Selritro, modifiable_SORWP"
					});
					
					result.AddRange(unitTableHelper);
					
					currentTotal += groupTotal;
					currentTotal += unitsTotal;
				}
			}

			return currentTotal;
		}
		

		/// <summary>
		/// vat is a percentage, not a fraction. A vat of 0 returns the price unchanged.
		/// </summary>
		public static double ExcludeVat(double price, double vat)
		{
			// e.g. 200 Alv 24% => 200 / 1.24 = 161.29. Ie. what did 200 exclude
			// in VAT in the first place. Exp?
			double amt = price / (1 + vat / 100.0);
			return amt;
		}
	}
}
