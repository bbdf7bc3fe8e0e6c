namespace Umbraco.Courier.Core.ProviderModel
{
	/// <summary>
	/// Defines a collection of persistence providers.
	/// </summary>
	public sealed class ItemPersistenceProviderCollection : ProviderCollection<ItemCrudProvider>
	{
	    /// <summary>
	    /// Private so that Instance is the only collection; discovery runs in the base constructor.
	    /// </summary>
	    private ItemPersistenceProviderCollection()
	    {
	    }

        /// <summary>
        /// Built on first use of the class, and only once.
        /// </summary>
        private static readonly ItemPersistenceProviderCollection SingletonInstance = new ItemPersistenceProviderCollection();
        /// <summary>
        /// Gets the current repository.
        /// </summary>
        /// <value>The current repository.</value>
        public static ItemPersistenceProviderCollection Instance
	    {
            get { return SingletonInstance; }
	    }
	}
}
