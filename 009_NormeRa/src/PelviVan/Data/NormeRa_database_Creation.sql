-- NormeRa database creation script (SQL Server), database version 4.9.2.
-- Creates the tables, keys and indexes that NormeRaData_System_Data_SqlClient_2005.ssdl maps,
-- then the rows the program needs to start: db_version, the global settings, the transaction
-- states, the default settings snapshot with structure number -100, the user privileges, an
-- administrator group and user (password "admin"), and the empty DLT type defaults.
-- Run it in an empty database, e.g. sqlcmd -S .\SQLEXPRESS -d NormeRa -i NormeRa_database_Creation.sql
SET QUOTED_IDENTIFIER ON;
GO

-- Creating table AdditionalPricingRowSet
CREATE TABLE [AdditionalPricingRowSet] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [DefaultPrice] float NOT NULL,
    [PercentCalculationBase] int NOT NULL,
    [VatPercent] float NULL,
    [IsEnabled] bit NOT NULL,
    [IsLocked] bit NOT NULL,
    [PythonScript] nvarchar(max) NULL,
    [CalculationModeCode] int NOT NULL,
    [TransactionSettingsSnapshotId] uniqueidentifier NOT NULL,
    [GroupScope] nvarchar(70) NULL
);
ALTER TABLE [AdditionalPricingRowSet] ADD CONSTRAINT [PK_AdditionalPricingRowSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table AddressSet
CREATE TABLE [AddressSet] (
    [Id] uniqueidentifier NOT NULL,
    [City] nvarchar(255) NOT NULL,
    [Country] nvarchar(255) NOT NULL,
    [Index] nvarchar(20) NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [Street] nvarchar(255) NOT NULL
);
ALTER TABLE [AddressSet] ADD CONSTRAINT [PK_AddressSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table ArchiveDatabaseSet
CREATE TABLE [ArchiveDatabaseSet] (
    [Id] uniqueidentifier NOT NULL,
    [Provider] nvarchar(200) NOT NULL,
    [ConnectionString] nvarchar(200) NOT NULL,
    [Name] nvarchar(200) NOT NULL,
    [IsActive] bit NOT NULL
);
ALTER TABLE [ArchiveDatabaseSet] ADD CONSTRAINT [PK_ArchiveDatabaseSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table ColorSet
CREATE TABLE [ColorSet] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [Type] nvarchar(255) NOT NULL,
    [Index] int NOT NULL,
    [FusionId] int NOT NULL,
    [DLTType_Id] uniqueidentifier NULL
);
ALTER TABLE [ColorSet] ADD CONSTRAINT [PK_ColorSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table CustomerSet
CREATE TABLE [CustomerSet] (
    [Id] uniqueidentifier NOT NULL,
    [BusinessPhone] nvarchar(64) NOT NULL,
    [Email] nvarchar(255) NOT NULL,
    [Fax] nvarchar(64) NOT NULL,
    [HomePhone] nvarchar(64) NOT NULL,
    [Mobile] nvarchar(64) NOT NULL,
    [Name1] nvarchar(150) NOT NULL,
    [Name2] nvarchar(150) NOT NULL,
    [Reference] nvarchar(255) NOT NULL,
    [IsCompany] bit NOT NULL,
    [CompanyName] nvarchar(150) NOT NULL,
    [BusinessId] nvarchar(150) NOT NULL,
    [Address_Id] uniqueidentifier NULL,
    [DeliveryAddress_Id] uniqueidentifier NULL,
    [Transaction_Id] uniqueidentifier NULL
);
ALTER TABLE [CustomerSet] ADD CONSTRAINT [PK_CustomerSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table DLTTypeSet
CREATE TABLE [DLTTypeSet] (
    [Id] uniqueidentifier NOT NULL,
    [Description] nvarchar(255) NOT NULL,
    [DLTTypeId] int NOT NULL,
    [PartOfPriceTable] bit NOT NULL,
    [DLTEntry_Id] int NOT NULL,
    [DLTEntry_Name] nvarchar(255) NOT NULL,
    [DltTypeDefaults_Id] uniqueidentifier NULL
);
ALTER TABLE [DLTTypeSet] ADD CONSTRAINT [PK_DLTTypeSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table DbFileSet
CREATE TABLE [DbFileSet] (
    [Id] uniqueidentifier NOT NULL,
    [Hash] nvarchar(100) NOT NULL,
    [Data] image NOT NULL
);
ALTER TABLE [DbFileSet] ADD CONSTRAINT [PK_DbFileSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table DealerSet
CREATE TABLE [DealerSet] (
    [Id] uniqueidentifier NOT NULL,
    [Email] nvarchar(255) NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [Phone] nvarchar(128) NOT NULL,
    [VatNum] nvarchar(50) NOT NULL,
    [Fax] nvarchar(128) NOT NULL,
    [Address_Id] uniqueidentifier NULL,
    [Transaction_Id] uniqueidentifier NULL
);
ALTER TABLE [DealerSet] ADD CONSTRAINT [PK_DealerSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table DltTypeDefaultsSet
CREATE TABLE [DltTypeDefaultsSet] (
    [Id] uniqueidentifier NOT NULL,
    [Hash] nvarchar(100) NOT NULL
);
ALTER TABLE [DltTypeDefaultsSet] ADD CONSTRAINT [PK_DltTypeDefaultsSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table ExtraToolbarButtonSet
CREATE TABLE [ExtraToolbarButtonSet] (
    [Id] uniqueidentifier NOT NULL,
    [DisplayName] nvarchar(255) NOT NULL,
    [PythonScript] nvarchar(max) NOT NULL
);
ALTER TABLE [ExtraToolbarButtonSet] ADD CONSTRAINT [PK_ExtraToolbarButtonSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table ExtraToolbarButtonVariableSet
CREATE TABLE [ExtraToolbarButtonVariableSet] (
    [Id] uniqueidentifier NOT NULL,
    [DisplayName] nvarchar(255) NOT NULL,
    [PythonName] nvarchar(100) NOT NULL,
    [ExtraToolbarButtonId] uniqueidentifier NOT NULL
);
ALTER TABLE [ExtraToolbarButtonVariableSet] ADD CONSTRAINT [PK_ExtraToolbarButtonVariableSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table FusionCatalogueSet
CREATE TABLE [FusionCatalogueSet] (
    [Id] uniqueidentifier NOT NULL,
    [FusionId] int NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [SupplierId] uniqueidentifier NULL
);
ALTER TABLE [FusionCatalogueSet] ADD CONSTRAINT [PK_FusionCatalogueSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table GeneralTextPossibleValueSet
CREATE TABLE [GeneralTextPossibleValueSet] (
    [Id] uniqueidentifier NOT NULL,
    [Value] nvarchar(4000) NOT NULL,
    [GeneralText_Id] uniqueidentifier NULL,
    [GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id] uniqueidentifier NULL
);
ALTER TABLE [GeneralTextPossibleValueSet] ADD CONSTRAINT [PK_GeneralTextPossibleValueSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table GeneralTextSet
CREATE TABLE [GeneralTextSet] (
    [Id] uniqueidentifier NOT NULL,
    [Number] int NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [Order] int NOT NULL,
    [ShowOnMainTab] bit NOT NULL,
    [Title] nvarchar(255) NULL,
    [Location] int NOT NULL,
    [Type] int NOT NULL,
    [Scope] tinyint NOT NULL,
    [EditableInUnions] bit NOT NULL
);
ALTER TABLE [GeneralTextSet] ADD CONSTRAINT [PK_GeneralTextSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table GeneralTextValueSet
CREATE TABLE [GeneralTextValueSet] (
    [Id] uniqueidentifier NOT NULL,
    [Value] nvarchar(4000) NOT NULL,
    [Index] int NOT NULL,
    [GeneralText_Id] uniqueidentifier NOT NULL,
    [Transaction_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [GeneralTextValueSet] ADD CONSTRAINT [PK_GeneralTextValueSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table GlobalSettingSet
CREATE TABLE [GlobalSettingSet] (
    [Id] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [Key] nvarchar(100) NOT NULL,
    [Value] nvarchar(4000) NOT NULL
);
ALTER TABLE [GlobalSettingSet] ADD CONSTRAINT [PK_GlobalSettingSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table GroupSet
CREATE TABLE [GroupSet] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [Order] int NOT NULL,
    [TransactionSettingsSnapshotId] uniqueidentifier NOT NULL,
    [PriceModifiers_FactoryDiscount1] float NULL,
    [PriceModifiers_SellerMultiplier] float NULL,
    [PriceModifiers_FactoryDiscount2] float NULL,
    [PriceModifiers_FactoryDiscount3] float NULL,
    [PriceModifiers_BuyingTerm1] float NULL,
    [PriceModifiers_BuyingTerm2] float NULL,
    [Parent_Id] uniqueidentifier NULL
);
ALTER TABLE [GroupSet] ADD CONSTRAINT [PK_GroupSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table IgnoredDltEntrySet
CREATE TABLE [IgnoredDltEntrySet] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) NOT NULL
);
ALTER TABLE [IgnoredDltEntrySet] ADD CONSTRAINT [PK_IgnoredDltEntrySet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table LogMessageSet
CREATE TABLE [LogMessageSet] (
    [Id] uniqueidentifier NOT NULL,
    [Date] datetime NOT NULL,
    [Message] nvarchar(4000) NULL,
    [Discriminator] nvarchar(128) NOT NULL,
    [SupplierName] nvarchar(80) NULL,
    [NewStateName] nvarchar(255) NULL,
    [Transaction_Id] uniqueidentifier NULL,
    [TransactionUnion_Id] uniqueidentifier NULL,
    [NewState_Id] uniqueidentifier NULL
);
ALTER TABLE [LogMessageSet] ADD CONSTRAINT [PK_LogMessageSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table PriceListSet
CREATE TABLE [PriceListSet] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [IsActive] bit NOT NULL
);
ALTER TABLE [PriceListSet] ADD CONSTRAINT [PK_PriceListSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table PriceList_FusionCatalogue
CREATE TABLE [PriceList_FusionCatalogue] (
    [PriceLists_Id] uniqueidentifier NOT NULL,
    [FusionCatalogues_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [PriceList_FusionCatalogue] ADD CONSTRAINT [PK_PriceList_FusionCatalogue] PRIMARY KEY NONCLUSTERED ([PriceLists_Id], [FusionCatalogues_Id]);
GO

-- Creating table PriceRowBasicSet
CREATE TABLE [PriceRowBasicSet] (
    [Id] uniqueidentifier NOT NULL,
    [Header] nvarchar(255) NOT NULL,
    [IsAutoGenerated] bit NOT NULL,
    [Vat] float NOT NULL,
    [IsAdjustable] bit NOT NULL,
    [Comment] nvarchar(255) NULL,
    [CreatedOn] datetime NOT NULL DEFAULT GETDATE(),
    [Discriminator] nvarchar(128) NOT NULL,
    [Total] float NULL,
    [PercentCalculationBase] int NULL,
    [PythonScript] nvarchar(max) NULL,
    [CalculationModeCode] int NULL,
    [UserModifier] float NULL,
    [OnePiecePrice] float NULL,
    [Discount] float NULL,
    [Amount] float NULL,
    [CargoUnits] float NULL,
    [InstallUnits] float NULL,
    [ManufacturingUnits] float NULL,
    [IsUserAdded] bit NULL,
    [PriceModifiers_FactoryDiscount1] float NULL,
    [PriceModifiers_SellerMultiplier] float NULL,
    [PriceModifiers_FactoryDiscount2] float NULL,
    [PriceModifiers_FactoryDiscount3] float NULL,
    [PriceModifiers_BuyingTerm1] float NULL,
    [PriceModifiers_BuyingTerm2] float NULL,
    [AdditionalPricingRow_Id] uniqueidentifier NULL,
    [TransactionUnion_Id] uniqueidentifier NULL,
    [Parent_Id] uniqueidentifier NULL,
    [Unit_Id] uniqueidentifier NULL,
    [PriceRowUnit_PriceRow_Id] uniqueidentifier NULL,
    [Group_Id] uniqueidentifier NULL,
    [Transaction_Id] uniqueidentifier NULL,
    [GroupDiscount] float NULL,
    [GroupPriceModifiers_FactoryDiscount1] float NULL,
    [GroupPriceModifiers_FactoryDiscount2] float NULL,
    [GroupPriceModifiers_FactoryDiscount3] float NULL,
    [GroupPriceModifiers_SellerMultiplier] float NULL,
    [GroupPriceModifiers_BuyingTerm1] float NULL,
    [GroupPriceModifiers_BuyingTerm2] float NULL
);
ALTER TABLE [PriceRowBasicSet] ADD CONSTRAINT [PK_PriceRowBasicSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table PriceSet
CREATE TABLE [PriceSet] (
    [Id] uniqueidentifier NOT NULL,
    [PriceNoVat] float NOT NULL,
    [PriceListId] uniqueidentifier NOT NULL,
    [OrderCode] nvarchar(255) NOT NULL,
    [PriceUnitCode] tinyint NOT NULL
);
ALTER TABLE [PriceSet] ADD CONSTRAINT [PK_PriceSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table ReportSpecificValueSet
CREATE TABLE [ReportSpecificValueSet] (
    [Id] uniqueidentifier NOT NULL,
    [ReportGuid] uniqueidentifier NOT NULL,
    [Key] nvarchar(100) NOT NULL,
    [Value] nvarchar(4000) NOT NULL,
    [User_Id] uniqueidentifier NULL,
    [Transaction_Id] uniqueidentifier NULL
);
ALTER TABLE [ReportSpecificValueSet] ADD CONSTRAINT [PK_ReportSpecificValueSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table ReportTextTemplateSet
CREATE TABLE [ReportTextTemplateSet] (
    [Id] uniqueidentifier NOT NULL,
    [Text] nvarchar(max) NOT NULL,
    [Name] nvarchar(255) NOT NULL
);
ALTER TABLE [ReportTextTemplateSet] ADD CONSTRAINT [PK_ReportTextTemplateSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table StructureNumberSet
CREATE TABLE [StructureNumberSet] (
    [Id] uniqueidentifier NOT NULL,
    [Number] int NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [TransactionSettingsSnapshotId] uniqueidentifier NOT NULL
);
ALTER TABLE [StructureNumberSet] ADD CONSTRAINT [PK_StructureNumberSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table StructureNumberSettingsSet
CREATE TABLE [StructureNumberSettingsSet] (
    [Id] uniqueidentifier NOT NULL,
    [DefaultShowCode] bit NULL,
    [DefaultPrinted] bit NULL,
    [DefaultRemoved] bit NULL,
    [IgnoreOnImport] bit NULL,
    [Order] int NULL,
    [PricingTypeCode] int NULL,
    [StructureNumber_Id] uniqueidentifier NOT NULL,
    [FusionCatalogue_Id] uniqueidentifier NULL,
    [Group_Id] uniqueidentifier NULL,
    [SupplierId] uniqueidentifier NULL,
    [PriceModifiers_FactoryDiscount1] float NULL,
    [PriceModifiers_SellerMultiplier] float NULL,
    [PriceModifiers_FactoryDiscount2] float NULL,
    [PriceModifiers_FactoryDiscount3] float NULL,
    [PriceModifiers_BuyingTerm1] float NULL,
    [PriceModifiers_BuyingTerm2] float NULL
);
ALTER TABLE [StructureNumberSettingsSet] ADD CONSTRAINT [PK_StructureNumberSettingsSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table SupplierMetadataSet
CREATE TABLE [SupplierMetadataSet] (
    [Id] uniqueidentifier NOT NULL,
    [Value] nvarchar(max) NOT NULL,
    [Key] nvarchar(100) NOT NULL,
    [TransactionId] uniqueidentifier NULL,
    [SupplierId] uniqueidentifier NOT NULL,
    [TransactionUnionId] uniqueidentifier NULL
);
ALTER TABLE [SupplierMetadataSet] ADD CONSTRAINT [PK_SupplierMetadataSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table SupplierSet
CREATE TABLE [SupplierSet] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(100) NOT NULL,
    [ServiceUrl] nvarchar(4000) NOT NULL,
    [Username] nvarchar(4000) NULL,
    [Password] nvarchar(4000) NULL,
    [UseCurrentUserCredentials] bit NOT NULL,
    [IsDefault] bit NOT NULL,
    [EnableSecurity] bit NOT NULL,
    [NoNotificationsForReports] bit NOT NULL,
    [ResellerNumber] nvarchar(30) NOT NULL,
    [SupplierTypeCode] smallint NOT NULL,
    [DeliveryAddressCode] smallint NOT NULL
);
ALTER TABLE [SupplierSet] ADD CONSTRAINT [PK_SupplierSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table TransactionAttachmentSet
CREATE TABLE [TransactionAttachmentSet] (
    [Id] uniqueidentifier NOT NULL,
    [Filename] nvarchar(4000) NOT NULL,
    [SentDate] datetime NULL,
    [SupplierId] uniqueidentifier NULL,
    [DbFile_Id] uniqueidentifier NOT NULL,
    [Transaction_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [TransactionAttachmentSet] ADD CONSTRAINT [PK_TransactionAttachmentSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table TransactionSet
CREATE TABLE [TransactionSet] (
    [Id] uniqueidentifier NOT NULL,
    [Status] int NOT NULL,
    [DateAdded] datetime NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [IsDeleted] bit NOT NULL,
    [TransactionId] uniqueidentifier NULL,
    [TransactionNumber] bigint NOT NULL,
    [OfferValidUntil] datetime NOT NULL,
    [DepositDate] datetime NOT NULL,
    [Deposit] float NOT NULL,
    [TransactionUnionId] int NOT NULL,
    [FusionId] nvarchar(100) NOT NULL,
    [Image] image NULL,
    [Comments] nvarchar(4000) NOT NULL,
    [Vat] float NOT NULL,
    [ErpState] nvarchar(40) NULL,
    [DltTypeDefaultsId] uniqueidentifier NOT NULL,
    [CachedTotal] float NULL,
    [LastOpened] datetime NULL,
    [Order] int NOT NULL,
    [DeliveryTimeDays] smallint NULL,
    [Quantity] smallint NOT NULL,
    [MainCatalogue_Id] int NOT NULL,
    [MainCatalogue_Name] nvarchar(255) NOT NULL,
    [MainCatalogue_Version] nvarchar(50) NOT NULL,
    [TransactionSettingsSnapshot_Id] uniqueidentifier NULL,
    [State_Id] uniqueidentifier NULL,
    [TransactionUnion_Id] uniqueidentifier NULL,
    [Owner_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [TransactionSet] ADD CONSTRAINT [PK_TransactionSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table TransactionSettingsSnapshotSet
CREATE TABLE [TransactionSettingsSnapshotSet] (
    [Id] uniqueidentifier NOT NULL,
    [CreatedOn] datetime NOT NULL
);
ALTER TABLE [TransactionSettingsSnapshotSet] ADD CONSTRAINT [PK_TransactionSettingsSnapshotSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table TransactionStateReportSet
CREATE TABLE [TransactionStateReportSet] (
    [Id] uniqueidentifier NOT NULL,
    [ReportGuid] uniqueidentifier NOT NULL,
    [CanExecute] bit NOT NULL,
    [TransactionState_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [TransactionStateReportSet] ADD CONSTRAINT [PK_TransactionStateReportSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table TransactionStateSet
CREATE TABLE [TransactionStateSet] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [Order] int NOT NULL,
    [CanSend] bit NOT NULL
);
ALTER TABLE [TransactionStateSet] ADD CONSTRAINT [PK_TransactionStateSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table TransactionUnionSet
CREATE TABLE [TransactionUnionSet] (
    [Id] uniqueidentifier NOT NULL,
    [DateCreated] datetime NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [CachedTotal] float NULL,
    [LastOpened] datetime NULL,
    [MainTransaction_Id] uniqueidentifier NULL
);
ALTER TABLE [TransactionUnionSet] ADD CONSTRAINT [PK_TransactionUnionSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table UnitParameterReplacementSet
CREATE TABLE [UnitParameterReplacementSet] (
    [Id] uniqueidentifier NOT NULL,
    [ParameterId] int NOT NULL,
    [Value] float NOT NULL,
    [UnitId] uniqueidentifier NOT NULL
);
ALTER TABLE [UnitParameterReplacementSet] ADD CONSTRAINT [PK_UnitParameterReplacementSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table UnitSet
CREATE TABLE [UnitSet] (
    [Id] uniqueidentifier NOT NULL,
    [OrderCode] nvarchar(255) NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [Qty] int NOT NULL,
    [Description] nvarchar(4000) NOT NULL,
    [InstallUnits] float NOT NULL,
    [ManufacturingUnits] float NOT NULL,
    [Index] nvarchar(50) NOT NULL,
    [Handedness] nvarchar(50) NOT NULL,
    [NeedsSeparatePricingRow] bit NULL,
    [Printed] bit NULL,
    [FusionId] int NOT NULL,
    [CargoUnits] float NOT NULL,
    [StructureNumber] int NOT NULL,
    [IsGraphicItem] bit NOT NULL,
    [IsRemoved] bit NOT NULL,
    [LinkType] smallint NOT NULL,
    [DeliveryTimeDays] smallint NULL,
    [AnnotationNumber] int NOT NULL,
    [Dimensions_X] float NOT NULL,
    [Dimensions_Y] float NOT NULL,
    [Dimensions_Z] float NOT NULL,
    [Dimensions_IsFixed] bit NOT NULL,
    [Price_Retail] float NOT NULL,
    [Price_Basic] float NOT NULL,
    [Price_Trade] float NOT NULL,
    [Catalogue_Id] int NOT NULL,
    [Catalogue_Name] nvarchar(255) NOT NULL,
    [Catalogue_Version] nvarchar(50) NOT NULL,
    [Coordinates_X] float NOT NULL,
    [Coordinates_Y] float NOT NULL,
    [Coordinates_Z] float NOT NULL,
    [DltTypeDefaults_Id] uniqueidentifier NULL,
    [Transaction_Id] uniqueidentifier NULL,
    [DLTType_Id] uniqueidentifier NULL,
    [PricingGroup_Id] uniqueidentifier NULL,
    [Parent_Id] uniqueidentifier NULL
);
ALTER TABLE [UnitSet] ADD CONSTRAINT [PK_UnitSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table UserGeneralTextValueSet
CREATE TABLE [UserGeneralTextValueSet] (
    [Id] uniqueidentifier NOT NULL,
    [Value] nvarchar(500) NOT NULL,
    [GeneralText_Id] uniqueidentifier NOT NULL,
    [User_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [UserGeneralTextValueSet] ADD CONSTRAINT [PK_UserGeneralTextValueSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table UserGroupGeneralTextValueSet
CREATE TABLE [UserGroupGeneralTextValueSet] (
    [Id] uniqueidentifier NOT NULL,
    [Value] nvarchar(500) NOT NULL,
    [GeneralText_Id] uniqueidentifier NOT NULL,
    [UserGroup_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [UserGroupGeneralTextValueSet] ADD CONSTRAINT [PK_UserGroupGeneralTextValueSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table UserGroupSet
CREATE TABLE [UserGroupSet] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) NOT NULL
);
ALTER TABLE [UserGroupSet] ADD CONSTRAINT [PK_UserGroupSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table UserGroupSpecificGroupSettingsSet
CREATE TABLE [UserGroupSpecificGroupSettingsSet] (
    [Id] uniqueidentifier NOT NULL,
    [PriceModifiers_FactoryDiscount1] float NULL,
    [PriceModifiers_SellerMultiplier] float NULL,
    [PriceModifiers_FactoryDiscount2] float NULL,
    [PriceModifiers_FactoryDiscount3] float NULL,
    [PriceModifiers_BuyingTerm1] float NULL,
    [PriceModifiers_BuyingTerm2] float NULL,
    [Group_Id] uniqueidentifier NOT NULL,
    [UserGroup_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [UserGroupSpecificGroupSettingsSet] ADD CONSTRAINT [PK_UserGroupSpecificGroupSettingsSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table UserPrivilegeSet
CREATE TABLE [UserPrivilegeSet] (
    [Name] nvarchar(255) NOT NULL,
    [Key] nvarchar(100) NOT NULL
);
ALTER TABLE [UserPrivilegeSet] ADD CONSTRAINT [PK_UserPrivilegeSet] PRIMARY KEY NONCLUSTERED ([Key]);
GO

-- Creating table UserPrivilege_UserGroup
CREATE TABLE [UserPrivilege_UserGroup] (
    [Privileges_Key] nvarchar(100) NOT NULL,
    [UserGroups_Id] uniqueidentifier NOT NULL
);
ALTER TABLE [UserPrivilege_UserGroup] ADD CONSTRAINT [PK_UserPrivilege_UserGroup] PRIMARY KEY NONCLUSTERED ([Privileges_Key], [UserGroups_Id]);
GO

-- Creating table UserSet
CREATE TABLE [UserSet] (
    [Id] uniqueidentifier NOT NULL,
    [Username] nvarchar(255) NOT NULL,
    [PasswordHash] nvarchar(100) NOT NULL,
    [Culture] nvarchar(20) NOT NULL,
    [NumberRangeStart] bigint NOT NULL,
    [NumberRangeEnd] bigint NOT NULL,
    [NextTransactionNumber] bigint NOT NULL,
    [ValvaRoUsername] nvarchar(255) NOT NULL,
    [ValvaRoPassword] nvarchar(4000) NOT NULL,
    [SalespersonName] nvarchar(255) NOT NULL,
    [SalespersonPhone] nvarchar(255) NOT NULL,
    [SalespersonFax] nvarchar(255) NOT NULL,
    [SalespersonEmail] nvarchar(255) NOT NULL,
    [ResellerName] nvarchar(255) NOT NULL,
    [Logo] image NULL,
    [FusionExportPath] nvarchar(4000) NOT NULL,
    [UnitDisplayFormat] nvarchar(255) NOT NULL,
    [ReportFooterText] nvarchar(4000) NOT NULL,
    [ReportGeneralText] nvarchar(4000) NOT NULL,
    [ReportSubtitleFormat] nvarchar(255) NOT NULL,
    [LastActivity] datetime NOT NULL,
    [ReportsStraightToPdf] bit NOT NULL,
    [ResellerNumber] nvarchar(30) NOT NULL,
    [IsDeactivated] bit NOT NULL,
    [ReactivationCount] int NOT NULL,
    [FilterTransactionLastOpenedStart] datetime NULL,
    [FilterTransactionLastOpenedEnd] datetime NULL,
    [FilterTransactionAddedStart] datetime NULL,
    [FilterTransactionAddedEnd] datetime NULL,
    [PricingColumnVisibility_FusionTotalVisible] bit NOT NULL,
    [PricingColumnVisibility_FactoryDiscountVisible] bit NOT NULL,
    [PricingColumnVisibility_FactoryTotalVisible] bit NOT NULL,
    [PricingColumnVisibility_SellerMultiplierVisible] bit NOT NULL,
    [PricingColumnVisibility_SellerTotalVisible] bit NOT NULL,
    [PricingColumnVisibility_CustomerDiscountVisible] bit NOT NULL,
    [PricingColumnVisibility_VatVisible] bit NOT NULL,
    [PricingColumnVisibility_ProfitPercentVisible] bit NOT NULL,
    [PricingColumnVisibility_ProfitMoneyVisible] bit NOT NULL,
    [PricingColumnVisibility_CargoUnitsVisible] bit NOT NULL,
    [PricingColumnVisibility_CargoPriceVisible] bit NOT NULL,
    [PricingColumnVisibility_InstallUnitsVisible] bit NOT NULL,
    [PricingColumnVisibility_InstallPriceVisible] bit NOT NULL,
    [PricingColumnVisibility_ManufacturingUnitsVisible] bit NOT NULL,
    [PricingColumnVisibility_ManufacturingPriceVisible] bit NOT NULL,
    [ResellerAddress_Id] uniqueidentifier NULL,
    [UserGroup_Id] uniqueidentifier NULL
);
ALTER TABLE [UserSet] ADD CONSTRAINT [PK_UserSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Creating table UserSettingSet
CREATE TABLE [UserSettingSet] (
    [Id] uniqueidentifier NOT NULL,
    [Key] nvarchar(100) NOT NULL,
    [Value] nvarchar(4000) NOT NULL,
    [IsSingle] bit NOT NULL,
    [User_Id] uniqueidentifier NULL
);
ALTER TABLE [UserSettingSet] ADD CONSTRAINT [PK_UserSettingSet] PRIMARY KEY NONCLUSTERED ([Id]);
GO

-- Foreign keys and their indexes
ALTER TABLE [CustomerSet] ADD CONSTRAINT [FK_Customer_Address] FOREIGN KEY ([Address_Id]) REFERENCES [AddressSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Customer_Address] ON [CustomerSet] ([Address_Id]);
ALTER TABLE [CustomerSet] ADD CONSTRAINT [FK_Customer_DeliveryAddress] FOREIGN KEY ([DeliveryAddress_Id]) REFERENCES [AddressSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Customer_DeliveryAddress] ON [CustomerSet] ([DeliveryAddress_Id]);
ALTER TABLE [ColorSet] ADD CONSTRAINT [FK_DLTTypeColor] FOREIGN KEY ([DLTType_Id]) REFERENCES [DLTTypeSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_DLTTypeColor] ON [ColorSet] ([DLTType_Id]);
ALTER TABLE [TransactionAttachmentSet] ADD CONSTRAINT [FK_DbFileTransactionAttachment] FOREIGN KEY ([DbFile_Id]) REFERENCES [DbFileSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_DbFileTransactionAttachment] ON [TransactionAttachmentSet] ([DbFile_Id]);
ALTER TABLE [DealerSet] ADD CONSTRAINT [FK_Dealer_Address] FOREIGN KEY ([Address_Id]) REFERENCES [AddressSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Dealer_Address] ON [DealerSet] ([Address_Id]);
ALTER TABLE [DLTTypeSet] ADD CONSTRAINT [FK_DltTypeDefaultsDLTType] FOREIGN KEY ([DltTypeDefaults_Id]) REFERENCES [DltTypeDefaultsSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_DltTypeDefaultsDLTType] ON [DLTTypeSet] ([DltTypeDefaults_Id]);
ALTER TABLE [TransactionSet] ADD CONSTRAINT [FK_DltTypeDefaultsTransaction] FOREIGN KEY ([DltTypeDefaultsId]) REFERENCES [DltTypeDefaultsSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_DltTypeDefaultsTransaction] ON [TransactionSet] ([DltTypeDefaultsId]);
ALTER TABLE [UnitSet] ADD CONSTRAINT [FK_DltTypeDefaultsUnit] FOREIGN KEY ([DltTypeDefaults_Id]) REFERENCES [DltTypeDefaultsSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_DltTypeDefaultsUnit] ON [UnitSet] ([DltTypeDefaults_Id]);
ALTER TABLE [ExtraToolbarButtonVariableSet] ADD CONSTRAINT [FK_ExtraToolbarButton_ExtraToolbarButtonVariable] FOREIGN KEY ([ExtraToolbarButtonId]) REFERENCES [ExtraToolbarButtonSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_ExtraToolbarButton_ExtraToolbarButtonVariable] ON [ExtraToolbarButtonVariableSet] ([ExtraToolbarButtonId]);
ALTER TABLE [GeneralTextPossibleValueSet] ADD CONSTRAINT [FK_GeneralTextGeneralTextPossibleValue] FOREIGN KEY ([GeneralText_Id]) REFERENCES [GeneralTextSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_GeneralTextGeneralTextPossibleValue] ON [GeneralTextPossibleValueSet] ([GeneralText_Id]);
ALTER TABLE [GeneralTextValueSet] ADD CONSTRAINT [FK_GeneralTextGeneralTextValue] FOREIGN KEY ([GeneralText_Id]) REFERENCES [GeneralTextSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_GeneralTextGeneralTextValue] ON [GeneralTextValueSet] ([GeneralText_Id]);
ALTER TABLE [UserGeneralTextValueSet] ADD CONSTRAINT [FK_GeneralTextUserGeneralTextValue] FOREIGN KEY ([GeneralText_Id]) REFERENCES [GeneralTextSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_GeneralTextUserGeneralTextValue] ON [UserGeneralTextValueSet] ([GeneralText_Id]);
ALTER TABLE [UserGroupGeneralTextValueSet] ADD CONSTRAINT [FK_GeneralTextUserGroupGeneralTextValue] FOREIGN KEY ([GeneralText_Id]) REFERENCES [GeneralTextSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_GeneralTextUserGroupGeneralTextValue] ON [UserGroupGeneralTextValueSet] ([GeneralText_Id]);
ALTER TABLE [GeneralTextPossibleValueSet] ADD CONSTRAINT [FK_GeneralText_GeneralTextDefaultPossibleValue] FOREIGN KEY ([GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id]) REFERENCES [GeneralTextSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_GeneralText_GeneralTextDefaultPossibleValue] ON [GeneralTextPossibleValueSet] ([GeneralText_GTDefaultPossibleValue_GTPossibleValue_Id]);
ALTER TABLE [GroupSet] ADD CONSTRAINT [FK_GroupGroup] FOREIGN KEY ([Parent_Id]) REFERENCES [GroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_GroupGroup] ON [GroupSet] ([Parent_Id]);
ALTER TABLE [UserGroupSpecificGroupSettingsSet] ADD CONSTRAINT [FK_GroupUserGroupSpecificGroupSettings] FOREIGN KEY ([Group_Id]) REFERENCES [GroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_GroupUserGroupSpecificGroupSettings] ON [UserGroupSpecificGroupSettingsSet] ([Group_Id]);
ALTER TABLE [LogMessageSet] ADD CONSTRAINT [FK_LogMessage_Transaction] FOREIGN KEY ([Transaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_LogMessage_Transaction] ON [LogMessageSet] ([Transaction_Id]);
ALTER TABLE [LogMessageSet] ADD CONSTRAINT [FK_LogMessage_TransactionUnion] FOREIGN KEY ([TransactionUnion_Id]) REFERENCES [TransactionUnionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_LogMessage_TransactionUnion] ON [LogMessageSet] ([TransactionUnion_Id]);
ALTER TABLE [PriceList_FusionCatalogue] ADD CONSTRAINT [FK_PriceList_FusionCatalogue_PriceList] FOREIGN KEY ([PriceLists_Id]) REFERENCES [PriceListSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceList_FusionCatalogue_PriceList] ON [PriceList_FusionCatalogue] ([PriceLists_Id]);
ALTER TABLE [PriceList_FusionCatalogue] ADD CONSTRAINT [FK_PriceList_FusionCatalogue_FusionCatalogue] FOREIGN KEY ([FusionCatalogues_Id]) REFERENCES [FusionCatalogueSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceList_FusionCatalogue_FusionCatalogue] ON [PriceList_FusionCatalogue] ([FusionCatalogues_Id]);
ALTER TABLE [PriceSet] ADD CONSTRAINT [FK_PriceList_Price] FOREIGN KEY ([PriceListId]) REFERENCES [PriceListSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceList_Price] ON [PriceSet] ([PriceListId]);
ALTER TABLE [PriceRowBasicSet] ADD CONSTRAINT [FK_PriceRowAdditional_AdditionalPricingRow] FOREIGN KEY ([AdditionalPricingRow_Id]) REFERENCES [AdditionalPricingRowSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceRowAdditional_AdditionalPricingRow] ON [PriceRowBasicSet] ([AdditionalPricingRow_Id]);
ALTER TABLE [PriceRowBasicSet] ADD CONSTRAINT [FK_PriceRowBasic_TransactionUnion] FOREIGN KEY ([TransactionUnion_Id]) REFERENCES [TransactionUnionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceRowBasic_TransactionUnion] ON [PriceRowBasicSet] ([TransactionUnion_Id]);
ALTER TABLE [PriceRowBasicSet] ADD CONSTRAINT [FK_PriceRowPriceRow] FOREIGN KEY ([Parent_Id]) REFERENCES [PriceRowBasicSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceRowPriceRow] ON [PriceRowBasicSet] ([Parent_Id]);
ALTER TABLE [PriceRowBasicSet] ADD CONSTRAINT [FK_PriceRowStandardUnit] FOREIGN KEY ([Unit_Id]) REFERENCES [UnitSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceRowStandardUnit] ON [PriceRowBasicSet] ([Unit_Id]);
ALTER TABLE [PriceRowBasicSet] ADD CONSTRAINT [FK_PriceRowUnit] FOREIGN KEY ([PriceRowUnit_PriceRow_Id]) REFERENCES [UnitSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceRowUnit] ON [PriceRowBasicSet] ([PriceRowUnit_PriceRow_Id]);
ALTER TABLE [PriceRowBasicSet] ADD CONSTRAINT [FK_PriceRowWithGroup_Group] FOREIGN KEY ([Group_Id]) REFERENCES [GroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_PriceRowWithGroup_Group] ON [PriceRowBasicSet] ([Group_Id]);
ALTER TABLE [ReportSpecificValueSet] ADD CONSTRAINT [FK_ReportSpecificValue_User] FOREIGN KEY ([User_Id]) REFERENCES [UserSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_ReportSpecificValue_User] ON [ReportSpecificValueSet] ([User_Id]);
ALTER TABLE [StructureNumberSettingsSet] ADD CONSTRAINT [FK_StructureNumberSettingsStructureNumber] FOREIGN KEY ([StructureNumber_Id]) REFERENCES [StructureNumberSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_StructureNumberSettingsStructureNumber] ON [StructureNumberSettingsSet] ([StructureNumber_Id]);
ALTER TABLE [StructureNumberSettingsSet] ADD CONSTRAINT [FK_StructureNumberSettings_FusionCatalogue] FOREIGN KEY ([FusionCatalogue_Id]) REFERENCES [FusionCatalogueSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_StructureNumberSettings_FusionCatalogue] ON [StructureNumberSettingsSet] ([FusionCatalogue_Id]);
ALTER TABLE [StructureNumberSettingsSet] ADD CONSTRAINT [FK_StructureNumberSettings_Group] FOREIGN KEY ([Group_Id]) REFERENCES [GroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_StructureNumberSettings_Group] ON [StructureNumberSettingsSet] ([Group_Id]);
ALTER TABLE [StructureNumberSettingsSet] ADD CONSTRAINT [FK_SupplierStructureNumberSettings] FOREIGN KEY ([SupplierId]) REFERENCES [SupplierSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_SupplierStructureNumberSettings] ON [StructureNumberSettingsSet] ([SupplierId]);
ALTER TABLE [TransactionAttachmentSet] ADD CONSTRAINT [FK_SupplierTransactionAttachment] FOREIGN KEY ([SupplierId]) REFERENCES [SupplierSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_SupplierTransactionAttachment] ON [TransactionAttachmentSet] ([SupplierId]);
ALTER TABLE [FusionCatalogueSet] ADD CONSTRAINT [FK_Supplier_FusionCatalogue] FOREIGN KEY ([SupplierId]) REFERENCES [SupplierSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Supplier_FusionCatalogue] ON [FusionCatalogueSet] ([SupplierId]);
ALTER TABLE [SupplierMetadataSet] ADD CONSTRAINT [FK_Supplier_SupplierMetadata] FOREIGN KEY ([SupplierId]) REFERENCES [SupplierSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Supplier_SupplierMetadata] ON [SupplierMetadataSet] ([SupplierId]);
ALTER TABLE [GeneralTextValueSet] ADD CONSTRAINT [FK_TransactionGeneralText] FOREIGN KEY ([Transaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionGeneralText] ON [GeneralTextValueSet] ([Transaction_Id]);
ALTER TABLE [PriceRowBasicSet] ADD CONSTRAINT [FK_TransactionPriceRow] FOREIGN KEY ([Transaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionPriceRow] ON [PriceRowBasicSet] ([Transaction_Id]);
ALTER TABLE [AdditionalPricingRowSet] ADD CONSTRAINT [FK_TransactionSettingsSnapshotAdditionalPricingRow] FOREIGN KEY ([TransactionSettingsSnapshotId]) REFERENCES [TransactionSettingsSnapshotSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionSettingsSnapshotAdditionalPricingRow] ON [AdditionalPricingRowSet] ([TransactionSettingsSnapshotId]);
ALTER TABLE [TransactionSet] ADD CONSTRAINT [FK_TransactionSettingsSnapshotTransaction] FOREIGN KEY ([TransactionSettingsSnapshot_Id]) REFERENCES [TransactionSettingsSnapshotSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionSettingsSnapshotTransaction] ON [TransactionSet] ([TransactionSettingsSnapshot_Id]);
ALTER TABLE [GroupSet] ADD CONSTRAINT [FK_TransactionSettingsSnapshot_Group] FOREIGN KEY ([TransactionSettingsSnapshotId]) REFERENCES [TransactionSettingsSnapshotSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionSettingsSnapshot_Group] ON [GroupSet] ([TransactionSettingsSnapshotId]);
ALTER TABLE [StructureNumberSet] ADD CONSTRAINT [FK_TransactionSettingsSnapshot_StructureNumber] FOREIGN KEY ([TransactionSettingsSnapshotId]) REFERENCES [TransactionSettingsSnapshotSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionSettingsSnapshot_StructureNumber] ON [StructureNumberSet] ([TransactionSettingsSnapshotId]);
ALTER TABLE [TransactionSet] ADD CONSTRAINT [FK_TransactionState_Transaction] FOREIGN KEY ([State_Id]) REFERENCES [TransactionStateSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionState_Transaction] ON [TransactionSet] ([State_Id]);
ALTER TABLE [LogMessageSet] ADD CONSTRAINT [FK_TransactionState_TransactionStateChangeLogMessage] FOREIGN KEY ([NewState_Id]) REFERENCES [TransactionStateSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionState_TransactionStateChangeLogMessage] ON [LogMessageSet] ([NewState_Id]);
ALTER TABLE [TransactionStateReportSet] ADD CONSTRAINT [FK_TransactionState_TransactionStateReport] FOREIGN KEY ([TransactionState_Id]) REFERENCES [TransactionStateSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionState_TransactionStateReport] ON [TransactionStateReportSet] ([TransactionState_Id]);
ALTER TABLE [SupplierMetadataSet] ADD CONSTRAINT [FK_TransactionSupplierMetadata] FOREIGN KEY ([TransactionId]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionSupplierMetadata] ON [SupplierMetadataSet] ([TransactionId]);
ALTER TABLE [SupplierMetadataSet] ADD CONSTRAINT [FK_TransactionUnionSupplierMetadata] FOREIGN KEY ([TransactionUnionId]) REFERENCES [TransactionUnionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionUnionSupplierMetadata] ON [SupplierMetadataSet] ([TransactionUnionId]);
ALTER TABLE [TransactionSet] ADD CONSTRAINT [FK_TransactionUnionTransaction] FOREIGN KEY ([TransactionUnion_Id]) REFERENCES [TransactionUnionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionUnionTransaction] ON [TransactionSet] ([TransactionUnion_Id]);
ALTER TABLE [TransactionUnionSet] ADD CONSTRAINT [FK_TransactionUnion_MainTransaction] FOREIGN KEY ([MainTransaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionUnion_MainTransaction] ON [TransactionUnionSet] ([MainTransaction_Id]);
ALTER TABLE [UnitSet] ADD CONSTRAINT [FK_TransactionUnit] FOREIGN KEY ([Transaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_TransactionUnit] ON [UnitSet] ([Transaction_Id]);
ALTER TABLE [CustomerSet] ADD CONSTRAINT [FK_Transaction_Customer] FOREIGN KEY ([Transaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Transaction_Customer] ON [CustomerSet] ([Transaction_Id]);
ALTER TABLE [DealerSet] ADD CONSTRAINT [FK_Transaction_Dealer] FOREIGN KEY ([Transaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Transaction_Dealer] ON [DealerSet] ([Transaction_Id]);
ALTER TABLE [TransactionSet] ADD CONSTRAINT [FK_Transaction_Owner] FOREIGN KEY ([Owner_Id]) REFERENCES [UserSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Transaction_Owner] ON [TransactionSet] ([Owner_Id]);
ALTER TABLE [ReportSpecificValueSet] ADD CONSTRAINT [FK_Transaction_ReportSpecificValue] FOREIGN KEY ([Transaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Transaction_ReportSpecificValue] ON [ReportSpecificValueSet] ([Transaction_Id]);
ALTER TABLE [TransactionAttachmentSet] ADD CONSTRAINT [FK_Transaction_TransactionAttachment] FOREIGN KEY ([Transaction_Id]) REFERENCES [TransactionSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Transaction_TransactionAttachment] ON [TransactionAttachmentSet] ([Transaction_Id]);
ALTER TABLE [UnitSet] ADD CONSTRAINT [FK_UnitDLTType] FOREIGN KEY ([DLTType_Id]) REFERENCES [DLTTypeSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UnitDLTType] ON [UnitSet] ([DLTType_Id]);
ALTER TABLE [UnitSet] ADD CONSTRAINT [FK_UnitGroup] FOREIGN KEY ([PricingGroup_Id]) REFERENCES [GroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UnitGroup] ON [UnitSet] ([PricingGroup_Id]);
ALTER TABLE [UnitSet] ADD CONSTRAINT [FK_UnitUnit] FOREIGN KEY ([Parent_Id]) REFERENCES [UnitSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UnitUnit] ON [UnitSet] ([Parent_Id]);
ALTER TABLE [UnitParameterReplacementSet] ADD CONSTRAINT [FK_Unit_UnitParameterReplacement] FOREIGN KEY ([UnitId]) REFERENCES [UnitSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_Unit_UnitParameterReplacement] ON [UnitParameterReplacementSet] ([UnitId]);
ALTER TABLE [UserGroupGeneralTextValueSet] ADD CONSTRAINT [FK_UserGroupUserGroupGeneralTextValue] FOREIGN KEY ([UserGroup_Id]) REFERENCES [UserGroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UserGroupUserGroupGeneralTextValue] ON [UserGroupGeneralTextValueSet] ([UserGroup_Id]);
ALTER TABLE [UserGroupSpecificGroupSettingsSet] ADD CONSTRAINT [FK_UserGroup_UserGroupSpecificGroupSettings] FOREIGN KEY ([UserGroup_Id]) REFERENCES [UserGroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UserGroup_UserGroupSpecificGroupSettings] ON [UserGroupSpecificGroupSettingsSet] ([UserGroup_Id]);
ALTER TABLE [UserPrivilege_UserGroup] ADD CONSTRAINT [FK_UserPrivilege_UserGroup_UserPrivilege] FOREIGN KEY ([Privileges_Key]) REFERENCES [UserPrivilegeSet] ([Key]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UserPrivilege_UserGroup_UserPrivilege] ON [UserPrivilege_UserGroup] ([Privileges_Key]);
ALTER TABLE [UserPrivilege_UserGroup] ADD CONSTRAINT [FK_UserPrivilege_UserGroup_UserGroup] FOREIGN KEY ([UserGroups_Id]) REFERENCES [UserGroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UserPrivilege_UserGroup_UserGroup] ON [UserPrivilege_UserGroup] ([UserGroups_Id]);
ALTER TABLE [UserGeneralTextValueSet] ADD CONSTRAINT [FK_UserUserGeneralTextValue] FOREIGN KEY ([User_Id]) REFERENCES [UserSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UserUserGeneralTextValue] ON [UserGeneralTextValueSet] ([User_Id]);
ALTER TABLE [UserSettingSet] ADD CONSTRAINT [FK_UserUserSetting] FOREIGN KEY ([User_Id]) REFERENCES [UserSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_UserUserSetting] ON [UserSettingSet] ([User_Id]);
ALTER TABLE [UserSet] ADD CONSTRAINT [FK_User_ResellerAddress] FOREIGN KEY ([ResellerAddress_Id]) REFERENCES [AddressSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_User_ResellerAddress] ON [UserSet] ([ResellerAddress_Id]);
ALTER TABLE [UserSet] ADD CONSTRAINT [FK_User_UserGroup] FOREIGN KEY ([UserGroup_Id]) REFERENCES [UserGroupSet] ([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
CREATE INDEX [IX_FK_User_UserGroup] ON [UserSet] ([UserGroup_Id]);
GO

-- Global settings
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'db_version', N'4.9.2');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'currency', N'€');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'vat', N'24');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'profit_calculation_base', N'FactoryPrice');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'zero_price_units_action', N'0');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'graphical_units_action', N'0');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'send_attachments_with_transactions', N'0');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'offer_valid_until_days', N'14');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'send_button_text', N'Lähetä');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'own_delivery_time_days', N'0');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'adjust_seller_price_to_match_fusion_price', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'hide_delivery_time_days_in_reports', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'overwrite_fusion_general_text_values', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'reset_pricing_columns', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'sending_does_not_lock_transactions', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'show_delivery_time_days_as_weeks_in_reports', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'show_transaction_erp_status', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'import_ignore_units_by_description_regex', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'import_ignore_units_by_dlt_entry_regex', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'import_ignore_units_by_name_regex', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'import_ignore_units_by_order_code_regex', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_cargo_units_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_comment_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_customer_discount_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_factory_discount_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_factory_discount_2_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_factory_discount_3_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_factory_total_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_fusion_price_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_install_units_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_manufacturing_units_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_profit_euro_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_profit_percent_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_seller_multiplier_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_seller_total_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_vat_header', N'');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_comment_enabled', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_comment_visible', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_factory_discount_2_enabled', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_factory_discount_2_visible', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_factory_discount_3_enabled', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_factory_discount_3_visible', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_install_units_enabled', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_install_units_visible', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_manufacturing_units_enabled', N'False');
INSERT INTO [GlobalSettingSet] ([Key], [Value]) VALUES (N'pricing_columns_manufacturing_units_visible', N'False');

-- Transaction states: the default state of new transactions and the state the report rows name
INSERT INTO [TransactionStateSet] ([Id], [Name], [Order], [CanSend]) VALUES ('F2B89856-2B52-48A8-8407-2EA88AB4C74D', N'Open', 0, 1);
INSERT INTO [TransactionStateSet] ([Id], [Name], [Order], [CanSend]) VALUES ('B9966E33-A11A-474C-BAC4-7A72600405BB', N'Sent', 1, 0);
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('FF88AD9F-26FB-460D-95E8-588FF5BF6100', '14C1524F-A249-4639-9689-F301F4D22513', 1, 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('2F607A77-E465-46E2-B765-783CCB046C36', '14C1524F-A249-4639-9689-F301F4D22513', 1, 'B9966E33-A11A-474C-BAC4-7A72600405BB');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('209D5753-4730-406A-85A3-1D9A1C358798', '2E3550E4-743B-479E-A1DF-42806D9FA77F', 1, 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('6962DCBA-7E41-493C-9C3D-55D775FFA265', '2E3550E4-743B-479E-A1DF-42806D9FA77F', 1, 'B9966E33-A11A-474C-BAC4-7A72600405BB');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('1F232B6F-C583-47AC-8FE9-C4CB7D2B0CCE', '23BA5394-6B33-4DDC-A7CD-45959BEDA728', 1, 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('D6458503-2C0A-44DC-8CB2-6AB6F5ACB0D1', '23BA5394-6B33-4DDC-A7CD-45959BEDA728', 1, 'B9966E33-A11A-474C-BAC4-7A72600405BB');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('CD6A1A3D-B549-419E-A5CA-D82E48B36C49', 'B5F06AD2-74E9-4DA4-A2B1-85E4C70DDC0D', 1, 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('5D37CB1D-0E9B-476D-A3A2-A235099C6ECE', 'B5F06AD2-74E9-4DA4-A2B1-85E4C70DDC0D', 1, 'B9966E33-A11A-474C-BAC4-7A72600405BB');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('87FDFFE0-B920-4DE1-86D6-1566BFD1A0B5', '0F3A606B-256A-465A-83BC-600DD3287837', 1, 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('936E9BDB-1B9F-46A3-BCCC-4BE502989F8C', '0F3A606B-256A-465A-83BC-600DD3287837', 1, 'B9966E33-A11A-474C-BAC4-7A72600405BB');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('F29683F4-7EAF-4A19-A384-FFC624FF080F', '715FB80D-A07A-4417-A406-7117CF5789E7', 1, 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('4CC55E3C-3697-4E66-BEF0-DFF8D75ADAF8', '715FB80D-A07A-4417-A406-7117CF5789E7', 1, 'B9966E33-A11A-474C-BAC4-7A72600405BB');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('F41F39E7-49D9-4A77-B961-C19A0A616162', 'E3CDD07B-6254-4424-9C94-EC017AD5DD6D', 1, 'F2B89856-2B52-48A8-8407-2EA88AB4C74D');
INSERT INTO [TransactionStateReportSet] ([Id], [ReportGuid], [CanExecute], [TransactionState_Id]) VALUES ('3E9BBC19-614E-410A-8130-74E85F1D282B', 'E3CDD07B-6254-4424-9C94-EC017AD5DD6D', 1, 'B9966E33-A11A-474C-BAC4-7A72600405BB');

-- Default settings snapshot with the default structure number (-100) and its default settings
INSERT INTO [TransactionSettingsSnapshotSet] ([Id], [CreatedOn]) VALUES ('A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1001', GETDATE());
INSERT INTO [StructureNumberSet] ([Id], [Number], [Name], [TransactionSettingsSnapshotId]) VALUES ('A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1002', -100, N'Default', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1001');
INSERT INTO [StructureNumberSettingsSet] ([Id], [DefaultShowCode], [DefaultPrinted], [DefaultRemoved], [IgnoreOnImport], [Order], [PricingTypeCode], [StructureNumber_Id]) VALUES ('A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1003', 0, 1, 0, 0, 0, 1, 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1002');

-- User privileges, an administrator group holding all of them and its user admin (password "admin") with an empty reseller address, as the user manager gives each new user
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'User management', N'Settings_UserManagement');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Group editing', N'Settings_GroupEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Structure number editing', N'Settings_StructureNumberEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'General text editing', N'Settings_GeneralTextEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Additional row editing', N'Settings_AdditionalRowEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Transaction numbers editing', N'Settings_TransactionNumbersEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Basic user information editing', N'Settings_BasicUserInformation');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Futura Plan user editing', N'Settings_FuturaPlanUserEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Order factory discount editing', N'Settings_OrderFactoryDiscountEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Reset pricing columns editing', N'Settings_ResetPricingColumnsEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Override transaction owner on import', N'General_OverrideTransactionOwnerOnImport');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Edit transaction owner', N'General_EditTransactionOwner');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Fusion catalogue editing', N'Settings_FusionCatalogueEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Edit unit amounts', N'General_EditUnitAmounts');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Global settings editing', N'Settings_GlobalSettingsEditing');
INSERT INTO [UserPrivilegeSet] ([Name], [Key]) VALUES (N'Settings export and import', N'Settings_SettingsExportImport');
INSERT INTO [UserGroupSet] ([Id], [Name]) VALUES ('A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004', N'Administrators');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_UserManagement', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_GroupEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_StructureNumberEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_GeneralTextEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_AdditionalRowEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_TransactionNumbersEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_BasicUserInformation', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_FuturaPlanUserEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_OrderFactoryDiscountEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_ResetPricingColumnsEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'General_OverrideTransactionOwnerOnImport', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'General_EditTransactionOwner', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_FusionCatalogueEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'General_EditUnitAmounts', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_GlobalSettingsEditing', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [UserPrivilege_UserGroup] ([Privileges_Key], [UserGroups_Id]) VALUES (N'Settings_SettingsExportImport', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004');
INSERT INTO [AddressSet] ([Id], [City], [Country], [Index], [Name], [Street]) VALUES ('A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1007', N'', N'', N'', N'', N'');
INSERT INTO [UserSet] ([Id], [Username], [PasswordHash], [Culture], [NumberRangeStart], [NumberRangeEnd], [NextTransactionNumber], [ValvaRoUsername], [ValvaRoPassword], [SalespersonName], [SalespersonPhone], [SalespersonFax], [SalespersonEmail], [ResellerName], [FusionExportPath], [UnitDisplayFormat], [ReportFooterText], [ReportGeneralText], [ReportSubtitleFormat], [LastActivity], [ReportsStraightToPdf], [ResellerNumber], [IsDeactivated], [ReactivationCount], [PricingColumnVisibility_FusionTotalVisible], [PricingColumnVisibility_FactoryDiscountVisible], [PricingColumnVisibility_FactoryTotalVisible], [PricingColumnVisibility_SellerMultiplierVisible], [PricingColumnVisibility_SellerTotalVisible], [PricingColumnVisibility_CustomerDiscountVisible], [PricingColumnVisibility_VatVisible], [PricingColumnVisibility_ProfitPercentVisible], [PricingColumnVisibility_ProfitMoneyVisible], [PricingColumnVisibility_CargoUnitsVisible], [PricingColumnVisibility_CargoPriceVisible], [PricingColumnVisibility_InstallUnitsVisible], [PricingColumnVisibility_InstallPriceVisible], [PricingColumnVisibility_ManufacturingUnitsVisible], [PricingColumnVisibility_ManufacturingPriceVisible], [UserGroup_Id], [ResellerAddress_Id]) VALUES ('A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1005', N'admin', N'D033E22AE348AEB5660FC2140AEC35850C4DA997', N'en-US', 1, 999999, 1, N'', N'', N'', N'', N'', N'', N'', N'', N'', N'', N'', N'', GETDATE(), 0, N'', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1004', 'A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1007');

-- DLT type defaults without DLT types (hash of the empty list)
INSERT INTO [DltTypeDefaultsSet] ([Id], [Hash]) VALUES ('A4F1C2D0-6E1B-4F0A-9C57-3B8D2E7F1006', N'E3B0C44298FC1C149AFBF4C8996FB92427AE41E4649B934CA495991B7852B855');
GO
