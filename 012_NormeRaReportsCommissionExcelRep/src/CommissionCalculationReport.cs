/*
 * Fills an Excel template with one transaction's commission calculation and then opens the result
 * or saves it where the user chooses. The template path comes from a general text of the
 * transaction owner's user group. The template is copied to a temporary file, and the worksheet at
 * index 1 is scanned for a cell holding exactly "{pricing}". Pricing rows are inserted at that
 * cell, built from the group hierarchy of the chosen row provider and given per-row formulas. A
 * second scan then replaces the remaining "{...}" placeholders through a StringTemplate. When
 * pricing rows were inserted, the template's total and totalProfit variables are first pointed at
 * cells below those rows.
 */
using OfficeOpenXml;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

using Common.UI.ServiceLocator;
using Common.Utils;

using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

using NormeRa.PelviVan.Data;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using NormeRa.Reporting;
using System.ComponentModel.Composition;
using NormeRa.Reporting.ExcelReports;
using System.Text.RegularExpressions;
using Common;
using Tomers.WPF.Localization;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using NormeRa.Reports.Commission.ExcelReports;

namespace NormeRa.Reports.Commission.ExcelReports
{
    /// <summary>
    /// Exported through MEF as an IReport. The template path is looked up twice, once in
    /// CanShowReport and again in Execute.
    /// </summary>
    [Export(typeof(IReport))]
    public class CommissionCalculationReport : ExcelReportBase
    {
        /// <summary>
        /// Fixed identity returned by ReportGuid and passed to the settings object when it is
        /// created.
        /// </summary>
        internal static readonly Guid StaticReportGuid = new Guid("E100A8BB-CF9D-4E9E-92E6-D3B165B80861");
        /// <summary>
        /// Number of the user-group general text whose value is the template path, read in
        /// GetExcelTemplatePath.
        /// </summary>
        private const int CommissionCalculationReportGeneralTextNumber = 1;
        /// <summary>
        /// Created on the first read of Settings and reused afterwards.
        /// </summary>
        private CommissionCalculationReportSettings _settings;

        public override Guid ReportGuid {
            get { return StaticReportGuid; }
        }

        public override string Title {
            get {
                return LanguageDictionary.Current.Translate<string>(
                "NormeRa.Reports.Commission.Title",
                "Text",
                "Provisiolaskenta");
            }
        }

        /// <summary>
        /// The report is always licensed; no check is made.
        /// </summary>
        public override bool IsLicensed {
            get { return true; }
        }

        public override ReportType ReportType {
            get { return ReportType.TransactionSingle; }
        }

        public override IReportSettingsBase Settings {
            get {
                // Lazy creation, so every caller of Settings shares the one settings instance.
                if (_settings == null) {
                    _settings = new CommissionCalculationReportSettings(ReportGuid);
                }

                return _settings;
            }
        }

        /// <summary>
        /// Returns false with a localized message when the group's path is blank or names no
        /// existing file; otherwise the base class decides.
        /// </summary>
        public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message) {
            string excelTemplatePath = GetExcelTemplatePath(dataProvider);
            if (string.IsNullOrWhiteSpace(excelTemplatePath)) {
                string text = LanguageDictionary.Current.Translate<string>(
                "NormeRa.Reports.Commission.ExcelPathNotSet",
                "Text",
                "Excel template path not set for the user group. Make sure that the user group Excel template field exists and that the user group has a valid path set.");
                message = text;
                return false;
            }

            if (!File.Exists(excelTemplatePath)) {
                string text = LanguageDictionary.Current.Translate<string>(
                "NormeRa.Reports.Commission.ExcelPathInvalid",
                "Text",
                "Excel template path is invalid.");
                // The checked path is passed to FormatEx so the message can name it.
                message = text.FormatEx(excelTemplatePath);
                return false;
            }

            return base.CanShowReport(dataProvider, out message);
        }

