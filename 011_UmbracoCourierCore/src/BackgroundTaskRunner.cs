/*
 * Single-worker task queue. Add enqueues under a lock and starts a worker, on its own thread or
 * the thread pool, only when none is running. The worker dequeues under the same lock but runs
 * each task outside it, firing TaskStarting and then TaskCompleted or TaskError. Dispose empties
 * the queue, wakes a waiting worker so it exits, and cancels the pending tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Runs queued tasks one at a time in the background, in the order they were added.
    /// Each task is run, then disposed (which stamps its completion time), then reported through
    /// TaskCompleted or TaskError.
    /// </summary>
    internal class BackgroundTaskRunner<T> : IDisposable where T : IBaseTask
    {
        /// <summary>
        /// When true, each worker start creates a new background Thread; otherwise the worker runs
        /// on a pool thread.
        /// </summary>
        private readonly bool _dedicatedThread;
        /// <summary>
        /// When true, an idle worker waits on the lock for more tasks; when false, it exits as soon
        /// as the queue is empty.
        /// </summary>
        private readonly bool _persistentThread;
        private readonly Queue<T> _queue = new Queue<T>();
        /// <summary>
        /// Guards _queue, _running and _disposed, and is also the monitor that Wait and PulseAll
        /// use.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// True while a worker exists; it is only changed under the lock, so at most one worker
        /// runs at a time.
        /// </summary>
        private bool _running;
        private bool _disposed;

        /// <summary>
        /// All task events are raised on the worker thread, or on the disposing thread for
        /// TaskCancelled.
        /// </summary>
        public event EventHandler<TaskEventArgs<T>> TaskStarting;
        public event EventHandler<TaskEventArgs<T>> TaskCompleted;
        public event EventHandler<TaskEventArgs<T>> TaskError;
        public event EventHandler<TaskEventArgs<T>> TaskCancelled;

        /// <param name="dedicatedThread">run on an own background thread instead of the thread pool</param>
        /// <param name="persistentThread">keep that thread waiting for new tasks when the queue is empty</param>
        public BackgroundTaskRunner(bool dedicatedThread, bool persistentThread)
        {
            _dedicatedThread = dedicatedThread;
            _persistentThread = persistentThread;
        }

        public void Add(T task)
        {
            lock (_locker)
            {
                // Adding after Dispose throws instead of queuing a task that would never run.
                if (_disposed) throw new ObjectDisposedException(GetType().Name);
                _queue.Enqueue(task);
                // A worker already exists: a waiting worker is woken by the pulse, and a busy one
                // picks the task up on its next loop.
                if (_running)
                {
                    Monitor.PulseAll(_locker);
                    return;
                }
                // Set before leaving the lock, so a concurrent Add sees a worker and does not
                // start a second one.
                _running = true;
            }

            // The worker is started outside the lock; it takes the lock itself when it dequeues.
            if (_dedicatedThread)
                new Thread(Work) { IsBackground = true, Name = "Courier " + typeof(T).Name + " runner" }.Start();
            else
                ThreadPool.QueueUserWorkItem(_ => Work());
        }

        private void Work()
        {
            while (true)
            {
                T task;
                lock (_locker)
                {
                    // The count is rechecked after every wake, because Dispose also pulses while
                    // the queue is empty.
                    while (_queue.Count == 0)
                    {
                        // Clearing _running under the same lock that Add checks means a task added
                        // after this point starts a fresh worker.
                        if (_disposed || !_persistentThread)
                        {
                            _running = false;
                            return;
                        }
                        // Wait releases the lock while blocked, so Add can enqueue and pulse.
                        Monitor.Wait(_locker);
                    }
                    task = _queue.Dequeue();
                }
                // Running outside the lock keeps Add and Dispose from blocking behind a long task.
                RunOne(task);
            }
        }

        private void RunOne(T task)
        {
            Raise(TaskStarting, new TaskEventArgs<T>(task));
            Exception error = null;
            try
            {
                task.Run();
            }
            catch (Exception ex)
            {
                // The error is kept rather than rethrown, so the task is still disposed and
                // reported.
                error = ex;
            }
            try
            {
                // Dispose always follows Run, even when Run threw, and it stamps the task's
                // completion time.
                task.Dispose();
            }
            catch (Exception ex)
            {
                CourierLogHelper.Error(GetType(), "Error disposing task " + task.UniqueId, ex);
                // A Run error takes precedence; a dispose error is reported only when Run
                // succeeded.
                if (error == null) error = ex;
            }
            if (error == null)
                Raise(TaskCompleted, new TaskEventArgs<T>(task));
            else
                Raise(TaskError, new TaskEventArgs<T>(task, error));
        }

        private void Raise(EventHandler<TaskEventArgs<T>> handler, TaskEventArgs<T> args)
        {
            // Having no subscribers is not an error.
            if (handler == null) return;
            try
            {
                handler(this, args);
            }
            catch (Exception ex)
            {
                // a failing handler must not stop the runner
                CourierLogHelper.Error(GetType(), "Error in a task event handler", ex);
            }
        }

        public void Dispose()
        {
            T[] cancelled;
            lock (_locker)
            {
                // A second Dispose does nothing.
                if (_disposed) return;
                _disposed = true;
                // Pending tasks are copied and cleared under the lock, so the worker cannot take
                // them; a task already running finishes normally.
                cancelled = _queue.ToArray();
                _queue.Clear();
                // Wakes a waiting persistent worker so it sees _disposed and returns.
                Monitor.PulseAll(_locker);
            }
            // Each cancelled task gets TaskCancelled and is then disposed, outside the lock; a
            // failing dispose is logged and the loop goes on.
            foreach (var task in cancelled)
            {
                Raise(TaskCancelled, new TaskEventArgs<T>(task));
                try { task.Dispose(); }
                catch (Exception ex) { CourierLogHelper.Error(GetType(), "Error disposing a cancelled task", ex); }
            }
        }
    }
}
