namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Repository for Fusion catalogues. Deleting a catalogue deletes its structure number settings.
    /// </summary>
    public interface IFusionCatalogueRepository : IRepository<FusionCatalogue>
    {
    }
}