        public override void Execute(
            INormeRaDataProvider dataProvider,
            IPublicSettings publicSettings,
            IMessage messageService)
        {
            // The path is read again here rather than reused from CanShowReport; if the file is
            // missing, File.Copy throws and the catch below shows the error in a dialog.
            string excelTemplatePath = GetExcelTemplatePath(dataProvider);

            TransactionData transactionData = dataProvider.GetOneTransaction(true, true);
            IRowProvider priceRowProvider;
            // A transaction that belongs to a union is priced from the union's rows; otherwise the
            // room rows are used. The same provider feeds both the template totals and the pricing
            // rows.
            if (transactionData.Transaction.TransactionUnion != null) {
                priceRowProvider = dataProvider.GetOneTransactionUnion(true).UnionRowProvider;
            }
            else {
                priceRowProvider = transactionData.RoomRowProvider;
            }

            // The template is built before the workbook is opened, so its numeric totals exist
            // even when the sheet has no pricing marker.
            StringTemplate st = CreateStringTemplate(transactionData, priceRowProvider, dataProvider.Context);

            try {
                // Every edit goes to a copy in the temp folder. The template file on disk is only
                // read.
                string tempPath = Path.GetTempFileName() + ".xlsx";
                File.Copy(excelTemplatePath, tempPath, true);
                var fileInformation = new FileInfo(tempPath);

                ExcelPackage ep = new ExcelPackage(fileInformation);
                ExcelWorksheet sl = ep.Workbook.Worksheets[1];

                Coordinate pricingCoordinate = null;
                ExcelCellAddress startCell = sl.Dimension.Start;
                ExcelCellAddress endCell = sl.Dimension.End;

                for (int rowIndex = startCell.Row; rowIndex <= endCell.Row; rowIndex++) {
                    for (int columnIndex = startCell.Column; columnIndex <= endCell.Column; columnIndex++) {
                        if (sl.Cells[rowIndex, columnIndex].Value?.ToString() == "{pricing}") {
                            pricingCoordinate = new Coordinate(rowIndex, columnIndex);
                            break;
                        }
                    }
                }

                // Without a marker, no rows are inserted and {total} and {totalProfit} keep the
                // numbers set in CreateStringTemplate.
                if (pricingCoordinate != null) {
                    Tuple<Coordinate, Coordinate> insertPricingTuple =
                        InsertPricingInCell(priceRowProvider, sl, pricingCoordinate);

                    Coordinate totalCustomerPriceCoordinate = insertPricingTuple.Item1;
                    Coordinate totalProfitCoordinate = insertPricingTuple.Item2;
                    
                    // The variable becomes a formula string such as "=" plus a column name and
                    // row. When a cell holds exactly {total}, HandleCell passes the expression
                    // value to SetCellValue, which writes a string starting with "=" as a formula.
                    st.ReplaceVariable("total", "=" + ExcelReportHelpers.ToColumnName(totalCustomerPriceCoordinate.ColumnIndex) + totalCustomerPriceCoordinate.RowIndex);
                    st.ReplaceVariable("totalProfit", "=" + ExcelReportHelpers.ToColumnName(totalProfitCoordinate.ColumnIndex) + totalProfitCoordinate.RowIndex);
                }

                // This second pass fills the remaining placeholders, within the sheet's extent
                // after the pricing rows were inserted. The pricing marker cell was already
                // emptied, and the check below guards the case where no pricing was inserted.
                endCell = sl.Dimension.End;
                for (int rowIndex = startCell.Row; rowIndex <= endCell.Row; rowIndex++) {
                    for (int columnIndex = startCell.Column; columnIndex <= endCell.Column; columnIndex++) {
                        string text = sl.Cells[rowIndex, columnIndex].Value?.ToString();
                        if (string.IsNullOrWhiteSpace(text))
                            continue;

                        if (text == "{pricing}")
                            continue;

                        HandleCell(sl, text, st, rowIndex, columnIndex);
                    }
                }

                // When the setting is on, the copy is saved over the temp file and opened through
                // the shell, and then an Excel window is brought to the front. Otherwise the user
                // picks a destination.
                if (((CommissionCalculationReportSettings) Settings).OpenAfterCreating.DefaultValueT) {
                    ep.SaveAs(fileInformation);
                    Process.Start(tempPath);
                    NativeMethods.BringWindowToFront("excel");
                }
                else {
                    var savePath = ZALRIRO.Common.Utils.Services.Get<IFileChooser>().SaveAs(
                        "Excel Files|*.xlsx|All Files|*.*");
                    // Cancelling the dialog leaves the workbook unsaved and ends the report
                    // silently.
                    if (string.IsNullOrWhiteSpace(savePath))
                        return;

                    var tempFileInfo = new FileInfo(savePath);
                    ep.SaveAs(tempFileInfo);
                }
            }
            catch (Exception e) {
                messageService.ShowDialog(e);
            }
        }

