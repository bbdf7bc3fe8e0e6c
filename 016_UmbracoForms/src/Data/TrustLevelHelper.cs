/*
 * Finds the highest ASP.NET hosting trust level the code is granted. It demands each level from
 * most to least permissive and caches the first one that succeeds.
 */
using System;
using System.Web;
using System.Security;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Data
{
    public class TrustLevelHelper
    {
        public static AspNetHostingPermissionLevel CurrentTrustLevel
        {
            get
            {
                // The result is cached for six hours under a fixed key, and the static lock object
                // guards how the value is produced. Changes to the trust level are not seen until
                // the cached item expires.
                return CacheService.GetCacheItem("ContourTrustLevel", configCacheSyncLock, TimeSpan.FromHours(6),
                    delegate()
                    {
                        // The order matters because a level that is denied throws
                        // SecurityException and the loop moves on to the next lower one. For
                        // example, a site running at High fails Unrestricted and returns High.
                        foreach (AspNetHostingPermissionLevel trustLevel in
                            new AspNetHostingPermissionLevel[] {
                                AspNetHostingPermissionLevel.Unrestricted,
                                AspNetHostingPermissionLevel.High,
                                AspNetHostingPermissionLevel.Medium,
                                AspNetHostingPermissionLevel.Low,
                                AspNetHostingPermissionLevel.Minimal 
                            })
                        {
                            try
                            {
                                new AspNetHostingPermission(trustLevel).Demand();
                            }
                            catch (SecurityException)
                            {
                                continue;
                            }

                            return trustLevel;
                        }

                        // None is returned only when even Minimal is refused.
                        return AspNetHostingPermissionLevel.None;
                    });
            }
        }

        static object configCacheSyncLock = new object();
    }
}
