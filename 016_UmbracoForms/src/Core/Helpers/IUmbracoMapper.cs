/*
 * Contract for mapping objects between types, either singly or as lists, and for mapping from T
 * back to TEntity.
 */
using System.Collections.Generic;

namespace Umbraco.Forms.Core.Helpers
{
    public interface IUmbracoMapper
    {
        T Map<T>(object entity);

        List<T> MapEnumerable<TEntity, T>(IEnumerable<TEntity> entities);

        TEntity Map<TEntity, T>(T t);
    }
}
