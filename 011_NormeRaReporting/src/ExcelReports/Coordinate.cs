/*
 * Immutable pair of a row index and a column index, set once at construction and never
 * range-checked.
 */
namespace NormeRa.Reporting.ExcelReports
{
    public class Coordinate
    {
        public int RowIndex { get; }

        public int ColumnIndex { get; }

        public Coordinate(int rowIndex, int columnIndex)
        {
            this.RowIndex = rowIndex;
            this.ColumnIndex = columnIndex;
        }
    }
}
