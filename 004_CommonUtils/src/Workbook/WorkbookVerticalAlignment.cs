/*
 * Five choices for placing content vertically within a workbook cell.
 */
namespace Common.Utils.Workbook
{
    /**
    * Workbook Vertical Alignment
    */

    public enum WorkbookVerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Distributed,
        Justify,
    }
}
