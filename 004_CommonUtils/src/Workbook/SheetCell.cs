/*
 * Stores one workbook cell's position, value, column sizing hints and style; the constructor
 * always creates a fresh WorkbookStyle, so Style is non-null unless reassigned.
 */
namespace Common.Utils.Workbook
{
    public class SheetCell
    {
        public SheetCell(int row, int col, object value)
        {
            Row = row;
            Col = col;
            Value = value;
            Style = new WorkbookStyle();
        }

        public int Row { get; set; }
        public int Col { get; set; }
        public object Value { get; set; }
        public bool AutoFitColumn { get; set; }
        public int Width { get; set; }
        public WorkbookStyle Style { get; set; }
    }
}
