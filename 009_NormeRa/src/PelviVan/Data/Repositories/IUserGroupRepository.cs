namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Repository for user group objects.
    /// </summary>
    public interface IUserGroupRepository : IRepository<UserGroup>
    {
        /// <summary>
        /// Finds, and creates if missing, a single global archive user group.
        /// </summary>
        /// <returns>The user group.</returns>
        UserGroup FindOrCreateGlobalArchiveUserGroup();
    }
}
