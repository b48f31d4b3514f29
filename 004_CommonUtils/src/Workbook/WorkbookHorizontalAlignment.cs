namespace Common.Utils.Workbook
{
    /**
    * Workbook Horizontal Alignment
    */

    public enum WorkbookHorizontalAlignment
    {
        /// <summary>
        /// Cell horizontal alignment for workbook export, in the order of EPPlus'
        /// ExcelHorizontalAlignment.
        /// </summary>
        General,
        Left,
        Center,
        CenterContinuous,
        Right,
        Fill,
        Distributed,
        Justify,
    }
}
