namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    using System;
    using System.Timers;

    /// <summary>
    /// The EventTimer is can be used to manage a timer that will count into an interval
    /// at the conclusion whose time will set the IsExpired state to True
    /// </summary>
    public class EventTimer : IDisposable
    {
        /// <summary>
        /// The timer that does the bulk of the work on the event timer
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// When the timer has expired it will set the state of this flag to
        /// true
        /// </summary>
        private volatile bool _isExpired;

        /// <summary>
        /// The time interval
        /// </summary>
        private double _interval;

        /// <summary>
        /// Creates an event timer with the specified interval (milliseconds)
        /// and then starts the timer and then awaits the IsExpired flag to be
        /// set
        /// </summary>
        /// <param name="interval"></param>
        public EventTimer(double interval)
        {
            _interval = interval;
            // System.Timers.Timer takes milliseconds. For example, new EventTimer(30000) sets
            // IsExpired about 30 seconds after construction.
            _timer = new System.Timers.Timer(interval);
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _timer.Start();
        }

        /// <summary>
        /// This flag will be set to true at the conclusion of the specified
        /// time interval
        /// </summary>
        public bool IsExpired
        {
            // The flag is written on a thread-pool thread when the timer elapses. Nothing here
            // resets it, so once true it stays true.
            get { return _isExpired; }
        }

        /// <summary>
        /// Stops the timer and sets the IsExpired flag to true
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped before the flag is set, so it fires only once. Without the
            // stop, Elapsed would keep recurring each interval.
            _timer.Stop();
            _isExpired = true;
        }

        /// <summary>
        /// Gets a string representation of the instance
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "EventTimer:" + _isExpired + ":" + _interval;
        }

        #region IDisposable Members
        
        public void Dispose()
        {
            // The timer is created in the constructor, so it is normally non-null here. Calling
            // Dispose twice just stops and closes an already closed timer.
            if ( _timer != null )
            {
                _timer.Stop();
                _timer.Close();
                _timer.Dispose();
            }
        }

        #endregion
    }
}
