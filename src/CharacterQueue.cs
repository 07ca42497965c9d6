using System;
using System.Linq;
using System.Collections.Generic;
using RAIN.Core;


/// <summary>
/// Priority queue kept in two parallel lists; _list[i] and _priority[i] must always be added and
/// removed together.
/// </summary>
public class CharacterQueue<T> where T : class
{
    private List<T> _list = new List<T>();
    private List<int> _priority = new List<int>();
    private bool _waitLock = false;

    public CharacterQueue() {}

    /// <summary>
    /// Joins the queue.
    /// </summary>
    /// <param name="t">The object that is joining the queue.</param>
    /// <param name="priority">The object's priority in the queue (higher priority go first).</param>
    public void Join(T t, int priority)
    {
        // where in the queue do we insert?
        var i = 0;
        for (; i < _list.Count; ++i)
        {
            // Strict > keeps arrival order among equal priorities. Example: priorities [5, -1, -1]
            // plus a new -1 goes to the back; a new 0 goes in at index 1.
            if (priority > _priority[i])
            {
                break;
            }
        }
        // insert to the back? or insert to the middle?
        if (i == _list.Count)
        {
            _list.Add(t);
            _priority.Add(priority);
        }
        else
        {
            _list.Insert(i, t);
            _priority.Insert(i, priority);
        }
    }

    /// <summary>
    /// Leaves the queue.
    /// </summary>
    /// <param name="t">The object that is leaving the queue.</param>
    public void Leave(T t)
    {
        if (_list.Count == 0)
        {
            throw new CharacterQueueException("Cannot leave an empty queue");
        }
        var i = _list.IndexOf(t);
        if (i == -1)
        {
            // Only the first match is removed; if the same object joined twice, it leaves only
            // once.
            throw new CharacterQueueException("Cannot leave a queue you are not a member of.");
        }
        _list.RemoveAt(i);
        _priority.RemoveAt(i);
    }

    /// <summary>
    /// Gets the first object in the queue.
    /// </summary>
    public T First()
    {
        // Returns null on an empty queue instead of throwing, unlike RemoveFirst.
        return _list.FirstOrDefault();
    }

    /// <summary>
    /// Pops the first object out of the queue.
    /// Throws an exception if the queue is empty.
    /// </summary>
    public T RemoveFirst()
    {
        if (_list.Count == 0)
        {
            throw new CharacterQueueException("Cannot remove from queue if queue is empty");
        }
        var t = _list[0];
        _list.RemoveAt(0);
        _priority.RemoveAt(0);
        return t;
    }

    /// <summary>
    /// Gets the count of objects currently in the queue.
    /// </summary>
    public int Count { get { return _list.Count; } }


    /// <summary>
    /// Gets a reference to the object that's locking this queue for waiting.
    /// </summary>
    public AI Locker { get; private set; }
    
    /// <summary>
    /// Locks the queue for waiting. Queues cannot move if they are locked for waiting.
    /// </summary>
    public void LockForWaiting(AI locker)
    {
        // Releasing clears only the flag, so Locker still points to the last locker afterwards.
        Locker = locker;
        _waitLock = true;
    }

    /// <summary>
    /// Releases the queue for moving.
    /// </summary>
    public void ReleaseForWaiting()
    {
        _waitLock = false;
    }

    /// <summary>
    /// Gets whether the queue is waiting.
    /// </summary>
    public bool IsLockedForWaiting()
    {
        return _waitLock;
    }

    /// <summary>
    /// Clears the queue.
    /// </summary>
    public void Clear()
    {
        // Clears members and priorities together to keep the lists aligned.
        _list.Clear();
        _priority.Clear();
    }
}

/// <summary>
/// Exceptional things have occurred while using the character queue.
/// </summary>
public class CharacterQueueException : System.Exception
{
    public CharacterQueueException(string message) : base(message)
    {
    }
}
