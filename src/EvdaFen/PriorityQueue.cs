/*
 * Priority queue that keeps one FIFO queue per integer priority inside a SortedDictionary. By
 * default the comparer sorts keys descending, so the highest priority comes out first. Items of
 * equal priority leave in insertion order. Count is a running total across all inner queues.
 */
using System;
using System.Collections.Generic;

namespace EvdaFen
{
    /// <summary>
    /// Reverses natural order: Compare(1, 5) returns 5.CompareTo(1), which is positive, so 5 sorts
    /// before 1.
    /// </summary>
    public class DescendingComparer<T> : IComparer<T> where T : IComparable<T>
    {
        public int Compare(T x, T y)
        {
            return y.CompareTo(x);
        }
    }

    public class PriorityQueue<T>
    {
        /// <summary>
        /// Inner queues are never removed once emptied, so Dequeue, Peek and enumeration skip empty
        /// ones.
        /// </summary>
        private SortedDictionary<int, Queue<T>> queues;

        public PriorityQueue()
        {
            queues = new SortedDictionary<int, Queue<T>>(new DescendingComparer<int>());
            Count = 0;
        }

        /// <summary>
        /// A custom comparer replaces the descending default, for example
        /// Comparer&lt;int&gt;.Default makes the lowest priority come out first.
        /// </summary>
        public PriorityQueue(IComparer<int> comparer)
        {
            queues = new SortedDictionary<int, Queue<T>>(comparer);
            Count = 0;
        }

        public int Count { get; private set; }

        /// <summary>
        /// Walks the priorities in comparer order and takes from the first non-empty queue.
        /// </summary>
        public T Dequeue()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("Please check that priorityQueue is not empty before dequeing");
            }

            foreach (Queue<T> q in queues.Values)
            {
                if (q.Count > 0)
                {
                    Count--;
                    return q.Dequeue();
                }
            }

            throw new InvalidOperationException("Internal queue counting failed");
        }

        public T Peek()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("Please check that priorityQueue is not empty before dequeing");
            }

            foreach (Queue<T> q in queues.Values)
            {
                if (q.Count > 0)
                {
                    return q.Peek();
                }
            }

            throw new InvalidOperationException("Internal queue counting failed");
        }

        /// <summary>
        /// Takes from one specific priority, ignoring order, and throws if that priority was never
        /// used or is now empty.
        /// </summary>
        public T Dequeue(int prio)
        {
            Queue<T> q;
            if (!queues.TryGetValue(prio, out q) || q.Count == 0)
            {
                throw new InvalidOperationException("Please check that priorityQueue is not empty before dequeing");
            }

            Count--;
            return q.Dequeue();
        }

        /// <summary>
        /// Creates the queue for a priority the first time it is used; the default priority is 0.
        /// </summary>
        public void Enqueue(T item, int prio = 0)
        {
            Queue<T> q;
            if (!queues.TryGetValue(prio, out q))
            {
                queues.Add(prio, q = new Queue<T>());
            }
            q.Enqueue(item);
            Count++;
        }

        /// <summary>
        /// Yields items in dequeue order without removing them, which also lets foreach work on
        /// this type.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (Queue<T> q in queues.Values)
            {
                foreach (T item in q)
                {
                    yield return item;
                }
            }
        }
    }
}