        private static StringTemplate CreateStringTemplate(
            TransactionData transactionData, IRowProvider rowProvider, ISalesDataContext context)
        {
            StringTemplate st = new StringTemplate();

            // Syötetään tämän raportin sapluunamuuttujat
            st.AddVariable("t", transactionData.Transaction);
            // Plain numbers from the row provider; Execute replaces them with cell formulas when
            // the pricing block is inserted.
            st.AddVariable("total", rowProvider.GetTotalCustomerPrice());
            st.AddVariable("totalProfit", rowProvider.GetTotalProfit());
            // ugt holds the general texts of the transaction's owner, and gt holds those of the
            // transaction itself.
            st.AddVariable("ugt", transactionData.Transaction.Owner.GetGeneralTextCollection(context));
            st.AddVariable("gt", transactionData.Transaction.GetGeneralTextCollection(context));
            DateTime? dealDate = GetDealDate(transactionData.Transaction);
            // With no deal found, the cell shows "-". A deal on 3 March 2024 gives "3.3.2024"
            // whatever the culture, because the pattern is fixed.
            st.AddVariable(
                "dealDate",
                dealDate == null ? "-" : dealDate.Value.ToString("d.M.yyyy", CultureInfo.CurrentUICulture));

            return st;
        }

        /// <summary>
        /// Picks the most recent state-change log message whose new state is named "Kaupat" and
        /// returns its date, or null when there is none.
        /// </summary>
        internal static DateTime? GetDealDate(Transaction transaction) {
            var dealMessage = transaction.Log
                .OfType<TransactionStateChangeLogMessage>()
                .OrderByDescending(o => o.Date)
                .FirstOrDefault(o => o.NewStateName == "Kaupat");
            if (dealMessage == null)
                return null;

            return dealMessage.Date;
        }

        /// <summary>
        /// Copies the formulas of row rowIndexFrom into row rowIndexTo, passing ShiftFormula the
        /// row difference, so copying from row 5 to row 8 shifts by 3. Only formulas are written;
        /// values and styles are not touched here.
        /// </summary>
        private void CopyRowFormulas(ExcelWorksheet document, int rowIndexFrom, int rowIndexTo) {
            int rowShiftAmount = rowIndexTo - rowIndexFrom; // e.g. -4
            const int maxColumn = 100;
            // Only the first 100 columns (EPPlus counts from 1) are copied. Cells without a formula are skipped.
            for (int columnIndex = 1; columnIndex <= maxColumn; columnIndex++) {
                string fromCell = document.Cells[rowIndexFrom, columnIndex].Formula;
                if (fromCell == null)
                    continue;

                if (string.IsNullOrWhiteSpace(fromCell))
                    continue;

                if (!fromCell.StartsWith("="))
                    fromCell = "=" + fromCell;

                // EPPlus takes the formula without its leading "=".
                string toCell = ExcelReportHelpers.ShiftFormula(fromCell, rowShiftAmount);
                document.Cells[rowIndexTo, columnIndex].Formula = toCell.Substring(1);
            }
        }
        /// <summary>
        /// Writes the commission pricing rows to the worksheet.
        /// </summary>
        /// <param name="priceRowProvider"></param>
        /// <param name="sl"></param>
        /// <param name="coordinate">Needs to be the cell that has {pricing}</param>
        private Tuple<Coordinate, Coordinate> InsertPricingInCell(
            IRowProvider priceRowProvider, ExcelWorksheet sl, Coordinate coordinate)
        {
            // The rows are built before the sheet changes, so commissionRows.Count decides how
            // many rows are inserted.
            var commissionRows = GetPricingRows(priceRowProvider).ToList();
            
            //Clear original cell before adding new rows
            sl.Cells[coordinate.RowIndex, coordinate.ColumnIndex].Value = string.Empty;

            int cellRowIndex = coordinate.RowIndex;
            int cellColumnIndex = coordinate.ColumnIndex;

            // The extent is read before inserting, so each row copy spans the template's original
            // first to last column.
            ExcelCellAddress startCell = sl.Dimension.Start;
            ExcelCellAddress endCell = sl.Dimension.End;

            // With the marker at row 5 and 4 rows, rows 6 to 9 are inserted, and the template rows
            // below move down by 4.
            sl.InsertRow(cellRowIndex + 1, commissionRows.Count);
            CopyRowFormulas(sl, cellRowIndex, cellRowIndex + 1);
            
            for (int i = cellRowIndex + 1; i <= cellRowIndex + commissionRows.Count; i++) {
                // The marker row, already emptied, is copied with its formats into each inserted
                // row, so every pricing row gets the template row's look. Its formulas are then
                // rewritten with their row references shifted.
                ExcelRange source = sl.Cells[coordinate.RowIndex, startCell.Column, coordinate.RowIndex, endCell.Column];
                ExcelRange destination = sl.Cells[i, startCell.Column, i, endCell.Column];
                source.Copy(destination);
                CopyRowFormulas(sl, cellRowIndex, i);
            }

            // Column names at fixed offsets from the marker column, used to build formulas that
            // refer to cells in the same row.
            string column1Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 1);

