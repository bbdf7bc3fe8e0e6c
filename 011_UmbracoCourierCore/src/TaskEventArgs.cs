/*
 * Event arguments that carry a task of any IBaseTask type and, when built with the two-argument
 * constructor, an exception. Both are set only during construction.
 */
using System;
using Umbraco.Courier.Core.Interfaces;

namespace Umbraco.Courier.Core
{
    class TaskEventArgs<T> : EventArgs where T : IBaseTask
    {
        public T Task { get; private set; }
        public Exception Exception { get; private set; }

        /// <summary>
        /// Exception stays null with this constructor.
        /// </summary>
        public TaskEventArgs(T task)
        {
            Task = task;
        }

        public TaskEventArgs(T task, Exception exception)
        {
            Task = task;
            Exception = exception;
        }
    }
}
