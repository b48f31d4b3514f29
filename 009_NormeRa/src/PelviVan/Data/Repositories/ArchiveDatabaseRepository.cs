/*
 * Repository over archive database records that adds one query, returning only those flagged
 * IsActive. Everything else comes from RepositoryBase.
 */
using System.Collections.Generic;
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class ArchiveDatabaseRepository : RepositoryBase<ArchiveDatabase>, IArchiveDatabaseRepository
    {
        public ArchiveDatabaseRepository(IQueryable<ArchiveDatabase> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        #region IArchiveDatabaseRepository Members

        public IEnumerable<ArchiveDatabase> GetActiveArchiveDatabases()
        {
            // The Where stays lazy, so the filter runs only when the caller enumerates the result.
            return Query.Where(o => o.IsActive);
        }

        #endregion
    }
}
