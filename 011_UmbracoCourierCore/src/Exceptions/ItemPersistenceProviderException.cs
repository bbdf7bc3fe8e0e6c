using System;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// ItemPersistenceProviderException
    /// </summary>
    public class ItemPersistenceProviderException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPersistenceProviderException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ItemPersistenceProviderException(string message)
            : base(message)
        { }
    }
}
