using System;

namespace NormeRa.ViewModels
{
    /// <summary>
    /// How an order is shown: editable from the live database (Normal), as a read-only earlier
    /// version (History) or read-only from an archive database (Archive).
    /// </summary>
    [Flags]
    public enum OrderViewMode
    {
        Normal = 1,
        History = 2,
        Archive = 4
    }
}
