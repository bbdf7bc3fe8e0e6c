// Stand-in for the CMS host (v7 era): logging over log4net into App_Data/Logs. Not the host itself.
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Layout;

namespace Umbraco.Core.Logging
{
    public interface ILogger
    {
        void Error(Type callingType, string message, Exception exception);
        void Info(Type callingType, string message);
        void Debug(Type callingType, string message);
    }

    /// <summary>The host's logger; its constructor is internal (012 builds one by reflection).</summary>
    public class Logger : ILogger
    {
        internal Logger() { }
        public void Error(Type callingType, string message, Exception exception) { LogManager.GetLogger(callingType).Error(message, exception); }
        public void Info(Type callingType, string message) { LogManager.GetLogger(callingType).Info(message); }
        public void Debug(Type callingType, string message) { LogManager.GetLogger(callingType).Debug(message); }
    }

    public static class LogHelper
    {
        internal static void Configure(string folder)
        {
            Directory.CreateDirectory(folder);
            // This stub writes one fixed file appender, while Umbraco reads its log4net setup from
            // config/log4net.config.
            var appender = new FileAppender
            {
                File = Path.Combine(folder, "UmbracoTraceLog.txt"),
                AppendToFile = true,
                Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception"),
                LockingModel = new FileAppender.MinimalLock()
            };
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly), appender);
        }

        public static void Error<T>(string message, Exception exception) { LogManager.GetLogger(typeof(T)).Error(message, exception); }
        public static void Info<T>(string message) { LogManager.GetLogger(typeof(T)).Info(message); }
        public static void Debug<T>(string message) { LogManager.GetLogger(typeof(T)).Debug(message); }
    }
}
