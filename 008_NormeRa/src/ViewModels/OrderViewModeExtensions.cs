/*
 * Treats an order view mode as read-only whenever it lacks the Normal flag bit.
 */
using System.Runtime.CompilerServices;

namespace NormeRa.ViewModels
{
    public static class OrderViewModeExtensions
    {
        public static bool IsReadOnly(this OrderViewMode orderViewMode)
        {
            return (orderViewMode & OrderViewMode.Normal) == 0;
        }
    }
}
