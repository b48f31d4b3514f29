namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Repository for pricing groups. Deleting a group detaches its structure number settings and
    /// deletes its user group specific settings.
    /// </summary>
    public interface IGroupRepository : IRepository<Group>
    {
    }
}
