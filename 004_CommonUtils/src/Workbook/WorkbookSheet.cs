/*
 * Collects a sheet's cells by row and column. SetValue updates the cell already at that position
 * or appends a new one, so each position holds one cell, and returns it so the caller can set
 * style or width. The lookup scans the whole list, so filling n cells takes quadratic time.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.Utils.Workbook
{
    public class WorkbookSheet
    {
        public string Name { get; set; }
        public List<SheetCell> Cells { get; private set; }
        public List<int> AutoFitColumns { get; private set; }

        public WorkbookSheet()
        {
            Cells = new List<SheetCell>();
            AutoFitColumns = new List<int>();
        }

        public SheetCell SetValue(int row, int col, object value)
        {
            var cell = Cells.Where(o => o.Row == row && o.Col == col).FirstOrDefault();
            if (cell == null)
            {
                cell = new SheetCell(row, col, value);
                Cells.Add(cell);
            }
            else
            {
                cell.Value = value;
            }

            return cell;
        }
    }
}
