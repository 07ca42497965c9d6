// Stand-in for SmartThreadPool's work item: one queued call, its priority, state, result and completion.
using System;
using System.Threading;

namespace Amib.Threading
{
    internal class WorkItem<TResult> : IWorkItemResult<TResult>
    {
        readonly Func<TResult> _work;
        readonly ManualResetEventSlim _done = new ManualResetEventSlim(false);
        readonly SmartThreadPool _pool;
        int _state; // 0 queued, 1 running, 2 completed, 3 canceled
        TResult _result;

        internal WorkItem(SmartThreadPool pool, Func<TResult> work, WorkItemPriority priority, object state)
        {
            _pool = pool;
            _work = work;
            Priority = priority;
            State = state;
        }

        internal WorkItemPriority Priority { get; private set; }
        public object State { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsCompleted { get { return _state >= 2; } }
        public bool IsCanceled { get { return _state == 3; } }

        /// <summary>Runs the item on the calling worker thread, unless it was canceled first.</summary>
        internal void Execute()
        {
            if (Interlocked.CompareExchange(ref _state, 1, 0) != 0) return;
            try { _result = _work(); }
            catch (Exception e) { Exception = e; _pool.Report(e); }
            _state = 2;
            _done.Set();
        }

        public bool Cancel() { return Cancel(false); }

        /// <summary>A running item cannot be stopped on this runtime; only queued items are canceled.</summary>
        public bool Cancel(bool abortExecution)
        {
            if (Interlocked.CompareExchange(ref _state, 3, 0) == 0)
            {
                _done.Set();
                return true;
            }
            return _state == 3;
        }

        public TResult GetResult()
        {
            return GetResult(Timeout.Infinite, false);
        }

        object IWorkItemResult.GetResult() { return GetResult(); }

        object IWorkItemResult.GetResult(int millisecondsTimeout, bool exitContext) { return GetResult(millisecondsTimeout, exitContext); }

        public TResult GetResult(int millisecondsTimeout, bool exitContext)
        {
            if (!_done.Wait(millisecondsTimeout)) throw new WorkItemTimeoutException("Work item did not finish in time");
            if (IsCanceled) throw new WorkItemCancelException("Work item canceled");
            if (Exception != null) throw new WorkItemResultException("Work item threw an exception", Exception);
            return _result;
        }

        public TResult Result { get { return GetResult(); } }
    }
}
