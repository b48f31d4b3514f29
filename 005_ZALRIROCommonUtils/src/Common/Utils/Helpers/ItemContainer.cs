/*
 * Tree node pairing a value with its child nodes; both are fixed at construction, though the
 * Children list stays mutable.
 */
using System.Collections.Generic;

namespace Common.Utils.Helpers
{
    public class ItemContainer<TValue>
    {
        public TValue Parent { get; }
        public List<ItemContainer<TValue>> Children { get; }

        public ItemContainer(TValue parent, List<ItemContainer<TValue>> children)
        {
            Parent = parent;
            Children = children;
        }
    }
}
