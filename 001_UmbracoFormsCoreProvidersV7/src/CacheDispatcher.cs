/*
 * Passes each cache refresh request for a factory id and item id straight to Umbraco's distributed
 * cache.
 */
using System;

using Umbraco.Forms.Core.Interfaces;
using Umbraco.Web.Cache;

namespace Umbraco.Forms.Core.Providers.V7
{
    public class CacheDispatcher : ICacheDispatcher
    {
        public void Refresh(Guid factoryGuid, Guid id)
        {
            DistributedCache.Instance.Refresh(factoryGuid, id);
        }
    }
}
