/*
 * Plain style settings that WorkbookEPPlus copies onto each cell; a null Font falls back to the
 * workbook font, a null Border leaves borders untouched, and NumberFormat is assigned as is.
 */
using System.Drawing;

namespace Common.Utils.Workbook
{
    public class WorkbookBorder
    {
        public WorkbookBorderStyle Left { get; set; }
        public WorkbookBorderStyle Right { get; set; }
        public WorkbookBorderStyle Top { get; set; }
        public WorkbookBorderStyle Bottom { get; set; }
    }

    public class WorkbookStyle
    {
        public string NumberFormat { get; set; }
        public Font Font { get; set; }
        public WorkbookHorizontalAlignment HorizontalAlignment { get; set; }
        public WorkbookVerticalAlignment VerticalAlignment { get; set; }
        public bool WrapText { get; set; }
        public WorkbookBorder Border { get; set; }
    }
}
