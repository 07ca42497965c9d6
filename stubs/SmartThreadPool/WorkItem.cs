// Stand-in for SmartThreadPool's work item: one queued call, its result or exception, and its completion.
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

        internal WorkItem(SmartThreadPool pool, Func<TResult> work)
        {
            _pool = pool;
            _work = work;
        }

        internal Exception Exception { get; private set; }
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

        /// <summary>A running item cannot be stopped on this runtime; only a queued item is canceled.</summary>
        internal void Cancel()
        {
            if (Interlocked.CompareExchange(ref _state, 3, 0) == 0) _done.Set();
        }

        object IWorkItemResult.GetResult() { return GetResult(); }

        public TResult GetResult()
        {
            _done.Wait();
            if (IsCanceled) throw new WorkItemCancelException("Work item canceled");
            if (Exception != null) throw new WorkItemResultException("Work item threw an exception", Exception);
            return _result;
        }
    }
}
