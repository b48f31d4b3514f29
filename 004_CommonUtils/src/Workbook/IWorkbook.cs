/*
 * Holds a list of sheets and writes the workbook into a MemoryStream.
 */
using System.Collections.Generic;
using System.IO;

namespace Common.Utils.Workbook
{

    public interface IWorkbook
    {
        List<WorkbookSheet> Sheets { get; set; }

        MemoryStream Save();
    }
}
