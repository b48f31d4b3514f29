/*
 * Describes one spreadsheet column: its owning sheet, header, editability, alignment, number
 * format and allowed values.
 */
using System.Collections.Generic;

namespace Common.Utils.Spreadsheet
{
    public interface ISpreadsheetColumn
    {
        Spreadsheet Spreadsheet { get; set; }
        string Header { get; set; }
        bool IsReadOnly { get; set; }
        Column.HAlign HorizontalAlignment { get; set; }
        string NumberFormat { get; set; }
        IEnumerable<string> PossibleValues { get; set; }
    }
}
