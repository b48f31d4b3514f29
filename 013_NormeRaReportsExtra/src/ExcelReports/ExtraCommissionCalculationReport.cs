/*
 * Builds a commission-calculation Excel workbook for one transaction from a template file chosen
 * per user group. Execute picks the row source: the union rows if the transaction belongs to a
 * union, otherwise its room rows. It fills a StringTemplate with transaction values, copies the
 * template to a temporary .xlsx and loads it with EPPlus. The {pricing} cell is expanded first:
 * InsertPricingInCell turns GetPricingRows into inserted worksheet rows with per-row formulas and
 * returns two total cells, and the "total" and "totalProfit" variables are repointed to those
 * cells. A second scan then renders every other placeholder through HandleCell and SetCellValue,
 * and the workbook is either opened in Excel or saved where the user chooses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

using Common.UI.ServiceLocator;

using Common.Utils;

using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using NormeRa.Reporting;
using NormeRa.Reporting.ExcelReports;
using NormeRa.Reports.Extra.ExcelReports;

using OfficeOpenXml;


namespace NormeRa.Reports.Extra.ExcelReports
{
	/// <summary>
	/// Exported through MEF as an IReport so the reporting host can discover it; ReportGuid
	/// identifies it and is also part of its settings key.
	/// </summary>
	[Export(typeof(IReport))]
	public class ExtraCommissionCalculationReport : ExcelReportBase
	{
		internal static readonly Guid StaticReportGuid = new Guid("addd70e2-8ef6-4214-9cad-4edd389c31a9");

		/// <summary>
		/// Index of the user-group general text that holds the template path; GetExcelTemplatePath
		/// reads it.
		/// </summary>
		private const int CommissionCalculationReportGeneralTextNumber = 1;
		private ExtraCommissionCalculationReportSettings _settings;

		public override Guid ReportGuid { get { return StaticReportGuid; } }
		public override string Title { get { return "Provisiolaskelma"; } }
		public override ReportType ReportType { get { return ReportType.Email; } }
		public override bool IsLicensed { get { return true; } }
		/// <summary>
		/// Created on first access and then reused, so the OpenAfterCreating value read in Execute
		/// is the same object the settings UI changes.
		/// </summary>
		public override IReportSettingsBase Settings
		{
			get
			{
				if (_settings == null)
				{
					_settings = new ExtraCommissionCalculationReportSettings(ReportGuid);
				}
				return _settings;
			}
		}

		/// <summary>
		/// Checks in this order: a non-blank template path from the owner's user group, then that
		/// the file exists, then the base checks. The first failure sets message and returns false.
		/// </summary>
		public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
		{
			string excelTemplatePath = GetExcelTemplatePath(dataProvider);
			if (string.IsNullOrWhiteSpace(excelTemplatePath))
			{
				message = "Käyttäjäryhmälle ei ole määritelty Excel pohja. Tarkista että käyttäjäryhmäkohtainen lisäkenttä on olemassa ja käyttäjäryhmälle on määritetty arvo.";
				return false;
			}

			if (!File.Exists(excelTemplatePath))
			{
				message = "Excel pohjan polku on virheellinen ({0}).".FormatEx(excelTemplatePath);
				return false;
			}

			return base.CanShowReport(dataProvider, out message);
		}

		public override void Execute(INormeRaDataProvider dataProvider, IPublicSettings publicSettings, IMessage messageService)
		{
			string excelTemplatePath = GetExcelTemplatePath(dataProvider);

			TransactionData transactionData = dataProvider.GetOneTransaction();

			IRowProvider rows;

			// A transaction in a union is priced from the union's combined rows, otherwise from
			// its own room rows; GetPricingRows lowers group levels by one in the union case.
			if (transactionData.Transaction.TransactionUnion != null)
			{
				rows = dataProvider.GetOneTransactionUnion().UnionRowProvider;
			}
			else
			{
				rows = transactionData.RoomRowProvider;
			}

			// Built before the workbook is touched. "total" and "totalProfit" start as numbers and
			// become cell references only when a {pricing} cell exists.
			StringTemplate template = CreateStringTemplate(transactionData, rows, dataProvider.Context);

			try
			{
				// Make a copy of the excel template
				string tempExcelFile = Path.GetTempFileName() + ".xlsx";
				// Path.GetTempFileName creates an empty file, and the copy goes to that name plus
				// ".xlsx", so the workbook is a separate file; overwriting is allowed.
				File.Copy(excelTemplatePath, tempExcelFile, true);

				//read copied pricing excel template
				FileInfo excelFile = new FileInfo(tempExcelFile);
				var document = new ExcelPackage(excelFile);
				var excelWorksheet = document.Workbook.Worksheets[1];

				Coordinate pricingCoordinates = null;

				// The scan bounds are taken before any rows are inserted; the later placeholder pass
				// takes the end again, so it also covers the rows added by pricing.
				var start = excelWorksheet.Dimension.Start;
				var end = excelWorksheet.Dimension.End;
				// The inner break only leaves the current row and the outer loop goes on. If
				// several cells hold {pricing}, the one kept is the first in the last such row;
				// the rest are skipped by the second pass.
				for (int row = start.Row; row <= end.Row; row++)
				{
					for (int col = start.Column; col <= end.Column; col++)
					{
						if (excelWorksheet.Cells[row, col].Value?.ToString() == @"{pricing}")
						{
							pricingCoordinates = new Coordinate(row, col);
							break;
						}
					}
				}

				// We've found the pricing cell
				if (pricingCoordinates != null)
				{
					// Item1 is the customer-total column and Item2 the difference column, both in
					// the row just below the written pricing rows.
					Tuple<Coordinate, Coordinate> addedPricingTotalCells = InsertPricingInCell(rows, excelWorksheet, pricingCoordinates);
					// save pricing total amount to the template
					Coordinate totalCoordinatesPriceSummaFormatted = addedPricingTotalCells.Item1;
					Coordinate totalCoordinatesPriceSummaAlennuksella = addedPricingTotalCells.Item2;
					// Example: placeholder in column D and totals row 13 give "=G13" and "=N13".
					// HandleCell later writes such strings as formulas.
					template.ReplaceVariable("total", "=" + ExcelReportHelpers.ToColumnName(totalCoordinatesPriceSummaFormatted.ColumnIndex) + totalCoordinatesPriceSummaFormatted.RowIndex);
					template.ReplaceVariable("totalProfit", "=" + ExcelReportHelpers.ToColumnName(totalCoordinatesPriceSummaAlennuksella.ColumnIndex) + totalCoordinatesPriceSummaAlennuksella.RowIndex);
				}

				end = excelWorksheet.Dimension.End;
				for (int row = start.Row; row <= end.Row; row++)
				{
					for (int col = start.Column; col <= end.Column; col++)
					{
						string cellValueAsString = excelWorksheet.Cells[row, col].Value?.ToString();
						if (String.IsNullOrWhiteSpace(cellValueAsString))
						{
							// Skip empty cells
							continue;
						}

						if (cellValueAsString == "{pricing}")
						{
							// Handled prior to any other cell as additional rows will be inserted affecting coordinates
							continue;
						}

						// Handle cell as its not something else (currently only pricing supported)
						HandleCell(excelWorksheet, cellValueAsString, template, row, col);
					}
				}

				// True saves over the temporary copy and starts it with the application associated
				// with .xlsx; false asks for a target path instead.
				if (((ExtraCommissionCalculationReportSettings)Settings).OpenAfterCreating.DefaultValueT)
				{
					document.SaveAs(excelFile);
					Process.Start(tempExcelFile);
					NativeMethods.BringWindowToFront("excel");
				}
				else
				{
					string targetFile = Services.Get<IFileChooser>().SaveAs("Excel Files|*.xlsx|All Files|*.*");
					if (string.IsNullOrWhiteSpace(targetFile))
					{
						// A cancelled or blank choice returns without saving; the temporary copy
						// stays on disk.
						return;
					}
					document.SaveAs(new FileInfo(targetFile));
				}
			}
			catch (Exception exception)
			{
				// Failures in copying, loading, filling or saving the workbook are shown as a
				// dialog. Errors raised before the try, for example in CreateStringTemplate, still
				// propagate.
				messageService.ShowDialog(exception);
			}
		}

		/// <summary>
		/// Variables available to template cells: t is the transaction, ugt and gt are the general
		/// texts of the owner and of the transaction, and total and totalProfit come from the row
		/// provider.
		/// </summary>
		private static StringTemplate CreateStringTemplate(TransactionData transactionData, IRowProvider rowProvider, ISalesDataContext context)
		{
			StringTemplate template = new StringTemplate();

			template.AddVariable("t", transactionData.Transaction);
			template.AddVariable("total", rowProvider.GetTotalCustomerPrice());
			template.AddVariable("totalProfit", rowProvider.GetTotalProfit());
			template.AddVariable("ugt", transactionData.Transaction.Owner.GetGeneralTextCollection(context));
			template.AddVariable("gt", transactionData.Transaction.GetGeneralTextCollection(context));

			DateTime? dealDate = GetDealDate(transactionData.Transaction);
			if (dealDate == null)
			{
				template.AddVariable("dealDate", "-");
			}
			else
			{
				// Day and month without leading zeros and a four-digit year, separated by dots;
				// without a deal log entry the cell shows "-".
				template.AddVariable("dealDate", dealDate.Value.ToString("d.M.yyyy", CultureInfo.CurrentUICulture));
			}

			return template;
		}

		/// <summary>
		/// Returns the time of the newest state-change log entry whose new state is "Kaupat".
		/// Sorting descending before FirstOrDefault makes the latest entry win if the state was
		/// entered more than once; null means it never was.
		/// </summary>
		internal static DateTime? GetDealDate(Transaction transaction)
		{
			TransactionStateChangeLogMessage logMessage = transaction.Log.OfType<TransactionStateChangeLogMessage>().OrderByDescending(o => o.Date).FirstOrDefault(o => o.NewStateName == "Kaupat");
			if (logMessage == null)
			{
				return null;
			}

			return logMessage.Date;
		}

		/// Kopioi kaavat lähderivin soluista kohderivin soluihin.
		private void CopyRowFormulas(ExcelWorksheet document, int rowIndexFrom, int rowIndexTo)
		{
			// Row distance passed to ShiftFormula, e.g. 2 when copying row 10 to row 12.
			var shift = rowIndexTo - rowIndexFrom;
			// Reads columns 1 through 100 only (EPPlus counts from 1); formulas in any later column
			// of the source row are not copied.
			for (int columnIndex = 1; columnIndex <= 100; columnIndex++)
			{
				string formula = document.Cells[rowIndexFrom, columnIndex].Formula;

				// replace shared functions because first row formula is in shared function and can not be copied in normal way
				if (!String.IsNullOrWhiteSpace(formula))
				{
					// EPPlus returns and takes formulas without the leading "=", but ShiftFormula
					// gets them with "=" added.
					if (!formula.StartsWith("="))
					{
						formula = "=" + formula;
					}

					if (!String.IsNullOrWhiteSpace(formula))
					{
						// shift excel formula row coordinate
						string formulaShifted = ExcelReportHelpers.ShiftFormula(formula, shift);
						document.Cells[rowIndexTo, columnIndex].Formula = formulaShifted.Substring(1);
					}
				}
			}
		}

		/// <summary>
		/// Writes one worksheet row per pricing row, starting at the placeholder row itself, across
		/// fourteen columns beginning at the placeholder column. Result.Count rows are inserted
		/// first, so one inserted row remains after writing, and its cells are returned as totals.
		/// Example: placeholder at D10 and 3 pricing rows: rows 11 to 13 are inserted, data goes to
		/// rows 10 to 12, and G13 and N13 are returned.
		/// </summary>
		private Tuple<Coordinate, Coordinate> InsertPricingInCell(IRowProvider priceRowProvider, ExcelWorksheet sl, Coordinate Coordinate)
		{
			// Collect priceRowProvider to be exported as well as rows (lomarivit ja muut) as its easier than modifying existing priceRowProvider
			var result = GetPricingRows(priceRowProvider).ToList();

			//replace {pricing} string with empty string
			sl.Cells[Coordinate.RowIndex, Coordinate.ColumnIndex].Value = string.Empty;

			var rowIndex = Coordinate.RowIndex;
			var columnIndex = Coordinate.ColumnIndex;

			var start = sl.Dimension.Start;
			var end = sl.Dimension.End;

			// Inserting below the placeholder keeps the coordinates of the cells above it; cells
			// below move down by result.Count.
			sl.InsertRow(rowIndex + 1, result.Count);
			CopyRowFormulas(sl, rowIndex, rowIndex + 1);

			//copy formulas for all added rows
			for (int i = rowIndex + 1; i <= rowIndex + result.Count; i++)
			{
				// Each inserted row, including the trailing totals row, gets a copy of the
				// placeholder row across the sheet's original used width. It then gets that row's
				// formulas shifted to its own row index.
				var originalRange = sl.Cells[Coordinate.RowIndex, start.Column, Coordinate.RowIndex, end.Column];
				var newline = sl.Cells[i, start.Column, i, end.Column];
				originalRange.Copy(newline);
				CopyRowFormulas(sl, rowIndex, i);
			}

			//Lasketaan sarakkeet, hyödyllinen jos viedään vaikka 50% alennuksella niin saadaan tälle sarakkeelle arvo ja nostaa/laskea alennusta suoraan 
			string columnFusionTotal = ToColumnName(columnIndex + 1);
			// Letters of the columns the per-row formulas refer to, one to eight columns right of
			// the placeholder. With the placeholder in D they are E through L, matching the letter
			// comments below.
			string columnCustomerDiscount = ToColumnName(columnIndex + 2);
			string columnCustomerTotal = ToColumnName(columnIndex + 3);
			string columnDiscountPercentFactory1 = ToColumnName(columnIndex + 4);
			string columnDiscountPercentFactory2 = ToColumnName(columnIndex + 5);
			string columnDiscountPercentFactory3 = ToColumnName(columnIndex + 6);
			string columnDiscountAndTotal = ToColumnName(columnIndex + 7);
			string columnPercent = ToColumnName(columnIndex + 8);


			// Values are passed as objects: SetCellValue writes null as empty text and a string
			// starting with "=" as a formula.
			foreach (var kvpRow in result)
			{
				SetCellValue(sl, rowIndex, columnIndex, kvpRow.HeaderPadded);
				SetCellValue(sl, rowIndex, columnIndex + 1, kvpRow.FusionTotal);

				//F
				SetCellValue(sl, rowIndex, columnIndex + 2, kvpRow.CustomerDiscount);

				//G
				if (kvpRow.PriceRow is PriceRowAdditionalViewModel)
				{
					SetCellValue(sl, rowIndex, columnIndex + 3, kvpRow.CustomerTotal);
				}
				else
				{
					// Non-additional rows compute the customer total as E*(1-F), e.g. 1000 with a
					// 0.1 discount gives 900. Additional rows take CustomerTotal as it is.
					string G6Formula = string.Format("={0}*(1-{1})", columnFusionTotal + rowIndex.ToString(), columnCustomerDiscount + rowIndex.ToString());
					SetCellValue(sl, rowIndex, columnIndex + 3, kvpRow.FusionTotal == null ? "" : G6Formula);
				}

				//H
				SetCellValue(sl, rowIndex, columnIndex + 4, kvpRow.FactoryDiscount1);
				//I
				SetCellValue(sl, rowIndex, columnIndex + 5, kvpRow.FactoryDiscount2);
				//J
				SetCellValue(sl, rowIndex, columnIndex + 6, kvpRow.FactoryDiscount3);
				//K
				string K6Formula = string.Format("={0}*(1-{1})*(1-{2})*(1-{3})", columnFusionTotal + rowIndex.ToString(), columnDiscountPercentFactory1 + rowIndex.ToString(), columnDiscountPercentFactory2 + rowIndex.ToString(), columnDiscountPercentFactory3 + rowIndex.ToString());
				// Net after the three factory discounts compounded, e.g. 1000 with 0.2, 0 and 0
				// gives 800.
				SetCellValue(sl, rowIndex, columnIndex + 7, kvpRow.FusionTotal == null ? "" : K6Formula);
				//L
				SetCellValue(sl, rowIndex, columnIndex + 8, kvpRow.SellerMultiplier);
				//M
				string M6Formula = string.Format("={0}*{1}", columnDiscountAndTotal + rowIndex.ToString(), columnPercent + rowIndex.ToString());
				// Seller share of the factory net, e.g. 800 times 0.05 gives 40.
				SetCellValue(sl, rowIndex, columnIndex + 9, kvpRow.FusionTotal == null ? "" : M6Formula);
				//N
				string N6Formula = string.Format("={0}-{1}", columnCustomerTotal + rowIndex.ToString(), columnDiscountAndTotal + rowIndex.ToString());
				SetCellValue(sl, rowIndex, columnIndex + 10, kvpRow.FusionTotal == null ? "" : N6Formula);

				//O
				SetCellValue(sl, rowIndex, columnIndex + 11, kvpRow.Comment);
				//P
				SetCellValue(sl, rowIndex, columnIndex + 12, kvpRow.BuyingTerm1);
				//Q
				SetCellValue(sl, rowIndex, columnIndex + 13, kvpRow.BuyingTerm2);

				// After the last row rowIndex points at the remaining inserted row, which is
				// returned as the totals row.
				rowIndex++;
			}

			//yhteenvedot
			return new Tuple<Coordinate, Coordinate>(new Coordinate(rowIndex, columnIndex + 3), new Coordinate(rowIndex, columnIndex + 10));
		}

		/// <summary>
		/// Turns the provider's rows into a hierarchy of group rows, merged by name at each level,
		/// followed by top-level non-group rows. Empty and total rows are skipped, and a blank row
		/// ends the list.
		/// </summary>
		private IEnumerable<ExtraCommissionPricingRow> GetPricingRows(IRowProvider priceRowProvider)
		{
			// Make copy as we want to modify the collection as we're iterating it
			var priceRowViewModels = priceRowProvider.PriceRows.ToList();

			var isUnionRowProvider = priceRowProvider is UnionRowProvider;

			// result of this method
			List<ExtraCommissionPricingRow> pricingRows = new List<ExtraCommissionPricingRow>();

			// Additional rows at the end
			List<ExtraCommissionPricingRow> additionalRows = new List<ExtraCommissionPricingRow>();

			var copyOfPriceRowViewModelsForLoop = priceRowViewModels.ToList();

			var additionalRowsAdded = false;

			// do not change the collection which are are looping
			for (int i = 0; i < copyOfPriceRowViewModelsForLoop.Count; i++)
			{
				PriceRowViewModel priceRow = copyOfPriceRowViewModelsForLoop[i];
				if (priceRow is PriceRowEmptyViewModel)
				{
					continue;
				}

				if (priceRow is PriceRowTotalViewModel)
				{
					// Skip yhteensä row
					continue;
				}

				if (priceRow is PriceRowGroupViewModel)
				{
					// Map current row into our model

					var priceRowGroupViewModel = (PriceRowGroupViewModel)priceRow;
					var groupPath = GetGroupPath(priceRowGroupViewModel);

					var standardChildren = ((IPriceRowBase)priceRowGroupViewModel.GroupPriceRow).Children.OfType<PriceRowStandard>().ToList();

					var commissionPricingRow = new ExtraCommissionPricingRow();

					// Union rows sit one level deeper, so their level is reduced by one and
					// clamped at zero. The level sets the header indent of six spaces per level.
					int level = priceRow.Level;
					if (isUnionRowProvider)
					{
						level--;
					}

					if (level < 0)
					{
						level = 0;
					}

					// Only groups with standard children get totals. They are copied from the
					// first multiple-units row whose parent is this group, or set to zero if there
					// is none.
					if (standardChildren.Any())
					{
						var unitRowsFromRowGroups = standardChildren.Select(o => new PriceRowUnitViewModel(o, null, priceRowProvider)).ToList();
						// Only units that require a separate row become child lines, indented one
						// level deeper than their group.
						var unitRowsFromRowGroupsWithChildUnits = unitRowsFromRowGroups.Where(o => o.UnitPriceRow != null && o.UnitPriceRow.RequiresSeparateRow).ToList();

						var selectedPricingOption = priceRowViewModels.FirstOrDefault(o => o is PriceRowMultipleUnits && o.Parent == priceRowGroupViewModel);

						commissionPricingRow.FusionTotal = selectedPricingOption == null ? 0 : selectedPricingOption.FusionTotal.GetValueOrDefault();
						commissionPricingRow.CustomerTotal = selectedPricingOption == null ? 0 : selectedPricingOption.Total.GetValueOrDefault();
						commissionPricingRow.FactoryTotal1 = selectedPricingOption == null ? 0 : selectedPricingOption.FactoryTotal1.GetValueOrDefault();
						commissionPricingRow.FactoryTotal2 = selectedPricingOption == null ? 0 : selectedPricingOption.FactoryTotal2.GetValueOrDefault();
						commissionPricingRow.FactoryTotal3 = selectedPricingOption == null ? 0 : selectedPricingOption.FactoryTotal3.GetValueOrDefault();
						commissionPricingRow.SellerTotal = selectedPricingOption == null ? 0 : selectedPricingOption.SellerTotal.GetValueOrDefault();

						commissionPricingRow.Comments = new List<string>() { selectedPricingOption != null ? selectedPricingOption.Comment ?? "" : "" };

						commissionPricingRow.BuyingTerm1 = 0;
						commissionPricingRow.BuyingTerm2 = 0;

						foreach (PriceRowUnitViewModel priceRowUnitViewModel in unitRowsFromRowGroupsWithChildUnits)
						{
							ExtraCommissionPricingRow priceRowUnitRow = new ExtraCommissionPricingRow(priceRowUnitViewModel);
							priceRowUnitRow.HeaderPadded = new string(' ', (level + 1) * 6) + priceRowUnitRow.Header;
							commissionPricingRow.Children.Add(priceRowUnitRow);
						}
					}

					commissionPricingRow.GroupPath = groupPath;
					commissionPricingRow.Header = priceRow.Header;
					commissionPricingRow.HeaderPadded = new string(' ', level * 6) + priceRow.Header;
					// A group whose own name already exists at the same place is merged instead of
					// listed twice. If the parent path cannot be resolved, the group is matched
					// among the roots.
					var existingParentForGroup = FindParentForGroup(commissionPricingRow, pricingRows);
					if (existingParentForGroup == null)
					{
						var existingGroupAtRoot = pricingRows.FirstOrDefault(o => o.GroupPath != null && o.GroupPath.OwnName == commissionPricingRow.GroupPath.OwnName);
						if (existingGroupAtRoot == null)
						{
							// Если это опять первая позиция (без этого будет дублирование полей к примеру св-во, если опции разные)
							pricingRows.Add(commissionPricingRow);
						}
						else
						{
							existingGroupAtRoot.Merge(commissionPricingRow);
						}
					}
					else
					{
						var existingGroup = existingParentForGroup.Children.FirstOrDefault(o => o.GroupPath != null && o.GroupPath.OwnName == commissionPricingRow.GroupPath.OwnName);
						if (existingGroup == null)
						{
							existingParentForGroup.Children.Add(commissionPricingRow);
						}
						else
						{
							existingGroup.Merge(commissionPricingRow);
						}
					}

					continue;
				}

				// A blank separator row is added once, before the first additional row.
				if (priceRow is PriceRowAdditionalViewModel && !additionalRowsAdded)
				{
					additionalRows.Add(new ExtraCommissionPricingRow());
					additionalRowsAdded = true;
				}

				// Non-group rows are kept only at level 0; deeper ones are not exported.
				if (priceRow.Level == 0)
				{
					additionalRows.Add(new ExtraCommissionPricingRow(priceRow));
				}
			}

			additionalRows.Add(new ExtraCommissionPricingRow());

			// Group rows come first, flattened with their children, then the additional rows.
			// Union uses the row type's equality, so rows equal by it appear only once.
			return HierarchyHelper.FlattenMany(pricingRows, o => o.Children).Union(additionalRows).ToList();
		}

		/// <summary>
		/// Returns the row matching the whole parent path. It returns null for a root group or when
		/// any name along the path is missing. Example: path [A, B] finds A among the roots and
		/// then B among A's children.
		/// </summary>
		private ExtraCommissionPricingRow FindParentForGroup(ExtraCommissionPricingRow groupRow, List<ExtraCommissionPricingRow> roots)
		{
			if (groupRow.GroupPath.ParentPath == null || groupRow.GroupPath.ParentPath.Count == 0)
			{
				return null;
			}

			ExtraCommissionPricingRow totalParent = null;

			// Logic is "root parent" will be at lowest level of fusion order. Find its parent using path:
			// the first name among the roots, each next one among the children of the previous match.
			var rows = roots;
			foreach (string pathPiece in groupRow.GroupPath.ParentPath)
			{
				totalParent = rows.FirstOrDefault(o => o.GroupPath != null && o.GroupPath.OwnName == pathPiece);
				if (totalParent == null)
				{
					return null;
				}
				rows = totalParent.Children;
			}

			return totalParent;
		}

		/// <summary>
		/// Parent names are collected innermost first and then reversed. Example: group C inside B
		/// inside A gives ParentPath [A, B] and OwnName C.
		/// </summary>
		private ExtraCommissionGroupPath GetGroupPath(PriceRowGroupViewModel priceRowGroupViewModel)
		{
			var groupNames = new List<string>();

			IGroup currGroup = priceRowGroupViewModel.GroupPriceRow.Group;
			// The row of the units without a group has no group; its header is its name.
			string groupName = currGroup == null ? priceRowGroupViewModel.Header : currGroup.Name;
			currGroup = currGroup?.Parent;

			while (currGroup != null)
			{
				groupNames.Add(currGroup.Name);

				currGroup = currGroup.Parent;
			}

			groupNames.Reverse();

			return new ExtraCommissionGroupPath(groupNames, groupName);
		}

		/// <summary>
		/// Converts a 1-based column number to letters and returns "#REF!" outside 1 to 16384. A
		/// remainder of 0 means the letter Z and borrows one from the next letter: 52 gives AZ, 702
		/// gives ZZ, 728 gives AAZ and 16384 gives XFD.
		/// </summary>
		private static string ToColumnName(int columnIndex)
		{
			if (columnIndex < 1 || columnIndex > 16384)
			{
				return "#REF!"; //Invalid columnIndex
			}

			string columnName;

			if (columnIndex <= 26)
			{
				int secondIndex = columnIndex % 26;
				if (secondIndex == 0)
				{
					secondIndex = 26;
				}

				columnName = $"{((char)(secondIndex + 64))}";
			}
			else if (columnIndex <= 702)
			{
				int firstIndex = columnIndex / 26;
				int secondIndex = columnIndex % 26;

				if (secondIndex == 0)
				{
					secondIndex = 26;
					firstIndex--;
				}

				columnName = $"{((char)(firstIndex + 64))}{((char)(secondIndex + 64))}";
			}
			else
			{
				int firstIndex = columnIndex / (26 * 26);
				int secondIndex = (columnIndex / 26) % 26;
				int thirdIndex = columnIndex % 26;

				if (thirdIndex == 0)
				{
					thirdIndex = 26;
					secondIndex--;
				}

				if (secondIndex <= 0)
				{
					secondIndex += 26;
					firstIndex--;
				}

				if (firstIndex <= 0)
				{
					firstIndex += 26;
				}

				columnName = $"{((char)(firstIndex + 64))}{((char)(secondIndex + 64))}{((char)(thirdIndex + 64))}";
			}

			return columnName;
		}

		/// <summary>
		/// A cell that is exactly one {expression} gets the expression's value with its type, so
		/// numbers stay numbers and a "=..." string becomes a formula. Any other text is rendered
		/// as a string and written only if rendering changed it.
		/// </summary>
		private static void HandleCell(ExcelWorksheet sl, string cellValueAsString, StringTemplate stringTemplate, int rowIndex, int columnIndex)
		{
			//Jos tekstisolussa on vain {        } niin käsketään replacella (raw expression)
			if (cellValueAsString.StartsWith("{") && cellValueAsString.EndsWith("}") && !cellValueAsString.Trim(new[] { '{', '}' }).Contains('{') && !cellValueAsString.Trim(new[] { '{', '}' }).Contains('}'))
			{
				var rawExpression = cellValueAsString.Trim(new[] { '{', '}' });
				var rawExcelData = stringTemplate.GetExpressionValue(rawExpression);

				SetCellValue(sl, rowIndex, columnIndex, rawExcelData);
			}
			else
			{
				//Jos tekstisolussa on vähintään muutakin kuin vain {aaa}, käytetään Render:
				var x = stringTemplate.Render(cellValueAsString);
				if (x != cellValueAsString)
				{
					sl.Cells[rowIndex, columnIndex].Value = x;
				}
			}
		}

		private static void SetCellValue(ExcelWorksheet sl, int rowIndex, int columnIndex, object value)
		{
			// Only the listed types are written. Any other non-null type leaves the cell
			// unchanged, and null clears it to an empty string. A string that starts with "=" is
			// written as a formula.
			if (value is string)
			{
				var s = (string)value;
				if (s.StartsWith("="))
					sl.Cells[rowIndex, columnIndex].Formula = s.Substring(1);
				else
					sl.Cells[rowIndex, columnIndex].Value = s;
			}

			if (value is int)
			{
				var i = (int)value;
				sl.Cells[rowIndex, columnIndex].Value = i;
			}

			if (value is long)
			{
				var l = (long)value;
				sl.Cells[rowIndex, columnIndex].Value = l;
			}

			if (value is double)
			{
				var d = (double)value;
				sl.Cells[rowIndex, columnIndex].Value = d;
			}

			if (value is float)
			{
				var f = (float)value;
				sl.Cells[rowIndex, columnIndex].Value = f;
			}

			if (value is decimal)
			{
				var d = (decimal)value;
				sl.Cells[rowIndex, columnIndex].Value = d;
			}

			if (value is DateTime)
			{
				var d = (DateTime)value;
				sl.Cells[rowIndex, columnIndex].Value = d;
			}

			if (value == null)
			{
				sl.Cells[rowIndex, columnIndex].Value = string.Empty;
			}
		}

		/// <summary>
		/// Reads general text 1 of the user group of the transaction's owner and expands
		/// environment variables such as %USERPROFILE%. It returns null when the text is blank.
		/// Single throws unless exactly one user has the owner's id.
		/// </summary>
		private static string GetExcelTemplatePath(INormeRaDataProvider dataProvider)
		{
			TransactionData transactionData = dataProvider.GetOneTransaction();

			Guid userId = transactionData.Transaction.Owner.Id;
			User owner = dataProvider.Context.GetQuery<User>().Single(o => o.Id == userId);
			string excelPathAsString = owner.UserGroup.GetGeneralTextValue(CommissionCalculationReportGeneralTextNumber, dataProvider.Context);
			if (string.IsNullOrWhiteSpace(excelPathAsString))
			{
				return null;
			}

			return Environment.ExpandEnvironmentVariables(excelPathAsString);
		}
	}
}
