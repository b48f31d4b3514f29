namespace NormeRa.Reporting.BaseClasses
{
    /// <summary>
    /// A report that writes a spreadsheet instead of showing a report definition in the viewer.
    /// </summary>
    public interface IExcelReport : IReport
    {
    }
}
