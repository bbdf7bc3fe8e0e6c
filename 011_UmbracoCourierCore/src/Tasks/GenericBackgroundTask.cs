/*
 * Wraps an action as a task with a new GUID, and Run invokes that action. Dispose drops the
 * reference to the action, so Run has to be called before Dispose.
 */
using System;
using Umbraco.Courier.Core.Interfaces;

namespace Umbraco.Courier.Core.Tasks
{
    internal class GenericBackgroundTask : IBaseTask
    {
        private Action _work;

        public GenericBackgroundTask(Action work)
        {
            _work = work;
            UniqueId = Guid.NewGuid();
        }

        public void Dispose()
        {
            _work = null;
        }

        public void Run()
        {
            _work();
        }

        public Guid UniqueId { get; private set; }
    }
}
