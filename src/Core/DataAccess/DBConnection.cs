using System;
using System.Threading;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The pool's wrapper around one physical connection, which the pool holds under Connection.
    /// </summary>
    public class DBConnection
    {
        /// <summary>Handler of ExpirationEvent; eventObject is the DBConnection.</summary>
        public delegate void ConnectionExpirationEventHandler(object eventObject, DBConnectionExpirationEventArgs eventArgs);

        /// <summary>Raised when the connection has been idle for TimeoutInterval ms.</summary>
        public event ConnectionExpirationEventHandler ExpirationEvent;

        private readonly int _connection;
        private readonly object _timerLock = new object();
        private Timer _expirationTimer;

        public DBConnection(int connectionId)
        {
            _connection = connectionId;
        }

        /// <summary>The id of the physical connection in the pool.</summary>
        public int Connection
        {
            get { return _connection; }
        }

        /// <summary>The connection string of a one-time connection.</summary>
        public string ConnectionString { get; set; }

        /// <summary>The credentials class whose security context is set on the connection; null if none.</summary>
        public string CredentialsClassName { get; set; }

        /// <summary>True while a session holds the connection.</summary>
        public bool InUse { get; set; }

        /// <summary>If true, the pool closes the connection on return instead of keeping it.</summary>
        public bool OneTimeUse { get; set; }

        /// <summary>The idle expiry in ms; 0 or less means never.</summary>
        public long TimeoutInterval { get; set; }

        /// <summary>The pool the connection belongs to.</summary>
        public DBConnectionType Type { get; set; }

        /// <summary>The audit activity last sent on this connection.</summary>
        public int ActivityId { get; set; }

        /// <summary>The audit transaction last sent on this connection.</summary>
        public int ActivityTransactionId { get; set; }

        /// <summary>Takes the connection into use and stops the idle timer.</summary>
        public void MarkAsInUse()
        {
            InUse = true;
            StopExpirationTimer();
        }

        /// <summary>Marks the connection idle and starts the idle timer (if TimeoutInterval &gt; 0).</summary>
        public void MarkAsNotInUse()
        {
            InUse = false;
            if (TimeoutInterval > 0)
            {
                lock (_timerLock)
                {
                    StopExpirationTimer();
                    // This constructor passes the timer itself as the callback's state.
                    _expirationTimer = new Timer(OnExpirationTimerElapsed);
                    _expirationTimer.Change(TimeoutInterval, Timeout.Infinite);
                }
            }
        }

        /// <summary>Stops the idle timer, if it runs.</summary>
        public void StopExpirationTimer()
        {
            lock (_timerLock)
            {
                if (_expirationTimer != null)
                {
                    _expirationTimer.Dispose();
                    _expirationTimer = null;
                }
            }
        }

        private void OnExpirationTimerElapsed(object timer)
        {
            lock (_timerLock)
            {
                // A timer stopped or replaced after it fired raises nothing.
                if (timer != _expirationTimer)
                {
                    return;
                }
            }
            // Raised outside the lock: the handler takes the pool's lock, under which the pool
            // calls MarkAsInUse.
            ConnectionExpirationEventHandler handler = ExpirationEvent;
            if (handler != null)
            {
                handler(this, new DBConnectionExpirationEventArgs(TimeoutInterval));
            }
        }
    }

    /// <summary>
    /// The arguments of DBConnection.ExpirationEvent: the idle time that elapsed.
    /// </summary>
    public class DBConnectionExpirationEventArgs : EventArgs
    {
        private readonly long _timeoutInterval;

        public DBConnectionExpirationEventArgs(long timeoutInterval)
        {
            _timeoutInterval = timeoutInterval;
        }

        /// <summary>The idle expiry in ms.</summary>
        public long TimeoutInterval
        {
            get { return _timeoutInterval; }
        }
    }
}
