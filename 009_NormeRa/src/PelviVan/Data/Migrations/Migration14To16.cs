/*
 * Moves the database from 1.4 to 1.6 only by writing the new version into the global settings.
 * Commands are held in an array, so each entry is sent as one command.
 */
using System;
using System.ComponentModel.Composition;

namespace NormeRa.PelviVan.Data.Migrations
{
    [Export(typeof(IMigration))]
    class Migration14To16 : IMigration
    {
        private readonly string[] _sqlScriptCommands =
        {
@"UPDATE [GlobalSettingSet] SET [Value]='1.6' WHERE [Key]='db_version';"
        };

        public Version From { get { return new Version("1.4"); } }

        public Version To { get { return new Version("1.6"); } }

        public bool Execute(MigrationHelper migrationHelper)
        {
            using (var context = NormeRaEntities.ConstructContext(migrationHelper.Provider, migrationHelper.ConnectionString))
            {
                foreach (var sqlScript in _sqlScriptCommands)
                {
                    // Entries are trimmed, and blank entries or ones starting with -- are skipped,
                    // so a comment can be kept in the array as its own entry.
                    var f = sqlScript.Trim();

                    if (string.IsNullOrWhiteSpace(f)) continue;
                    if (f.StartsWith("--")) continue;

                    context.ExecuteStoreCommand(f);
                }

                // The store command above has already run when it was issued; SaveChanges has no
                // tracked entity edits to write here.
                context.SaveChanges();
            }

            return true;
        }
    }
}
