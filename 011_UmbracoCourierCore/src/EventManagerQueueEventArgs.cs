using System;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Carries a queue alias and its length. Unlike the alias, QueueLength has a public setter, so
    /// handlers can change it after construction.
    /// </summary>
    public class EventManagerQueueEventArgs : EventArgs
    {
        /// <summary>
        /// Event argument for queue values
        /// </summary>
        /// <param name="queueAlias">The backup queue alias</param>
        /// <param name="queueLength">The length of the queue</param>
        public EventManagerQueueEventArgs(string queueAlias, int queueLength)
        {
            QueueAlias = queueAlias;
            QueueLength = queueLength;
        }

        /// <summary>
        /// The backup queue alias
        /// </summary>
        public string QueueAlias { get; private set; }

        /// <summary>
        /// The length of the queue
        /// </summary>
        public int QueueLength { get; set; }
    }
}
