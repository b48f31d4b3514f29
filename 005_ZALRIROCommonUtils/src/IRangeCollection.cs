/*
 * Adds and removes untyped items in bulk, or does both in one call.
 */
using System.Collections;

namespace ZALRIRO.Common.Utils
{
    public interface IRangeCollection
    {
        void AddRange(IEnumerable items);
        void RemoveRange(IEnumerable items);
        void AddRemoveRange(IEnumerable removedItems, IEnumerable addedItems);
    }
}
