/*
 * Helpers for formulas and column names. ShiftFormula finds cell references in a formula and
 * passes each one to ShiftFormulaCell, which moves its row number unless a '$' fixes it.
 * ToColumnName turns a 1-based column index into its letter name.
 */
namespace NormeRa.Reporting.ExcelReports
{
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class ExcelReportHelpers
    {
        public static string ShiftFormula(string formula, int shiftAmountRows)
        {
            // A reference must follow a non-letter and be one or two letters then digits. For
            // example, "=A1+B2" shifted by 3 gives "=A4+B5", and the '=' and '+' stay in the
            // matched text.
            return Regex.Replace(formula, "[^A-Za-z]([A-Za-z][A-Za-z]?[0-9]+)", match =>
            {
                var result = match.Value;
                if (match.Groups.Count > 1)
                {
                    var shifted = ShiftFormulaCell(match.Groups[1].Value, shiftAmountRows);
                    result = result.Replace(match.Groups[1].Value, shifted);
                }
                return result;
            });
        }

        public static string ShiftFormulaCell(string cellStr, int shiftAmountRows)
        {
            var count = cellStr.Count(o => o == '$');

            // A single '$' that is not at the start, as in "A$1", fixes the row, and two '$' fix
            // both parts, so both come back unchanged. "$A1" and "A1" fall through and are
            // shifted.
            if (count == 1 && !cellStr.StartsWith("$"))
            {
                return cellStr;
            }
            else if (count == 2)
            {
                return cellStr;
            }

            // The first run of digits is taken as the row. If it does not parse, the cell is
            // returned unchanged.
            var rowNumberString = Regex.Match(cellStr, @"\d+").Value;

            if (int.TryParse(rowNumberString, out int rowNumber))
            {
                var newRowNumber = rowNumber + shiftAmountRows;
                return cellStr.Replace(rowNumberString, newRowNumber.ToString(CultureInfo.InvariantCulture));
            }
            return cellStr;
        }

        public static string ToColumnName(int columnIndex)
        {
            if (columnIndex < 1 || columnIndex > 16384)
            {
                return "#REF!";
            }

            string cellPart;

            if (columnIndex <= 26)
            {
                var tmp = columnIndex % 26;
                if (tmp == 0)
                {
                    tmp = 26;
                }
                cellPart = string.Format("{0}", (char)(tmp + 64));
            }
            else if (columnIndex <= 702)
            {
                // A remainder of 0 means the last letter is Z, so one is borrowed: 52 gives 2 and
                // 0, then 1 and 26, which is "AZ".
                var tmp = columnIndex / 26;
                var rest = columnIndex % 26;
                if (rest == 0)
                {
                    rest = 26;
                    tmp--;
                }
                cellPart = string.Format("{0}{1}", (char)(tmp + 64), (char)(rest + 64));
            }
            else
            {
                // The same borrowing over three base-26 digits: 703 gives 1, 1, 1 ("AAA"), and
                // 16384 gives 24, 6, 4 ("XFD").
                var tmp = columnIndex / 676;
                var rest = (columnIndex / 26) % 26;
                var cell = columnIndex % 26;

                if (cell == 0)
                {
                    cell = 26;
                    rest--;
                }

                if (rest <= 0)
                {
                    rest += 26;
                    tmp--;
                }

                if (tmp <= 0)
                {
                    tmp += 26;
                }

                cellPart = string.Format("{0}{1}{2}", (char)(tmp + 64), (char)(rest + 64), (char)(cell + 64));
            }

            return cellPart;
        }
    }
}
