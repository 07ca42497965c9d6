using System;
using System.Threading;
using Amib.Threading;

namespace EvdaFen.Threading
{
    /// <summary>
    /// Runs the game's background work on one shared thread pool and tells whether the calling
    /// thread is the main thread (the one that called SetMainThread).
    /// </summary>
    public static class ThreadService
    {
        static Thread mainThread;
        static SmartThreadPool smartThreadPool;
        static readonly object poolLock = new object();

        public static void SetMainThread()
        {
            mainThread = Thread.CurrentThread;
        }

        public static bool IsMainThread
        {
            get { return Thread.CurrentThread == mainThread; }
        }

        public static SmartThreadPool SmartThreadPool
        {
            get {
                lock (poolLock) {
                    if (smartThreadPool == null)
                        smartThreadPool = new SmartThreadPool();
                    return smartThreadPool;
                }
            }
        }

        /// <summary>
        /// Queues the action on the shared pool. The pool does not use the name.
        /// </summary>
        public static IWorkItemResult StartThread(string name, Action action, WorkItemPriority priority = WorkItemPriority.Normal)
        {
            return SmartThreadPool.QueueWorkItem(action, (Amib.Threading.WorkItemPriority)priority);
        }
    }
}
