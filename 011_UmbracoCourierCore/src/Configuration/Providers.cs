using System;
using System.Configuration.Provider;

namespace Umbraco.Courier.Core.Configuration 
{
	public class Providers
	{
        /// <summary>
        /// Parsed once, on first use of this class; a malformed configured GUID throws then.
        /// </summary>
        public static Guid StandardDatabasePersistenceProvider = new Guid(Settings.standardDatabasePersistenceProvider);
    }
}
