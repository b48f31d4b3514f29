/*
 * Stores file contents as DbFile rows and avoids duplicates by content. AddFile hashes the file on
 * disk with SHA-256 and reuses any row with the same Hash; otherwise it creates a row holding the
 * full bytes. RemoveFile leaves a row in place while a transaction attachment uses it or a report
 * setting names its id as a cover image. GetFile and the Guid overload of RemoveFile look rows up
 * by Id.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ZALRIRO.Common.Utils;
using NormeRa.Reporting;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class DbFileRepository : RepositoryBase<DbFile>, IDbFileRepository
    {
        public DbFileRepository(ObjectSet<DbFile> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        #region IDbFileRepository Members

        public DbFile AddFile(string filePath)
        {
            string filehash = GetFileHash(filePath);
            DbFile newDbFile;
            // Identical contents give the same hash, so adding the same file twice returns the
            // first row and stores no new bytes.
            var existingFile = Query.FirstOrDefault(o => o.Hash == filehash);
            if (existingFile != null) return existingFile;

            newDbFile = Context.CreateObject<DbFile>();
            newDbFile.Id = Guid.NewGuid();
            newDbFile.Hash = filehash;
            newDbFile.Data = File.ReadAllBytes(filePath);
            Add(newDbFile);
            return newDbFile;
        }

        public void RemoveFile(DbFile dbFile)
        {
            if (dbFile.TransactionAttachments.Any()) return; // Skip delete of DBFile if old record is using it from TransactionAttachment
            // If no report manager is registered, the report check is skipped and the file is
            // deleted once it has no attachments.
            var rsm = Services.Get<IReportManager>();
            if (rsm != null
                && IsFileUsedInReports(rsm, dbFile.Id))
            {
                return;
            }   
            Context.DeleteObject(dbFile);
        }

        private bool IsFileUsedInReports(IReportManager reportSettingManager, Guid fileId)
        {
            foreach (var _rpt in reportSettingManager.Reports.ToList())
            {
                // Only settings whose database key carries the cover image id token are checked. A
                // match is a text comparison of the default value with the Guid's string form.
                if (_rpt.Settings
                    .AllSettings
                    .Where(o => o.DatabaseKey.Contains("{cover_image_db_file_id}"))
                    .Any(o => o.DefaultValue.ToString() == fileId.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        public void RemoveFile(Guid fileId)
        {
            // SingleOrDefault yields null when no row has this Id, and the call then does nothing.
            DbFile file = Query.SingleOrDefault(o => o.Id == fileId);
            if (file != null)
            {
                RemoveFile(file);
            }
        }

        public byte[] GetFile(Guid fileId)
        {
            DbFile file = Query.SingleOrDefault(o => o.Id == fileId);
            if (file != null)
            {
                return file.Data;
            }
            return null;
        }

        #endregion

        #region Static helper methods

        private static string GetFileHash(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new InvalidOperationException("File not found: " + filePath);
            }

            using (FileStream stream = File.OpenRead(filePath))
            {
                var sha = new SHA256Managed();
                var checksum = sha.ComputeHash(stream);
                // BitConverter gives dashed pairs such as "AB-01-..."; removing the dashes leaves
                // 64 uppercase hex characters for the 32-byte digest.
                return BitConverter.ToString(checksum).Replace("-", string.Empty);
            }
        }

        #endregion
    }
}
