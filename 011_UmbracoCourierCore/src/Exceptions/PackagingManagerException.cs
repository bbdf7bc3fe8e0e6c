using System;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// PackagingManagerException
    /// </summary>
    public class PackagingManagerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackagingManagerException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PackagingManagerException(string message)
            : base(message)
        { }         /// <summary>
        /// Initializes a new instance of the <see cref="PackagingManagerException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public PackagingManagerException(string message, Exception exception)
            : base(message, exception)
        { }
    }
}
