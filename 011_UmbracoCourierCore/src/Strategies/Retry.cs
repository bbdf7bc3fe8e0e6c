using System;
using System.Collections.Generic;
using System.Threading;

namespace Umbraco.Courier.Core.Strategies
{
    /// <summary>
    /// Retry static used to retry code runs
    /// </summary>
    static class Retry
    {
        /// <summary>
        /// Runs the code in retry mode
        /// </summary>
        /// <param name="action">The action that should be executed inside the retry mode</param>
        /// <param name="retryInterval">The time delay between retries. e.g. 5ms or 1s</param>
        /// <param name="retryCount">Optional. Default 3. The amount of retries it will allow before rethrowing the exception</param>
        public static void Do(Action action, TimeSpan retryInterval, int retryCount = 3)
        {
            // Wraps the action as a function that returns null, so both overloads share one retry
            // loop.
            Do<object>(() =>
            {
                action();
                return null;
            }, retryInterval, retryCount);
        }

        /// <summary>
        /// Runs the code in retry mode
        /// </summary>
        /// <param name="action">The action that should be executed inside the retry mode</param>
        /// <param name="retryInterval">The time delay between retries. e.g. 5ms or 1s</param>
        /// <param name="retryCount">Optional. Default 3. The amount of retries it will allow before rethrowing the exception</param>
        public static T Do<T>(Func<T> action, TimeSpan retryInterval, int retryCount = 3)
        {
            // retryCount is the total number of attempts, not extra retries. With 3 and one
            // second, the action runs up to three times with two one-second waits between them.
            var exceptions = new List<Exception>();

            for (int retry = 0; retry < retryCount; retry++)
            {
                try
                {
                    // There is no sleep before the first attempt.
                    if (retry > 0)
                    {
                        Thread.Sleep(retryInterval);
                    }
                    return action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            // Reached after every attempt has failed. With a retryCount of zero or less it is
            // reached at once, and the aggregate holds no exceptions.
            throw new AggregateException(exceptions);
        }
    }
}
