/*
 * Times a block of work and logs how long it took. A factory method logs a start message right
 * away and returns an instance. The instance's stopwatch starts when the instance is created.
 * Disposing the instance, typically at the end of a using block, passes the elapsed milliseconds
 * to a callback, and that callback logs the completion message with the duration. Trace overloads
 * log at info level and Debug overloads at debug level; one Debug overload logs a warning instead
 * when a threshold is passed.
 */
using System;
using System.Diagnostics;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.Diagnostics
{
    /// <summary>
    /// Provides benchmarking features for Umbraco.
    /// </summary>
    public class CourierBenchmark : IDisposable
    {
        private readonly Action<long> _callback;
        /// <summary>
        /// Started when the field is initialized and never stopped, so the measured time covers
        /// construction through every Dispose call.
        /// </summary>
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Initializes the Benchmark object with a callback.
        /// </summary>
        /// <param name="callback">When Benchmark.Dispose is called, the total elapsed
        /// milliseconds of the lifetime of the Benchmark object is passed
        /// to the callback.</param>
        protected CourierBenchmark(Action<long> callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Exposes the running stopwatch so callers can read intermediate elapsed times before
        /// disposal.
        /// </summary>
        public Stopwatch Stopwatch { get { return _stopwatch; } }

        [Obsolete("Use either TraceDuration or DebugDuration instead of using Start")]
        public static CourierBenchmark Start(Action<long> callback)
        {
            // Logs nothing itself, so any logging is up to the supplied callback.
            return new CourierBenchmark(callback);
        }

        public static CourierBenchmark TraceDuration<T>(Func<string> startMessage, Func<string> completeMessage)
        {
            // Generic overloads pass the type argument on as the logger type for the log entries.
            return TraceDuration(typeof(T), startMessage, completeMessage);
        }

        public static CourierBenchmark TraceDuration(Type loggerType, Func<string> startMessage, Func<string> completeMessage)
        {
            // The start message is built eagerly, but completeMessage is only invoked inside the
            // callback at disposal time.
            var startmessage = startMessage();

            CourierLogHelper.Info(loggerType, startmessage);
            // The completion text is built lazily through a delegate, e.g. "Saved (took 120ms)"
            // for a 120 ms run.
            return new CourierBenchmark(milliseconds => CourierLogHelper.Info(loggerType, () => completeMessage() + " (took " + milliseconds + "ms)"));
        }

        public static CourierBenchmark TraceDuration<T>(string startMessage, string completeMessage)
        {
            return TraceDuration(typeof(T), startMessage, completeMessage);
        }

        public static CourierBenchmark TraceDuration<T>(string startMessage)
        {
            // Without a completion message, "Complete" is used, giving entries like "Complete
            // (took 8ms)".
            return TraceDuration(typeof(T), startMessage, "Complete");
        }

        public static CourierBenchmark TraceDuration(Type loggerType, string startMessage, string completeMessage)
        {
            CourierLogHelper.Info(loggerType, startMessage);
            return new CourierBenchmark(milliseconds => CourierLogHelper.Info(loggerType, () => completeMessage + " (took " + milliseconds + "ms)"));
        }

        public static CourierBenchmark DebugDuration<T>(string startMessage, string completeMessage)
        {
            return DebugDuration(typeof(T), startMessage, completeMessage);
        }

        public static CourierBenchmark DebugDuration<T>(string startMessage)
        {
            return DebugDuration(typeof(T), startMessage, "Complete");
        }

        public static CourierBenchmark DebugDuration<T>(Func<string> startMessage, Func<string> completeMessage)
        {
            return DebugDuration(typeof(T), startMessage, completeMessage);
        }

        public static CourierBenchmark DebugDuration<T>(Func<string> startMessage, Func<string> completeMessage, long warnIfTimeExceeded)
        {
            return DebugDuration(typeof(T), startMessage, completeMessage, warnIfTimeExceeded);
        }

        public static CourierBenchmark DebugDuration(Type loggerType, string startMessage, string completeMessage)
        {
            CourierLogHelper.Debug(loggerType, startMessage);
            return new CourierBenchmark(milliseconds => CourierLogHelper.Debug(loggerType, () => completeMessage + " (took " + milliseconds + "ms)"));
        }

        public static CourierBenchmark DebugDuration(Type loggerType, Func<string> startMessage, Func<string> completeMessage)
        {
            var startmessage = startMessage();

            CourierLogHelper.Debug(loggerType, startmessage);
            return new CourierBenchmark(milliseconds => CourierLogHelper.Debug(loggerType, () => completeMessage() + " (took " + milliseconds + "ms)"));
        }

        public static CourierBenchmark DebugDuration(Type loggerType, Func<string> startMessage,
            Func<string> completeMessage, long warnIfTimeExceeded)
        {
            var startmessage = startMessage();

            CourierLogHelper.Debug(loggerType, startmessage);
            return new CourierBenchmark(milliseconds =>
            {
                // The comparison is strict, so with a threshold of 500 a 500 ms run logs at debug
                // level and a 501 ms run logs a warning.
                if (milliseconds > warnIfTimeExceeded)
                {
                    // The warning path builds its message eagerly, unlike the debug path below.
                    CourierLogHelper.Warn(loggerType, completeMessage() + " (took " + milliseconds + "ms)");
                }
                else
                {
                    CourierLogHelper.Debug(loggerType, () => completeMessage() + " (took " + milliseconds + "ms)");
                }
                
            
            });
        }


        public void Dispose()
        {
            // The stopwatch keeps running, so calling Dispose twice runs the callback twice with
            // the later, larger duration.
            _callback(Stopwatch.ElapsedMilliseconds);
        }
    }
}
