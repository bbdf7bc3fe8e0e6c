/*
 * A single shared collection of resource data resolver providers, reachable only through Instance
 * because the constructor is private.
 */
namespace Umbraco.Courier.Core.ProviderModel
{
    public class ResourceDataResolverProviderCollection : ProviderCollection<ResourceDataResolverProvider>
    {
        private ResourceDataResolverProviderCollection() { }

        /// <summary>
        /// The static initializer creates it once, so every read of Instance returns the same
        /// object.
        /// </summary>
        private static readonly ResourceDataResolverProviderCollection SingletonInstance =
            new ResourceDataResolverProviderCollection();

        public static ResourceDataResolverProviderCollection Instance
        {
            get { return SingletonInstance; }
        }
    }
}