            string column8Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 8);
            string column9Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 9);

            string column2Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 2);
            string column3Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 3);
            string column4Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 4);

            string column5Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 5);
            string column6Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 6);
            string column7Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 7);
            string column10Name = ExcelReportHelpers.ToColumnName(cellColumnIndex + 10);

            // Layout per row, by offset from the marker column: 0 header, 1 list price, 2–4
            // factory discounts, 5 discounted price, 6 seller multiplier, 7 seller price, 8 seller
            // discount, 9 customer price, 10 commission. For example, 1000 with discounts 0.1, 0
            // and 0 gives 900; times 1.5 gives 1350; with a seller discount of 0.2 the customer
            // price is 1080 and the commission is 180.
            foreach (var row in commissionRows) {
                SetCellValue(sl, cellRowIndex, cellColumnIndex, row.HeaderPadded);
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 1, row.FusionTotal);
                // The seller discount is the share the customer price falls short of the seller
                // price. With a customer total of 800 and a seller total of 1000 it is 1 - 0.8 =
                // 0.2. A zero seller total gives 0, as the row's other shares do.
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 8, row.SellerTotal == 0 ? 0 : 1 - (row.CustomerTotal / row.SellerTotal));
                // Additional pricings have no list-price chain, so their customer price is written
                // as a value instead of a formula.
                if (row.PriceRow is PriceRowAdditionalViewModel)
                    SetCellValue(sl, cellRowIndex, cellColumnIndex + 9, row.CustomerTotal);
                else
                    SetCellValue(sl, cellRowIndex, cellColumnIndex + 9,
                        row.FusionTotal == null ? "" : $"={column7Name}{cellRowIndex}*(1-{column8Name}{cellRowIndex})");

                SetCellValue(sl, cellRowIndex, cellColumnIndex + 2, row.FactoryDiscount1);
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 3, row.FactoryDiscount2);
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 4, row.FactoryDiscount3);
                string formulaDiscount = $"={column1Name}{cellRowIndex}*(1-{column2Name}{cellRowIndex})*(1-{column3Name}{cellRowIndex})*(1-{column4Name}{cellRowIndex})";
                // Rows without a list price, such as blank or header rows, get empty text instead
                // of formulas.
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 5, row.FusionTotal == null ? "" : formulaDiscount);

                SetCellValue(sl, cellRowIndex, cellColumnIndex + 6, row.SellerMultiplier);
                string formulaMultiply = $"={column5Name}{cellRowIndex}*{column6Name}{cellRowIndex}";
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 7, row.FusionTotal == null ? "" : formulaMultiply);

                string formulaCommission = $"={column9Name}{cellRowIndex}-{column5Name}{cellRowIndex}";
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 10, row.FusionTotal == null ? "" : formulaCommission);

                SetCellValue(sl, cellRowIndex, cellColumnIndex + 11, row.Comment);
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 12, row.BuyingTerm1);
                SetCellValue(sl, cellRowIndex, cellColumnIndex + 13, row.BuyingTerm2);

                // Each row writes to the next line, starting at the marker row itself.
                cellRowIndex++;                
            }

            // These point one row below the last written row. With the marker at row 5 and 3 rows,
            // rows 5 to 7 are written and row 8, the last inserted copy, is returned with the
            // customer-price and commission columns.
            return new Tuple<Coordinate, Coordinate>(
                new Coordinate(cellRowIndex, cellColumnIndex + 9),
                new Coordinate(cellRowIndex, cellColumnIndex + 10)
            );
        }

        /// <summary>
        /// Turns the provider's price rows into report rows. Group rows form a tree keyed by group
        /// path, and other level-0 rows follow in a separate list. The result is the flattened
        /// tree, then the other rows, then one blank row.
        /// </summary>
        private IEnumerable<CommissionPricingRow> GetPricingRows(IRowProvider priceRowProvider) {
            var items = priceRowProvider.PriceRows.ToList();
            // Union rows sit one level deeper, so their level is reduced by one below, but never
            // under 0.
            var isUnionRowProvider = priceRowProvider is UnionRowProvider;
            var flatResults = new List<CommissionPricingRow>();
            var nullResults = new List<CommissionPricingRow>();

            var list = items.ToList();

            bool hasAdditionalPricingBeenAdded = false;

            for (int i = 0; i < list.Count; i++) {
                var item = list[i];

                if (item is PriceRowEmptyViewModel) {
                    // drop empty row
                    continue;
                }

                if (item is PriceRowGroupViewModel) {
                    var priceRowGroupViewModel = (PriceRowGroupViewModel)item;

                    var groupPath = GetGroupPath(priceRowGroupViewModel);

                    var priceRowStandards = priceRowGroupViewModel.GroupPriceRow.Children.OfType<PriceRowStandard>().ToList();

                    var commissionPricingRow = new CommissionPricingRow();

                    var itemLevel = item.Level;
                    if (isUnionRowProvider)
                        itemLevel -= 1;
                    if (itemLevel < 0)
                        itemLevel = 0;

                    // Totals come from the PriceRowMultipleUnits row whose parent is this group.
                    // Each missing total defaults to 0 and a missing comment to empty text.
                    if (priceRowStandards.Any()) {
                        var priceRowUnitViewModels = priceRowStandards.Select(
                            o => new PriceRowUnitViewModel(o, null, priceRowProvider)).ToList();
                        // Only units whose unit price row requires a separate row become child
                        // rows of the group.
                        var unitsRequiringSeparateRowViewModels =
                            priceRowUnitViewModels.Where(o => o.UnitPriceRow != null &&
                                                              o.UnitPriceRow.RequiresSeparateRow).ToList();
                        var unitsNotRequiringSeparateRowViewModels =
                            priceRowUnitViewModels.Except(unitsRequiringSeparateRowViewModels).ToList();

                        var multipleUnitsViewModel =
                            list.FirstOrDefault(
                                o => o is PriceRowMultipleUnits && o.Parent == priceRowGroupViewModel);

                        commissionPricingRow.FusionTotal = multipleUnitsViewModel?.FusionTotal ?? 0;
                        commissionPricingRow.CustomerTotal = multipleUnitsViewModel?.Total ?? 0;
                        commissionPricingRow.FactoryTotal1 = multipleUnitsViewModel?.FactoryTotal1 ?? 0;
                        commissionPricingRow.FactoryTotal2 = multipleUnitsViewModel?.FactoryTotal2 ?? 0;
                        commissionPricingRow.FactoryTotal3 = multipleUnitsViewModel?.FactoryTotal3 ?? 0;
                        commissionPricingRow.SellerTotal = multipleUnitsViewModel?.SellerTotal ?? 0;
                        commissionPricingRow.Comments = new List<string> { multipleUnitsViewModel?.Comment ?? "" };
                        commissionPricingRow.BuyingTerm1 = 0;
                        commissionPricingRow.BuyingTerm2 = 0;

                        foreach (var priceRowUnitViewModel in unitsRequiringSeparateRowViewModels) {
                            var childRow = new CommissionPricingRow(priceRowUnitViewModel);
                            // The indent is 6 spaces per level, so a unit under a level-1 group
                            // gets 12 spaces.
                            childRow.HeaderPadded = new string(' ', (itemLevel + 1) * 6) + childRow.Header;

                            commissionPricingRow.Children.Add(childRow);
                        }
                    }

                    commissionPricingRow.GroupPath = groupPath;
                    commissionPricingRow.Header = item.Header;
                    commissionPricingRow.HeaderPadded = new string(' ', itemLevel * 6) + item.Header;

                    // A group with a parent path is attached under the row matching that path. If
                    // no parent is found, it is placed at root level. A group whose own name
                    // already exists among those rows is merged into the existing one instead of
                    // being added again.
                    var groupRow = FindParentForGroup(commissionPricingRow, flatResults);
                    if (groupRow == null) {
                        var existingGroupRow = flatResults.FirstOrDefault(o => o.GroupPath != null && o.GroupPath.OwnName == commissionPricingRow.GroupPath.OwnName);
                        if (existingGroupRow == null)
                            flatResults.Add(commissionPricingRow); // root
                        else
                            existingGroupRow.Merge(commissionPricingRow);
                    } else {
                        var existingGroupRow = groupRow.Children.FirstOrDefault(o => o.GroupPath != null && o.GroupPath.OwnName == commissionPricingRow.GroupPath.OwnName);
                        if (existingGroupRow == null)
                            groupRow.Children.Add(commissionPricingRow);
                        else
                            existingGroupRow.Merge(commissionPricingRow);
                    }
                }
                else if (item is PriceRowTotalViewModel) {
                    // Skip row
                }
                else {
                    // Only the first additional pricing, at any level, adds the blank separator
                    // row.
                    if (item is PriceRowAdditionalViewModel && !hasAdditionalPricingBeenAdded) {
                        // Empty row before the additional pricings
                        nullResults.Add(new CommissionPricingRow());
                        hasAdditionalPricingBeenAdded = true;
                    }

                    // Non-group rows below level 0 are not listed.
                    if (item.Level == 0) {
                        // Header, comment, container etc
                        nullResults.Add(new CommissionPricingRow(item));
                    }
                }
            }

            // Empty row at the end
            nullResults.Add(new CommissionPricingRow());

            // The group tree is flattened through its Children with HierarchyHelper.FlattenMany,
            // and the rows in nullResults are appended after it with Union.
            return HierarchyHelper.FlattenMany(flatResults, o => o.Children).Union(nullResults).ToList();
        }

        private CommissionPricingRow FindParentForGroup(CommissionPricingRow groupRow, List<CommissionPricingRow> roots)
        {
            // A group without parent names is a root, so no parent row is searched for.
            if (groupRow.GroupPath.ParentPath == null || groupRow.GroupPath.ParentPath.Count == 0)
                return null;

            CommissionPricingRow returnValue = null;
            // _examplePath _exampleGroup _exampleSubGroup
            // roots -> _examplePath (other) _examplePath
            var rows = roots;
            foreach (string pathPiece in groupRow.GroupPath.ParentPath)
            {
                // The first parent name is looked up among the root rows, each next one among the
                // children of the previous match. The match for the last name is returned, and
                // any name that is not found gives null.
                returnValue = rows.FirstOrDefault(o => o.GroupPath != null && o.GroupPath.OwnName == pathPiece);
                if (returnValue == null)
                    return null;
                rows = returnValue.Children;
            }

            return returnValue; // rootGroup
        }

        /// <summary>
        /// Builds the ancestor names ordered from the root down, plus the row's own name. A group C
        /// under B under A gives path [A, B] and name C.
        /// </summary>
        private CommissionGroupPath GetGroupPath(PriceRowGroupViewModel priceRowGroupViewModel)
        {
            var path = new List<string>();
            var group = priceRowGroupViewModel.GroupPriceRow.Group;
            // The row of the units without a group has no group; its header is its name.
            string name = group == null ? priceRowGroupViewModel.Header : group.Name;
            group = group?.Parent;
            while (group != null) {
                path.Add(group.Name);
                group = group.Parent;
            }

            path.Reverse();

            return new CommissionGroupPath(path, name);
        }

        /// <summary>
        /// Shifts the row number of one cell reference by shiftAmountRows. "A5" and "$A5" shifted
        /// by 3 become "A8" and "$A8", while "A$5" and "$A$5" are returned unchanged. Text without
        /// digits is also returned as it is.
        /// </summary>
        internal static string ShiftFormulaCell(string cellStr, int shiftAmountRows) {
            int ossuuksia = cellStr.Count(o => o == '$');
            if (ossuuksia == 1 &&
                !cellStr.StartsWith("$")) {
                return cellStr; // aika järjetöntä 1 $ usealla cellillä formulassa
            }
            if (ossuuksia == 2) {
                return cellStr; // scope hukkaan, älä sotke!
            }

            // The first run of digits is taken as the row number, and Replace swaps every
            // occurrence of that digit text.
            string root = Regex.Match(cellStr, @"\d+").Value;
            if (int.TryParse(root, out int number)) {
                int newNumber = number + shiftAmountRows;
                return cellStr.Replace(root, newNumber.ToString(CultureInfo.InvariantCulture));
            }

            return cellStr;
        }

        /// <summary>
        /// A cell that is exactly one "{expression}" is replaced by the expression's value, so
        /// numbers, dates and "=" formulas keep their type. Any other text is rendered as a
        /// template and stays text.
        /// </summary>
        private static void HandleCell(ExcelWorksheet sl, string cellValueAsString, StringTemplate stringTemplate, int rowIndex, int columnIndex) {
            if (cellValueAsString.StartsWith("{") && cellValueAsString.EndsWith("}") &&
                !cellValueAsString.Trim('{', '}').Contains('{') && !cellValueAsString.Trim('{', '}').Contains('}')) {
                var settingPath = cellValueAsString.Trim(new char[] {'{', '}'});
                var value = stringTemplate.GetExpressionValue(settingPath);

                SetCellValue(sl, rowIndex, columnIndex, value);
            }
            else {
                var renderedString = stringTemplate.Render(cellValueAsString, false);
                // Writing only changed text leaves cells without placeholders as they were, so
                // numeric cells are not turned into strings.
                if (renderedString != cellValueAsString)
                    sl.Cells[rowIndex, columnIndex].Value = renderedString;
            }

        }

        /// <summary>
        /// Values of types not listed here leave the cell as it was. Null clears it. A string that
        /// starts with "=" is written as a formula.
        /// </summary>
        private static void SetCellValue(ExcelWorksheet sl, int rowIndex, int columnIndex, object value) {
            if (value is string && ((string)value).StartsWith("=")) {
                sl.Cells[rowIndex, columnIndex].Formula = ((string)value).Substring(1);
            }
            else if (value is string) {
                sl.Cells[rowIndex, columnIndex].Value = (string)value;
            }
            // The checks use the boxed runtime type, so a nullable number that has a value matches
            // its underlying type.
            if (value is Int32) {
                sl.Cells[rowIndex, columnIndex].Value = (Int32)value;
            }
            if (value is Int64) {
                sl.Cells[rowIndex, columnIndex].Value = (Int64)value;
            }
            if (value is Double) {
                sl.Cells[rowIndex, columnIndex].Value = (Double)value;
            }
            if (value is Single) {
                sl.Cells[rowIndex, columnIndex].Value = (Single)value;
            }
            if (value is Decimal) {
                sl.Cells[rowIndex, columnIndex].Value = (Decimal)value;
            }
            if (value is DateTime) {
                sl.Cells[rowIndex, columnIndex].Value = (DateTime)value;
            }
            if (value == null) {
                sl.Cells[rowIndex, columnIndex].Value = string.Empty;
            }

        }

        /// <summary>
        /// Reads the owner's user-group general text number 1. It returns null when that text is
        /// blank and otherwise expands environment variables, so "%TEMP%\x.xlsx" becomes a full
        /// path.
        /// </summary>
        private static string GetExcelTemplatePath(INormeRaDataProvider dataProvider) {
            TransactionData transactionData = dataProvider.GetOneTransaction(true, true);
            Guid userId = transactionData.Transaction.Owner.Id;
            // Single throws if the owner's id matches no user or several users.
            User user = dataProvider.Context
                .GetQuery<User>()
                .Single(o => o.Id == userId);
            string value = user.UserGroup.GetGeneralTextValue(CommissionCalculationReportGeneralTextNumber, dataProvider.Context);
            if (string.IsNullOrWhiteSpace(value))
                return null;

            return Environment.ExpandEnvironmentVariables(value);
        }
    }
}
