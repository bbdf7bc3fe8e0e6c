/*
 * A plain exception type that only passes its message to the base Exception.
 */
using System;

namespace Umbraco.Courier.Core.Exceptions
{
    public class UnauthorizedClientException : Exception
    {
        public UnauthorizedClientException(string message)
            : base(message)
        {
                
        }
    }
}
