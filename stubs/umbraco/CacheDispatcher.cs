// Stand-in for the CMS host (legacy API of the v7 era): the legacy cache dispatcher. Not the host itself;
// only the member the parts call (005), doing the same work as the distributed cache on one server.
using System;
using Umbraco.Web.Cache;

namespace umbraco.presentation.cache
{
    public static class dispatcher
    {
        /// <summary>Runs the refresher for the item at once on this (the only) server.</summary>
        public static void Refresh(Guid factoryGuid, Guid id)
        {
            DistributedCache.Instance.Refresh(factoryGuid, id);
        }
    }
}
