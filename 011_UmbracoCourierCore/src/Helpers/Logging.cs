/*
 * Writes log messages. Debug-style calls pass through to CourierLogHelper, while timer and error
 * entries are appended as text to files under the configured logs folder. All file writes go
 * through AppendToFile, which holds one shared lock and ignores any failure.
 */
using System;
using System.IO;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.Helpers
{
    [Obsolete("Do not use this logger!!!!! Use CourierLogHelper instead and always")]
    public class Logging
    {
        /// <summary>
        /// Single static lock shared by every caller, so concurrent appends to the same file do not
        /// interleave.
        /// </summary>
        private static object lockObj = new object();

        public static void _Debug(string message)
        {
            CourierLogHelper.Debug<Logging>(() => message);
        }

        public static void RevisionLog(string message)
        {
            CourierLogHelper.Debug<Logging>("RevisionLog :: {0}", () => message);
        }

        public static void _Timer(string message, double ticks)
        {
            // Timer lines are written only in debug mode, and this path does not create the logs
            // folder first.
            if (Settings.DebugMode)
            {
                var logsPath = Context.Current.MapPath(Settings.logsPath);
                var logFile = Path.Combine(logsPath, "log_timer.csv");
                // Commas are stripped from the message so each row keeps exactly two CSV fields,
                // and "####" formats the tick count with no decimal places.
                AppendToFile(logFile, "'" + message.Replace(",", "") + "'," + ticks.ToString("####") + Environment.NewLine);
            }
        }

        public static void _Error (string message)
        {
            Add("Error", message);
        }

        public static void Add(string type, string message)
        {
            try
            {
                var nl = Environment.NewLine;
                var logsPath = Context.Current.MapPath(Settings.logsPath);
                if (!Directory.Exists(logsPath))
                {
                    Directory.CreateDirectory(logsPath);
                }
                // The type picks the file, so _Error ends up in "log_Error.txt".
                var logFile = Path.Combine(logsPath, "log_" + type + ".txt");
                var messageString = DateTime.Now + "; " + message + nl;
                AppendToFile(logFile, messageString);
            }
            catch 
            { 
            }
        }

        public static void AppendToFile(string path, string message)
        {
            try
            {
                lock (lockObj)
                {
                    File.AppendAllText(path, message);
                }
            }
            catch 
            { 
            }
        }
    }
}
