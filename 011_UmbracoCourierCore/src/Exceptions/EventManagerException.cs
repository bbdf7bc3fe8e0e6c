using System;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// EventManagerException
    /// </summary>
    public class EventManagerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventManagerException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public EventManagerException(string message)
            : base(message)
        { }
    }
}
