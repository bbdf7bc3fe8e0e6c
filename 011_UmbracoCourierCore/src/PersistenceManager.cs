/*
 * Gives single-instance access to the persistence providers of an execution context and picks out
 * the standard database provider from them. GetDefault builds the provider dictionary through the
 * shared instance, checks for the standard key, and returns that provider with its
 * ExecutionContext set to the caller's context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.Core
{
    public sealed class PersistenceManager
    {
        /// <summary>
        /// Created once by the static initializer; the private constructor below keeps this the
        /// only instance.
        /// </summary>
        private static readonly PersistenceManager SingletonInstance = new PersistenceManager();

        private PersistenceManager()
        {
        }

        public static PersistenceManager Instance
        {
            get
            {
                return SingletonInstance;
            }
        }

        #region PersistenceProvider collection interaction

        /// <summary>
        ///  Gets a dictionary of PersistenceProviders
        /// </summary>
        public Dictionary<Guid, ItemCrudProvider> GetPersistenceProviders(ExecutionContext executionContext)
        {
            // Keys each provider by its Id; two providers with the same Id make ToDictionary throw
            // an ArgumentException.
            return ItemPersistenceProviderCollection.Instance
                .GetProviders(executionContext)
                .ToDictionary(pp => pp.Id);
        }

        /// <summary>
        /// Returns the Database provider
        /// </summary>
        /// <returns>
        /// The <see cref="ItemCrudProvider"/>.
        /// </returns>
        public static ItemCrudProvider GetDefault(ExecutionContext executionContext)
        {
            var providers = Instance.GetPersistenceProviders(executionContext);

            // A missing key and a stored null are reported differently: absence raises
            // ProviderException, a null entry raises NullReferenceException.
            if (!providers.ContainsKey(Providers.StandardDatabasePersistenceProvider))
            {
                throw new ProviderException("Could not find the default database provider, please ensure you have all the required DLL's in /bin, and that courier loaded successfully. To debug, turn on debugmode in /config/courier.confg, and examine the /app_data/courier/logs error log files");
            }

            var output = providers[Providers.StandardDatabasePersistenceProvider];
            if (output == null)
            {
                throw new NullReferenceException("No default provider found with key " + Providers.StandardDatabasePersistenceProvider);
            }
            
            // The provider object is changed in place before it is returned, so the returned
            // instance carries the caller's context.
            output.ExecutionContext = executionContext;
            return output;
        }
        #endregion
    }
}
