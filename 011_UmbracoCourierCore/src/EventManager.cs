using System;
using System.Collections.Generic;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Diagnostics;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.Core
{
	/// <summary>
	/// Manages loading and executing Courier event providers for the current context
	/// </summary>
	public class EventManager : IDisposable
	{
        private readonly EventManagerQueue _queue = new EventManagerQueue();
        private Dictionary<string, ItemEventProvider> _eventProviders;
		private bool _disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="EventManager"/> class.
		/// </summary>
		public EventManager()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EventManager"/> class.
		/// </summary>
		/// <param name="eventProviders">The event providers.</param>
		public EventManager(Dictionary<string, ItemEventProvider> eventProviders)
		{
			_eventProviders = eventProviders;
		}

		/// <summary>
		/// Gets the event providers.
		/// </summary>
		/// <param name="ctx">The CTX.</param>
		/// <returns></returns>
		public Dictionary<string, ItemEventProvider> GetEventProviders(ExecutionContext ctx)
		{
			// Loads once per instance from the context of the first call; later contexts are
			// ignored. A dictionary passed to the constructor skips this entirely.
			if (_eventProviders == null)
			{
				_eventProviders = new Dictionary<string, ItemEventProvider>();

				var providerCollection = ItemEventProviderCollection.Instance.GetProviders(ctx);

				foreach (var provider in providerCollection)
				{
					// When several providers share an alias, the first one returned wins and the
					// rest are dropped.
					if (_eventProviders.ContainsKey(provider.Alias) == false)
					{
						_eventProviders.Add(provider.Alias, provider);
					}
				}
			}

			return _eventProviders;
		}

		#region Queue management

		public EventManagerQueue Queue
		{
			get { return _queue; }
		}

		public void AddToQueue(string sessionKey, string eventAlias, ItemIdentifier itemId, SerializableDictionary<string, string> parameters, EventManagerSystemQueues queue)
		{
            // The enum value's name becomes the queue alias, so ExecuteLocalQueue must be given
            // that same string.
            // Events queued on several flags or on the item providers' names run at their
            // stage (see StageOf).
            _queue.Add(sessionKey, eventAlias, itemId, parameters, queue.StageOf().ToString()); 
		}

		public void ExecuteLocalQueue(string sessionKey, string queueAlias, ExecutionContext context)
		{
            // ToArray snapshots the queue, so the loop runs a fixed set and the count in the args
            // and traces matches the items actually run.
            var items = _queue.GetQueue(sessionKey, queueAlias).ToArray();
            var args = new EventManagerQueueEventArgs(queueAlias, items.Length);

			OnEventQueueExecuting(args);

            // The trace covers only the item loop; the queue notifications before and after are
            // not timed.
            using (CourierBenchmark.TraceDuration<EventManager>(
                () => "Start processing local queue: " + sessionKey + ", alias: " + queueAlias + ", count: " + items.Length,
                () => "Finished processing local queue: " + sessionKey + ", alias: " + queueAlias + ", count: " + items.Length))
            {
                foreach (var item in items)
                {
                    ExecuteLocalEvent(item.EventAlias, item.ItemId, item.Parameters, context);
                }
            }

			OnEventQueueExecuted(args);

            // Reached only if every item ran without throwing. Otherwise the queued items stay for
            // this session and alias.
            _queue.Clear(sessionKey, queueAlias);
		}

		#endregion

		/// <summary>
		/// Executes an event by alias
		/// </summary>
		/// <param name="eventAlias">The event alias.</param>
		/// <param name="itemId">The item id.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="context">The CTX.</param>
		public void ExecuteLocalEvent(string eventAlias, ItemIdentifier itemId, Dictionary<string, string> parameters, ExecutionContext context)
		{
			var eventProviders = GetEventProviders(context);

			// check for provider
			if (eventProviders.ContainsKey(eventAlias))
			{
				var args = new EventManagerEventArgs(eventAlias, itemId);
				OnEventExecuting(args);

				// Listeners of EventExecuting can set Cancel. A canceled run skips both the
				// provider and EventExecuted.
				if (args.Cancel == false)
				{
					// execute event
					if (parameters != null)
					{
						// cast back in to serializable dictionary
						var paramDictionary = new SerializableDictionary<string, string>();
						// The source is a dictionary, so its keys are already unique and Add
						// cannot hit a duplicate.
						foreach (var de in parameters)
							paramDictionary.Add(de.Key, de.Value);

						var eventProvider = eventProviders[eventAlias];
						// Providers are shared instances, so the context is overwritten on every
						// run. It is null when called through the two-argument overload.
						eventProvider.ExecutionContext = context;
						eventProvider.Execute(itemId, paramDictionary);
					}
					else
					{
						var eventProvider = eventProviders[eventAlias];
						eventProvider.ExecutionContext = context;
						eventProvider.Execute(itemId, null);
					}

					OnEventExecuted(args);
				}
				else
					CourierLogHelper.Debug<EventManager>("The event: " + eventAlias + " for item: " + itemId + " was canceled");
			}
			else
			{
				// An unknown alias only logs a warning. No events are raised and nothing throws.
				CourierLogHelper.Warn<EventManager>("Could not find Event with alias: " + eventAlias);
			}
		}

		/// <summary>
		/// Dispatches a event for execution immediately without adding it to the queue
		/// Use this method to immediately action regardless of whether transaction queueing is enabled
		/// </summary>
		/// <param name="eventAlias">The event alias.</param>
		/// <param name="itemId">The item id.</param>
		public void ExecuteLocalEvent(string eventAlias, ItemIdentifier itemId)
		{
			// with no context
			this.ExecuteLocalEvent(eventAlias, itemId, null, null);
		}

		/// <summary>
		/// Unloads this instance and clears the event providers
		/// </summary>
		private void Unload()
		{
			if (_queue != null)
			{
				_queue.Clear();
			}

			if (_eventProviders != null)
			{
				_eventProviders.Clear();
			}
		}

		#region IDisposable implementation

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			//Dispose(true) should only occur if the caller has bubbled up to this point.
			Dispose(true);
			// Everything is already released, so the finalizer need not run.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="EventManager" /> class.
		/// </summary>
		~EventManager()
		{
			//Distructors should always have the value of false
			Dispose(false);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources for the <see cref="EventManager"/>
		/// </summary>
		/// <param name="disposing">Disposing is true when directly called versus through the Finalizer</param>
		protected virtual void Dispose(bool disposing)
		{
			// Makes repeated Dispose calls, or a finalizer run after Dispose, a no-op.
			if (_disposed) return;

			if (disposing)
			{
				// A dictionary given to the constructor is the caller's own instance, so clearing
				// it here empties it for the caller too.
				Unload();

				// Dropping subscribers stops this instance from keeping listeners alive through
				// these two events.
				EventExecuting = null;
                EventExecuted = null;
			}

			_disposed = true;
		}

		#endregion

        #region Event handlers

        /// <summary>
        /// Occurs when an event queue is executing.
        /// </summary>
        public event EventHandler<EventManagerQueueEventArgs> EventQueueExecuting;

        /// <summary>
        /// Occurs when an event queue is executed.
        /// </summary>
        public event EventHandler<EventManagerQueueEventArgs> EventQueueExecuted;

        /// <summary>
        /// Occurs when an event is executing.
        /// </summary>
        public event EventHandler<EventManagerEventArgs> EventExecuting;

        /// <summary>
        /// Occurs when an event is executed.
        /// </summary>
        public event EventHandler<EventManagerEventArgs> EventExecuted;

        /// <summary>
        /// Raises the <see cref="EventExecuting"/> event.
        /// </summary>
        /// <param name="args">The <see cref="Umbraco.Courier.Core.EventManagerEventArgs"/> instance containing the event data.</param>
        protected virtual void OnEventExecuting(EventManagerEventArgs args)
        {
            // Copying to a local means a handler removed after the null check cannot turn the call
            // into a null invocation.
            var handler = EventExecuting;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Raises the <see cref="EventExecuted"/> event.
        /// </summary>
        /// <param name="args">The <see cref="Umbraco.Courier.Core.EventManagerEventArgs"/> instance containing the event data.</param>
        protected virtual void OnEventExecuted(EventManagerEventArgs args)
        {
            var handler = EventExecuted;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Raises the <see cref="EventQueueExecuting"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventManagerQueueEventArgs"/> instance containing the event data.</param>
        protected virtual void OnEventQueueExecuting(EventManagerQueueEventArgs e)
        {
            var handler = EventQueueExecuting;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="EventQueueExecuted"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventManagerQueueEventArgs"/> instance containing the event data.</param>
        protected virtual void OnEventQueueExecuted(EventManagerQueueEventArgs e)
        {
            var handler = EventQueueExecuted;
            if (handler != null) handler(this, e);
        }

        #endregion
    }
}
