/*
 * Hands each log4net event to one background thread, which passes it on to the attached appenders,
 * so the calling thread only queues it. The worker and its queue are created on the first Append.
 * OnClose tears them down and drains the queue before the appenders are closed. After a close, the
 * next Append starts a fresh worker.
 */
using System.Collections.Concurrent;
using System.Threading;
using log4net.Appender;
using log4net.Core;

namespace Umbraco.Courier.Core.Log4NetAppenders
{
    /// <summary>
    /// Forwards logging events to its appenders on one background thread, so callers do not
    /// wait for file writes. Named by the built-in log4net configuration (Logging/Resources.resx).
    /// </summary>
    public class ParallelForwardingAppender : ForwardingAppender
    {
        private BlockingCollection<LoggingEvent> _events;
        private Thread _worker;
        private readonly object _locker = new object();

        protected override void Append(LoggingEvent loggingEvent)
        {
            // The event is written later on another thread, so thread-dependent values such as
            // thread name, identity and the rendered message must be captured now.
            loggingEvent.Fix = FixFlags.All;
            EnsureWorker();
            if (!_events.IsAddingCompleted)
            {
                try
                {
                    _events.Add(loggingEvent);
                    return;
                }
                catch (System.InvalidOperationException)
                {
                }
            }
            // Reached when adding has been completed during shutdown, including the case where Add
            // throws because completion raced with it. The event is then written synchronously on
            // the caller's thread instead of being lost.
            base.Append(loggingEvent);
        }

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            foreach (var e in loggingEvents)
                Append(e);
        }

        private void EnsureWorker()
        {
            if (_worker != null) return;
            lock (_locker)
            {
                if (_worker != null) return;
                _events = new BlockingCollection<LoggingEvent>();
                var t = new Thread(Forward) { IsBackground = true, Name = "Courier log forwarder" };
                t.Start();
                _worker = t;
            }
        }

        private void Forward()
        {
            foreach (var e in _events.GetConsumingEnumerable())
            {
                try
                {
                    base.Append(e);
                }
                catch
                {
                    // an appender failure must not end the forwarding thread
                }
            }
        }

        protected override void OnClose()
        {
            lock (_locker)
            {
                if (_worker != null)
                {
                    // This ends the consuming loop once the queued events have been forwarded.
                    // Join waits for that before the base class closes the appenders.
                    _events.CompleteAdding();
                    _worker.Join();
                    _worker = null;
                }
            }
            base.OnClose();
        }
    }
}
