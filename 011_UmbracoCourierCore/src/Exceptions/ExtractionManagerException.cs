using System;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// ExtractionManagerException
    /// </summary>
    public class ExtractionManagerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtractionManagerException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ExtractionManagerException(string message)
            : base(message)
        { }         /// <summary>
        /// Initializes a new instance of the <see cref="ExtractionManagerException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public ExtractionManagerException(string message, Exception exception)
            : base(message, exception)
        { }
    }
}
