/*
 * Wraps several revision tasks as one IRevisionTask that runs them in array order on the calling
 * thread, so an exception from one task leaves the later ones unrun. Most progress properties
 * forward to the current task, which _currentIndex tracks and Run advances; before Run, they reach
 * the first task. TimeStamp is set on every task, UniqueId is this list's own fixed Guid, and
 * Dispose stamps Completed and then disposes each task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.Interfaces;

namespace Umbraco.Courier.Core.Tasks
{
    /// <summary>
    /// A collection of revision tasks that can run in sequential order
    /// </summary>
    /// <remarks>
    /// Represents a group of revision tasks that cannot be run simultaneously with each other
    /// If one task fails, no other task will be processed
    /// </remarks>
    public class SequentialRevisionTaskList : IRevisionTask
    {
        public SequentialRevisionTaskList(IEnumerable<IRevisionTask> tasks)
        {
            _uniqueId = Guid.NewGuid();
            // Null entries are dropped before the emptiness check, so a sequence of only nulls
            // also throws. The array is built once, so later changes to the source sequence are
            // not seen.
            Tasks = tasks.Where(x => x != null).ToArray();
            if (Tasks.Length == 0)
            {
                throw new InvalidOperationException("At least one task must be passed to the constructor");
            }
            
        }

        private int _currentIndex;
        private readonly Guid _uniqueId;

        /// <summary>
        /// The tasks contained in this task list
        /// </summary>
        public IRevisionTask[] Tasks { get; private set; }

        public void Run()
        {
            for (var index = 0; index < this.Tasks.Length; index++)
            {
                // Set before the task runs so that property reads during its run reach that task.
                // After Run ends, it stays on the last index.
                this._currentIndex = index;
                var task = Tasks[index];
                task.Run();
            }
        }

        public string RevisionAlias
        {
            get { return this.Tasks[this._currentIndex].RevisionAlias; }
            set { this.Tasks[this._currentIndex].RevisionAlias = value; }
        }

        public DateTime TimeStamp
        {
            get { return this.Tasks[this._currentIndex].TimeStamp; }
            set
            {
                // Unlike the other setters, this one writes to every task, so a timestamp assigned
                // before Run reaches tasks that are not yet current.
                foreach (var t in this.Tasks)
                    t.TimeStamp = value;
            }
        }

        public int TotalRevisionItems
        {
            get { return this.Tasks[this._currentIndex].TotalRevisionItems; }
            set { this.Tasks[this._currentIndex].TotalRevisionItems = value; }
        }

        public int CompletedRevisionItems
        {
            get { return this.Tasks[this._currentIndex].CompletedRevisionItems; }
            set { this.Tasks[this._currentIndex].CompletedRevisionItems = value; }
        }

        public string CurrentActivity
        {
            get { return this.Tasks[this._currentIndex].CurrentActivity; }
            set { this.Tasks[this._currentIndex].CurrentActivity = value; }
        }

        public bool ByPassQueue
        {
            get { return this.Tasks[this._currentIndex].ByPassQueue; }
            set { this.Tasks[this._currentIndex].ByPassQueue = value; }
        }

        public Guid UniqueId
        {
            get { return this._uniqueId; }
            set
            {
                throw new NotSupportedException("Cannot set the UniqueId of this type of task");
            }
        }

        public string TaskDescription
        {
            get { return this.Tasks[this._currentIndex].TaskDescription; }
            set { this.Tasks[this._currentIndex].TaskDescription = value; }
        }

        public void Cancel()
        {
        }

        public DateTime Completed { get; private set; }

        /// <summary>
        /// Completed is stamped before any task is disposed.
        /// </summary>
        public void Dispose()
        {
            this.Completed = DateTime.Now;
            foreach (var t in Tasks)
                t.Dispose();
        }
    }
}
