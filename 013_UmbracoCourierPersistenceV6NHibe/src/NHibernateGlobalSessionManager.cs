using System;
using System.Threading;
using System.Web.Hosting;
using NHibernate;
using Umbraco.Core;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Persistence.V6.NHibernate
{
    /// <summary>
    /// Provides a single NHibernate session, not maintained in HttpContext, which can be used outside
    /// of a web scope e.g. by asyncrhonous events
    /// 
    /// There can be only one active session at any given time which is stored in the private _session field
    /// </summary>
    class NHibernateGlobalSessionManager : NHibernateSessionManagerBase, IRegisteredObject
    {

        #region constructor

        private NHibernateGlobalSessionManager()
        {
            // The timer is created stopped. Each GetSession arms it for one shot.
            _timer = new Timer(OnTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

            InitSessionFactory();
        }

        internal NHibernateGlobalSessionManager(ISessionFactory factory, int timeout = 120000)
        {
            _timeout = timeout;
            SessionFactory = factory;

            _timer = new Timer(OnTimerCallback);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Idle check: closes the shared session once more than _timeout ms have passed since the
        /// last GetSession. For example, with the 120000 default, a call at 10:00:00 followed by a
        /// check at 10:02:01 closes it.
        /// </summary>
        private void OnTimerCallback(object state)
        {
            //Make sure the underlying session is automatically closed if no session activity has occurred for a set
            //amount of time. It is expected that on every single external method GetSession is called first to obtain the session 
            //which will reset the timer.

            //first, stop the timer, it is started again on the next call to GetSession
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            if (_timerElapsed) return;
            //try to lock
            if (System.Threading.Monitor.TryEnter(Locker) == false) return;

            try
            {
                //need to double-check here because we may have got the locker out of the 'next' iteration of this method
                if (_timerElapsed) return;

                DateTime now = DateTime.Now;
                // Ticks are 100 ns units, so this compares the difference in milliseconds against
                // _timeout.
                var currTicks = TimeSpan.FromTicks(now.Ticks);

                var idleMs = (currTicks.Subtract(TimeSpan.FromTicks(_lastActiveTicks))).TotalMilliseconds;
                if (idleMs > _timeout)
                {
                    _timerElapsed = true;
                    CloseSession();
                }
                else
                {
                    //not idle long enough yet, check again once the remaining time has passed
                    _timer.Change(Math.Max(1L, (long)(_timeout - idleMs) + 1), Timeout.Infinite);
                }
            }
            finally
            {
                Monitor.Exit(Locker);
            }
        }
        #endregion

        #region public

        static Timer _timer = null;
        static readonly object Locker = new object();
        private readonly ReaderWriterLockSlim _idLocker = new ReaderWriterLockSlim();
        static volatile bool _timerElapsed = false;
        /// <summary>
        /// The default applies to the private singleton constructor. The internal constructor
        /// overrides it.
        /// </summary>
        private readonly int _timeout = (60000 * 2); //2 minute default


        public static NHibernateGlobalSessionManager Instance
        {
            get { return SingletonInstance; }
        }

        /// <summary>
        /// The singleton's constructor builds the session factory when the type is first used.
        /// </summary>
        static readonly NHibernateGlobalSessionManager SingletonInstance = new NHibernateGlobalSessionManager();

        /// <summary>
        /// Host shutdown hook. It disposes the timer for good, clears the id, rolls back any live
        /// transaction and closes the session. Errors are logged and not rethrown, so shutdown
        /// continues.
        /// </summary>
        public void Stop(bool immediate)
        {
            _timerElapsed = true;
            _timer.Dispose();

            // If you have multiple requests running and then you shut the app down, you'll 
            // likely see problems here since the requests will be terminating their transactions
            // right when you are trying to close/flush/rollback them here.

            try
            {
                try
                {
                    _idLocker.EnterWriteLock();

                    //store a copy of the current id for logging
                    string id = _currentId;

                    // determine if a transaction must be rolled-back
                    bool rollback = _transaction != null && _transaction.IsActive && !_transaction.WasCommitted &&
                                    !_transaction.WasRolledBack;

                    CourierLogHelper.Info<NHibernateGlobalSessionManager>(string.Format("Stop {0}, implicit roll back? {1}", id, rollback));

                    //at this point the id is set to null and will be returned as null on the CurrentSessionId thus not allowing 
                    // any further ops to occur on the db unless an id is set again.
                    _currentId = null;

                    if (rollback)
                    {
                        _transaction.Rollback();
                        _transaction.Dispose();
                        _transaction = null;
                    }

                    //Finaly, close the session
                    if (_session != null && _session.IsOpen)
                    {
                        _session.Close();
                        _session.Dispose();
                        _session = null;
                    }
                }
                finally
                {
                    _idLocker.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                //swallow the exception, there's really nothing we can do about it in the shutdown phase!
                CourierLogHelper.Error<NHibernateGlobalSessionManager>("An error occurred rolling back and closing the session on app shutdown", ex);
            }
        }

        /// <summary>
        /// This allows you to set the current 'ID' of the single session that needs to begin, by doing this you cannot set another Id until:
        /// 1. You close this session via CloseSession
        /// 2. You 'unset' the _currentId field by setting it's value to null
        /// This will throw an exception if you try to set it to a different value when it's already been set.
        /// We need to track the Id to know if we should auto-flush & auto-close the session or not when it times out.
        /// The reason is because some operations on the Courier API may take longer than the default idle timeout set, or there may be client side
        /// communication errors that prevent the client from communicating with us for a period of time, the flag will ensure that we don't
        /// close this session if it's still being used for an operation regardless of how long it's taking.  
        /// </summary>
        public string CurrentSessionId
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
            // An upgradeable read lock lets the check and the write happen without another thread
            // setting a different id in between. Setting the same id again is a no-op, and setting
            // null when an id is held throws.
            private set
            {
                try
                {
                    _idLocker.EnterUpgradeableReadLock();
                    if (_currentId != null && _currentId != value)
                    {
                        throw new NHibernateGlobalSessionException("Tried opening session with id: " + value +
                            ". - There is already an active session with id: " + _currentId +
                            " and there can only be one");
                    }

                    if (_currentId == value) return;
                    try
                    {
                        _idLocker.EnterWriteLock();
                        _currentId = value;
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

        //The current session Id, shared across threads accessing the single underlying session
        private string _currentId;
        /// <summary>
        /// Tracks the last time an action was executed on the session
        /// </summary>
        long _lastActiveTicks = 0;


        //The single underlying session, null until a session is opened
        private ISession _session;

        private ITransaction _transaction;

        /// <summary>
        /// Overridden implementation that ensures that the <see cref="NHibernateSessionManagerBase.ThreadTransaction"/> cannot be set if the SessionId is not set first
        /// </summary>
        protected override ITransaction ThreadTransaction
        {
            // Access without an id throws, so the shared session and transaction are only ever
            // touched by whoever has claimed the id.
            get
            {
                if (HasSessionId == false)
                {
                    throw new InvalidOperationException("A call to SetSessionId must occur before getting a transaction");
                }
                return _transaction;
            }
            set
            {
                if (HasSessionId == false)
                {
                    throw new InvalidOperationException("A call to SetSessionId must occur before setting a transaction");
                }
                _transaction = value;
            }
        }

        /// <summary>
        /// Overridden implementation that ensures that the <see cref="NHibernateSessionManagerBase.ThreadSession"/> cannot be set if the SessionId is not set first
        /// </summary>
        protected override ISession ThreadSession
        {
            get
            {
                if (HasSessionId == false)
                {
                    throw new InvalidOperationException("A call to SetSessionId must occur before getting a session");
                }
                return _session;
            }
            set
            {
                if (HasSessionId == false)
                {
                    throw new InvalidOperationException("A call to SetSessionId must occur before setting a session");
                }
                _session = value;
            }
        }

        /// <summary>
        /// Indicates if this session manager has an underlying session opened
        /// </summary>
        public bool HasOpenSession
        {
            // Reads the field directly, so unlike ThreadSession it does not require a session id.
            get { return _session != null && _session.IsOpen; }
        }

        /// <summary>
        /// Indicates if the session has an Id set
        /// </summary>
        public bool HasSessionId
        {
            get
            {
                return CurrentSessionId != null;
            }
        }

        /// <summary>
        /// Must be invoked before a call to getting the session
        /// </summary>
        /// <param name="id"></param>
        public void SetSessionId(string id)
        {
            CurrentSessionId = id;

            //flag that the timer has not elapsed
            _timerElapsed = false;
        }

        /// <summary>
        /// Every call restarts the idle countdown. Work that spans longer than _timeout without
        /// calling this loses its session.
        /// </summary>
        public override ISession GetSession()
        {
            var session = base.GetSession();
            //anytime the session is retrieved, we want to reset the timer so that it will start waiting for
            //another X amount of seconds
            _timer.Change(_timeout, Timeout.Infinite);
            _lastActiveTicks = DateTime.Now.Ticks;

            return session;
        }

        /// <summary>
        /// Closes the session down and disposes of it.
        /// Untill the session id is set again, a new session will only be able to be created via
        /// <see cref="NHibernateGlobalSessionManager.SetSessionId"/>
        /// </summary>
        public override void CloseSession()
        {
            //Turn off the timer
            _timerElapsed = true;
            // Stops any pending idle check so it cannot close a session opened after this one.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            // NOTE: We want to ensure these threaded operations happen in unison so that
            // one doesn't happen before the other, otherwise we'll encounter consistency issues.
            // Plus calling Rollback() or Close() on NHibernate objects is probably not a good idea
            // without thread safety measures around them

            try
            {
                //we are going to lock while we are checking the part dependent on the session Id
                _idLocker.EnterWriteLock();

                //store a copy of the current id for logging
                string id = _currentId;

                // determine if a transaction must be rolled-back
                bool rollback = _transaction != null && _transaction.IsActive && !_transaction.WasCommitted &&
                    !_transaction.WasRolledBack;
                
                CourierLogHelper.Info<NHibernateGlobalSessionManager>(string.Format("CloseSession {0}, implicit roll back? {1}", id, rollback));
                
                //No matter what happens here, this session is complete, the finally block will ensure that this id cannot
                //be used even if there was an error!
                _currentId = null;

                
                if (rollback)
                {
                    _transaction.Rollback();
                    _transaction.Dispose();
                    _transaction = null;
                }

                //Finaly, close the session
                if (_session != null && _session.IsOpen)
                {
                    _session.Close();
                    _session.Dispose();
                    _session = null;
                } 
            }
            finally
            {
                _idLocker.ExitWriteLock();
            }

        }
        #endregion

    }
}
