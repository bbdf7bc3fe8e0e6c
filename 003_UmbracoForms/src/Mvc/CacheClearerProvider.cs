/*
 * Forwards a request to clear a cached item to the core cache service, using the key's string
 * form.
 */
namespace Umbraco.Forms.MVC {
    using Umbraco.Forms.Core;


    public class CacheClearerProvider : Umbraco.Forms.Core.CacheClearerProviderType {

        public override void ClearCacheItem(object key) {
            Core.Services.CacheService.ClearCacheItem(key.ToString());
        }
    }
}
