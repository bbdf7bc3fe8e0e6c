namespace Umbraco.Courier.Core.ProviderModel
{
    /// <summary>
    /// Defines a collection of item data resolver providers.
    /// </summary>
    public sealed class ItemDataResolverProviderCollection : ProviderCollection<ItemDataResolverProvider>
    {
        /// <summary>
        /// Private so that Instance is the only collection; discovery runs in the base constructor.
        /// </summary>
        private ItemDataResolverProviderCollection()
        {
        }

        /// <summary>
        /// Created once, when the class is first used.
        /// </summary>
        private static readonly ItemDataResolverProviderCollection SingletonInstance = new ItemDataResolverProviderCollection();
        /// <summary>
        /// Gets the current repository.
        /// </summary>
        /// <value>The current repository.</value>
        public static ItemDataResolverProviderCollection Instance
        {
            get { return SingletonInstance; }
        }
    }
}
