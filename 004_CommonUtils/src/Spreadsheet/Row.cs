/*
 * Groups a row's Cell objects under a header and a back-reference to its Spreadsheet; the indexer
 * reads Cells by position and throws for an index outside the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Utils.Spreadsheet
{
    public class Row
    {
        public Row()
        {
            Header = String.Empty;
            Cells = new List<Cell>();
        }

        public Spreadsheet Spreadsheet { get; set; }
        public Cell this[int index] => Cells[index];
        public List<Cell> Cells { get; set; }
        public String Header { get; set; }

        public override string ToString()
        {
            return "Spreadsheet row \"" + this.Header + "\" (" + string.Join("; ", this.Cells.Select(o => o.Value?.ToString())) + ")";
        }
    }
}
