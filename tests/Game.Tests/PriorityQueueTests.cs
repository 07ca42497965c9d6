/*
 * Checks the queue's order and empty cases: a higher priority leaves first, equal priorities leave
 * in arrival order, and dequeuing an empty queue or an empty priority throws.
 */
using System;
using EvdaFen;
using Xunit;

namespace Game.Tests
{
    public class PriorityQueueTests
    {
        [Fact]
        public void HighestPriorityLeavesFirstAndEqualPrioritiesInArrivalOrder()
        {
            var q = new PriorityQueue<string>();
            q.Enqueue("low-1", 0);
            q.Enqueue("high", 5);
            q.Enqueue("low-2", 0);
            Assert.Equal("high", q.Peek());
            // The Dequeue calls in the array run left to right, so the expected array is the order
            // of removal.
            Assert.Equal(new[] { "high", "low-1", "low-2" }, new[] { q.Dequeue(), q.Dequeue(), q.Dequeue() });
            Assert.Equal(0, q.Count);
            Assert.Throws<InvalidOperationException>(() => q.Dequeue());
        }

        [Fact]
        public void DequeueOfAnEmptyPriorityThrowsWhileOthersHoldItems()
        {
            var q = new PriorityQueue<int>();
            q.Enqueue(1, 1);
            // Emptying priority 1 first shows that a used but now empty priority throws rather
            // than handing out the item held under priority 2.
            q.Dequeue(1);
            q.Enqueue(2, 2);
            Assert.Throws<InvalidOperationException>(() => q.Dequeue(1));
            Assert.Equal(2, q.Dequeue(2));
        }
    }
}
