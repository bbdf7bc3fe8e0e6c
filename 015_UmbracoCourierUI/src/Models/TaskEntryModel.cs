/*
 * A plain, settable copy of a TaskManager.TaskEntry, with the exception reduced to text.
 */
using System;

namespace Umbraco.Courier.UI.Models
{
    using Umbraco.Courier.Core;

    public class TaskEntryModel
    {
        public string State { get; set; }

        public Guid UniqueId { get; set; }

        public string User { get; set; }

        public DateTime TimeStamp { get; set; }

        public DateTime Completed { get; set; }

        public string TaskType { get; set; }

        public string Message { get; set; }

        public string RevisionAlias { get; set; }

        public int Progress { get; set; }

        public string FriendlyName { get; set; }

        /// <summary>
        /// Holds the exception's ToString() text, or an empty string when the entry has no
        /// exception.
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Copies each field one to one. The only conversion is Exception: null becomes
        /// string.Empty, otherwise its ToString() output, which includes the type, message and
        /// stack trace.
        /// </summary>
        public static TaskEntryModel FromTaskEntry(TaskManager.TaskEntry entry)
        {
            return new TaskEntryModel
                       {
                           UniqueId = entry.UniqueId,
                           Completed = entry.Completed,
                           FriendlyName = entry.FriendlyName,
                           Message = entry.Message,
                           Progress = entry.Progress,
                           RevisionAlias = entry.RevisionAlias,
                           State = entry.State,
                           TaskType = entry.TaskType,
                           TimeStamp = entry.TimeStamp,
                           User = entry.User,
                           Exception = entry.Exception == null ? string.Empty : entry.Exception.ToString()
                       };
        }
    }
}
