/*
 * Routes revision-log messages to CourierLogHelper as "category: message" text. The logging source
 * is the sender's runtime type, or RevisionLog itself when there is no sender. One shared instance
 * serves all callers and keeps no state of its own.
 */
using System;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.Diagnostics.Logging
{
    /// <summary>
    /// The revision log of an execution context: a thin wrapper over CourierLogHelper.
    /// </summary>
    public class RevisionLog
    {
        private static readonly RevisionLog _instance = new RevisionLog();

        public static RevisionLog Instance
        {
            get { return _instance; }
        }

        public void Warning(object sender, string category, string message)
        {
            CourierLogHelper.Warn(TypeOf(sender), "{0}", () => category + ": " + message);
        }

        public void Success(object sender, string category, string message)
        {
            CourierLogHelper.Info(TypeOf(sender), "{0}", () => category + ": " + message);
        }

        /// <summary>
        /// Warning goes to Warn, Error goes to Error with no exception, and every other kind,
        /// success entries included, goes to Info. When an item is given, its name and id are
        /// appended in brackets, as in "Publish: done (Home, id)".
        /// </summary>
        public void AddItemEntry(Item item, Type type, string category, string message, LogItemEntryType kind)
        {
            type = type ?? typeof(RevisionLog);
            var text = category + ": " + message + (item == null ? "" : " (" + item.Name + ", " + item.ItemId + ")");
            switch (kind)
            {
                case LogItemEntryType.Warning:
                    CourierLogHelper.Warn(type, "{0}", () => text);
                    break;
                case LogItemEntryType.Error:
                    CourierLogHelper.Error(type, text, null);
                    break;
                default:
                    CourierLogHelper.Info(type, "{0}", () => text);
                    break;
            }
        }

        private static Type TypeOf(object sender)
        {
            return sender == null ? typeof(RevisionLog) : sender.GetType();
        }
    }
}
