/*
 * Two plain event-argument classes: one carries a settable name string, the other a
 * TaskManager.TaskEntry, and both start unset.
 */
using System;

namespace Umbraco.Courier.Core
{
    public class RevisionFileEventArgs : EventArgs
    {
        public RevisionFileEventArgs()
        { }

        public string Name { get; set; }
    }

    public class TaskEntryEventArgs : EventArgs
    {
        public TaskEntryEventArgs()
        { }

        public TaskManager.TaskEntry Task { get; set; }
    }
}
