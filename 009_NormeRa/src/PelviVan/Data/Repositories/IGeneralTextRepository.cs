/*
 * General text repository whose only added query filters the texts by a GeneralTextScope.
 */
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    public interface IGeneralTextRepository : IRepository<GeneralText>
    {
        IQueryable<GeneralText> GetGeneralTexts(GeneralTextScope generalTextScope);
    }
}
