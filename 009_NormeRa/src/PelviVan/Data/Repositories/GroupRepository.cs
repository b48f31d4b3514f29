/*
 * Repository for groups whose Delete keeps the group's structure number settings but clears their
 * Group link. It then deletes the user-group-specific group settings and removes the group.
 */
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class GroupRepository : RepositoryBase<Group>, IGroupRepository
    {
        public GroupRepository(IObjectSet<Group> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        #region IGroupRepository Members

        public override void Delete(Group group)
        {
            foreach (StructureNumberSettings sns in group.StructureNumberSettings.ToList())
            {
                // Clearing the link lets these settings outlive the group instead of being deleted
                // with it.
                sns.Group = null;
            }
            foreach(var unigs in group.UserGroupSpecificGroupSettings.ToList())
            {
                Context.DeleteObject(unigs);
            }
            base.Delete(group);
        }
        #endregion
    }
}
