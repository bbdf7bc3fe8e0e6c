using System;
using System.Linq;
using System.Threading;
using Umbraco.Courier.Core.Common.Extensions;
using log4net;
using log4net.Core;
using log4net.Repository;

namespace Umbraco.Courier.Core.Logging
{
    /// <summary>
    /// A singleton logging helper class to access common log methods
    /// </summary>
    public static class CourierLogHelper
    {
        public const string LogRepositoryName = "Umbraco.Courier";

        /// <summary>
        /// Created once by the static constructor and shared by every log call.
        /// </summary>
        private static readonly CourierLogConfigurator Configurator;

        /// <summary>
        /// Configuring here ensures the repository has appenders before the first message, even
        /// when nothing reconfigures it later.
        /// </summary>
        static CourierLogHelper()
        {
            // initialize the singleton
            Configurator = new CourierLogConfigurator();
            // bootstrap to ensure it is always configured
            // but with the default container config from resources
            Configurator.Configure();
        }

        /// <summary>
        /// Re-runs configuration, so a config file added since startup is picked up.
        /// </summary>
        internal static void ReConfigure()
        {
            Configurator.Configure();
        }

        /// <summary>
        /// The given XML is ignored when the custom config file exists.
        /// </summary>
        internal static void ReConfigure(string xmlConfig)
        {
            Configurator.Configure(xmlConfig);
        }

        #region Private instance methods
        internal static ILog LoggerFor<T>()
        {
            return log4net.LogManager.GetLogger(LogRepositoryName, typeof(T));
        }

        internal static ILog LoggerFor(object getTypeFromInstance)
        {
            if (getTypeFromInstance == null) throw new ArgumentNullException("getTypeFromInstance");
            return log4net.LogManager.GetLogger(LogRepositoryName, getTypeFromInstance.GetType());
        }
        #endregion

        /// <summary>
        /// Method to consistently prefix the current thread ID to the log
        /// </summary>
        private static string PrefixThreadId(string generateMessageFormat)
        {
            // For example, thread 7 and message "Saved" give "[Thread 7] Saved". Braces in the
            // message stay in place, so the Format variants still use the caller's placeholders.
            return string.Format("[Thread {0}] {1}", Thread.CurrentThread.ManagedThreadId, generateMessageFormat);
        }

        public static void Error<T>(string message, Exception exception)
        {
            Error(typeof(T), message, exception);
        }

        public static void Error(Type callingType, string message, Exception exception)
        {
            ILog logger = log4net.LogManager.GetLogger(LogRepositoryName, callingType);

            if( logger != null )
            {
                logger.Error(PrefixThreadId(message), exception);
            }
        }

        /// <summary>
        /// Format items are delegates, so their values are computed only when warnings are enabled.
        /// </summary>
        public static void Warn(Type callingType, string message, params Func<object>[] formatItems)
        {
            if (callingType == null) throw new ArgumentNullException("callingType");
            // An empty or whitespace message is rejected with ArgumentNullException, not
            // ArgumentException.
            if (message.IsNullOrWhiteSpace()) throw new ArgumentNullException("message");
            ILog logger = log4net.LogManager.GetLogger(LogRepositoryName, callingType);
            if (logger == null || !logger.IsWarnEnabled)
                return;

            // A null formatItems array would throw here, as it would in the other Format variants.
            logger.WarnFormat(PrefixThreadId(message), formatItems.Select(x => x.Invoke()).ToArray());
        }

        public static void WarnWithException(Type callingType, string message, Exception e, params Func<object>[] formatItems)
        {
            if (callingType == null) throw new ArgumentNullException("callingType");
            if (e == null) throw new ArgumentNullException("e");
            if (message.IsNullOrWhiteSpace()) throw new ArgumentNullException("message");
            ILog logger = log4net.LogManager.GetLogger(LogRepositoryName, callingType);
            if (logger == null || !logger.IsWarnEnabled)
                return;

            var formatted = formatItems.Select(x => x.Invoke()).ToArray();
            // The exception text is appended to the format string, so any braces it contains are
            // read as placeholders by WarnFormat and can make formatting fail.
            logger.WarnFormat(PrefixThreadId(message) + ". Exception: " + e, formatted);
        }

