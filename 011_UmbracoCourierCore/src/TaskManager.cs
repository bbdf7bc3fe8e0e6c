/*
 * Tracks revision tasks through three dictionaries, queued, current and processed, keyed by the
 * task's UniqueId, and exposes them as read-only views. Add validates and formats a task, records
 * a pending entry, and hands it to the main runner or, when ByPassQueue is set, to the secondary
 * runner. The runners' TaskStarting, TaskCompleted, TaskError and TaskCancelled events move the
 * entry along. A pending entry moves from queued to current, and then from current into processed
 * as a completed, error or cancelled entry. Each step raises a matching public event. A
 * self-rearming timer prunes processed entries, and GetSuccessfulProcessedTasks turns any recorded
 * errors back into exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Tasks;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Sealed and reachable through the static Instance, which wires both runners once. Every
    /// handler runs on whichever thread the runner raises its events from, so all bookkeeping uses
    /// ConcurrentDictionary.
    /// </summary>
    public sealed class TaskManager : IDisposable
    {
        /// <summary>
        /// Stores the current main tasks
        /// </summary>
        private readonly BackgroundTaskRunner<IRevisionTask> _mainTasks;

        /// <summary>
        /// Stores the current secondary tasks
        /// </summary>
        private readonly BackgroundTaskRunner<IRevisionTask> _secondaryTasks;

        /// <summary>
        /// One-shot timer that is re-armed from its own callback, so pruning runs never overlap.
        /// </summary>
        private readonly System.Threading.Timer _timer;

        /// <summary>
        /// Each wrapper is given a lambda returning the live internal dictionary, so callers see
        /// current contents without being able to change them.
        /// </summary>
        private readonly ReadOnlyDictionaryWrapper<Guid, TaskEntry> _queuedTasksReadOnly;
        private readonly ReadOnlyDictionaryWrapper<Guid, TaskEntry> _processedTasksReadOnly;
        private readonly ReadOnlyDictionaryWrapper<Guid, IRevisionTask> _currentTasksReadOnly;

        /// <summary>
        /// Stores the queued tasks
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskEntry> _queuedTasks = new ConcurrentDictionary<Guid, TaskEntry>();
        /// <summary>
        /// Holds entries from Add until the runner reports that the task is starting.
        /// </summary>
        public IReadOnlyDictionary<Guid, TaskEntry> QueuedTasks { get { return _queuedTasksReadOnly; } }
        private ConcurrentDictionary<Guid, TaskEntry> QueuedTasksInternal => _queuedTasks;

        /// <summary>
        /// Stores the processed tasks
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskEntry> _processedTasks = new ConcurrentDictionary<Guid, TaskEntry>();

        /// <summary>
        /// Returns any successfully processed tasks with the most recent ones first
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// If there is a single error this will throw the exception, if there are multiple errors, this will throw
        /// an AggregateException with the inner exceptions containing all of the erroneous tasks.
        /// </remarks>
        public IEnumerable<TaskEntry> GetSuccessfulProcessedTasks()
        {
            // Snapshots the processed entries newest first by TimeStamp, so later removals by the
            // timer cannot change the list being returned.
            var mostRecentFirst = ProcessedTasks.Values.OrderByDescending(x => x.TimeStamp.Ticks).ToList();

            //check for errors first
            var exceptions = new List<Exception>();
            // The prefix has no trailing space, so the names follow the colon directly.
            var resultError = new StringBuilder("Errors occurred in tasks:");
            var errors = mostRecentFirst.Where(x => x.Exception != null).ToArray();
            foreach (var error in errors)
            {
                // Every name gets a trailing ", ", which the multi-error path trims away. For
                // example, errors in "A" and "B" give "Errors occurred in tasks:A, B. Check log
                // for full details."
                resultError.Append(error.FriendlyName);
                resultError.Append(", ");
                exceptions.Add(error.ExceptionInfo.SourceException);
            }
            //if there's errors, throw them vs returning
            if (errors.Length == 1)
            {
                // A single error is rethrown through its captured ExceptionDispatchInfo, which
                // keeps the original stack trace. The return after it only satisfies the compiler.
                errors[0].ExceptionInfo.Throw();
                return null;
            }
            // Counts match errors.Length, so this covers two or more errors. All of their source
            // exceptions become the inner exceptions.
            if (exceptions.Count > 1)
            {
                throw new AggregateException(resultError.ToString().TrimEnd(',', ' ') + ". Check log for full details.", exceptions);
            }
            // With no errors, every processed entry is returned, including cancelled ones as well
            // as completed ones.
            return mostRecentFirst;
        }

        /// <summary>
        /// Stores the current tasks
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IRevisionTask> _currentTasks = new ConcurrentDictionary<Guid, IRevisionTask>();
        public IReadOnlyDictionary<Guid, TaskEntry> ProcessedTasks { get { return _processedTasksReadOnly; } }
        private ConcurrentDictionary<Guid, TaskEntry> ProcessedTasksInternal => _processedTasks;
        public IReadOnlyDictionary<Guid, IRevisionTask> CurrentTasks { get { return _currentTasksReadOnly; } }
        private ConcurrentDictionary<Guid, IRevisionTask> CurrentTasksInternal => _currentTasks;

        /// <summary>
        /// Fails fast on null runners before anything is subscribed. Both runners feed the same
        /// four handlers, so a task's lifecycle is tracked identically whichever queue ran it.
        /// </summary>
        internal TaskManager(BackgroundTaskRunner<IRevisionTask> mainTasks, BackgroundTaskRunner<IRevisionTask> secondaryTasks)
        {
            if (mainTasks == null) throw new ArgumentNullException("mainTasks");
            if (secondaryTasks == null) throw new ArgumentNullException("secondaryTasks");
            // Created without a due time, so it stays idle until the Change call at the end of the
            // constructor.
            _timer = new System.Threading.Timer((_) => { ClearCompletedOnInterval(); });
            _mainTasks = mainTasks;
            _secondaryTasks = secondaryTasks;

            // Read-only views are built before the event subscriptions, so they already exist when
            // a runner first raises an event.
            _currentTasksReadOnly = new ReadOnlyDictionaryWrapper<Guid, IRevisionTask>(() => CurrentTasksInternal);
            _processedTasksReadOnly = new ReadOnlyDictionaryWrapper<Guid, TaskEntry>(() => ProcessedTasksInternal);
            _queuedTasksReadOnly = new ReadOnlyDictionaryWrapper<Guid, TaskEntry>(() => QueuedTasksInternal);

            _mainTasks.TaskStarting += OnTaskStarting;
            _secondaryTasks.TaskStarting += OnTaskStarting;
            _mainTasks.TaskError += OnTaskError;
            _secondaryTasks.TaskError += OnTaskError;
            _mainTasks.TaskCompleted += OnTaskCompleted;
            _secondaryTasks.TaskCompleted += OnTaskCompleted;
            _mainTasks.TaskCancelled += OnTaskCancelled;
            _secondaryTasks.TaskCancelled += OnTaskCancelled;
            // A zero period makes the timer fire once, one minute from now.
            // ClearCompletedOnInterval schedules the next run.
            _timer.Change(TimeSpan.FromMinutes(1), TimeSpan.Zero);
        }

        /// <summary>
        /// Drops processed entries whose Completed time is more than two minutes old, then re-arms
        /// for another minute. An entry completed at 10:00:30 survives a 10:02:00 sweep (1.5
        /// minutes) and is removed at the 10:03:00 sweep (2.5 minutes).
        /// </summary>
        private void ClearCompletedOnInterval()
        {
            ClearProcessed(TimeSpan.FromMinutes(2));
            _timer.Change(TimeSpan.FromMinutes(1), TimeSpan.Zero);
        }



        /// <summary>
        /// Records the cancellation in processed before calling Cancel and raising Cancelled, then
        /// drops the task from current. The queued entry is not touched here.
        /// </summary>
        void OnTaskCancelled(object sender, TaskEventArgs<IRevisionTask> args)
        {
            var taskEntry = new TaskEntry
            {
                State = "cancelled",
                Message = "Cancelled by user",
                UniqueId = args.Task.UniqueId,
                RevisionAlias = args.Task.RevisionAlias,
                FriendlyName = args.Task.TaskDescription,
                TaskType = args.Task.GetType().ToString(),
                TimeStamp = args.Task.TimeStamp,
                Completed = args.Task.Completed
            };

            // TryAdd fails when an entry with this UniqueId is already in processed. The task is
            // then only logged and still cancelled.
            if (!ProcessedTasksInternal.TryAdd(taskEntry.UniqueId, taskEntry))
            {
                // This means that it is not in the processedTasks list, which means we cant properly remove/refresh the list in the UI
                // for now log
                CourierLogHelper.Warn<TaskManager>("OnTaskCancelled: Could not add this task to the processed task list! This may affect the UI and it will be out of sync.");
            }
            args.Task.Cancel();
            Cancelled.Raise(this, new TaskEntryEventArgs { Task = taskEntry });

            IRevisionTask _;
            TryRemove(CurrentTasksInternal, args.Task.UniqueId, out _,
                "OnTaskCancelled: Could not remove this task to the current task list! This may affect the UI and it will be out of sync.");
        }

        /// <summary>
        /// Completed is raised before the entry is added to processed. A handler reading
        /// ProcessedTasks at that moment does not yet see this task.
        /// </summary>
        private void OnTaskCompleted(object sender, TaskEventArgs<IRevisionTask> args)
        {
            var taskEntry = new TaskEntry
            {
                State = "completed",
                Message = "Completed on: " + args.Task.Completed,
                UniqueId = args.Task.UniqueId,
                TaskType = args.Task.GetType().ToString(),
                FriendlyName = args.Task.TaskDescription,
                RevisionAlias = args.Task.RevisionAlias,
                TimeStamp = args.Task.TimeStamp,
                Completed = args.Task.Completed
            };

            Completed.Raise(this, new TaskEntryEventArgs { Task = taskEntry });
            CourierLogHelper.Info<TaskManager>("Completed " + args.Task.GetType().Name + " with id: " + args.Task.UniqueId);

            // A duplicate UniqueId leaves the older processed entry in place; only a warning is
            // logged.
            if (!ProcessedTasksInternal.TryAdd(taskEntry.UniqueId, taskEntry))
            {
                // This means that it is not in the processedTasks list, which means we cant properly remove/refresh the list in the UI
                // for now log
                CourierLogHelper.Warn<TaskManager>("OnTaskCompleted: Could not add this task to the processed task list! This may affect the UI and it will be out of sync.");
            }

            IRevisionTask _;
            TryRemove(CurrentTasksInternal, taskEntry.UniqueId, out _,
                "OnTaskCompleted: Could not remove this task to the current task list! This may affect the UI and it will be out of sync.");
        }

        /// <summary>
        /// Moves the task from queued to current. The pending entry taken out of queued is what
        /// Started carries, so Started has a null Task when the queued entry was absent.
        /// </summary>
        private void OnTaskStarting(object sender, TaskEventArgs<IRevisionTask> args)
        {
            // Fails if the same UniqueId is already current; the start still proceeds.
            if (!CurrentTasksInternal.TryAdd(args.Task.UniqueId, args.Task))
            {
                CourierLogHelper.Warn<TaskManager>("OnTaskStarting: Could not add this task to the current task list! This may affect the UI and it will be out of sync.");
            }

            TaskEntry taskEntry;
            TryRemove(QueuedTasksInternal, args.Task.UniqueId, out taskEntry,
                "OnTaskStarting: Could not remove this task to the queued task list! This may affect the UI and it will be out of sync.");

            Started.Raise(this, new TaskEntryEventArgs { Task = taskEntry });
            CourierLogHelper.Info<TaskManager>("Starting " + args.Task.GetType().Name + " with id: " + args.Task.UniqueId);
        }

        /// <summary>
        /// Returns false at once, without logging, when the key is absent. A present key gets up to
        /// three removal attempts 50 ms apart, and only when all three fail is the warning logged.
        /// On any failure val is null.
        /// </summary>
        static bool TryRemove<TKey, TVal>(ConcurrentDictionary<TKey, TVal> d, TKey key, out TVal val, string warn)
            where TVal : class
        {
            const int attempts = 3;
            for (var i = 0; i < attempts; i++)
            {
                if (d.ContainsKey(key) == false)
                {
                    val = null;
                    return false;
                }
                if (d.TryRemove(key, out val) == false)
                {
                    // cannot remove, try again
                    Thread.Sleep(50);
                    // Retrying rechecks ContainsKey, so a key removed elsewhere between attempts
                    // ends the loop quietly instead of logging.
                    continue;
                }
                return true;
            }
            CourierLogHelper.Warn<TaskManager>(warn);
            val = null;
            return false;
        }

        /// <summary>
        /// Builds an error entry holding both the exception and a captured ExceptionDispatchInfo.
        /// GetSuccessfulProcessedTasks needs the latter to rethrow with the original stack.
        /// </summary>
        private void OnTaskError(object sender, TaskEventArgs<IRevisionTask> args)
        {
            var taskEntry = new TaskEntry
            {
                State = "error",
                Message = args.Exception + "\n " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString(),
                Exception = args.Exception,
                ExceptionInfo = ExceptionDispatchInfo.Capture(args.Exception),
                UniqueId = args.Task.UniqueId,
                RevisionAlias = args.Task.RevisionAlias,
                FriendlyName = args.Task.TaskDescription,
                TaskType = args.Task.GetType().ToString(),
                TimeStamp = args.Task.TimeStamp,
                Completed = args.Task.Completed
            };

            Error.Raise(this, new TaskEntryEventArgs { Task = taskEntry });
            CourierLogHelper.Error<TaskManager>("Error " + args.Task.GetType().Name + " with id: " + args.Task.UniqueId, args.Exception);
            // Error entries stay in processed until the next Add clears them or the timer prunes
            // them.
            if (!ProcessedTasksInternal.TryAdd(taskEntry.UniqueId, taskEntry))
            {
                // This means that it is not in the processedTasks list, which means we cant properly remove/refresh the list in the UI
                // for now log
                CourierLogHelper.Warn<TaskManager>("OnTaskError: Could not add this task to the processed task list! This may affect the UI and it will be out of sync.");
            }

            IRevisionTask _;
            TryRemove(CurrentTasksInternal, taskEntry.UniqueId, out _,
                "OnTaskError: Could not remove this task to the current task list! This may affect the UI and it will be out of sync.");
        }

        /// <summary>
        /// Both runners are constructed with the same arguments. They differ only in which tasks
        /// Add routes to them.
        /// </summary>
        private static readonly TaskManager SingletonInstance =
          new TaskManager(new BackgroundTaskRunner<IRevisionTask>(true, true), new BackgroundTaskRunner<IRevisionTask>(true, true));

        /// <summary>
        /// Singleton instance of the <see cref="TaskManager"/>
        /// </summary>
        public static TaskManager Instance
        {
            get { return SingletonInstance; }
        }

        /// <summary>
        /// Ensures that the task has a GUID, if it doesn't create it.
        /// Then, ensures that the a formatted version of the 
        /// task description has been created and assigned if it is applicable.
        /// </summary>
        /// <param name="task"></param>
        private void InitTask(IRevisionTask task)
        {
            // Both RevisionAlias and TaskDescription must hold non-whitespace text, otherwise the
            // task is rejected before any state changes.
            if (task.RevisionAlias.IsNullOrWhiteSpace())
            {
                throw new ArgumentException("task.RevisionAlias cannot be null or empty");
            }
            if (task.TaskDescription.IsNullOrWhiteSpace())
            {
                throw new ArgumentException("task.TaskDescription cannot be null or empty");
            }

            // Only an empty Guid is replaced, so a caller-supplied id is kept and can collide in
            // the dictionaries.
            if (task.UniqueId == Guid.Empty)
            {
                task.UniqueId = Guid.NewGuid();
            }

            var ext = task as IRevisionTaskExtended;
            // An extended task that disables formatting keeps its TaskDescription exactly as
            // given.
            if (ext != null && ext.DisableFormattedTaskDescription)
            {
                return;
            }
            
            //replace the task description with the alias of the revision

            var revisionDisplayName = task.RevisionAlias;

            // Aliases beginning with two underscores are shown as the generic word "Revision"
            // instead of the alias itself.
            if (revisionDisplayName.StartsWith("__"))
            {
                revisionDisplayName = "Revision";
            }

            // Extended tasks supply their own format string; other tasks use their description as
            // the format.
            var taskDesc = ext == null 
                ? task.TaskDescription 
                : ext.FormattedTaskDescription;

            // The display name fills placeholder {0}. "Deploying {0}" with alias "site" becomes
            // "Deploying site", and with alias "__tmp" becomes "Deploying Revision". Stray braces
            // in the format make string.Format throw.
            task.TaskDescription = string.Format(taskDesc, revisionDisplayName);
        }

        /// <summary>
        /// Adds the <see cref="IRevisionTask"/> to the process queue.
        /// </summary>
        /// <param name="task"></param>
        public void Add(IRevisionTask task)
        {
            // Each task in a sequential list is initialised before the list itself, so every inner
            // task gets its own id and formatted description.
            if (task is SequentialRevisionTaskList)
            {
                foreach (var seqTask in ((SequentialRevisionTaskList)task).Tasks)
                {
                    InitTask(seqTask);
                }
            }
            InitTask(task);

            // Clearing old error entries on every Add stops a later GetSuccessfulProcessedTasks
            // from throwing for failures that came before this submission.
            ClearProcessedErrors();
            // The add time becomes the TimeStamp that the runner events and
            // GetSuccessfulProcessedTasks later order by.
            task.TimeStamp = DateTime.Now;
            var taskEntry = new TaskEntry
            {
                State = "pending",
                UniqueId = task.UniqueId,
                User = "admin",
                TimeStamp = task.TimeStamp,
                TaskType = task.GetType().ToString(),
                RevisionAlias = task.RevisionAlias,
                Message = "Awaiting processing.",
                FriendlyName = task.TaskDescription
            };

            // Added is raised and logged before the entry goes into queued, so the logged queue
            // length excludes this task.
            Added.Raise(this, new TaskEntryEventArgs { Task = taskEntry });
            CourierLogHelper.Info<TaskManager>("Added " + task.GetType().Name + " behind queue of : " + QueuedTasksInternal.Count);

            // A duplicate UniqueId fails here, but the task is still handed to a runner below.
            if (!QueuedTasksInternal.TryAdd(task.UniqueId, taskEntry))
            {
                // This means that it is not in the queuedTasks list, which means we cant properly remove/refresh the list in the UI
                // for now log
                CourierLogHelper.Warn<TaskManager>("Add: Could not add this task to the queued task list! This may affect the UI and it will be out of sync.");
            }

            // Tasks flagged ByPassQueue go to the secondary runner, so they do not wait behind
            // work in the main runner.
            if (task.ByPassQueue)
            {
                _secondaryTasks.Add(task);
            }
            else
            {
                _mainTasks.Add(task);
            }
        }

        /// <summary>
        /// Cancels a queued task
        /// </summary>
        /// <param name="taskId"></param>
        [Obsolete("A task cannot be cancelled, once it is added to the queue it will get processed, tasks will only be cancelled if the backgroundtaskrunner is cancelled.")]
        public void CancelTask(Guid taskId)
        {

        }

        #region Events

        /// <summary>
        /// Error event handler, fired when a queued task has an error
        /// </summary>
        public event EventHandler<TaskEntryEventArgs> Error;

        /// <summary>
        /// Completed event handler, fired when a queued task is processed
        /// </summary>
        public event EventHandler<TaskEntryEventArgs> Completed;

        /// <summary>
        /// Started event handler, fired when a task is started
        /// </summary>
        public event EventHandler<TaskEntryEventArgs> Started;

        /// <summary>
        /// Added event handler, fired when a task is added
        /// </summary>
        public event EventHandler<TaskEntryEventArgs> Added;

        /// <summary>
        /// Cancelled event handler, fired when a queued task is cancelled
        /// </summary>
        public event EventHandler<TaskEntryEventArgs> Cancelled;

        #endregion


        /// <summary>
        /// Resets the cached items in the task manager
        /// </summary>
        /// <remarks>
        /// This will clear the queued and processed tasks
        /// </remarks>
        public void Reset()
        {
            // Refuses while any task is executing, because clearing would orphan the entries that
            // the running task's events still expect.
            if (_currentTasks.Any())
            {
                throw new InvalidOperationException("Cannot reset the TaskManager when there are current tasks executing");
            }

            // The current dictionary is left as is; it is empty here after the guard above.
            _queuedTasks.Clear();
            _processedTasks.Clear();
        }

        /// <summary>
        /// Compares each entry's Completed time against a single "now" captured once. An entry
        /// whose Completed is the default DateTime counts as older than any span and is always
        /// removed.
        /// </summary>
        public void ClearProcessed(TimeSpan olderThan)
        {
            var n = DateTime.Now;
            // ToArray snapshots the matches, so removing entries in the loop does not disturb the
            // enumeration.
            var pt = _processedTasks.Where(x => n - x.Value.Completed > olderThan).ToArray();
            foreach (var processedTask in pt)
            {
                TaskEntry toBeDeletedTask;
                TryRemove(_processedTasks, processedTask.Key, out toBeDeletedTask,
                    "ClearProcessed: Could not remove this task to the processed task list! This may affect the UI and it will be out of sync.");
            }
        }

        /// <summary>
        /// Only entries carrying an Exception are removed, which are the ones created by
        /// OnTaskError.
        /// </summary>
        public void ClearProcessedErrors()
        {
            var ptWithErrors = _processedTasks.Where(x => x.Value.Exception != null).ToArray();
            foreach (var processedTask in ptWithErrors)
            {
                TaskEntry toBeDeletedTask;
                TryRemove(_processedTasks, processedTask.Key, out toBeDeletedTask,
                    "ClearProcessedErrors: Could not remove this task to the processed task list! This may affect the UI and it will be out of sync.");
            }
        }


        #region Dispose

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Clears all three dictionaries before disposing both runners.
            _currentTasks.Clear();
            _queuedTasks.Clear();
            _processedTasks.Clear();

            _mainTasks.Dispose();
            _secondaryTasks.Dispose();
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Per-task snapshot shown to listeners and through the read-only views. State is one of
        /// "pending", "completed", "error" or "cancelled", set by Add or by the matching handler.
        /// </summary>
        public class TaskEntry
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
            public Exception Exception { get; set; }
            /// <summary>
            /// Set together with Exception only for error entries; GetSuccessfulProcessedTasks
            /// relies on it being present whenever Exception is.
            /// </summary>
            public ExceptionDispatchInfo ExceptionInfo { get; set; }
        }

        #endregion
    }
}
