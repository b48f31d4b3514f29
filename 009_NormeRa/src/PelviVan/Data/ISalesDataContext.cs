using System;
using System.Linq;

using NormeRa.PelviVan.Data.Repositories;

namespace NormeRa.PelviVan.Data
{
    /// <summary>
    /// Interface for sales data contexts.
    /// </summary>
    public interface ISalesDataContext : IDisposable
    {
        /// <summary>
        /// Simple direct saving method without bells or whistles.
        /// </summary>
        /// <returns>The affected rows.</returns>
        int SaveChanges();

        /// <summary>
        /// Simple direct saving method without throwing exceptions.
        /// </summary>
        /// <returns>The affected rows or -1 if an exception was encountered.</returns>
        int SaveChangesSilent();


        /// <summary>
        /// Refreshes the object from the store, letting the store win, to avoid optimistic concurrency conflicts.
        /// </summary>
        /// <param name="obj"></param>
        void RefreshStoreWins(object obj);

        /// <summary>
        /// Creates a T object that is not attached the the data context.
        /// </summary>
        /// <typeparam name="T">the type of the class to create</typeparam>
        /// <returns>an instance of T not attached to the data context</returns>
        T CreateObject<T>() where T : class;

        /// <summary>
        /// Gets a query to query data objects in the data base.
        /// </summary>
        /// <typeparam name="T">The type of the objects to query.</typeparam>
        /// <returns>A queryable which may be modified further with linq.</returns>
        IQueryable<T> GetQuery<T>() where T : class;

        /// <summary>
        /// Attaches the object to the data context.
        /// </summary>
        /// <typeparam name="T">the type of the class to attach</typeparam>
        /// <param name="obj">the object to attach to the context</param>
        void AddObject<T>(T obj) where T : class;

        /// <summary>
        /// Marks an object for deletion when it's saved.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="obj">The object.</param>
        void DeleteObject<T>(T obj) where T : class;

        /// <summary>
        /// Gets the database version.
        /// </summary>
        Version Version { get; }

        #region Repositories

        /// <summary>
        /// The transaction repository for this context.
        /// </summary>
        ITransactionRepository TransactionRepository { get; }

        /// <summary>
        /// The transaction union repository for this context.
        /// </summary>
        ITransactionUnionRepository TransactionUnionRepository { get; }

        /// <summary>
        /// The transaction state repository for this context.
        /// </summary>
        ITransactionStateRepository TransactionStateRepository { get; }

        /// <summary>
        /// The transaction settings snapshot repository for this context.
        /// </summary>
        ITransactionSettingsSnapshotRepository TransactionSettingsSnapshotRepository { get; }

        /// <summary>
        /// The fusion catalogue repository for this context.
        /// </summary>
        IFusionCatalogueRepository FusionCatalogueRepository { get; }

        /// <summary>
        /// The global setting repository for this context.
        /// </summary>
        IGlobalSettingRepository GlobalSettingRepository { get; }

        /// <summary>
        /// The file repository for this context.
        /// </summary>
        IDbFileRepository DbFileRepository { get; }

        /// <summary>
        /// The supplier repository for this context.
        /// </summary>
        ISupplierRepository SupplierRepository { get; }

        /// <summary>
        /// The general text repository for this context.
        /// </summary>
        IGeneralTextRepository GeneralTextRepository { get; }

        /// <summary>
        /// The group repository for this context.
        /// </summary>
        IGroupRepository GroupRepository { get; }

        /// <summary>
        /// The archive database repository for this context.
        /// </summary>
        IArchiveDatabaseRepository ArchiveDatabaseRepository { get; }

        /// <summary>
        /// The price list repository for this context.
        /// </summary>
        IPriceListRepository PriceListRepository { get; }

        /// <summary>
        /// The user group repository for this context.
        /// </summary>
        IUserGroupRepository UserGroupRepository { get; }

        #endregion

        /// <summary>
        /// Getter and setter for lazy loading
        /// </summary>
        bool LazyLoadingEnabled { get; set; }

        /// <summary>
        /// Generates a default structure number for the given snapshot settings.
        /// </summary>
        StructureNumber GetDefaultStructureNumber(TransactionSettingsSnapshot snapshot);

        /// <summary>
        /// Used to ececute a direct query against the SQL Server.
        /// </summary>
        /// <param name="commandText">The T-SQL statement to execute.</param>
        void ExecuteStoreCommand(string commandText);

        /// <summary>
        /// detaches an entity (if possible)
        /// </summary>
        /// <param name="entity">the entity to detach</param>
        void Detach(object entity);

        /// <summary>
        /// detaches all entities.
        /// </summary>
        void DetachAllEntities();
    }
}
