/*
 * Shared base for the repositories. It holds the queryable set and sales data context it is given
 * and passes Add and Delete straight to the context. Subclasses override Delete to remove
 * dependent rows first, then call this one.
 */
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    public abstract class RepositoryBase<T> : IRepository<T> where T : class
    {
        private readonly IQueryable<T> _objectSet;
        protected readonly ISalesDataContext Context;

        protected RepositoryBase(IQueryable<T> objectSet, ISalesDataContext context)
        {
            _objectSet = objectSet;
            Context = context;
        }

        public virtual void Add(T obj)
        {
            Context.AddObject(obj);
        }

        public virtual void Delete(T obj)
        {
            Context.DeleteObject(obj);
        }

        public IQueryable<T> Query
        {
            get { return _objectSet; }
        }
    }
}
