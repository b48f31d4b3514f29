namespace Common.Utils.Workbook
{
    /**
    * Workbook Border Style
    */

    public enum WorkbookBorderStyle
    {
        /// <summary>
        /// Cell edge style for workbook export, in the order of EPPlus' ExcelBorderStyle.
        /// </summary>
        None,
        Hair,
        Dotted,
        DashDot,
        Thin,
        DashDotDot,
        Dashed,
        MediumDashDotDot,
        MediumDashed,
        MediumDashDot,
        Thick,
        Medium,
        Double,
    }
}
