using System.Collections.Generic;

using NormeRa.PelviVan.NormeRaService;
using NormeRa.UserManagement;

namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Gives supplier definitions and the working implementations chosen for each user.
    /// </summary>
    public interface ISupplierRepository
    {
        /// <summary>
        /// Gets supplier implementations for all supplier which are to be used by the given user.
        /// </summary>
        /// <param name="currentUser">The user to retrieve suppliers for</param>
        /// <returns>The suppliers to use with the given user</returns>
        IEnumerable<ISupplierImpl> GetSuppliersImplementations(IUser currentUser);

        /// <summary>
        /// Gets all supplier definitions.
        /// </summary>
        /// <returns>all supplier definitions</returns>
        IEnumerable<Supplier> GetAllSupplierDefinitions();

        /// <summary>
        /// Gets the default supplier.
        /// </summary>
        /// <returns>the default supplier</returns>
        Supplier GetDefaultSupplier();

        /// <summary>
        /// Gets the supplier given the input arguemnt
        /// </summary>
        /// <param name="structureNumber">the structure number in question</param>
        /// <param name="fusionCatalogue">the catalogue the filter on</param>
        /// <returns>the supplier for the given node use</returns>
        Supplier GetSupplierFor(StructureNumber structureNumber, FusionCatalogue fusionCatalogue);
    }
}
