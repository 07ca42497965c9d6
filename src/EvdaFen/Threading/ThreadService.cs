using System;
using System.Threading;
using Amib.Threading;

namespace EvdaFen.Threading
{
    /// <summary>
    /// Knows the main thread and runs named work on one shared thread pool.
    /// </summary>
    public static class ThreadService
    {
        private static SmartThreadPool _smartThreadPool;
        private static readonly object _lock = new object();

        /// <summary>
        /// Records the calling thread as the main thread (also for the UI thread dispatcher).
        /// </summary>
        public static void SetMainThread()
        {
            UIThreadDispatcher.MainThread = Thread.CurrentThread;
        }

        public static bool IsMainThread
        {
            get { return UIThreadDispatcher.MainThread == Thread.CurrentThread; }
        }

        public static SmartThreadPool SmartThreadPool
        {
            get
            {
                lock (_lock)
                {
                    if (_smartThreadPool == null)
                    {
                        _smartThreadPool = new SmartThreadPool(new STPStartInfo { IdleTimeout = 10000, MaxWorkerThreads = 4, MinWorkerThreads = 1 });
                        _smartThreadPool.ExceptionDelegate += UnityEngine.Debug.LogException;
                    }
                    return _smartThreadPool;
                }
            }
        }

        /// <summary>
        /// Queues the work on the shared pool; the name only labels it.
        /// </summary>
        public static IWorkItemResult StartThread(string name, Action threadFunction, WorkItemPriority priority = WorkItemPriority.Normal)
        {
            return SmartThreadPool.QueueWorkItem(threadFunction, (Amib.Threading.WorkItemPriority)priority);
        }
    }
}
