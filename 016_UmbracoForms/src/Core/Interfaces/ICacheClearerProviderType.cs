/*
 * Contract for evicting the single cache entry identified by a key.
 */
namespace Umbraco.Forms.Core.Interfaces
{
    public interface ICacheClearerProviderType
    {
        void ClearCacheItem(object key);
    }
}
