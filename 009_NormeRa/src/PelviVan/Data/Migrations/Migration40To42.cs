/*
 * Moves the schema from 4.0 to 4.2 through one Upgrade override that hands each statement or
 * script to the connection's helper in turn. It gives general texts a Scope column and creates
 * per-user and per-user-group value tables for them. It also adds a Comment column and three
 * settings for basic price rows, two BuyingTerm columns in three tables, and a table of
 * per-user-group group pricing settings. Each new table is created first, then its primary key,
 * its foreign keys and an index on each foreign key column, so the constraints refer to a table
 * that exists by then.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Data.Entity;
using System.Transactions;
using Common.Utils;
using NormeRa.PelviVan.Data.Helpers;
using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.Data.Migrations
{
    /// <summary>
    /// Exported to MEF as an IMigration; From and To state the 4.0 to 4.2 step.
    /// </summary>
    [Export(typeof(IMigration))]
    public class Migration40To42 : MigrationBase
    {

        public override Version From
        {
            get { return Version.Parse("4.0"); }
        }

        public override Version To
        {
            get { return Version.Parse("4.2"); }
        }

        /// <summary>
        /// Scope is NOT NULL with default 0, so existing general texts get 0. The new tables key on
        /// Id through nonclustered primary keys, and all their foreign keys use NO ACTION, so the
        /// database refuses to delete a referenced general text, user, user group or group while
        /// rows here still point at it. The referenced tables must already exist when these scripts
        /// run.
        /// </summary>
        protected override bool Upgrade(DbConnection connection, ILogWriter log)
        {
            // GeneralText增加作用域属性
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [GeneralTextSet] ADD [Scope] TINYINT NOT NULL DEFAULT 0;", log);
            // UserGeneralTextValue
            connection.ExecuteScriptAsSeparateCommands(
                @"
                CREATE TABLE [UserGeneralTextValueSet] (
	                [Id] uniqueidentifier   NOT NULL,
	                [Value] nvarchar(500)   NOT NULL,
	                [GeneralText_Id] uniqueidentifier   NOT NULL,
	                [User_Id] uniqueidentifier   NOT NULL
                );

                ALTER TABLE [UserGeneralTextValueSet]
                ADD CONSTRAINT [PK_UserGeneralTextValueSet]
                    PRIMARY KEY NONCLUSTERED ([Id] );

                ALTER TABLE [UserGeneralTextValueSet]
                ADD CONSTRAINT [FK_GeneralTextUserGeneralTextValue]
                    FOREIGN KEY ([GeneralText_Id])
                    REFERENCES [GeneralTextSet]
                        ([Id])
                    ON DELETE NO ACTION ON UPDATE NO ACTION;

                CREATE INDEX [IX_FK_GeneralTextUserGeneralTextValue]
                ON [UserGeneralTextValueSet]
                    ([GeneralText_Id]);

                ALTER TABLE [UserGeneralTextValueSet]
                ADD CONSTRAINT [FK_UserUserGeneralTextValue]
                    FOREIGN KEY ([User_Id])
                    REFERENCES [UserSet]
                        ([Id])
                    ON DELETE NO ACTION ON UPDATE NO ACTION;

                CREATE INDEX [IX_FK_UserUserGeneralTextValue]
                ON [UserGeneralTextValueSet]
                    ([User_Id]);",
                null);

            // UserGroupUserGeneralTextValue
            connection.ExecuteScriptAsSeparateCommands(
                @"
CREATE TABLE [UserGroupGeneralTextValueSet] (
	[Id] uniqueidentifier   NOT NULL,
	[Value] nvarchar(500)   NOT NULL,
	[GeneralText_Id] uniqueidentifier   NOT NULL,
	[UserGroup_Id] uniqueidentifier   NOT NULL
);
ALTER TABLE [UserGroupGeneralTextValueSet]
ADD CONSTRAINT [PK_UserGroupGeneralTextValueSet]
    PRIMARY KEY NONCLUSTERED ([Id] );

ALTER TABLE [UserGroupGeneralTextValueSet]
ADD CONSTRAINT [FK_GeneralTextUserGroupGeneralTextValue]
    FOREIGN KEY ([GeneralText_Id])
    REFERENCES [GeneralTextSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_GeneralTextUserGroupGeneralTextValue'
CREATE INDEX [IX_FK_GeneralTextUserGroupGeneralTextValue]
ON [UserGroupGeneralTextValueSet]
    ([GeneralText_Id]);

-- Creating foreign key on [UserGroup_Id] in table 'UserGroupGeneralTextValueSet'
ALTER TABLE [UserGroupGeneralTextValueSet]
ADD CONSTRAINT [FK_UserGroupUserGroupGeneralTextValue]
    FOREIGN KEY ([UserGroup_Id])
    REFERENCES [UserGroupSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_UserGroupUserGroupGeneralTextValue'
CREATE INDEX [IX_FK_UserGroupUserGroupGeneralTextValue]
ON [UserGroupGeneralTextValueSet]
    ([UserGroup_Id]);",
                null);

            // Comment of PriceRowBasic
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [PriceRowBasicSet] ADD [Comment] nvarchar(255) NULL;", null);
            // The visible and enabled flags are stored as the text 'False', the same form the
            // 3.6.1 migration uses for its setting; the header is stored empty.
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_comment_visible','False');", null);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_comment_enabled','False');", null);
            connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('pricing_columns_comment_header','');", null);

            // Add BuyingTerm1 and BuyingTerm2
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [GroupSet] ADD [PriceModifiers_BuyingTerm1] float NULL;", null);
            // The BuyingTerm columns are nullable floats with no default, so existing groups hold
            // NULL in both.
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [GroupSet] ADD [PriceModifiers_BuyingTerm2] float NULL;", null);

            // Add BuyingTerm1 and BuyingTerm2
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [PriceRowBasicSet] ADD [PriceModifiers_BuyingTerm1] float NULL;", null);
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [PriceRowBasicSet] ADD [PriceModifiers_BuyingTerm2] float NULL;", null);

            // Add BuyingTerm1 and BuyingTerm2
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [StructureNumberSettingsSet] ADD [PriceModifiers_BuyingTerm1] float NULL;", null);
            // With this pair, the same two columns exist on groups, basic price rows and structure
            // number settings, and the table created below declares them as well.
            connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [StructureNumberSettingsSet] ADD [PriceModifiers_BuyingTerm2] float NULL;", null);

            // UserGroupGpecificGroupSettings
            connection.ExecuteScriptAsSeparateCommands(
                @"
-- Creating table 'UserGroupSpecificGroupSettingsSet'
CREATE TABLE [UserGroupSpecificGroupSettingsSet] (
    [Id] uniqueidentifier   NOT NULL,
    [PriceModifiers_FactoryDiscount1] float   NULL,
    [PriceModifiers_SellerMultiplier] float   NULL,
    [PriceModifiers_FactoryDiscount2] float   NULL,
    [PriceModifiers_FactoryDiscount3] float   NULL,
    [PriceModifiers_BuyingTerm1] float NULL,
    [PriceModifiers_BuyingTerm2] float NULL,
    [Group_Id] uniqueidentifier   NOT NULL,
    [UserGroup_Id] uniqueidentifier   NOT NULL
);

-- Creating primary key on [Id] in table 'UserGroupSpecificGroupSettingsSet'
ALTER TABLE [UserGroupSpecificGroupSettingsSet]
ADD CONSTRAINT [PK_UserGroupSpecificGroupSettingsSet]
    PRIMARY KEY NONCLUSTERED ([Id] );

-- Creating foreign key on [Group_Id] in table 'UserGroupSpecificGroupSettingsSet'
ALTER TABLE [UserGroupSpecificGroupSettingsSet]
ADD CONSTRAINT [FK_GroupUserGroupSpecificGroupSettings]
    FOREIGN KEY ([Group_Id])
    REFERENCES [GroupSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_GroupUserGroupSpecificGroupSettings'
CREATE INDEX [IX_FK_GroupUserGroupSpecificGroupSettings]
ON [UserGroupSpecificGroupSettingsSet]
    ([Group_Id]);

-- Creating foreign key on [UserGroup_Id] in table 'UserGroupSpecificGroupSettingsSet'
ALTER TABLE [UserGroupSpecificGroupSettingsSet]
ADD CONSTRAINT [FK_UserGroup_UserGroupSpecificGroupSettings]
    FOREIGN KEY ([UserGroup_Id])
    REFERENCES [UserGroupSet]
        ([Id])
    ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Creating non-clustered index for FOREIGN KEY 'FK_UserGroup_UserGroupSpecificGroupSettings'
CREATE INDEX [IX_FK_UserGroup_UserGroupSpecificGroupSettings]
ON [UserGroupSpecificGroupSettingsSet]
    ([UserGroup_Id]);", 
                null);

            // The result is true once every call above has returned.
            return true;
        }
    }
}
