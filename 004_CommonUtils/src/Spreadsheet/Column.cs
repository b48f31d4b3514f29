/*
 * Describes one spreadsheet column: its header, an optional list of allowed values, a read-only
 * flag, a number format, a horizontal alignment and a back-reference to the owning Spreadsheet.
 * The constructor starts a column with an empty header, editable, with no number format and
 * General alignment; PossibleValues and Spreadsheet stay null until set.
 */
using System;
using System.Collections.Generic;

namespace Common.Utils.Spreadsheet
{
    public class Column : ISpreadsheetColumn
    {
        public enum HAlign
        {
            General,
            Left,
            Center,
            Right
        }

        public Column()
        {
            Header = String.Empty;
            IsReadOnly = false;
            NumberFormat = null;
            HorizontalAlignment = HAlign.General;
        }

        public Spreadsheet Spreadsheet { get; set; }
        public string Header { get; set; }
        public IEnumerable<string> PossibleValues { get; set; }
        public bool IsReadOnly { get; set; }
        public string NumberFormat { get; set; }
        public HAlign HorizontalAlignment { get; set; }

        public override string ToString()
        {
            return "Spreadsheet column \"" + this.Header + "\"";
        }
    }
}
