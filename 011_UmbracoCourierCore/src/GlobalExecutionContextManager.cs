using System;
using System.Threading;
using System.Web.Hosting;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// A manager that is used to keep track/destroy a execution context that is global to the application lifetime
    /// </summary>
    /// <remarks>
    /// 
    /// If the application goes down while the global context is operational, then the execution context session will be 
    /// destroyed
    /// 
    /// The usage of this manager in the application lifetime is about managing one global execution context over the entire
    /// application, this ensures that the same execution context doesn't need to be passed around between different service
    /// calls, an example would be re-synchronizing, if a situation occurs that the context is lost (i.e. application pool death)
    /// Then re-syncs would be far more complicated unless this was in place.
    /// 
    /// </remarks>
	internal class GlobalExecutionContextManager : IRegisteredObject
	{
        /// <summary>
        /// Each instance owns its own timer, so the ctor taking a context does not touch the
        /// singleton's timer.
        /// </summary>
        private Timer _timer = null;
        private readonly object Locker = new object();
        private volatile bool _timerElapsed = false;
        private static readonly GlobalExecutionContextManager SingletonInstance = new GlobalExecutionContextManager();
        private string _currentId;
        private ReaderWriterLockSlim _idLocker = new ReaderWriterLockSlim(); 
        private ExecutionContext _context;
        /// <summary>
        /// Idle timeout in milliseconds; the timer is pushed out by this much on each activity or
        /// GetContext call.
        /// </summary>
        private readonly int _timeout = 120000; // default 2 minutes

        /// <summary>
        /// Subscribes to the given context's activity so each activity restarts the idle countdown;
        /// ctx must not be null.
        /// </summary>
        internal GlobalExecutionContextManager(ExecutionContext ctx, int timeout = 120000)
        {
            _timeout = timeout;

            _context = ctx;
            _context.ContextActivity += OnContextActivity;

            // a single event here is more efficient 
            _timer = new Timer(OnTimerCallback);
        }

        /// <summary>
        /// Timer callback: ends the global context once it has been idle past the timeout. Only one
        /// callback proceeds at a time.
        /// </summary>
        private void OnTimerCallback(object state)
        {
            // Disarms the timer first so the callback does not fire again while this one runs;
            // activity re-arms it.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            //if the timer has already elapsed, don't proceed...
            if (_timerElapsed == true) return;

            // TryEnter rather than Enter, so a callback that finds another already running simply
            // returns.
            if (Monitor.TryEnter(Locker))
            {
                try
                {
                    //double check after a lock
                    if (_timerElapsed == false)
                    {
                        var now = DateTime.Now;
                        var delay = TimeSpan.FromTicks(now.Ticks);
                        // Current wall-clock ticks minus the context stopwatch's elapsed time, as
                        // milliseconds. For example a stopwatch at 5,000 ms gives a value 5,000 ms
                        // below now.
                        var timeBetweenStartAndNow = delay.Subtract(TimeSpan.FromMilliseconds(_context.StopWatch.ElapsedMilliseconds));
                        var msDiff = timeBetweenStartAndNow.TotalMilliseconds;

                        //we don't want negative numbers or numbers less than our timeout
                        if (msDiff > _timeout)
                        {
                            // Set before EndContext so a concurrent callback reading the flag stops
                            // early.
                            _timerElapsed = true;
                            EndContext();
                        }
                    }
                }
                finally
                {
                    // The lock is released on every path once it has been taken.
                    Monitor.Exit(Locker);
                }

                
            }
        }

        /// <summary>
        /// The singleton starts with a disarmed timer and no context; GetContext arms it.
        /// </summary>
        private GlobalExecutionContextManager()
        {
            _timer = new Timer(OnTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        //** This member is specifically to do some cleanup of the resources if the app shuts down unexpectivally
        //**
        //** Static member, callable without constructing the object from any thread.
		public static GlobalExecutionContextManager Instance
		{
			get
			{
				return SingletonInstance;
			}
		}

        /// <summary>
        /// Used to end a session properly if the app pool is shutting down while a session is active
        /// </summary>
        /// <param name="immediate"></param>
        //** This method is called by the CLR during shutdown.
        public void Stop(bool immediate)
        {
            // Marks the timer as done and disarms it before disposal so a pending callback cannot
            // end the context a second time.
            _timerElapsed = true;
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            //do the same thing as EndContext without any logging
            try
            {
                // Same teardown as EndContext but without the info log; failures are logged
                // instead of thrown so shutdown continues.
                try
                {
                    _idLocker.EnterWriteLock();

                    if (_context != null)
                    {
                        _context.ContextActivity -= OnContextActivity;
                        _context.Dispose();
                        _context = null;
                    }
                    _currentId = null;
                }
                finally
                {
                    _idLocker.ExitWriteLock();
                }
            }
            catch (Exception e)
            {
                CourierLogHelper.Error<GlobalExecutionContextManager>("An error occurred disposing the execution context on app shutdown", e);
            }
        }

        /// <summary>
        /// The current ID for the context currently being tracked
        /// </summary>
        /// <remarks>
        /// Don't set this manually
        /// </remarks>
        public string CurrentContextId 
        {
            get
            {
                try
                {
                    _idLocker.EnterReadLock();
                    return _currentId;
                }
                finally
                {
                    _idLocker.ExitReadLock();
                }
            }
            // Only one id may be active. A null id is accepted and clears nothing. A differing id
            // throws while one is set or while it does not match the held context's UniqueId.
            private set
            {
                try
                {
                    // An upgradeable read lock lets the checks run before upgrading to a write
                    // lock, and only one upgradeable holder is allowed at a time.
                    _idLocker.EnterUpgradeableReadLock();

                    if (_currentId != null && _currentId != value)
                    {
                        throw new GlobalExecutionContextException("Tried setting GlobalExecutionContextManager.ContextId to " + value + " - There is already an active global execution context with id: " + _currentId + " and there can only be one");
                    }

                    if (value != null && _context != null)
                    {
                        if (value != _context.UniqueId)
                        {
                            throw new GlobalExecutionContextException("Tried setting GlobalExecutionContextManager.ContextId to " + value + " - There is already an active execution context instance with id: " + _context.UniqueId + " and they must match");
                        }
                    }

                    // Setting the same id again is a no-op and is not logged.
                    if (_currentId == value) return;

                    try
                    {
                        _idLocker.EnterWriteLock();

                        _currentId = value;
                        CourierLogHelper.Info<GlobalExecutionContextManager>("A session Id has been set: " + _currentId);
                    }
                    finally
                    {
                        _idLocker.ExitWriteLock();
                    }
                }
                finally
                {
                    _idLocker.ExitUpgradeableReadLock();
                }
            }
        }

        public bool HasContextId
        {
            get { return CurrentContextId != null;  }
        }

        /// <summary>
        /// Sets the id of the global execution context
        /// </summary>
        /// <param name="id"></param>
        public void SetContextId(string id)
        {
            CurrentContextId = id;
        }


        /// <summary>
        /// The context being used to track the global execution session
        /// </summary>
        /// <value></value>
        protected ExecutionContext CurrentContext 
        {
            // Requires SetContextId first. A null return means no context has been created yet for
            // this id.
            get
            {
                if (HasContextId == false)
                    throw new InvalidOperationException("A call to SetContextId must occur before getting/setting a context");

                return _context;
            }
            // Moves the activity subscription from the old context to the new one, so only the
            // current context bumps the timer.
            set
            {
                if (HasContextId == false)
                    throw new InvalidOperationException("A call to SetContextId must occur before getting/setting a context");

                if (_context != null)
                {
                    _context.ContextActivity -= OnContextActivity;
                }

                _context = value;

                if (_context != null)
                {
                    _context.ContextActivity += OnContextActivity;
                }

            }
        }

        private void OnContextActivity(object sender, EventArgs e)
        {
            // Activity re-arms the idle timer only while an id and a context are both held.
            if (HasContextId && CurrentContext != null)
            {
                //bump the timer up.
                _timer.Change(_timeout, Timeout.Infinite);
            }
        }


        /// <summary>
        /// Invokes the method for the context lifespan and manages the context session
        /// </summary>
        /// <remarks>
        /// The user credentials need to have been authenticated with <see cref="SetContextId(string)"/>
        /// </remarks>
        //** Method you can call to start off a new globle session.
        public virtual ExecutionContext GetContext(bool createIfNoneExists = false)
        {
            // With no global id set, callers asking to create get a fresh standalone context that
            // is never tracked or timed out here.
            if (createIfNoneExists && HasContextId == false)
            {
                //if no global exists then we just don't support it
                CourierLogHelper.Debug<GlobalExecutionContextManager>("A request was made to get a global context and to create on if the global one doesn't exists, the request is returning a non-global standalone context");
                return new ExecutionContext();
            }

            
            // Without createIfNoneExists and with no id set, this getter throws
            // InvalidOperationException.
            var context = CurrentContext;
            if (context == null)
            {
                //Initialize a new global execution context
                context = new ExecutionContext(CurrentContextId);
                CurrentContext = context;
            }

            //bump the timer up.
            _timer.Change(_timeout, Timeout.Infinite);

            //reset the timer's elapsed state
            _timerElapsed = false;

            return CurrentContext;
        }

        /// <summary>
        /// Clears the execution context being tracked as well as disposes of it
        /// </summary>
        /// <remarks>
        /// The URL or caller is responsible for clearing their session before or after this is called
        /// </remarks>
        public void EndContext()
		{
            // Flag and timer are set before taking the lock so an in-flight callback bails out.
            _timerElapsed = true;
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            try
            {
                _idLocker.EnterWriteLock();
                
                // Unsubscribes before disposing so a disposed context cannot re-arm the timer.
                if (_context != null)
                {
                    _context.ContextActivity -= OnContextActivity;

                    _context.Dispose();
                    _context = null;
                }

                CourierLogHelper.Info<GlobalExecutionContextManager>("Ending session: " + _currentId);
                _currentId = null;
            }
            finally
            {
                _idLocker.ExitWriteLock();
            }
			
		}



	}
}
