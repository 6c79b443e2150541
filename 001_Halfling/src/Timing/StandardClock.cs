/*
 * Implements a clock on a Stopwatch that starts at construction. Poll samples the stopwatch and
 * stores Elapsed minus a start offset in a cached time. The Time getter only returns that cache,
 * so a reader sees the value from the last Poll. Setting Time moves the offset so the cache holds
 * the given value, and setting StartTime shifts both offset and cache together. Poll and Dispose
 * run under one lock, and after disposal every member here throws ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Text;
using Halfling.Threading;

using Stopwatch = System.Diagnostics.Stopwatch;

namespace Halfling.Timing
{
    public class StandardClock : Clock
    {
        /// <summary>
        /// Keeps running for the clock's life; each Poll derives the time from its Elapsed.
        /// </summary>
        readonly Stopwatch _stopwatch;
        
        bool _disposed;
        
        public override Time Time
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);
                // Returns the cached value from the latest Poll, not a fresh stopwatch reading.
                return p_time;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);
                // Rebases the start so the next Poll returns the assigned value plus the time
                // elapsed since this moment.
                p_startTime = (Time)_stopwatch.Elapsed - value;
                p_time = value;
            }
        }
        public override Time StartTime
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);
                return p_startTime;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);
                // Moves the cache by the same amount as the offset: with start 2 and time 10,
                // setting start to 5 gives delta -3 and time 7, matching what Poll would compute
                // from an elapsed of 12.
                Time delta = p_startTime - value;
                p_startTime = value;
                p_time += delta;
            }
        }

        Time p_time;
        Time p_startTime;

        /// <summary>
        /// Taken only by Poll and Dispose; the property accessors read and write the fields without
        /// it.
        /// </summary>
        readonly LockObject _lockObj = new LockObject();

        public StandardClock()
        {
            _stopwatch = Stopwatch.StartNew();
            // p_startTime is still zero here, so the first cached time equals the stopwatch's
            // elapsed time.
            Poll();
        }
        protected override void Dispose(bool disposing)
        {
            lock (_lockObj)
            {
                if (!_disposed)
                {
                    // The stopwatch is stopped only on the explicit dispose path; the flag is set
                    // either way.
                    if (disposing)
                    {
                        _stopwatch.Stop();
                    }
                    _disposed = true;
                }
            }

            // Runs on every call, including repeat calls after the object is already disposed.
            base.Dispose(disposing);
        }

        public override void Poll()
        {
            lock (_lockObj)
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);
                p_time = (Time)_stopwatch.Elapsed - p_startTime;
            }
        }

        public override string GetDebugText()
        {
            // Time, read below, checks disposal again before returning the cached value.
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            StringBuilder str = new StringBuilder("");
            str.Append(GetType().Name + "\n");
            str.Append("  time: " + Time + "\n");
            return str.ToString();
        }
    }
}
