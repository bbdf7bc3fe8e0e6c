using System;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// Exception thrown when the GEC encounters an error
    /// </summary>
    public class GlobalExecutionContextException : Exception
    {
        /// <summary>
        /// Constructor exception for GEC initialization error
        /// </summary>
        /// <param name="message">The exception messsage</param>
        public GlobalExecutionContextException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// GlobalExecutionContext NHibernate Session exception
    /// </summary>
    public class NHibernateGlobalSessionException : Exception
    {
        /// <summary>
        /// Constructor exception for GEC initialization error
        /// </summary>
        /// <param name="message">The exception messsage</param>
        public NHibernateGlobalSessionException(string message)
            : base(message)
        {
        }
    }
}
