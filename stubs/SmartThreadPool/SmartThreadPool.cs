// Stand-in for SmartThreadPool: a pool of its own threads (MinWorkerThreads..MaxWorkerThreads, idle ones end) running queued items by priority.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Amib.Threading
{
    public class SmartThreadPool : IDisposable
    {
        public delegate void ExceptionHandlerDelegate(Exception e);

        /// <summary>Receives the exceptions thrown by work items.</summary>
        public event ExceptionHandlerDelegate ExceptionDelegate;

        readonly STPStartInfo _info;
        // One FIFO queue a priority, highest first.
        readonly Queue<IWorkItemRunner>[] _queues = Enumerable.Range(0, 5).Select(_ => new Queue<IWorkItemRunner>()).ToArray();
        readonly object _lock = new object();
        int _threads, _busy;
        bool _shutdown;

        internal interface IWorkItemRunner { void Execute(); bool Cancel(bool abort); }

        class Runner<T> : IWorkItemRunner
        {
            public WorkItem<T> Item;
            public void Execute() { Item.Execute(); }
            public bool Cancel(bool abort) { return Item.Cancel(abort); }
        }

        public SmartThreadPool() : this(new STPStartInfo()) { }

        public SmartThreadPool(STPStartInfo info)
        {
            _info = info;
            lock (_lock) for (int i = 0; i < info.MinWorkerThreads; i++) StartThread();
        }

        public int MaxThreads { get { return _info.MaxWorkerThreads; } }
        public int MinThreads { get { return _info.MinWorkerThreads; } }
        /// <summary>Threads the pool holds now.</summary>
        public int ActiveThreads { get { lock (_lock) return _threads; } }
        /// <summary>Threads running a work item now.</summary>
        public int InUseThreads { get { lock (_lock) return _busy; } }
        public int WaitingCallbacks { get { lock (_lock) return _queues.Sum(q => q.Count); } }
        public bool IsIdle { get { lock (_lock) return _busy == 0 && _queues.All(q => q.Count == 0); } }

        public IWorkItemResult QueueWorkItem(Action action, WorkItemPriority priority = WorkItemPriority.Normal)
        {
            return Enqueue<object>(() => { action(); return null; }, priority, null);
        }

        public IWorkItemResult QueueWorkItem(WorkItemCallback callback, object state = null, WorkItemPriority priority = WorkItemPriority.Normal)
        {
            return Enqueue(() => callback(state), priority, state);
        }

        public IWorkItemResult<TResult> QueueWorkItem<TResult>(Func<TResult> func, WorkItemPriority priority = WorkItemPriority.Normal)
        {
            return Enqueue(func, priority, null);
        }

        public IWorkItemsGroup CreateWorkItemsGroup(int concurrency, WIGStartInfo wigStartInfo = null)
        {
            return new WorkItemsGroup(this, concurrency, wigStartInfo ?? new WIGStartInfo());
        }

        WorkItem<T> Enqueue<T>(Func<T> work, WorkItemPriority priority, object state)
        {
            var item = new WorkItem<T>(this, work, priority, state);
            lock (_lock)
            {
                if (_shutdown) throw new InvalidOperationException("The thread pool has been shut down");
                _queues[(int)priority].Enqueue(new Runner<T> { Item = item });
                int waiting = _queues.Sum(q => q.Count);
                if (_threads - _busy < waiting && _threads < Math.Max(1, _info.MaxWorkerThreads)) StartThread();
                Monitor.PulseAll(_lock);
            }
            return item;
        }

        void StartThread()
        {
            _threads++;
            new Thread(Work) { IsBackground = true, Priority = _info.ThreadPriority, Name = "SmartThreadPool worker" }.Start();
        }

        void Work()
        {
            while (true)
            {
                IWorkItemRunner next;
                lock (_lock)
                {
                    while (true)
                    {
                        next = _shutdown ? null : _queues.Reverse().Where(q => q.Count > 0).Select(q => q.Dequeue()).FirstOrDefault();
                        if (next != null || _shutdown) break;
                        if (!Monitor.Wait(_lock, _info.IdleTimeout) && _threads > _info.MinWorkerThreads) break;
                    }
                    if (next == null)
                    {
                        _threads--;
                        Monitor.PulseAll(_lock);
                        return;
                    }
                    _busy++;
                }
                next.Execute();
                lock (_lock)
                {
                    _busy--;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        internal void Report(Exception e)
        {
            var handler = ExceptionDelegate;
            if (handler != null) handler(e);
        }

        /// <summary>Waits until no item is queued or running; false on timeout.</summary>
        public bool WaitForIdle(int millisecondsTimeout = Timeout.Infinite)
        {
            var end = DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
            lock (_lock)
                while (_busy > 0 || _queues.Any(q => q.Count > 0))
                {
                    if (millisecondsTimeout == Timeout.Infinite) { Monitor.Wait(_lock); continue; }
                    var left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0) return false;
                    Monitor.Wait(_lock, left);
                }
            return true;
        }

        /// <summary>Cancels the queued items; running items finish (this runtime cannot abort threads).</summary>
        public void Cancel(bool abortExecution = false)
        {
            lock (_lock)
                foreach (var q in _queues)
                    while (q.Count > 0) q.Dequeue().Cancel(abortExecution);
        }

        public void Shutdown()
        {
            Cancel();
            lock (_lock)
            {
                _shutdown = true;
                Monitor.PulseAll(_lock);
            }
        }

        public void Dispose() { Shutdown(); }
    }
}
