/*
 * Returns the user group named ArchiveDbUserGroup, or creates one with a new Guid and adds it to
 * the context. Nothing is saved here.
 */
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
	public class UserGroupRepository : RepositoryBase<UserGroup>, IUserGroupRepository
	{
		public UserGroupRepository(IQueryable<UserGroup> objectSet, ISalesDataContext context)
			: base(objectSet, context)
		{

		}

		public UserGroup FindOrCreateGlobalArchiveUserGroup()
		{
			var userGroup = Query.FirstOrDefault(o => o.Name == "ArchiveDbUserGroup");
			if (userGroup != null)
				return userGroup;

			userGroup = new UserGroup {
				Id = System.Guid.NewGuid(),
				Name = "ArchiveDbUserGroup",
			};
			Context.AddObject(userGroup);
			return userGroup;
		}
	}
}
