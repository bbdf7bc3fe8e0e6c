/*
 * Unwraps an AggregateException to the deepest inner exception of the first exception it holds
 * once flattened. Any other exception is returned unchanged.
 */
using System;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Extensions for exception
    /// </summary>
    public static class ExceptionExtensions
    {

        public static Exception GetFirstRealException(this Exception exception)
        {
            Exception result = exception;
            AggregateException ax = exception as AggregateException;
            if (ax != null)
            {
                result = ax.Flatten().InnerException;
                while (result != null && result.InnerException != null)
                {
                    result = result.InnerException;
                }
            }
            // Falls back to the original exception when the flattened aggregate holds no inner
            // exception.
            return result ?? exception;
        }
    }
}
