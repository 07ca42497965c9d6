// Stand-in for SmartThreadPool's work items groups (IWorkItemsGroup, WIGStartInfo, OnIdle): items run on the pool, at most Concurrency at a time.
using System;
using System.Collections.Generic;

namespace Amib.Threading
{
    public class WIGStartInfo
    {
        /// <summary>Queued items wait for Start() when true.</summary>
        public bool StartSuspended { get; set; }
        public WorkItemPriority WorkItemPriority { get; set; } = WorkItemPriority.Normal;
    }

    public delegate void WorkItemsGroupIdleHandler(IWorkItemsGroup workItemsGroup);

    public interface IWorkItemsGroup
    {
        /// <summary>Raised each time the group's last item has finished and none waits.</summary>
        event WorkItemsGroupIdleHandler OnIdle;
        IWorkItemResult QueueWorkItem(Action action);
        IWorkItemResult<TResult> QueueWorkItem<TResult>(Func<TResult> func);
        void Start();
        /// <summary>Drops the work items that have not started yet.</summary>
        void Cancel();
    }

    internal class WorkItemsGroup : IWorkItemsGroup
    {
        readonly SmartThreadPool _pool;
        readonly int _concurrency;
        readonly WorkItemPriority _priority;
        readonly Queue<Action> _pending = new Queue<Action>();
        readonly object _lock = new object();
        bool _suspended;
        int _running;

        public event WorkItemsGroupIdleHandler OnIdle;

        internal WorkItemsGroup(SmartThreadPool pool, int concurrency, WIGStartInfo info)
        {
            _pool = pool;
            _concurrency = Math.Max(1, concurrency);
            _priority = info.WorkItemPriority;
            _suspended = info.StartSuspended;
        }

        public IWorkItemResult QueueWorkItem(Action action) { return Add<object>(() => { action(); return null; }); }

        public IWorkItemResult<TResult> QueueWorkItem<TResult>(Func<TResult> func) { return Add(func); }

        WorkItem<T> Add<T>(Func<T> func)
        {
            var item = new WorkItem<T>(_pool, func);
            lock (_lock) _pending.Enqueue(item.Execute);
            Pump();
            return item;
        }

        public void Start()
        {
            lock (_lock) _suspended = false;
            Pump();
        }

        /// <summary>
        /// Only the waiting calls are dropped. Their work items are never marked canceled, so
        /// IsCompleted stays false and GetResult keeps waiting. In SmartThreadPool, canceling a
        /// group's queued items makes their GetResult throw WorkItemCancelException.
        /// </summary>
        public void Cancel()
        {
            lock (_lock) _pending.Clear();
        }

        void Pump()
        {
            lock (_lock)
                while (!_suspended && _running < _concurrency && _pending.Count > 0)
                {
                    var run = _pending.Dequeue();
                    _running++;
                    _pool.QueueWorkItem(() => { try { run(); } finally { Done(); } }, _priority);
                }
        }

        void Done()
        {
            bool idle;
            lock (_lock)
            {
                _running--;
                idle = _running == 0 && _pending.Count == 0;
            }
            Pump();
            var handler = OnIdle;
            if (idle && handler != null) handler(this);
        }
    }
}
