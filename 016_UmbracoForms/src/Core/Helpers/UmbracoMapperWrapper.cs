/*
 * Adapts the Umbraco mapper to the forms IUmbracoMapper interface.
 */
using System.Collections.Generic;
using Umbraco.Core.Mapping;

namespace Umbraco.Forms.Core.Helpers
{
    internal class UmbracoMapperWrapper : IUmbracoMapper
    {
        private readonly UmbracoMapper _mapper;

        public UmbracoMapperWrapper(UmbracoMapper mapper)
        {
            _mapper = mapper;
        }

        public T Map<T>(object source)
        {
            return _mapper.Map<T>(source);
        }

        /// <summary>
        /// The interface lists the target type first, the mapper expects source then target, so the
        /// arguments are swapped here.
        /// </summary>
        public TEntity Map<TEntity, T>(T t)
        {
            return _mapper.Map<T, TEntity>(t);
        }

        public List<T> MapEnumerable<TEntity, T>(IEnumerable<TEntity> entities)
        {
            return _mapper.MapEnumerable<TEntity, T>(entities);
        }
    }
}
