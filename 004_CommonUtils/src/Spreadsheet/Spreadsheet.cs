/*
 * Holds a grid of rows and columns and moves it to and from Microsoft Excel through COM interop.
 * Rows and columns keep a back-reference to their spreadsheet, set by the constructors and by
 * import. ImportFromExcel reads the used range of the active sheet of a running Excel into a new
 * spreadsheet, optionally treating the first row and first column as headers. ExportToExcel goes
 * the other way into a new workbook: it styles the headers and columns first, writes all values in
 * one array assignment, then restyles read-only cells and fits the column widths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Drawing;
using Common.Utils.Misc;
using Microsoft.Office.Interop.Excel;
using DataTable = System.Data.DataTable;
using Excel = Microsoft.Office.Interop.Excel;

namespace Common.Utils.Spreadsheet
{
    public class Spreadsheet
    {
        public Spreadsheet()
        {
            Rows = new List<Row>();
            Columns = new List<ISpreadsheetColumn>();
        }

        /// <summary>
        /// toRowFunc converts each source object into a Row; rows and columns keep the order they
        /// are given in.
        /// </summary>
        public Spreadsheet(IEnumerable<object> rows, IEnumerable<ISpreadsheetColumn> columns, Func<object, Row> toRowFunc) :
            this()
        {
            foreach (var row1 in rows)
            {
                var row = toRowFunc(row1);
                row.Spreadsheet = this;
                Rows.Add(row);
            }
            foreach (var col in columns)
            {
                col.Spreadsheet = this;
                Columns.Add(col);
            }
        }

        public string Name { get; set; }
        public List<Row> Rows { get; set; }
        public List<ISpreadsheetColumn> Columns { get; set; }

        public Cell GetCell(int row, int column)
        {
            // Both indexes are zero-based: first the row from Rows, then the cell within that row.
            return Rows[row][column];
        }

        public static Spreadsheet ImportFromExcel(bool firstColumnContainsHeaders, bool firstRowContainsHeaders)
        {
            var offset_col = firstColumnContainsHeaders ? 1 : 0;
            var offset_row = firstRowContainsHeaders ? 1 : 0;
            Excel.Application xlApp;
            try
            {
                // Import only attaches to a running Excel; unlike export, it never starts one.
                xlApp = (Excel.Application)Marshal.GetActiveObject("Excel.Application");
            }
            catch
            {
                throw new InvalidOperationException(
                        "Could not find an active instance of Microsoft Excel. Make sure the application is running");
            }
            xlApp.Visible = true;
            Worksheet worksheet = xlApp.ActiveSheet;
            if (worksheet == null)
                return null;
            // Value2 of a multi-cell range is a 1-based object[,]. An empty sheet or a single used
            // cell gives null or a scalar, and then null is returned.
            if (worksheet.UsedRange.Value2?.GetType().IsArray == true)
            {
                var area = (object[,])worksheet.UsedRange.Value2;
                var row_nums = area.GetLength(0);
                var col_nums = area.GetLength(1);
                var result = new Spreadsheet();
                // Columns are indexed from 0 while area is 1-based. Example: a 3x4 area with both
                // header flags gives three columns headed by area[1,2] to area[1,4], and two rows
                // (sheet rows 2 and 3), each with three cells and a header taken from column 1.
                for (var col = offset_col; col < col_nums; col++)
                {
                    result.Columns.Add(new Column() { Spreadsheet = result });
                    if (firstRowContainsHeaders && row_nums > 0)
                        result.Columns[col - offset_col].Header = area[1, col + 1]?.ToString();
                }
                for (var row = offset_row + 1; row <= row_nums; row++)
                {
                    var r = new Row() { Spreadsheet = result, Header = firstColumnContainsHeaders ? area[row, 1]?.ToString() : string.Empty };
                    result.Rows.Add(r);
                    for (var col = offset_col + 1; col <= col_nums; col++)
                        r.Cells.Add(new Cell() { Value = area[row, col] });
                }
                return result;
            }
            return null;
        }

        public void ExportToExcel(System.Windows.Window windowToActivate, bool includeColumnHeaders, bool includeRowHeaders)
        {
            var offsetCol = includeRowHeaders ? 1 : 0;
            var offsetRow = includeColumnHeaders ? 1 : 0;
            // The sheet block gets one extra row for column headers and one extra column for row
            // headers when these are requested.
            var rowCount = Rows.Count + offsetRow;
            var columnCount = Columns.Count + offsetCol;
            windowToActivate?.Activate();
            Excel.Application application = null;
            try
            {
                // Reuses a running Excel if there is one; otherwise starts a new instance.
                application = (Excel.Application)Marshal.GetActiveObject("Excel.Application");
            }
            catch
            {
                application = new Excel.Application();
            }
            application.Visible = true;
            // xlWBATWorksheet creates a workbook with a single sheet, which receives the export.
            var workbook = application.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
            Worksheet worksheet = workbook.Worksheets[1];
            // The read-only style is used both for whole read-only columns and for single
            // read-only cells.
            var readOnlyStyle = workbook.Styles.Add("Read only style");
            readOnlyStyle.Interior.Color = ColorTranslator.ToOle(Color.WhiteSmoke);
            readOnlyStyle.Borders.Color = ColorTranslator.ToOle(Color.LightGray);
            readOnlyStyle.Borders[XlBordersIndex.xlDiagonalDown].LineStyle = XlLineStyle.xlLineStyleNone;
            readOnlyStyle.Borders[XlBordersIndex.xlDiagonalUp].LineStyle = XlLineStyle.xlLineStyleNone;

            var headerStyle = workbook.Styles.Add("Header style");
            headerStyle.Font.Bold = true;
            headerStyle.Interior.Color = ColorTranslator.ToOle(Color.LightGray);
            headerStyle.Borders.Color = ColorTranslator.ToOle(Color.Black);
            headerStyle.Borders[XlBordersIndex.xlDiagonalDown].LineStyle = XlLineStyle.xlLineStyleNone;
            headerStyle.Borders[XlBordersIndex.xlDiagonalUp].LineStyle = XlLineStyle.xlLineStyleNone;

            var lastColumn = GetExcelColumnName(columnCount);
            var lastRow = rowCount;
            if (includeColumnHeaders)
            {
                var headerRange = worksheet.Range["A1", $"{lastColumn}1"];
                headerRange.Style = headerStyle;
            }
            if (includeRowHeaders)
            {
                var headerRange = worksheet.Range["A1", $"A{lastRow}"];
                headerRange.Style = headerStyle;
            }
            // Each column range starts below the header row and to the right of the row-header
            // column, so the header styling set above is not overwritten.
            for (var i = 0; i < Columns.Count; i++)
            {
                var column = Columns[i];
                var curColumn = GetExcelColumnName(i + offsetCol + 1);
                var firstCell = curColumn + (offsetRow + 1);
                // Formatting runs from the first data row down to row 1048576, not just to the
                // last exported row.
                var lastCell = curColumn + (1048576);
                var range = worksheet.Range[firstCell, lastCell];
                range.HorizontalAlignment = XlHAlign.xlHAlignLeft;

                if (column.IsReadOnly)
                    range.Style = readOnlyStyle;
                if (!string.IsNullOrWhiteSpace(column.NumberFormat))
                    range.NumberFormat = column.NumberFormat;
                switch (column.HorizontalAlignment)
                {
                    case Column.HAlign.General:
                        range.HorizontalAlignment = XlHAlign.xlHAlignGeneral;
                        break;
                    case Column.HAlign.Center:
                        range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                        break;
                    case Column.HAlign.Left:
                        range.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        break;
                    case Column.HAlign.Right:
                        range.HorizontalAlignment = XlHAlign.xlHAlignRight;
                        break;
                    default:
                        range.HorizontalAlignment = XlHAlign.xlHAlignGeneral;
                        break;
                }
            }

            // A 0-based array that matches the A1 block cell for cell; headers take index 0 when
            // present, and data is shifted by the offsets.
            var data = new object[rowCount, columnCount];
            var cellsToSkipStyling = new List<string>();
            if (includeColumnHeaders)
            {
                for (var i = 0; i < Columns.Count; i++)
                    data[0, i + offsetCol] = Columns[i].Header;
            }
            if (includeRowHeaders)
            {
                for (var i = 0; i < Rows.Count; i++)
                    data[i + offsetRow, 0] = Rows[i].Header;
            }
            for (var r = 0; r < Rows.Count; r++)
            {
                for (var c = 0; c < Columns.Count; c++)
                {
                    var cell = Rows[r][c];
                    var rIdx = r + offsetRow;
                    var cIdx = c + offsetCol;
                    // Example: with both header flags, data cell r=0, c=0 goes to index [1,1] and
                    // address B2.
                    var cellAddress = GetExcelColumnName(cIdx + 1) + (rIdx + 1);
                    data[rIdx, cIdx] = cell.Value;
                    if (cell.IsReadOnly)
                        cellsToSkipStyling.Add(cellAddress);
                }
            }
            var fillRange = worksheet.Range["A1", $"{lastColumn}{lastRow}"];
            // A single array assignment writes all values in one COM call instead of one call per
            // cell.
            fillRange.Value2 = data;
            if (cellsToSkipStyling.Count > 0)
                SetStyle(worksheet, cellsToSkipStyling, style: readOnlyStyle);
            // AutoFit comes last so the widths reflect the written values.
            fillRange.Columns.AutoFit();
        }

        private void SetStyle(Worksheet ws, List<string> cells, Excel.Style style = null, string numberFormat = null,
            XlHAlign horizontalAlignment = XlHAlign.xlHAlignGeneral)
        {
            // Addresses are applied in batches of 23, each joined with ';' into one multi-area
            // address per Range call, until the list is empty.
            while (cells.Count() > 0)
            {
                var cellRange = string.Join(";", cells.Take(23)); // 23 - blagosloven excel bug
                var range = ws.Range[cellRange];
                if (style != null) range.Style = style;
                if (numberFormat != null) range.NumberFormat = numberFormat;
                // Alignment is always set, to general when no value is given.
                range.HorizontalAlignment = horizontalAlignment;
                cells = cells.Skip(23).ToList(); // 23 - blagosloven excel bug
            }
        }

        /// <summary>
        /// Converts a 1-based column number into letters: 26 gives Z, and 28 gives AB (remainder 1
        /// makes B, then dividend 1 puts A in front); 0 or less gives an empty string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (int)((dividend - modulo) / 26);
            }

            return columnName;
        }
    }
}
