/*
 * Repository for fusion catalogues. Its Delete first removes each StructureNumberSettings row of
 * the catalogue, then the catalogue itself.
 */
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class FusionCatalogueRepository : RepositoryBase<FusionCatalogue>, IFusionCatalogueRepository
    {
        public FusionCatalogueRepository(ObjectSet<FusionCatalogue> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        #region IFusionCatalogueRepository Members

        public override void Delete(FusionCatalogue obj)
        {
            // The ToList snapshot keeps the loop off the live collection while the deletions
            // change it.
            foreach (var o in obj.StructureNumberSettings.ToList())
            {
                Context.DeleteObject(o);
            }

            base.Delete(obj);
        }


        #endregion
    }
}
