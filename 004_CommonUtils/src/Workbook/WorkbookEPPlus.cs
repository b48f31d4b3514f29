/*
 * Builds an Excel package with EPPlus from the in-memory Sheets list and returns it as a stream.
 * Save creates the package, lets AddSheetsToPackage write each sheet's cells, styles and column
 * widths, then saves into a new MemoryStream. Any failure is rethrown as InvalidOperationException
 * without the inner exception. Font is the fallback for cells whose style has no font.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Common.Utils.Workbook
{
    public class WorkbookEPPlus : IWorkbook
    {
        public WorkbookEPPlus()
        {
            Sheets = new List<WorkbookSheet>();
        }

        public Font Font { get; set; }

        public List<WorkbookSheet> Sheets { get; set; }

        public MemoryStream Save()
        {
            try
            {
                using (var excelPackage = new ExcelPackage())
                {
                    AddSheetsToPackage(excelPackage);

                    var stream = new MemoryStream();
                    // The stream outlives the package's using block; the caller owns it and must
                    // dispose it.
                    excelPackage.SaveAs(stream);
                    return stream;
                }
            }
            catch (Exception)
            {
                throw new InvalidOperationException("Failed to save Excel sheet to MemoryStream");
            }
        }

        private void AddSheetsToPackage(ExcelPackage excelPackage)
        {
            foreach (var sheet in Sheets)
            {
                // EPPlus rejects a duplicate sheet name, which Save turns into its
                // InvalidOperationException.
                var epSheet = excelPackage.Workbook.Worksheets.Add(sheet.Name);

                foreach (var cell in sheet.Cells)
                {
                    // EPPlus addresses start at 1, so Row 1, Col 1 is cell A1.
                    epSheet.SetValue(cell.Row, cell.Col, cell.Value);
                    var epCell = epSheet.Cells[cell.Row, cell.Col];

                    if (cell.Style.Font != null)
                    {
                        epCell.Style.Font.SetFromFont(cell.Style.Font);
                    }
                    else if (Font != null)
                    {
                        epCell.Style.Font.SetFromFont(Font);
                    }

                    epCell.Style.WrapText = cell.Style.WrapText;
                    epCell.Style.Numberformat.Format = cell.Style.NumberFormat;
                    // These casts go by numeric value, so the Workbook enums must keep the member
                    // order of ExcelHorizontalAlignment, ExcelVerticalAlignment and
                    // ExcelBorderStyle.
                    epCell.Style.HorizontalAlignment = (ExcelHorizontalAlignment)cell.Style.HorizontalAlignment;
                    epCell.Style.VerticalAlignment = (ExcelVerticalAlignment)cell.Style.VerticalAlignment;

                    if (cell.Style.Border != null)
                    {
                        epCell.Style.Border.Top.Style = (ExcelBorderStyle)cell.Style.Border.Top;
                        epCell.Style.Border.Bottom.Style = (ExcelBorderStyle)cell.Style.Border.Bottom;
                        epCell.Style.Border.Left.Style = (ExcelBorderStyle)cell.Style.Border.Left;
                        epCell.Style.Border.Right.Style = (ExcelBorderStyle)cell.Style.Border.Right;
                    }
                }

                // Only the first cell with a positive Width in each column counts: widths 20 then
                // 30 in column 2 give 20.
                var columnsWithWidths = sheet.Cells.Where(o => o.Width > 0).GroupBy(o => o.Col).Select(o => o.FirstOrDefault()).Distinct();
                foreach (var cell in columnsWithWidths)
                {
                    epSheet.Column(cell.Col).Width = cell.Width;
                }

                // AutoFit runs after all values are written, so it measures final contents, and it
                // overrides a width set above for the same column.
                var columnsWithAutoFit = sheet.Cells.Where(o => o.AutoFitColumn).GroupBy(o => o.Col).Select(o => o.FirstOrDefault()).Distinct();
                foreach (var cell in columnsWithAutoFit)
                {
                    epSheet.Column(cell.Col).AutoFit();
                }
            }
        }
    }
}
