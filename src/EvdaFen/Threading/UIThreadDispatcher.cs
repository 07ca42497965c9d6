using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace EvdaFen.Threading
{
    /// <summary>
    /// Queue of work for the main thread, run once a frame by UIThreadDispatcherRunner. A task is
    /// an action (run once) or a coroutine, stepped once per frame: it may yield null or
    /// WaitForEndOfFrame (next frame), ContinueAfterSeconds (wait), or another IEnumerator (run to
    /// its end first). With UseDispatchThreshold, a frame stops taking tasks once
    /// DispatchThreshold seconds are spent; the rest wait for the next frame.
    /// </summary>
    public class UIThreadDispatcher
    {
        /// <summary>
        /// One queued piece of work; keep it to remove the work again.
        /// </summary>
        public class TaskNode
        {
            internal Action Action;
            internal readonly Stack<IEnumerator> Routines = new Stack<IEnumerator>();
            internal float ResumeTime;
            internal bool Removed;

            internal string Name
            {
                get { return Action != null ? Action.Method.Name : (Routines.Count > 0 ? Routines.Peek().GetType().Name : "done"); }
            }
        }

        public static Thread MainThread;

        public static UIThreadDispatcher Instance { get; private set; }

        public static bool Instantiated
        {
            get { return Instance != null; }
        }

        public static void Instantiate()
        {
            Instance = new UIThreadDispatcher();
        }

        public static void Reset()
        {
            Instance = null;
        }

        public bool UseDispatchThreshold = true;
        public float DispatchThreshold = 1f / 20f;
        public int YieldSliceCount = 5;
        public int CurrentFrame;
        public float ElapsedSecondsSinceLastFrame;

        private readonly object _lock = new object();
        private List<TaskNode> _tasks = new List<TaskNode>();

        private static bool IsMainThread
        {
            get { return MainThread == null || MainThread == Thread.CurrentThread; }
        }

        public TaskNode EnqueueOnMainThread(Action action)
        {
            return Enqueue(new TaskNode { Action = action });
        }

        public TaskNode EnqueueOnMainThread(IEnumerable routine)
        {
            return EnqueueOnMainThread(routine.GetEnumerator());
        }

        public TaskNode EnqueueOnMainThread(IEnumerator routine)
        {
            var node = new TaskNode();
            node.Routines.Push(routine);
            return Enqueue(node);
        }

        /// <summary>
        /// On the main thread the action runs at once; from another thread it is queued.
        /// </summary>
        public void InvokeOrEnqueueOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                EnqueueOnMainThread(action);
        }

        public void ExecuteOnMainThread(Action action)
        {
            InvokeOrEnqueueOnMainThread(action);
        }

        public TaskNode ExecuteOnMainThread(IEnumerator routine)
        {
            return EnqueueOnMainThread(routine);
        }

        public void RemoveTaskFromMainThread(TaskNode node)
        {
            if (node == null)
                return;
            lock (_lock)
            {
                node.Removed = true;
                _tasks.Remove(node);
            }
        }

        private TaskNode Enqueue(TaskNode node)
        {
            lock (_lock)
            {
                _tasks.Add(node);
            }
            return node;
        }

        /// <summary>
        /// Runs the tasks due this frame, in the order they were queued.
        /// </summary>
        public void Run()
        {
            List<TaskNode> tasks;
            lock (_lock)
            {
                tasks = new List<TaskNode>(_tasks);
            }

            var watch = Stopwatch.StartNew();
            foreach (var node in tasks)
            {
                if (UseDispatchThreshold && watch.Elapsed.TotalSeconds > DispatchThreshold)
                    break;
                if (node.Removed || node.ResumeTime > Time.time)
                    continue;

                bool finished;
                try
                {
                    finished = Step(node);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                }

                if (finished)
                    RemoveTaskFromMainThread(node);
            }
        }

        /// <summary>
        /// Runs the task up to its next yield; true once it is done.
        /// </summary>
        private bool Step(TaskNode node)
        {
            if (node.Action != null)
            {
                node.Action();
                return true;
            }

            while (node.Routines.Count > 0)
            {
                var routine = node.Routines.Peek();
                if (!routine.MoveNext())
                {
                    node.Routines.Pop();
                    continue;
                }

                var current = routine.Current;
                var nested = current as IEnumerator;
                if (nested != null)
                {
                    node.Routines.Push(nested);
                    continue;
                }

                var wait = current as ContinueAfterSeconds;
                if (wait != null)
                    node.ResumeTime = Time.time + wait.Seconds;
                return false;
            }
            return true;
        }

        public void DumpActiveTaskStack()
        {
            lock (_lock)
            {
                foreach (var node in _tasks)
                    Debug.Log("UIThreadDispatcher task: " + node.Name);
            }
        }
    }
}
