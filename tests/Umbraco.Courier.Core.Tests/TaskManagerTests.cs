/*
 * Exercises the shared TaskManager singleton with WorkTask, a task that runs a given action and
 * stamps its completion time when disposed. The first task blocks on a gate, so the second stays
 * queued behind it. The gate is then released, and WaitUntilProcessed polls until every task's id
 * appears among the processed tasks. The same gate is reset for a later pair of tasks, where one
 * task fails only after the other has been added, so both errors are reported.
 */
using System;
using System.Linq;
using System.Threading;
using Umbraco.Courier.Core.Interfaces;
using Xunit;

namespace Umbraco.Courier.Core.Tests
{
    public class TaskManagerTests
    {
        public TaskManagerTests() { TestSite.Init(); }

        private class WorkTask : IRevisionTask
        {
            private readonly Action _work;
            public WorkTask(string alias, Action work) { RevisionAlias = alias; TaskDescription = "Work on {0}"; _work = work; }
            public void Run() { _work(); }
            /// <summary>
            /// Completion is stamped on dispose, so a Completed value other than the default shows
            /// that the manager disposed the task after running it.
            /// </summary>
            public void Dispose() { Completed = DateTime.Now; }
            public void Cancel() { }
            public Guid UniqueId { get; set; }
            public string RevisionAlias { get; set; }
            public DateTime TimeStamp { get; set; }
            public int TotalRevisionItems { get; set; }
            public int CompletedRevisionItems { get; set; }
            public string CurrentActivity { get; set; }
            public bool ByPassQueue { get; set; }
            public string TaskDescription { get; set; }
            public DateTime Completed { get; private set; }
        }

        private static void WaitUntilProcessed(params IRevisionTask[] tasks)
        {
            // Waits up to 200 × 50 ms, about ten seconds, for every given task's UniqueId to
            // appear among the processed tasks. On timeout it returns quietly and leaves the
            // asserts to fail.
            for (var i = 0; i < 200 && !tasks.All(t => TaskManager.Instance.ProcessedTasks.ContainsKey(t.UniqueId)); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void Queues_runs_in_order_and_reports_completion_and_a_failed_tasks_error()
        {
            var gate = new ManualResetEventSlim();
            var ran = "";
            var first = new WorkTask("one", () => { gate.Wait(5000); ran += "1"; });
            var second = new WorkTask("__two", () => ran += "2");
            TaskManager.Instance.Add(first);
            TaskManager.Instance.Add(second);
            Assert.True(TaskManager.Instance.QueuedTasks.ContainsKey(second.UniqueId)); // waits behind the first
            // Add rewrites the description, filling the placeholder with "Revision" rather than
            // the task's alias.
            Assert.Equal("Work on Revision", second.TaskDescription);
            gate.Set();
            WaitUntilProcessed(first, second);
            Assert.Equal("12", ran);
            var done = TaskManager.Instance.GetSuccessfulProcessedTasks().Where(t => t.UniqueId == first.UniqueId).Single();
            Assert.Equal("completed", done.State);
            Assert.NotEqual(DateTime.MinValue, done.Completed);

            var failing = new WorkTask("bad", () => { throw new InvalidOperationException("boom"); }) { ByPassQueue = true };
            TaskManager.Instance.Add(failing);
            WaitUntilProcessed(failing);
            Assert.Equal("error", TaskManager.Instance.ProcessedTasks[failing.UniqueId].State);
            // Once a processed task has an error, asking for the successful tasks rethrows that
            // error instead of returning a list.
            Assert.Equal("boom", Assert.Throws<InvalidOperationException>(() => TaskManager.Instance.GetSuccessfulProcessedTasks()).Message);

            // a fails only after b is added: an Add clears the errors processed before it.
            gate.Reset();
            var a = new WorkTask("a", () => { gate.Wait(5000); throw new Exception("A"); });
            var b = new WorkTask("b", () => { throw new Exception("B"); });
            TaskManager.Instance.Add(a);
            TaskManager.Instance.Add(b);
            gate.Set();
            WaitUntilProcessed(b);
            var both = Assert.Throws<AggregateException>(() => TaskManager.Instance.GetSuccessfulProcessedTasks());
            // Both errors are reported, with b first, because a failed only after b had been
            // added.
            Assert.StartsWith("Errors occurred in tasks:Work on b, Work on a. Check log", both.Message);
        }
    }
}
