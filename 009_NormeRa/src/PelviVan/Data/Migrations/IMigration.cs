using System;

namespace NormeRa.PelviVan.Data.Migrations
{
    /// <summary>
    /// A migration moves the database from version From to version To.
    /// </summary>
    public interface IMigration
    {
        /// <summary>
        /// The database version the migration is for
        /// </summary>
        Version From { get; }

        /// <summary>
        /// The database version after the migration has been performed
        /// </summary>
        Version To { get; }

        /// <summary>
        /// Executes the migration
        /// </summary>
        /// <param name="migrationHelper">The migration helper implementation</param>
        /// <returns>True if execution was successful, false if it failed</returns>
        bool Execute(MigrationHelper migrationHelper);
    }
}
