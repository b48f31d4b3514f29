using System.Collections.Generic;

namespace ZALRIRO.Common.Utils.Models
{
    /// <summary>
    /// Parent and ParentId are set independently, and Children has no initial list, so it can be
    /// null.
    /// </summary>
    public class Group
    {
        public int Id { get; set; }

        /// <summary>
        /// Parent group this group belongs to
        /// </summary>
        public Group Parent { get; set; }

        public int? ParentId { get; set; }

        /// <summary>
        /// Group identifier key (notification.api parlance)
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Child groups belonging to this group. Children will belong to the same application as the parent.
        /// </summary>
        public List<Group> Children { get; set; }
    }
}
