// Stand-in for SmartThreadPool: a pool of its own threads (MinWorkerThreads..MaxWorkerThreads, idle ones end) running queued items by priority.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Amib.Threading
{
    public class SmartThreadPool
    {
        public delegate void ExceptionHandlerDelegate(Exception e);

        /// <summary>Receives the exceptions thrown by work items.</summary>
        public event ExceptionHandlerDelegate ExceptionDelegate;

        readonly STPStartInfo _info;
        // One FIFO queue a priority; the highest priority is served first.
        readonly Queue<WorkItem<object>>[] _queues = Enumerable.Range(0, 5).Select(_ => new Queue<WorkItem<object>>()).ToArray();
        readonly object _lock = new object();
        int _threads, _busy;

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
        /// <summary>Work items waiting in the queue.</summary>
        public int WorkItemsCount { get { lock (_lock) return _queues.Sum(q => q.Count); } }

        public IWorkItemResult QueueWorkItem(Action action, WorkItemPriority? priority = null)
        {
            var item = new WorkItem<object>(this, () => { action(); return null; });
            lock (_lock)
            {
                _queues[(int)(priority ?? _info.WorkItemPriority)].Enqueue(item);
                int waiting = _queues.Sum(q => q.Count);
                if (_threads - _busy < waiting && _threads < Math.Max(1, _info.MaxWorkerThreads)) StartThread();
                Monitor.PulseAll(_lock);
            }
            return item;
        }

        /// <summary>A pool here runs from its creation, so starting it changes nothing.</summary>
        public void Start()
        {
        }

        public IWorkItemsGroup CreateWorkItemsGroup(int concurrency, WIGStartInfo wigStartInfo = null)
        {
            return new WorkItemsGroup(this, concurrency, wigStartInfo ?? new WIGStartInfo());
        }

        /// <summary>Cancels the queued items; running items finish (this runtime cannot abort threads).</summary>
        public void Cancel(bool abortExecution = false)
        {
            lock (_lock)
                foreach (var q in _queues)
                    while (q.Count > 0) q.Dequeue().Cancel();
        }

        /// <summary>Cancels the queued items; idle workers end, running items finish.</summary>
        public void Shutdown()
        {
            Cancel();
            lock (_lock)
            {
                _shutdown = true;
                Monitor.PulseAll(_lock);
            }
        }

        bool _shutdown;

        void StartThread()
        {
            _threads++;
            new Thread(Work) { IsBackground = true, Priority = _info.ThreadPriority, Name = "SmartThreadPool worker" }.Start();
        }

        void Work()
        {
            while (true)
            {
                WorkItem<object> next;
                lock (_lock)
                {
                    while ((next = _queues.Reverse().Where(q => q.Count > 0).Select(q => q.Dequeue()).FirstOrDefault()) == null)
                        if (_shutdown || (!Monitor.Wait(_lock, _info.IdleTimeout) && _threads > _info.MinWorkerThreads))
                        {
                            _threads--;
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
    }
}
