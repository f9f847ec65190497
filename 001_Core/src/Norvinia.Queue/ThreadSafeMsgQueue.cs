/*
 * A first-in, first-out queue of T that several threads can share, where every access except the
 * two count reads locks the inner Queue<T>. Producers add items with Post, or with PostToFront to
 * jump the line, and consumers take them with GetNextItem or TryDequeue. Post, PostToFront and
 * Clear also set an auto-reset event when processing is enabled. ProcessGivenItem hands one item
 * to OnProcessItem subscribers and sends any exception to OnProcessItemException, but only when
 * that event has a subscriber.
 */
namespace Norvinia.Queue;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

public class ThreadSafeMsgQueue<T>
{
    public delegate void ProcessItemDlgt(object Sender, ThreadSafeMsgQueueEventArgs<T> e);

    public delegate void QueueItemProcessingExceptionDlgt(object Sender, ThreadSafeMsgQueueExceptionEventArgs e);

    public event ProcessItemDlgt? OnProcessItem;
    public event QueueItemProcessingExceptionDlgt? OnProcessItemException;

    /// <summary>
    /// Callback for Filter: it gets each item, its zero-based position and the item count taken
    /// under the lock, and returns a number that Filter adds up.
    /// </summary>
    public delegate int enumQueueItemsDel(T qitem, int pos, int n);

    /// <summary>
    /// The queue instance is also the lock object for every method that changes or enumerates it.
    /// </summary>
    protected Queue<T> _itemQueue;
    /// <summary>
    /// Auto-reset: one Set releases a single waiting thread, then the event resets itself.
    /// </summary>
    protected AutoResetEvent _waitProcess;

    public int Count => _itemQueue.Count;

    /// <summary>
    /// While false, GetNextItem returns false even when items are queued, and posting does not
    /// signal the event.
    /// </summary>
    protected bool _processingEnabled = true;

    public ThreadSafeMsgQueue()
    {
        _itemQueue = new Queue<T>();
        _waitProcess = new AutoResetEvent(false);
    }

    /// <summary>
    /// Posts a new item to the message queue 
    /// </summary>
    public void Post(T new_queue_item)
    {
        lock (_itemQueue)
        {
            _itemQueue.Enqueue(new_queue_item);
        }

        // The event is set after the lock is released, so a woken thread does not block on the
        // lock that is still held.
        if (_processingEnabled)
            _waitProcess.Set();
    }

    /// <summary>
    /// Queue&lt;T&gt; cannot insert at its head, so the queue is copied, cleared and refilled with
    /// the new item first. For example, [a, b] plus x becomes [x, a, b]. The cost grows with queue
    /// length.
    /// </summary>
    public void PostToFront(T new_queue_item)
    {
        lock (_itemQueue)
        {
            T[] ss = _itemQueue.ToArray();
            _itemQueue.Clear();
            T[] tmp = new T[ss.Length + 1];
            tmp[0] = new_queue_item;
            Array.Copy(ss, 0, tmp, 1, ss.Length);
            foreach (var ss2 in tmp)
                _itemQueue.Enqueue(ss2);
        }

        if (_processingEnabled)
            _waitProcess.Set();
    }

    /// <summary>
    /// Clearing also signals the event, so a waiting consumer wakes up and finds the queue empty.
    /// </summary>
    public void Clear()
    {
        lock (_itemQueue)
        {
            _itemQueue.Clear();
        }

        if (_processingEnabled)
            _waitProcess.Set();
    }

    public int GetQueueSize()
    {
        return _itemQueue.Count;
    }

    /// <summary>
    /// Thin wrapper over GetNextItem. When it returns false, item is default(T).
    /// </summary>
    public bool TryDequeue(out T item)
    {
        T it = default(T);
        bool valid = GetNextItem(ref it);
        item = it;
        return valid;
    }

    /// <summary>
    /// Calls func once per item, in queue order, while holding the lock. If func changes the queue
    /// on the same thread, the lock lets it in but the running foreach then throws. For three items
    /// where func returns 1, 0 and 1, the result is 2.
    /// </summary>
    public int Filter(enumQueueItemsDel func)
    {
        int i = 0;
        int res = 0;

        int _msgcount = 0;
        lock (_itemQueue)
        {
            _msgcount = _itemQueue.Count;
            foreach (T qitem in _itemQueue)
            {
                res += func(qitem, i++, _msgcount);
            }
        }

        return res;
    }

    /// <summary>
    /// Copies the head without removing it. If the queue is empty, item is left as passed in and
    /// the method returns false.
    /// </summary>
    public bool Peek(ref T item)
    {
        bool ret = false;
        lock (_itemQueue)
        {
            if (_itemQueue.Count > 0)
            {
                try
                {
                    item = (T)_itemQueue.Peek();
                    ret = true;
                }
                catch (Exception)
                {
                    ret = false;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Removes the head only if the queue is non-empty and processing is enabled. Otherwise item is
    /// left as passed in and the method returns false.
    /// </summary>
    public bool GetNextItem(ref T item)
    {
        bool rv = false;

        rv = false;
        lock (_itemQueue)
        {
            if ((_itemQueue.Count > 0) && (_processingEnabled))
            {
                item = _itemQueue.Dequeue();
                rv = true;
            }
        }

        return rv;
    }

    /// <summary>
    /// With no exception subscriber, a handler's exception goes back to the caller. With one, it is
    /// caught and raised as OnProcessItemException, and the item, index and count go into the
    /// exception args. The args' reference object is always null here.
    /// </summary>
    public void ProcessGivenItem(object caller, T item, int index, int count)
    {
        if (OnProcessItemException == null)
        {
            IntOnProcessItem(new ThreadSafeMsgQueueEventArgs<T>(caller, item, null, index, count));
        }
        else
        {
            try
            {
                IntOnProcessItem(new ThreadSafeMsgQueueEventArgs<T>(caller, item, null, index, count));
            }
            catch (Exception e)
            {
                IntOnItemProcessingException(new ThreadSafeMsgQueueExceptionEventArgs(e, caller, item,
                    index, count));
            }
        }
    }

    #region protected functions

    /// <summary>
    /// Virtual so that subclasses can intercept dispatch. Nothing happens when the event has no
    /// subscribers.
    /// </summary>
    protected virtual void IntOnProcessItem(ThreadSafeMsgQueueEventArgs<T> e)
    {
        if (OnProcessItem != null)
            OnProcessItem(this, e);
    }

    protected virtual void IntOnItemProcessingException(ThreadSafeMsgQueueExceptionEventArgs e)
    {
        if (OnProcessItemException != null)
            OnProcessItemException(this, e);
    }

    #endregion
}
