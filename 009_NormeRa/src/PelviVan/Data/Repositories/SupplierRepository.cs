/*
 * Reads supplier records and resolves which supplier applies to a structure number or catalogue.
 */
using NormeRa.PelviVan.NormeRaService;
using NormeRa.UserManagement;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class SupplierRepository : RepositoryBase<Supplier>, ISupplierRepository
    {
        public SupplierRepository(IQueryable<Supplier> objectSet, ISalesDataContext context) : base(objectSet, context)
        {
        }

        public IEnumerable<ISupplierImpl> GetSuppliersImplementations(IUser loggedInUser)
        {
            // ToList loads every supplier before Select, so GetImplementation runs in memory for
            // each one with the given user.
            return Query.ToList().Select(o => o.GetImplementation(loggedInUser)).ToList();
        }

        /// <summary>
        /// Does not fiter suppliers based on the loged in user
        /// </summary>
        public IEnumerable<Supplier> GetAllSupplierDefinitions()
        {
            return Query.ToList();
        }

        public Supplier GetDefaultSupplier()
        {
            return Query.FirstOrDefault(o => o.IsDefault);
        }

        /// <summary>
        /// Suppliers are resolved in this order: the structure number's calculated supplier, then
        /// the catalogue's calculated supplier, then the default. A non-null structure result is
        /// returned even if its value is null. When a catalogue is given, its result is returned
        /// without falling back to the default.
        /// </summary>
        public Supplier GetSupplierFor(StructureNumber structureNumber, FusionCatalogue fusionCatalogue)
        {
            if (structureNumber != null)
            {
                var calculatedSupplier = structureNumber.CalculatedSupplier(fusionCatalogue, Context);
                if (calculatedSupplier != null)
                    return calculatedSupplier.CalculatedValue;
            }

            if (fusionCatalogue != null)
            {
                return fusionCatalogue.GetCalculatedSupplier(Context);
            }
            return GetDefaultSupplier();
        }
    }
}
