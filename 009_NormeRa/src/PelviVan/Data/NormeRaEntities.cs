/*
 * Exposes every entity set of the model and a set of repositories on this ObjectContext. Each
 * ObjectSet property creates its set on first read with CreateObjectSet and the entity set name,
 * then returns the cached set for the rest of this context's life. Each repository property
 * follows the same pattern: it builds the repository once from GetObjectSet<T>() and this context.
 * GetObjectSet locates a set by reflection, using the entity type name plus "Set", so any entity
 * reached through a repository or an ISalesDataContext member must have a property that follows
 * that naming. The AddTo methods add entities by entity set name string instead, and
 * DetachAllEntities clears the change tracker of every entity.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Data.Entity.Core.Objects;

namespace NormeRa.PelviVan.Data
{

    #region Contexts
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public partial class NormeRaEntities : System.Data.Entity.Core.Objects.ObjectContext, ISalesDataContext
    {
		/// <summary>
		/// Key that GetDefaultStructureNumber searches for in a snapshot's StructureNumbers. A
		/// snapshot must contain exactly one entry with this Number for that lookup to succeed.
		/// </summary>
		public const int DefaultStructureNumber = -100;
		/// <summary>
		/// Repository caches stay null until the matching property is first read. After that, the
		/// same instance is returned for as long as this context lives, so the repositories share
		/// this context's change tracker. These three fields use the concrete classes, while the
		/// properties expose them as interfaces.
		/// </summary>
		private Repositories.TransactionStateRepository _transactionStateRepository;
		private Repositories.TransactionSettingsSnapshotRepository _transactionSettingsSnapshotRepository;
		private Repositories.FusionCatalogueRepository _fusionCatalogueRepository;

		/// <summary>
		/// Interface-typed caches that follow the same build-once rule as the fields above. Each
		/// one is filled by its property getter and is never reset, so a repository must not
		/// outlive the context that created it.
		/// </summary>
		private Repositories.ITransactionRepository _transactionRepository;
		private Repositories.ITransactionUnionRepository _transactionUnionRepository;
		private Repositories.IGlobalSettingRepository _globalSettingRepository;
		private Repositories.IDbFileRepository _dbFileRepository;
		private Repositories.ISupplierRepository _supplierRepository;
		private Repositories.IGeneralTextRepository _generalTextRepository;
		private Repositories.IGroupRepository _groupRepository;
		private Repositories.IArchiveDatabaseRepository _archiveDatabaseRepository;
		private Repositories.IPriceListRepository _priceListRepository;
		private Repositories.IUserGroupRepository _userGroupRepository;

		/// <summary>
		/// Looks the default entry up in the snapshot's own StructureNumbers collection, not in
		/// StructureNumberSet. The result therefore depends on what that collection holds when this
		/// is called.
		/// </summary>
		public StructureNumber GetDefaultStructureNumber(TransactionSettingsSnapshot snapshot)
		{
			// Single throws InvalidOperationException when no entry or more than one entry has
			// Number -100. For example, numbers {-100, 1, 2} return the -100 entry, while {1, 2}
			// throws. A null snapshot fails before the query runs.
			return snapshot.StructureNumbers.Single(o => o.Number == DefaultStructureNumber);
		}

	    /// <summary>
	    /// Sends raw store SQL through ObjectContext.ExecuteStoreCommand with no parameters and
	    /// drops the affected-row count that it returns.
	    /// </summary>
	    void ISalesDataContext.ExecuteStoreCommand(string commandText)
	    {
		    ExecuteStoreCommand(commandText);
	    }

	    /// <summary>
	    /// On first read, the repository is built over ArchiveDatabaseSet, resolved by name through
	    /// GetObjectSet. Every later read returns that same instance.
	    /// </summary>
	    public Repositories.IArchiveDatabaseRepository ArchiveDatabaseRepository
	    {
		    get
		    {
			    if (_archiveDatabaseRepository == null)
			    {
				    _archiveDatabaseRepository = new Repositories.ArchiveDatabaseRepository(GetObjectSet<ArchiveDatabase>(), this);
			    }
			    return _archiveDatabaseRepository;
		    }
	    }

	    public Repositories.IDbFileRepository DbFileRepository
	    {
		    get
		    {
			    if (_dbFileRepository == null)
			    {
				    _dbFileRepository = new Repositories.DbFileRepository(GetObjectSet<DbFile>(), this);
			    }
			    return _dbFileRepository;
		    }
	    }

	    /// <summary>
	    /// Wraps GlobalSettingSet, the same set that the Version property reads when it looks up
	    /// the "db_version" key.
	    /// </summary>
	    public Repositories.IGlobalSettingRepository GlobalSettingRepository
        {
            get
            {
                if (_globalSettingRepository == null)
                {
                    _globalSettingRepository = new Repositories.GlobalSettingRepository(GetObjectSet<GlobalSetting>(), this);
                }
                return _globalSettingRepository;
            }
        }

        /// <summary>
        /// Repository over TransactionSet. Like the others, it receives this context so that its
        /// changes are saved by this context's SaveChanges.
        /// </summary>
        public Repositories.ITransactionRepository TransactionRepository
        {
            get
            {
                if (_transactionRepository == null)
                {
                    _transactionRepository = new Repositories.TransactionRepository(GetObjectSet<Transaction>(), this);
                }
                return _transactionRepository;
            }
        }

        public Repositories.ITransactionUnionRepository TransactionUnionRepository
        {
            get
            {
                if (_transactionUnionRepository == null)
                {
                    _transactionUnionRepository = new Repositories.TransactionUnionRepository(GetObjectSet<TransactionUnion>(), this);
                }
                return _transactionUnionRepository;
            }
        }

	    public Repositories.ITransactionStateRepository TransactionStateRepository
	    {
		    get
		    {
			    if (_transactionStateRepository == null)
			    {
				    _transactionStateRepository = new Repositories.TransactionStateRepository(GetObjectSet<TransactionState>(), this);
			    }
			    return _transactionStateRepository;
		    }
	    }

	    /// <summary>
	    /// Wraps the snapshot set. Snapshots loaded here are the input that
	    /// GetDefaultStructureNumber expects.
	    /// </summary>
	    public Repositories.ITransactionSettingsSnapshotRepository TransactionSettingsSnapshotRepository
	    {
		    get
		    {
			    if (_transactionSettingsSnapshotRepository == null)
			    {
				    _transactionSettingsSnapshotRepository = new Repositories.TransactionSettingsSnapshotRepository(GetObjectSet<TransactionSettingsSnapshot>(), this);
			    }
			    return _transactionSettingsSnapshotRepository;
		    }
	    }

	    public Repositories.IFusionCatalogueRepository FusionCatalogueRepository
	    {
		    get
		    {
			    if (_fusionCatalogueRepository == null)
			    {
				    _fusionCatalogueRepository = new Repositories.FusionCatalogueRepository(GetObjectSet<FusionCatalogue>(), this);
			    }
			    return _fusionCatalogueRepository;
		    }
	    }

	    public Repositories.ISupplierRepository SupplierRepository
        {
            get
            {
                if (_supplierRepository == null)
                {
                    _supplierRepository = new Repositories.SupplierRepository(GetObjectSet<Supplier>(), this);
                }
                return _supplierRepository;
            }
        }

        public Repositories.IGeneralTextRepository GeneralTextRepository
        {
            get
            {
                if (_generalTextRepository == null)
                {
                    _generalTextRepository = new Repositories.GeneralTextRepository(GetObjectSet<GeneralText>(), this);
                }
                return _generalTextRepository;
            }
        }

        /// <summary>
        /// GroupSet is resolved by reflection from the type name Group. Renaming either the type or
        /// the property breaks this getter with InvalidOperationException at run time.
        /// </summary>
        public Repositories.IGroupRepository GroupRepository
        {
            get
            {
                if (_groupRepository == null)
                {
                    _groupRepository = new Repositories.GroupRepository(GetObjectSet<Group>(), this);
                }
                return _groupRepository;
            }
        }

	    public Repositories.IPriceListRepository PriceListRepository
	    {
		    get
		    {
			    if (_priceListRepository == null)
			    {
				    _priceListRepository = new Repositories.PriceListRepository(GetObjectSet<PriceList>(), this);
			    }
			    return _priceListRepository;
		    }
	    }

	    public Repositories.IUserGroupRepository UserGroupRepository
	    {
		    get
		    {
			    if (_userGroupRepository == null)
			    {
				    _userGroupRepository = new Repositories.UserGroupRepository(GetObjectSet<UserGroup>(), this);
			    }
			    return _userGroupRepository;
		    }
	    }

	    /// <summary>
	    /// Passes straight through to ContextOptions, which every constructor in the Connection
	    /// part sets to true. Turning it off affects only this context, and navigation properties
	    /// that have not been loaded then stay unloaded until they are loaded explicitly.
	    /// </summary>
	    public bool LazyLoadingEnabled
	    {
		    get { return ContextOptions.LazyLoadingEnabled; }
		    set { ContextOptions.LazyLoadingEnabled = value; }
	    }

	    /// <summary>
	    /// Shared lookup behind the repository getters and the generic ISalesDataContext members.
	    /// It uses reflection on each call and does not cache the PropertyInfo.
	    /// </summary>
	    private ObjectSet<T> GetObjectSet<T>() where T : class
        {
            // Short type name plus "Set": PriceList maps to "PriceListSet" and DLTType maps to
            // "DLTTypeSet". The namespace is ignored.
            var propName = typeof (T).Name + "Set";
            var prop = typeof (NormeRaEntities).GetProperties().SingleOrDefault(o => o.Name == propName);
            // No public property has that name, so the type has no entity set exposed on this
            // context.
            if (prop == null)
            {
                throw new InvalidOperationException("Cannot find repository for class " + typeof (T).FullName);
            }
            // Invoking the getter runs the lazy CreateObjectSet in that property, so the set
            // returned here is the same cached instance the property itself returns. A property
            // with the right name but a different element type fails this cast with
            // InvalidCastException.
            return (ObjectSet<T>) prop.GetValue(this, null);
        }

	    /// <summary>
	    /// StoreWins overwrites the object's current values with database values and discards its
	    /// unsaved edits. This is the mode SaveChanges also uses for a conflicting User.
	    /// </summary>
	    void ISalesDataContext.RefreshStoreWins(object obj)
	    {
		    Refresh(RefreshMode.StoreWins, obj);
	    }

	    /// <summary>
	    /// The returned ObjectSet is an IQueryable bound to this context, so results are tracked
	    /// and may be lazily loaded. The query runs only when it is enumerated.
	    /// </summary>
	    IQueryable<T> ISalesDataContext.GetQuery<T>()
	    {
		    return GetObjectSet<T>();
	    }

	    /// <summary>
	    /// Adds through the typed set found by name, which marks the entity Added. It is inserted
	    /// at the next SaveChanges, and it throws if T has no matching set property.
	    /// </summary>
	    void ISalesDataContext.AddObject<T>(T obj)
	    {
		    GetObjectSet<T>().AddObject(obj);
	    }

	    /// <summary>
	    /// Calls the context's DeleteObject directly, without GetObjectSet, so T needs no matching
	    /// set property. The object must already be tracked by this context, and the row is removed
	    /// only at the next SaveChanges.
	    /// </summary>
	    void ISalesDataContext.DeleteObject<T>(T obj)
	    {
		    DeleteObject(obj);
	    }

	    /// <summary>
	    /// Detaches every tracked entity, so pending inserts, updates and deletes are dropped and
	    /// the next SaveChanges has nothing to write for them. The entities remain usable objects,
	    /// but this context no longer tracks them.
	    /// </summary>
	    public void DetachAllEntities()
	    {
		    // The state filter lists the four tracked states, Added, Deleted, Modified and
		    // Unchanged. Entities not attached to this context are never returned.
		    foreach (var changeEntry in ObjectStateManager.GetObjectStateEntries(System.Data.Entity.EntityState.Added | System.Data.Entity.EntityState.Deleted | System.Data.Entity.EntityState.Modified | System.Data.Entity.EntityState.Unchanged))
		    {
			    // Relationship entries carry a null Entity and are skipped. Detaching an entity
			    // also removes the relationship entries that belong to it.
			    if (changeEntry.State != System.Data.Entity.EntityState.Detached && changeEntry.Entity != null)
				    Detach(changeEntry.Entity);
		    }
	    }

        #region ObjectSet Properties

        /// <summary>
        /// Backing fields for the entity sets, each null until its property is first read. The
        /// names follow the set names, which are also the strings passed to CreateObjectSet and
        /// AddObject.
        /// </summary>
        private ObjectSet<Transaction> _TransactionSet;
        private ObjectSet<Unit> _UnitSet;
        private ObjectSet<GeneralTextValue> _GeneralTextValueSet;
        private ObjectSet<IgnoredDltEntry> _IgnoredDltEntrySet;
        private ObjectSet<Color> _ColorSet;
        private ObjectSet<DLTType> _DLTTypeSet;
        private ObjectSet<StructureNumber> _StructureNumberSet;
        private ObjectSet<Group> _GroupSet;
        private ObjectSet<PriceRowBasic> _PriceRowBasicSet;
        private ObjectSet<TransactionUnion> _TransactionUnionSet;
        private ObjectSet<AdditionalPricingRow> _AdditionalPricingRowSet;
        private ObjectSet<User> _UserSet;
        private ObjectSet<UserGroup> _UserGroupSet;
        private ObjectSet<UserPrivilege> _UserPrivilegeSet;
        private ObjectSet<GlobalSetting> _GlobalSettingSet;
        private ObjectSet<GeneralText> _GeneralTextSet;
        private ObjectSet<UserSetting> _UserSettingSet;
        private ObjectSet<FusionCatalogue> _FusionCatalogueSet;
        private ObjectSet<StructureNumberSettings> _StructureNumberSettingsSet;
        private ObjectSet<TransactionSettingsSnapshot> _TransactionSettingsSnapshotSet;
        private ObjectSet<Address> _AddressSet;
        private ObjectSet<Customer> _CustomerSet;
        private ObjectSet<Dealer> _DealerSet;
        private ObjectSet<ReportSpecificValue> _ReportSpecificValueSet;
        private ObjectSet<GeneralTextPossibleValue> _GeneralTextPossibleValueSet;
        private ObjectSet<TransactionState> _TransactionStateSet;
        private ObjectSet<TransactionStateReport> _TransactionStateReportSet;
        private ObjectSet<LogMessage> _LogMessageSet;
        private ObjectSet<DbFile> _DbFileSet;
        private ObjectSet<TransactionAttachment> _TransactionAttachmentSet;
        private ObjectSet<DltTypeDefaults> _DltTypeDefaultsSet;
        private ObjectSet<Supplier> _SupplierSet;
        private ObjectSet<ExtraToolbarButton> _ExtraToolbarButtonSet;
        private ObjectSet<ExtraToolbarButtonVariable> _ExtraToolbarButtonVariableSet;
        private ObjectSet<ReportTextTemplate> _ReportTextTemplateSet;
        private ObjectSet<UserGeneralTextValue> _UserGeneralTextValueSet;
        private ObjectSet<UserGroupGeneralTextValue> _UserGroupGeneralTextValueSet;
        private ObjectSet<UserGroupSpecificGroupSettings> _UserGroupSpecificGroupSettingsSet;
        private ObjectSet<ArchiveDatabase> _ArchiveDatabaseSet;
        private ObjectSet<UnitParameterReplacement> _UnitParameterReplacementSet;
        private ObjectSet<PriceList> _PriceListSet;
        private ObjectSet<Price> _PriceSet;
        private ObjectSet<SupplierMetadata> _SupplierMetadataSet;

        /// <summary>
        /// CreateObjectSet resolves "TransactionSet" against the conceptual model loaded from
        /// NormeRaData.csdl. A name that is missing from that model throws on first read. The ??
        /// operator caches the set so repeated reads return the same instance.
        /// </summary>
        public ObjectSet<Transaction> TransactionSet
        {
            get { return _TransactionSet ?? (_TransactionSet = CreateObjectSet<Transaction>("TransactionSet")); }
        }

        public ObjectSet<Unit> UnitSet
        {
            get { return _UnitSet ?? (_UnitSet = CreateObjectSet<Unit>("UnitSet")); }
        }

        public ObjectSet<GeneralTextValue> GeneralTextValueSet
        {
            get { return _GeneralTextValueSet ?? (_GeneralTextValueSet = CreateObjectSet<GeneralTextValue>("GeneralTextValueSet")); }
        }

        public ObjectSet<IgnoredDltEntry> IgnoredDltEntrySet
        {
            get { return _IgnoredDltEntrySet ?? (_IgnoredDltEntrySet = CreateObjectSet<IgnoredDltEntry>("IgnoredDltEntrySet")); }
        }

        public ObjectSet<Color> ColorSet
        {
            get { return _ColorSet ?? (_ColorSet = CreateObjectSet<Color>("ColorSet")); }
        }

        public ObjectSet<DLTType> DLTTypeSet
        {
            get { return _DLTTypeSet ?? (_DLTTypeSet = CreateObjectSet<DLTType>("DLTTypeSet")); }
        }

        /// <summary>
        /// GetDefaultStructureNumber does not use this set. It reads structure numbers through a
        /// snapshot's navigation collection instead.
        /// </summary>
        public ObjectSet<StructureNumber> StructureNumberSet
        {
            get { return _StructureNumberSet ?? (_StructureNumberSet = CreateObjectSet<StructureNumber>("StructureNumberSet")); }
        }

        public ObjectSet<Group> GroupSet
        {
            get { return _GroupSet ?? (_GroupSet = CreateObjectSet<Group>("GroupSet")); }
        }

        public ObjectSet<PriceRowBasic> PriceRowBasicSet
        {
            get { return _PriceRowBasicSet ?? (_PriceRowBasicSet = CreateObjectSet<PriceRowBasic>("PriceRowBasicSet")); }
        }

        public ObjectSet<TransactionUnion> TransactionUnionSet
        {
            get { return _TransactionUnionSet ?? (_TransactionUnionSet = CreateObjectSet<TransactionUnion>("TransactionUnionSet")); }
        }

        public ObjectSet<AdditionalPricingRow> AdditionalPricingRowSet
        {
            get { return _AdditionalPricingRowSet ?? (_AdditionalPricingRowSet = CreateObjectSet<AdditionalPricingRow>("AdditionalPricingRowSet")); }
        }

        /// <summary>
        /// Users are the one entity type that SaveChanges handles specially on an
        /// OptimisticConcurrencyException: it reloads the user from the store, sets LastActivity to
        /// now, and saves again.
        /// </summary>
        public ObjectSet<User> UserSet
        {
            get { return _UserSet ?? (_UserSet = CreateObjectSet<User>("UserSet")); }
        }

        public ObjectSet<UserGroup> UserGroupSet
        {
            get { return _UserGroupSet ?? (_UserGroupSet = CreateObjectSet<UserGroup>("UserGroupSet")); }
        }

        public ObjectSet<UserPrivilege> UserPrivilegeSet
        {
            get { return _UserPrivilegeSet ?? (_UserPrivilegeSet = CreateObjectSet<UserPrivilege>("UserPrivilegeSet")); }
        }

        /// <summary>
        /// The Version property queries this set for the "db_version" key and returns null when no
        /// such row exists. MigrateGlobalSettings reads the same key with raw SQL instead, because
        /// it runs before the schema is known to match the model.
        /// </summary>
        public ObjectSet<GlobalSetting> GlobalSettingSet
        {
            get { return _GlobalSettingSet ?? (_GlobalSettingSet = CreateObjectSet<GlobalSetting>("GlobalSettingSet")); }
        }

        public ObjectSet<GeneralText> GeneralTextSet
        {
            get { return _GeneralTextSet ?? (_GeneralTextSet = CreateObjectSet<GeneralText>("GeneralTextSet")); }
        }

        public ObjectSet<UserSetting> UserSettingSet
        {
            get { return _UserSettingSet ?? (_UserSettingSet = CreateObjectSet<UserSetting>("UserSettingSet")); }
        }

        public ObjectSet<FusionCatalogue> FusionCatalogueSet
        {
            get { return _FusionCatalogueSet ?? (_FusionCatalogueSet = CreateObjectSet<FusionCatalogue>("FusionCatalogueSet")); }
        }

        public ObjectSet<StructureNumberSettings> StructureNumberSettingsSet
        {
            get { return _StructureNumberSettingsSet ?? (_StructureNumberSettingsSet = CreateObjectSet<StructureNumberSettings>("StructureNumberSettingsSet")); }
        }

        public ObjectSet<TransactionSettingsSnapshot> TransactionSettingsSnapshotSet
        {
            get { return _TransactionSettingsSnapshotSet ?? (_TransactionSettingsSnapshotSet = CreateObjectSet<TransactionSettingsSnapshot>("TransactionSettingsSnapshotSet")); }
        }

        public ObjectSet<Address> AddressSet
        {
            get { return _AddressSet ?? (_AddressSet = CreateObjectSet<Address>("AddressSet")); }
        }

        public ObjectSet<Customer> CustomerSet
        {
            get { return _CustomerSet ?? (_CustomerSet = CreateObjectSet<Customer>("CustomerSet")); }
        }

        public ObjectSet<Dealer> DealerSet
        {
            get { return _DealerSet ?? (_DealerSet = CreateObjectSet<Dealer>("DealerSet")); }
        }

        public ObjectSet<ReportSpecificValue> ReportSpecificValueSet
        {
            get { return _ReportSpecificValueSet ?? (_ReportSpecificValueSet = CreateObjectSet<ReportSpecificValue>("ReportSpecificValueSet")); }
        }

        public ObjectSet<GeneralTextPossibleValue> GeneralTextPossibleValueSet
        {
            get { return _GeneralTextPossibleValueSet ?? (_GeneralTextPossibleValueSet = CreateObjectSet<GeneralTextPossibleValue>("GeneralTextPossibleValueSet")); }
        }

        public ObjectSet<TransactionState> TransactionStateSet
        {
            get { return _TransactionStateSet ?? (_TransactionStateSet = CreateObjectSet<TransactionState>("TransactionStateSet")); }
        }

        public ObjectSet<TransactionStateReport> TransactionStateReportSet
        {
            get { return _TransactionStateReportSet ?? (_TransactionStateReportSet = CreateObjectSet<TransactionStateReport>("TransactionStateReportSet")); }
        }

        public ObjectSet<LogMessage> LogMessageSet
        {
            get { return _LogMessageSet ?? (_LogMessageSet = CreateObjectSet<LogMessage>("LogMessageSet")); }
        }

        /// <summary>
        /// DbFileRepository reaches this set through GetObjectSet by the name DbFile + "Set".
        /// </summary>
        public ObjectSet<DbFile> DbFileSet
        {
            get { return _DbFileSet ?? (_DbFileSet = CreateObjectSet<DbFile>("DbFileSet")); }
        }

        public ObjectSet<TransactionAttachment> TransactionAttachmentSet
        {
            get { return _TransactionAttachmentSet ?? (_TransactionAttachmentSet = CreateObjectSet<TransactionAttachment>("TransactionAttachmentSet")); }
        }

        /// <summary>
        /// The casing here differs from DLTTypeSet, but each set name still equals its own type
        /// name plus "Set", which GetObjectSet requires.
        /// </summary>
        public ObjectSet<DltTypeDefaults> DltTypeDefaultsSet
        {
            get { return _DltTypeDefaultsSet ?? (_DltTypeDefaultsSet = CreateObjectSet<DltTypeDefaults>("DltTypeDefaultsSet")); }
        }

        public ObjectSet<Supplier> SupplierSet
        {
            get { return _SupplierSet ?? (_SupplierSet = CreateObjectSet<Supplier>("SupplierSet")); }
        }

        public ObjectSet<ExtraToolbarButton> ExtraToolbarButtonSet
        {
            get { return _ExtraToolbarButtonSet ?? (_ExtraToolbarButtonSet = CreateObjectSet<ExtraToolbarButton>("ExtraToolbarButtonSet")); }
        }

        public ObjectSet<ExtraToolbarButtonVariable> ExtraToolbarButtonVariableSet
        {
            get { return _ExtraToolbarButtonVariableSet ?? (_ExtraToolbarButtonVariableSet = CreateObjectSet<ExtraToolbarButtonVariable>("ExtraToolbarButtonVariableSet")); }
        }

        public ObjectSet<ReportTextTemplate> ReportTextTemplateSet
        {
            get { return _ReportTextTemplateSet ?? (_ReportTextTemplateSet = CreateObjectSet<ReportTextTemplate>("ReportTextTemplateSet")); }
        }

        public ObjectSet<UserGeneralTextValue> UserGeneralTextValueSet
        {
            get { return _UserGeneralTextValueSet ?? (_UserGeneralTextValueSet = CreateObjectSet<UserGeneralTextValue>("UserGeneralTextValueSet")); }
        }

        public ObjectSet<UserGroupGeneralTextValue> UserGroupGeneralTextValueSet
        {
            get { return _UserGroupGeneralTextValueSet ?? (_UserGroupGeneralTextValueSet = CreateObjectSet<UserGroupGeneralTextValue>("UserGroupGeneralTextValueSet")); }
        }

        public ObjectSet<UserGroupSpecificGroupSettings> UserGroupSpecificGroupSettingsSet
        {
            get { return _UserGroupSpecificGroupSettingsSet ?? (_UserGroupSpecificGroupSettingsSet = CreateObjectSet<UserGroupSpecificGroupSettings>("UserGroupSpecificGroupSettingsSet")); }
        }

        public ObjectSet<ArchiveDatabase> ArchiveDatabaseSet
        {
            get { return _ArchiveDatabaseSet ?? (_ArchiveDatabaseSet = CreateObjectSet<ArchiveDatabase>("ArchiveDatabaseSet")); }
        }

        public ObjectSet<UnitParameterReplacement> UnitParameterReplacementSet
        {
            get { return _UnitParameterReplacementSet ?? (_UnitParameterReplacementSet = CreateObjectSet<UnitParameterReplacement>("UnitParameterReplacementSet")); }
        }

        /// <summary>
        /// PriceListRepository is built over this set. Prices have their own PriceSet below, and no
        /// repository property wraps that set.
        /// </summary>
        public ObjectSet<PriceList> PriceListSet
        {
            get { return _PriceListSet ?? (_PriceListSet = CreateObjectSet<PriceList>("PriceListSet")); }
        }

        public ObjectSet<Price> PriceSet
        {
            get { return _PriceSet ?? (_PriceSet = CreateObjectSet<Price>("PriceSet")); }
        }

        public ObjectSet<SupplierMetadata> SupplierMetadataSet
        {
            get { return _SupplierMetadataSet ?? (_SupplierMetadataSet = CreateObjectSet<SupplierMetadata>("SupplierMetadataSet")); }
        }

        #endregion

        #region AddTo Methods

        /// <summary>
        /// Each AddTo method puts the entity into the named entity set in the Added state. It is
        /// equivalent to calling AddObject on the matching typed set, and the insert happens at the
        /// next SaveChanges.
        /// </summary>
        public void AddToTransactionSet(Transaction transaction) { AddObject("TransactionSet", transaction); }

        public void AddToUnitSet(Unit unit) { AddObject("UnitSet", unit); }

        public void AddToGeneralTextValueSet(GeneralTextValue generalTextValue) { AddObject("GeneralTextValueSet", generalTextValue); }

        public void AddToIgnoredDltEntrySet(IgnoredDltEntry ignoredDltEntry) { AddObject("IgnoredDltEntrySet", ignoredDltEntry); }

        public void AddToColorSet(Color color) { AddObject("ColorSet", color); }

        public void AddToDLTTypeSet(DLTType dLTType) { AddObject("DLTTypeSet", dLTType); }

        public void AddToStructureNumberSet(StructureNumber structureNumber) { AddObject("StructureNumberSet", structureNumber); }

        public void AddToGroupSet(Group group) { AddObject("GroupSet", group); }

        public void AddToPriceRowBasicSet(PriceRowBasic priceRowBasic) { AddObject("PriceRowBasicSet", priceRowBasic); }

        public void AddToTransactionUnionSet(TransactionUnion transactionUnion) { AddObject("TransactionUnionSet", transactionUnion); }

        public void AddToAdditionalPricingRowSet(AdditionalPricingRow additionalPricingRow) { AddObject("AdditionalPricingRowSet", additionalPricingRow); }

        /// <summary>
        /// A user added here takes part in the concurrency retry that SaveChanges applies to a
        /// single conflicting User.
        /// </summary>
        public void AddToUserSet(User user) { AddObject("UserSet", user); }

        public void AddToUserGroupSet(UserGroup userGroup) { AddObject("UserGroupSet", userGroup); }

        public void AddToUserPrivilegeSet(UserPrivilege userPrivilege) { AddObject("UserPrivilegeSet", userPrivilege); }

        /// <summary>
        /// A GlobalSetting added with a duplicate key makes the Version property's SingleOrDefault
        /// throw once both rows are saved, because that lookup expects at most one "db_version"
        /// row.
        /// </summary>
        public void AddToGlobalSettingSet(GlobalSetting globalSetting) { AddObject("GlobalSettingSet", globalSetting); }

        public void AddToGeneralTextSet(GeneralText generalText) { AddObject("GeneralTextSet", generalText); }

        public void AddToUserSettingSet(UserSetting userSetting) { AddObject("UserSettingSet", userSetting); }

        public void AddToFusionCatalogueSet(FusionCatalogue fusionCatalogue) { AddObject("FusionCatalogueSet", fusionCatalogue); }

        public void AddToStructureNumberSettingsSet(StructureNumberSettings structureNumberSettings) { AddObject("StructureNumberSettingsSet", structureNumberSettings); }

        public void AddToTransactionSettingsSnapshotSet(TransactionSettingsSnapshot transactionSettingsSnapshot) { AddObject("TransactionSettingsSnapshotSet", transactionSettingsSnapshot); }

        public void AddToAddressSet(Address address) { AddObject("AddressSet", address); }

        public void AddToCustomerSet(Customer customer) { AddObject("CustomerSet", customer); }

        public void AddToDealerSet(Dealer dealer) { AddObject("DealerSet", dealer); }

        public void AddToReportSpecificValueSet(ReportSpecificValue reportSpecificValue) { AddObject("ReportSpecificValueSet", reportSpecificValue); }

        public void AddToGeneralTextPossibleValueSet(GeneralTextPossibleValue generalTextPossibleValue) { AddObject("GeneralTextPossibleValueSet", generalTextPossibleValue); }

        public void AddToTransactionStateSet(TransactionState transactionState) { AddObject("TransactionStateSet", transactionState); }

        public void AddToTransactionStateReportSet(TransactionStateReport transactionStateReport) { AddObject("TransactionStateReportSet", transactionStateReport); }

        public void AddToLogMessageSet(LogMessage logMessage) { AddObject("LogMessageSet", logMessage); }

        /// <summary>
        /// The set name string is checked only at run time, so a misspelled name throws when this
        /// is called, not when the code is compiled.
        /// </summary>
        public void AddToDbFileSet(DbFile dbFile) { AddObject("DbFileSet", dbFile); }

        public void AddToTransactionAttachmentSet(TransactionAttachment transactionAttachment) { AddObject("TransactionAttachmentSet", transactionAttachment); }

        public void AddToDltTypeDefaultsSet(DltTypeDefaults dltTypeDefaults) { AddObject("DltTypeDefaultsSet", dltTypeDefaults); }

        public void AddToSupplierSet(Supplier supplier) { AddObject("SupplierSet", supplier); }

        public void AddToExtraToolbarButtonSet(ExtraToolbarButton extraToolbarButton) { AddObject("ExtraToolbarButtonSet", extraToolbarButton); }

        public void AddToExtraToolbarButtonVariableSet(ExtraToolbarButtonVariable extraToolbarButtonVariable) { AddObject("ExtraToolbarButtonVariableSet", extraToolbarButtonVariable); }

        public void AddToReportTextTemplateSet(ReportTextTemplate reportTextTemplate) { AddObject("ReportTextTemplateSet", reportTextTemplate); }

        public void AddToUserGeneralTextValueSet(UserGeneralTextValue userGeneralTextValue) { AddObject("UserGeneralTextValueSet", userGeneralTextValue); }

        public void AddToUserGroupGeneralTextValueSet(UserGroupGeneralTextValue userGroupGeneralTextValue) { AddObject("UserGroupGeneralTextValueSet", userGroupGeneralTextValue); }

        public void AddToUserGroupSpecificGroupSettingsSet(UserGroupSpecificGroupSettings userGroupSpecificGroupSettings) { AddObject("UserGroupSpecificGroupSettingsSet", userGroupSpecificGroupSettings); }

        public void AddToArchiveDatabaseSet(ArchiveDatabase archiveDatabase) { AddObject("ArchiveDatabaseSet", archiveDatabase); }

        public void AddToUnitParameterReplacementSet(UnitParameterReplacement unitParameterReplacement) { AddObject("UnitParameterReplacementSet", unitParameterReplacement); }

        public void AddToPriceListSet(PriceList priceList) { AddObject("PriceListSet", priceList); }

        public void AddToPriceSet(Price price) { AddObject("PriceSet", price); }

        /// <summary>
        /// Last of the AddTo helpers. An entity set added to the model needs a backing field, a
        /// property named after the type plus "Set", and an AddTo method in this pattern.
        /// </summary>
        public void AddToSupplierMetadataSet(SupplierMetadata supplierMetadata) { AddObject("SupplierMetadataSet", supplierMetadata); }

        #endregion
    }

    #endregion

}
