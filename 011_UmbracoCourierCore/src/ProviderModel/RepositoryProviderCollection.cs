/*
 * Singleton collection of RepositoryProvider types found by the base constructor's scan, with a
 * GetDefault shortcut for one fixed provider id. Its GetProviders builds new instances on every
 * call instead of caching them in the ExecutionContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.ProviderModel
{
	/// <summary>
	/// Defines a collection of providers.
	/// </summary>
	public sealed class RepositoryProviderCollection : ProviderCollection<RepositoryProvider>
	{
		private RepositoryProviderCollection()
		{

		}

		private static readonly RepositoryProviderCollection SingletonInstance = new RepositoryProviderCollection();
		/// <summary>
		/// Gets the current repository.
		/// </summary>
		/// <value>The current repository.</value>
		public static RepositoryProviderCollection Instance
		{
			get { return SingletonInstance; }
		}

		internal RepositoryProviderCollection(IDictionary<Guid, Type> providerTypes)
            : base(providerTypes)
		{

		}

		/// <summary>
		/// Looks up through Instance rather than this, so an object built with the internal
		/// constructor still reads the singleton's registry.
		/// </summary>
		public RepositoryProvider GetDefault(ExecutionContext executionContext)
		{
			return Instance.GetProvider(new Guid("{E0472598-E73B-11DF-9492-0800200C9A67}"), executionContext);
		}

        /// <summary>
        /// Because nothing is cached here, GetProvider by type name returns a new instance on each
        /// call. The base GetProvider by id still caches the first instance it finds per context.
        /// </summary>
        public override List<RepositoryProvider> GetProviders(ExecutionContext executionContext)
        {
            if (executionContext == null)
            {
                var ex = new ArgumentNullException("executionContext");
                CourierLogHelper.Error<ProviderCollection<RepositoryProvider>>(string.Empty, ex);
                throw ex;
            }

            var providers = ProviderTypes.Select(x => Activator.CreateInstance(x.Value, true) as RepositoryProvider)
                .Where(x => x != null)
                .OrderBy(x => x.Name)
                .ToList();

            //pass in the execution context to each item to facilitate the 
            // correct cache, etc...
            providers.ForEach(x => x.ExecutionContext = executionContext);

            return providers;
        }
	}
}
