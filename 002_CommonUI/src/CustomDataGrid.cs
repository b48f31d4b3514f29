using System.Windows.Controls;

namespace Common.UI
{
    /// <summary>
    /// The DataGrid the program's own grids (FilteringDataGrid) derive from.
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
    }
}
