/*
 * Renames the GeneralTextPossibleValueSet column
 * GeneralText_GeneralTextDefaultPossibleValue_GeneralTextPossibleValue_Id to the shorter
 * GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id for 4.8.5 to 4.8.6. The SQL depends on the
 * ConnectionType inherited from MigrationBase. SQL Server renames in place with sp_RENAME, MySQL
 * renames with CHANGE COLUMN, and the CE branch rebuilds the column by copying and dropping. Any
 * other connection type runs no SQL and still returns true.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Migrations.Version48
{
    [Export(typeof(IMigration))]
    public class Migration485To486 : MigrationBase
    {
        public Migration485To486()
        {
        }

        public override Version From
        {
            get { return Version.Parse("4.8.5"); }
        }

        public override Version To
        {
            get { return Version.Parse("4.8.6"); }
        }

        protected override bool Upgrade(DbConnection connection,
                                        ILogWriter log)
        {
            switch (ConnectionType)
            {
                    case ConnectionType.MsSql:
                    // sp_RENAME with the 'COLUMN' type renames only the column; the table name is
                    // joined to the old column name with a dot.
                    connection.ExecuteScriptAsSeparateCommands(@"
                        EXEC sp_RENAME 'GeneralTextPossibleValueSet.GeneralText_GeneralTextDefaultPossibleValue_GeneralTextPossibleValue_Id','GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id', 'COLUMN';", log);
                    break;
                // This branch has no in-place rename. It adds the new column, copies the values,
                // drops the old foreign key and its index, drops the old column, then adds a
                // foreign key on the new column. Values are copied before the drop so no link is
                // lost, and the constraint and index are removed before the column they use.
                case ConnectionType.CE:
                    connection.ExecuteScriptAsSeparateCommands(@"
                        ALTER TABLE [GeneralTextPossibleValueSet] 
                        ADD COLUMN GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id UNIQUEIDENTIFIER
                        DEFAULT NULL;", log);
                    connection.ExecuteScriptAsSeparateCommands(@"
                        UPDATE GeneralTextPossibleValueSet SET 
                        GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id = 
                        GeneralText_GeneralTextDefaultPossibleValue_GeneralTextPossibleValue_Id;", log);

                    connection.ExecuteScriptAsSeparateCommands(@"
                        ALTER TABLE GeneralTextPossibleValueSet DROP CONSTRAINT 
                        FK_GeneralText_GeneralTextDefaultPossibleValue;", log);

                    connection.ExecuteScriptAsSeparateCommands(@"
                        DROP INDEX [GeneralTextPossibleValueSet].
                        [IX_FK_GeneralText_GeneralTextDefaultPossibleValue];", log);

                    connection.ExecuteScriptAsSeparateCommands(@"
                        ALTER TABLE [GeneralTextPossibleValueSet] DROP COLUMN 
                        GeneralText_GeneralTextDefaultPossibleValue_GeneralTextPossibleValue_Id;", log);


                    // The new foreign key references GeneralTextSet(Id) and takes the name of the
                    // index dropped above.
                    connection.ExecuteScriptAsSeparateCommands(@"
                        ALTER TABLE GeneralTextPossibleValueSet ADD CONSTRAINT 
                        IX_FK_GeneralText_GeneralTextDefaultPossibleValue FOREIGN KEY 
                        (GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id)
                        REFERENCES GeneralTextSet(Id);", log);
                    
                    break;
                case ConnectionType.MySql:
                    // CHANGE COLUMN renames and redefines in one statement, so the type is given
                    // again as CHAR(36) NULL, and AFTER places the column after GeneralText_Id.
                    connection.ExecuteScriptAsSeparateCommands(@"ALTER TABLE `generaltextpossiblevalueset` CHANGE COLUMN 
                        GeneralText_GeneralTextDefaultPossibleValue_GeneralTextPossibleValue_Id 
                        GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id 
                        CHAR(36) NULL DEFAULT NULL AFTER `GeneralText_Id`;", log);
                    break;
            }

            return true;
        }
    }
}
