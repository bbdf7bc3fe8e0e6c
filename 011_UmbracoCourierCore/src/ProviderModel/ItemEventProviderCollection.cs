using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.ProviderModel
{
	/// <summary>
	/// Defines a collection of providers.
	/// </summary>
	public class ItemEventProviderCollection : ProviderCollection<ItemEventProvider>
	{
	    /// <summary>
	    /// Private so that Instance is the only collection; building it runs discovery through the
	    /// base constructor.
	    /// </summary>
	    private ItemEventProviderCollection()
	    {
	    }

        /// <summary>
        /// Built when the class is first used, and only once.
        /// </summary>
        private static readonly ItemEventProviderCollection SingletonInstance = new ItemEventProviderCollection();
        /// <summary>
        /// Gets the current repository.
        /// </summary>
        /// <value>The current repository.</value>
        public static ItemEventProviderCollection Instance
        {
            get { return SingletonInstance; }
        }
	}
}
