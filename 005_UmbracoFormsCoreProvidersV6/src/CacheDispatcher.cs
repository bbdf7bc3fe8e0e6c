/*
 * Passes each cache refresh, a factory GUID plus an item id, unchanged to Umbraco's presentation
 * cache dispatcher.
 */
using System;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Providers.V6
{
    public class CacheDispatcher : ICacheDispatcher
    {
        public void Refresh(Guid factoryGuid, Guid id)
        {
            umbraco.presentation.cache.dispatcher.Refresh(factoryGuid, id);
        }
    }
}
