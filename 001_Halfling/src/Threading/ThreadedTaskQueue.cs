/*
 * Runs queued delegates on background worker threads that the constructor creates and Start
 * launches once. Enqueue adds a task under the queue lock and signals an AutoResetEvent to wake
 * one waiting worker. Workers loop in ProcessTasks, taking tasks under the same lock and counting
 * how many are running. When the queue is empty and no task is running, a worker sets
 * _callerThreadWait, which WaitUntilEmpty blocks on and Enqueue resets. After Abort, workers still
 * drain the queue and then exit, and WaitUntilFinished waits for that by joining them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Halfling.Threading
{
    public class ThreadedTaskQueue : IDisposable
    {
        #region Private Fields

        private readonly List<Thread> _threads = new List<Thread>();

        private readonly Queue<Task> _taskQueue = new Queue<Task>();
        /// <summary>
        /// Each Set releases at most one waiting worker.
        /// </summary>
        private readonly AutoResetEvent _internalThreadWait = new AutoResetEvent(false);
        /// <summary>
        /// Created signaled, so WaitUntilEmpty returns at once if nothing has been queued.
        /// </summary>
        private readonly ManualResetEvent _callerThreadWait = new ManualResetEvent(true);

        private bool _started;

        private bool _abort;
        /// <summary>
        /// Number of tasks currently executing, changed only under the _taskQueue lock. It must be
        /// zero, together with an empty queue, before _callerThreadWait is set.
        /// </summary>
        private int _threadsWithTasks;

        #endregion Private Fields

        #region Public Properties

        public IEnumerable<Thread> InternalThreads
        {
            get { return _threads.Select(t => t); }
        }

        public int InternalThreadCount
        {
            get { return _threads.Count; }
        }

        public int Count
        {
            get { lock (_taskQueue) return _taskQueue.Count; }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// A threadCount of zero creates no workers, so tasks run only through the Assist methods.
        /// With autoStart false, Start must be called before workers run.
        /// </summary>
        public ThreadedTaskQueue(Int32 threadCount = 1, Boolean autoStart = true)
        {
            for (Int32 i = 0; i < threadCount; i++)
            {
                var thread = new Thread(ProcessTasksThread) { IsBackground = true };
                _threads.Add(thread);
            }
            if (autoStart)
            {
                Start();
            }
        }

        #endregion Public Constructors

        #region Destructors

        ~ThreadedTaskQueue()
        {
            Abort();
        }

        #endregion Destructors

        #region Public Methods

        /// <summary>
        /// Begins the processing of tasks on internal threads.
        /// </summary>
        public void Start()
        {
            // A second call to Start does nothing. Once Abort has been called, Start throws.
            if (_abort)
            {
                throw new InvalidOperationException("ThreadedTaskQueue aborted.");
            }
            if (!_started)
            {
                _started = true;
                foreach (var thread in _threads)
                {
                    thread.Start();
                }
            }
        }

        public void Enqueue(ThreadedTask task, Object data = null)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            if (_abort)
            {
                throw new InvalidOperationException("ThreadedTaskQueue aborted.");
            }
            lock (_taskQueue)
            {
                // The reset and the enqueue both happen under the lock a worker needs before it
                // can set the event. A worker therefore cannot see the queue empty and set the
                // event between these two steps.
                _callerThreadWait.Reset();
                lock (_taskQueue)
                {
                    _taskQueue.Enqueue(new Task(task, data));
                }
            }
            _internalThreadWait.Set();
        }

        public void Clear()
        {
            if (_abort)
            {
                throw new InvalidOperationException("ThreadedTaskQueue aborted.");
            }
            lock (_taskQueue)
            {
                _taskQueue.Clear();
            }
        }

        /// <summary>
        /// Returns without waiting for workers. Tasks already queued still run before the workers
        /// exit. The method also suppresses the finalizer.
        /// </summary>
        public void Abort()
        {
            _abort = true;
            for (Int32 i = 0; i < InternalThreadCount; i++)
            {
                try
                {
                    _internalThreadWait.Set();
                }
                catch (ObjectDisposedException) { }
            }
            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose()
        {
            Abort();
        }

        /// <summary>
        /// Join returns only once a worker leaves ProcessTasks, which happens only after Abort, so
        /// this blocks until then.
        /// </summary>
        public void WaitUntilFinished()
        {
            foreach (var thread in _threads)
            {
                thread.Join();
            }
        }

        public void WaitUntilEmpty()
        {
            _callerThreadWait.WaitOne();
        }

        /// <summary>
        /// The caller joins in as an extra worker, and with returnWhenEmpty false it also stays
        /// until Abort before joining the workers.
        /// </summary>
        public void AssistUntilFinished()
        {
            ProcessTasks(false);
            WaitUntilFinished();
        }

        /// <summary>
        /// The caller drains the queue itself and returns once it finds the queue empty, then waits
        /// until any tasks the workers are still running have finished.
        /// </summary>
        public void AssistUntilEmpty()
        {
            ProcessTasks(true);
            WaitUntilEmpty();
        }

        public Thread GetInternalThread(int index)
        {
            return _threads[index];
        }

        #endregion Public Methods

        #region Private Methods

        private void ProcessTasksThread()
        {
            ProcessTasks(false);
        }

        /// <summary>
        /// The task from the previous pass is counted down at the start of the next locked section,
        /// so the count covers the whole time it runs. For example, with two workers busy and the
        /// queue empty, the first to finish drops the count to 1, and the second drops it to 0 and
        /// sets the event.
        /// </summary>
        private void ProcessTasks(Boolean returnWhenEmpty)
        {
            Task task = null;
            while (true)
            {
                lock (_taskQueue)
                {
                    if (task != null)
                    {
                        _threadsWithTasks--;
                    }
                    if (_taskQueue.Count > 0)
                    {
                        task = _taskQueue.Dequeue();
                        _threadsWithTasks++;
                    }
                    else
                    {
                        task = null;
                        if (_threadsWithTasks == 0)
                        {
                            _callerThreadWait.Set();
                        }
                    }
                }
                if (task != null)
                {
                    // Runs outside the lock so that other threads can dequeue and run tasks at the
                    // same time.
                    task.ThreadedTask(task.Data);
                }
                else if (_abort || returnWhenEmpty)
                {
                    // Abort's signals, set in a row, release only one waiting thread; each
                    // thread that leaves passes the signal on to the next.
                    _internalThreadWait.Set();
                    break;
                }
                else
                {
                    // Blocks until Enqueue or Abort signals, then loops back to check the queue
                    // again.
                    _internalThreadWait.WaitOne();
                }
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Pairs a delegate with the data object that is passed to it when it runs.
        /// </summary>
        private class Task
        {
            public readonly ThreadedTask ThreadedTask;
            public readonly Object Data;

            public Task(ThreadedTask threadedTask, Object data)
            {
                ThreadedTask = threadedTask;
                Data = data;
            }
        }
    }
}
