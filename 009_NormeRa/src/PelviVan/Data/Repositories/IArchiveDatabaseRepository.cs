/*
 * Archive database repository that adds a lookup returning only the active archive databases.
 */
using System.Collections.Generic;

namespace NormeRa.PelviVan.Data.Repositories
{
    public interface IArchiveDatabaseRepository : IRepository<ArchiveDatabase>
    {
        IEnumerable<ArchiveDatabase> GetActiveArchiveDatabases();
    }
}
