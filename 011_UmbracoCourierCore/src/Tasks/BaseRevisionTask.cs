/*
 * Base for revision tasks. It holds the execution context and the source and destination
 * repositories, and keeps progress counters and activity text that callers can read while the task
 * runs. Dispose records the completion time and then releases both repositories and the context.
 * Run and Cancel do nothing here, so derived tasks override them to do their work.
 */
using System;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.Tasks
{
    public class BaseRevisionTask : IRevisionTask
    {
        public BaseRevisionTask(ExecutionContext executionContext, Repository source, Repository destination)
        {
            // All three arguments are required, and a null one throws ArgumentNullException with
            // that argument's name.
            if (executionContext == null) throw new ArgumentNullException("executionContext");
            if (source == null) throw new ArgumentNullException("source");
            if (destination == null) throw new ArgumentNullException("destination");

            this.ExecutionContext = executionContext;
            this.Source = source;
            this.Destination = destination;
            // Defaults to false; derived tasks set it to true in their own constructors.
            ByPassQueue = false;
        }

        /// <summary>
        /// Gets or sets the RevisionAlias identifier
        /// </summary>
        public string RevisionAlias { get; set; }

        /// <summary>
        /// Gets or sets TimeStamp.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets Completed.
        /// </summary>
        public DateTime Completed { get; protected set; }

        /// <summary>
        /// Gets or sets TotalRevisionItems.
        /// </summary>
        public int TotalRevisionItems { get; set; }

        /// <summary>
        /// Gets or sets CompletedRevisionItems.
        /// </summary>
        public int CompletedRevisionItems { get; set; }

        public string CurrentActivity { get; set; }

        public Guid UniqueId { get; set; }

        public virtual void Cancel()
        {}

        public virtual void Run()
        {}

        public virtual void Dispose()
        {
            // Completed holds the time of disposal, not the time Run returned.
            Completed = DateTime.Now;

            // Each repository is disposed inside its own try block, so an error from Source is
            // only logged and Destination and the context are still disposed.
            try
            {
                Source.Dispose();
            }
            catch (Exception e)
            {
                CourierLogHelper.Error<BaseRevisionTask>(string.Format("Error disposing Source {0}", Source.GetType()),
                                                         e);
            }
            try
            {
                Destination.Dispose();
            }
            catch (Exception e)
            {
                CourierLogHelper.Error<BaseRevisionTask>(string.Format("Error disposing Destination {0}", Destination.GetType()),
                                                         e);
            }
            // This call sits outside any try block, so an exception from it reaches the caller
            // after both repositories have been handled.
            ExecutionContext.Dispose();
        }

        public ExecutionContext ExecutionContext { get; private set; }
        public Repository Source { get; private set; }
        public Repository Destination { get; private set; }
        public string TaskDescription { get; set; }
        public bool ByPassQueue { get; set; }
    }
}