        public static void Warn<T>(string message, params Func<object>[] formatItems)
        {
            Warn(typeof(T), message, formatItems);
        }

        public static void WarnWithException<T>(string message, Exception e, params Func<object>[] formatItems)
        {
            WarnWithException(typeof(T), message, e, formatItems);
        }

        #region Info
        /// <summary>
        /// Logs an Info message
        /// </summary>
        /// <typeparam name="T">Defines the type to log for</typeparam>
        /// <param name="generateMessage">A function returning the message to debug</param>
        public static void Info<T>(Func<string> generateMessage)
        {
            Info(typeof(T), generateMessage);
        }

        /// <summary>
        /// Logs an Info message
        /// </summary>
        /// <param name="callingType">Defines the type to log for</param>
        /// <param name="generateMessage">A function returning the message to debug</param>
        public static void Info(Type callingType, Func<string> generateMessage)
        {
            // No null check on callingType here, unlike Warn; the result depends on what log4net
            // does with a null type.
            ILog logger = log4net.LogManager.GetLogger(LogRepositoryName, callingType);
            if (logger == null || !logger.IsInfoEnabled)
                return;

            // The message delegate runs only after the level check, so expensive messages cost
            // nothing when Info is off.
            logger.Info(PrefixThreadId(generateMessage()));
        }

        public static void Info(Type type, string generateMessageFormat, params Func<object>[] formatItems)
        {
            ILog logger = log4net.LogManager.GetLogger(LogRepositoryName, type);
            if (logger == null || !logger.IsInfoEnabled)
                return;

            var formatted = formatItems.Select(x => x.Invoke()).ToArray();
            logger.InfoFormat(PrefixThreadId(generateMessageFormat), formatted);
        }

        /// <summary>
        /// Logs an info message using string formatting
        /// </summary>
        /// <typeparam name="T">Defines the type to log for</typeparam>
        /// <param name="generateMessageFormat"></param>
        /// <param name="formatItems"></param>
        public static void Info<T>(string generateMessageFormat, params Func<object>[] formatItems)
        {
            Info(typeof(T), generateMessageFormat, formatItems);
        }
        #endregion

        #region Debug
        /// <summary>
        /// Logs a Debug message
        /// </summary>
        /// <typeparam name="T">Defines the type to log for</typeparam>
        /// <param name="generateMessage">A function returning the message to debug</param>
        public static void Debug<T>(Func<string> generateMessage)
        {
            Debug(typeof(T), generateMessage);
        }

        /// <summary>
        /// Logs a Debug message
        /// </summary>
        /// <param name="callingType">Defines the type to log for</param>
        /// <param name="generateMessage">A method to generate the message</param>
        public static void Debug(Type callingType, Func<string> generateMessage)
        {
            ILog logger = log4net.LogManager.GetLogger(LogRepositoryName,callingType);
            if (logger == null || !logger.IsDebugEnabled)
                return;

            // Like Info, the delegate is invoked only when Debug is enabled.
            logger.Debug(PrefixThreadId(generateMessage()));
        }

        public static void Debug(Type type, string generateMessageFormat, params Func<object>[] formatItems)
        {
            ILog logger = log4net.LogManager.GetLogger(LogRepositoryName, type);
            if (logger == null || !logger.IsDebugEnabled)
                return;

            var formatted = formatItems.Select(x => x.Invoke()).ToArray();
            logger.DebugFormat(PrefixThreadId(generateMessageFormat), formatted);
        }

        /// <summary>
        /// Logs a debug message using string formatting
        /// </summary>
        /// <typeparam name="T">Defines the type to log for</typeparam>
        /// <param name="generateMessageFormat"></param>
        /// <param name="formatItems"></param>
        public static void Debug<T>(string generateMessageFormat, params Func<object>[] formatItems)
        {
            Debug(typeof(T), generateMessageFormat, formatItems);
        }
        #endregion

    }
}
