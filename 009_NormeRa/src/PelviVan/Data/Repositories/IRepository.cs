namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Interface for simple entity repositories.
    /// </summary>
    /// <typeparam name="T">The type of the repository .</typeparam>
    public interface IRepository<T>
        where T : class
    {
        /// <summary>
        /// Adds a new object of the repository type to this repository.
        /// </summary>
        /// <param name="obj">The object to add.</param>
        void Add(T obj);

        /// <summary>
        /// Deletes the given object of the repository type in this repository.
        /// </summary>
        /// <param name="obj">The object to delete.</param>
        void Delete(T obj);
    }
}
