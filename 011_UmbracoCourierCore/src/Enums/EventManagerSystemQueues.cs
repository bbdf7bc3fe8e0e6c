using System;

namespace Umbraco.Courier.Core.Enums
{
    /// <summary>
    /// Named queues whose queued events run when that stage finishes.
    /// </summary>
    /// <remarks>
    /// Flags, so an item provider can name several queues; the event then runs at the earliest
    /// stage among them (StageOf). Instant runs the event at once. Only names are persisted.
    /// </remarks>
    [Flags]
    public enum EventManagerSystemQueues
    {
        PackagingComplete = 1,
        ExtractionComplete = 2,
        PostProcessingComplete = 4,
        DBTransactionComplete = 8,
        DeploymentComplete = 16,
        // Added for 014's item providers; each runs at the stage StageOf gives.
        Instant = 32,
        BackOfficeBeforeInstall = 64,
        Poststep = 128,
        Dependancy = 256,
        Managable = 512,
        RebuildContentAndMediaXml = 1024,
        Cleanup = 2048,
        JobScheduler = 4096,
    }

    public static class EventManagerSystemQueuesExtensions
    {
        /// <summary>
        /// The stage (one of the five queues the extraction runs) at which an event queued on
        /// these flags runs: the earliest stage among the flags set. PackagingComplete alone
        /// stays PackagingComplete (never run by the extraction).
        /// </summary>
        public static EventManagerSystemQueues StageOf(this EventManagerSystemQueues queue)
        {
            if ((queue & (EventManagerSystemQueues.ExtractionComplete | EventManagerSystemQueues.BackOfficeBeforeInstall | EventManagerSystemQueues.Instant)) != 0)
                return EventManagerSystemQueues.ExtractionComplete;
            if ((queue & (EventManagerSystemQueues.PostProcessingComplete | EventManagerSystemQueues.Poststep)) != 0)
                return EventManagerSystemQueues.PostProcessingComplete;
            if ((queue & (EventManagerSystemQueues.DBTransactionComplete | EventManagerSystemQueues.Dependancy | EventManagerSystemQueues.Managable | EventManagerSystemQueues.RebuildContentAndMediaXml)) != 0)
                return EventManagerSystemQueues.DBTransactionComplete;
            if ((queue & (EventManagerSystemQueues.DeploymentComplete | EventManagerSystemQueues.Cleanup | EventManagerSystemQueues.JobScheduler)) != 0)
                return EventManagerSystemQueues.DeploymentComplete;
            if (queue == EventManagerSystemQueues.PackagingComplete)
                return EventManagerSystemQueues.PackagingComplete;
            return EventManagerSystemQueues.DeploymentComplete;
        }
    }
}
