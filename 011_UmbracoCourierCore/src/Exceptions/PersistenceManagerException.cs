using System;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// PersistenceManagerException
    /// </summary>
    public class PersistenceManagerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersistenceManagerException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PersistenceManagerException(string message)
            : base(message)
        { }
    }
}
