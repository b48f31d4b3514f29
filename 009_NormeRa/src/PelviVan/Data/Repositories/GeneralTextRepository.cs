/*
 * Repository for general texts that filters them by scope. Its Delete removes a text's possible
 * values, optional default value, values, and per-user and per-user-group values before the text
 * itself.
 */
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class GeneralTextRepository : RepositoryBase<GeneralText>, IGeneralTextRepository
    {
        public GeneralTextRepository(IObjectSet<GeneralText> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        #region IGeneralTextRepository Members

        public IQueryable<GeneralText> GetGeneralTexts(GeneralTextScope generalTextScope)
        {
            // The scope is compared by its byte code. The result stays an IQueryable, so callers
            // can add filters that run in the same query.
            return Query.Where(o => o.Scope == generalTextScope.ScopeByte);
        }

        public override void Delete(GeneralText generalText)
        {
            foreach (var item in generalText.GeneralTextPossibleValues.ToList())
            {
                Context.DeleteObject(item);
            }
            if(generalText.GeneralTextDefaultValue!=null)
                Context.DeleteObject(generalText.GeneralTextDefaultValue);
            foreach (var item in generalText.GeneralTextValue.ToList())
            {
                Context.DeleteObject(item);
            }
            foreach (var item in generalText.UserGeneralTextValues.ToList())
            {
                Context.DeleteObject(item);
            }
            foreach (var item in generalText.UserGroupGeneralTextValues.ToList())
            {
                Context.DeleteObject(item);
            }
            base.Delete(generalText);
        }

        #endregion
    }
}
