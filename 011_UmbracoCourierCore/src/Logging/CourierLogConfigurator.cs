/*
 * Finds or creates the log4net repository named by CourierLogHelper.LogRepositoryName and loads a
 * configuration into it. Configure resets the repository first. A custom config file, when one
 * exists, takes priority; otherwise the given XML string is used, or a built-in resource chosen by
 * a compatibility flag.
 */
using System.Collections;
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.Core.Logging
{
    internal class CourierLogConfigurator
    {
        public ILoggerRepository LoggerRepository { get; private set; }
        /// <summary>
        /// Static, so every instance in the AppDomain waits on the same lock while it looks up or
        /// creates the repository.
        /// </summary>
        private static readonly object Locker = new object();

        public CourierLogConfigurator()
        {
            // make sure we configure one and only once, even if several AppDomains ie. SQLCE databases
            lock (Locker)
            {
                // An existing repository is reused by name, so a second configurator works on the
                // same repository as the first instead of trying to create a duplicate.
                LoggerRepository = log4net.Core.LoggerManager.RepositorySelector.ExistsRepository(CourierLogHelper.LogRepositoryName)
                    ? LogManager.GetRepository(CourierLogHelper.LogRepositoryName)
                    : LogManager.CreateRepository(CourierLogHelper.LogRepositoryName);
            }
        }

        /// <summary>
        /// A null argument selects a built-in configuration, but a custom file on disk overrides
        /// both that and any string passed in.
        /// </summary>
        public ICollection Configure(string configString = null)
        {
            // reset
            LoggerRepository.ResetConfiguration();

            //Use default is not specified
            if (configString == null)
            {
                // The parallel forwarding appender setting decides between the default and the
                // legacy resource configuration.
                configString = (UmbracoCompatibilityHelper.UsesParallelForwardingAppenderLogger
                                    ? Resources.DefaultLog4NetConfig
                                    : Resources.LegacyLog4NetConfig);
            }

            string logFilePath = IO.MapPath("~/Config/courier.log4net.config", true, "");
            if (IO.FileExists(logFilePath))
            {
                //Is there a custom log4net.config?
                return XmlConfigurator.Configure(LoggerRepository, new FileInfo(logFilePath));
            }

            // The XML string is encoded as UTF-8 and read from memory, and the stream is disposed
            // once log4net has parsed it.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(configString)))
            {
                // else use string
                return XmlConfigurator.Configure(LoggerRepository, stream);
            }
        }
    }
}
