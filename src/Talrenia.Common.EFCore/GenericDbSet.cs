/*
 * Lets code that knows only an interface query and change an entity set. Queries go to the wrapped
 * IQueryable, while New, Add, Remove and FindAsync work with the set's runtime entity class
 * through the DbContext. Add and Remove only mark changes; the caller still saves them through the
 * context.
 */
using System.Collections;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Talrenia.Common.EFCore
{
    /// <summary>An entity set of the context seen through the interface T that its entity class implements.</summary>
    public class GenericDbSet<T> : IQueryable<T> where T : class
    {
        readonly DbContext context;
        readonly IQueryable<T> set;

        public GenericDbSet(DbContext context, IQueryable<T> set)
        {
            this.context = context;
            this.set = set;
        }

        public Type ElementType => typeof(T);
        public Expression Expression => set.Expression;
        public IQueryProvider Provider => set.Provider;
        public IEnumerator<T> GetEnumerator() => set.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Builds the concrete entity class, such as AttachmentEntity for IAttachment&lt;int&gt;,
        /// so it needs a public parameterless constructor; the object is not tracked until Add.
        /// </summary>
        public T New() => (T)Activator.CreateInstance(set.ElementType)!;
        public void Add(T entity) => context.Add(entity);
        public void Remove(T entity) => context.Remove(entity);
        /// <summary>
        /// Looks the key up by the concrete entity type and gives null when no row has that key.
        /// </summary>
        public async ValueTask<T?> FindAsync(params object[] keyValues) => (T?)await context.FindAsync(set.ElementType, keyValues);
    }
}
