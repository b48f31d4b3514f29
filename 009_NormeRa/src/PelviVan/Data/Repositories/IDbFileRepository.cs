/*
 * Adds files from a path, removes them by entity or by Guid, and returns their bytes by Guid.
 */
using System;

namespace NormeRa.PelviVan.Data.Repositories
{
    public interface IDbFileRepository : IRepository<DbFile>
    {
        DbFile AddFile(string filePath);
        void RemoveFile(DbFile dbFile);
        void RemoveFile(Guid fileId);
        byte[] GetFile(Guid fileId);
    }
}
