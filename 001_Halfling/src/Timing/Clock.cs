using System;
using System.Threading;

namespace Halfling.Timing
{
    /// <summary>
    /// Represents a clock for measuring game time.
    /// </summary>
    public abstract class Clock : ITickProvider, IDisposable
    {
        #region Private members

        Thread _asyncThread;
        Time _asyncInterval;
        bool _disposed = false;

        #endregion

        #region Abstract members

        /// <summary>
        /// Reads or sets the current time of the clock.
        /// </summary>
        public abstract Time Time { get; set; }

        /// <summary>
        /// Gets or sets the initial time which the clock was created.
        /// </summary>
        public abstract Time StartTime { get; set; }

        /// <summary>
        /// Performs a single step in poll.
        /// </summary>
        public abstract void Poll();

        /// <summary>
        /// Gets debug info.
        /// </summary>
        public abstract string GetDebugText();

        /// <summary>
        /// Gets a boolean indicating whether asynchronous clock polling has
        /// been started.
        /// </summary>
        public bool IsPollingAsync
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                return _asyncThread != null;
            }
        }

        #endregion

        #region ITickProvider Members

        long ITickProvider.TickCount
        {
            // Ticks are 100-nanosecond units, 10,000,000 per second. For example, 1.5 seconds
            // gives 15,000,000 ticks.
            get { return (long)(Time.Seconds * 10000000); }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the clock.  This will stop any asynchronous
        /// polling that is currently running.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes clock and optionally stops asynchrnous polling.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Stop any asynchronous polling.
                    if (IsPollingAsync)
                    {
                        StopAsyncPolling();
                    }
                }
                // This is set even when disposing is false, so later calls on the clock throw
                // ObjectDisposedException.
                _disposed = true;
            }
        }

        /// <summary>
        /// Starts asynchronous polling for the clock at the specified interval.
        /// </summary>
        /// <param name="interval">The interval between polls.</param>
        public void StartAsyncPolling(Time interval)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Only one polling thread is allowed per clock. A second start throws rather than
            // replacing the running thread.
            if (_asyncThread != null)
            {
                throw new InvalidOperationException(
                    "Asynchronus clock polling already started.");
            }

            _asyncInterval = interval;
            _asyncThread = new Thread(Poller);
            // As a background thread, it does not keep the process alive at exit.
            _asyncThread.IsBackground = true;
            _asyncThread.Start();
        }

        /// <summary>
        /// Stops asynchronous clock polling.
        /// </summary>
        public void StopAsyncPolling()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (_asyncThread == null)
            {
                throw new InvalidOperationException(
                    "Asynchronus clock polling either not "+
                    "started or already stopped.");
            }
            // Join waits for the aborted thread to finish, so no Poll runs after this method
            // returns. Clearing the field then allows polling to be started again.
            _asyncThread.Abort();
            _asyncThread.Join();
            _asyncThread = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The thread method that performs continuous polling.
        /// </summary>
        void Poller()
        {
            // The loop has no exit of its own. StopAsyncPolling ends it by aborting the thread.
            while (true)
            {
                Poll();
                // The sleep starts after Poll returns, so each cycle lasts the interval plus the
                // time Poll takes.
                Thread.Sleep((TimeSpan)_asyncInterval);
            }
        }

        #endregion
    }
}
