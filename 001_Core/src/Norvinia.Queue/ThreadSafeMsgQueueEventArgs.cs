/*
 * Event data for ThreadSafeMsgQueue.OnProcessItem. It carries the item, the caller's object, and
 * the index and count that ProcessGivenItem was given, all set once by the constructor and exposed
 * read-only.
 */
using System;

namespace Norvinia.Queue;

public class ThreadSafeMsgQueueEventArgs<T> : EventArgs
{
    #region attributes

    protected T _queueItem;
    protected object _refObj;
    public T queueItem => _queueItem;

    protected object _caller_refobj;
    public object CallerRefObj => _caller_refobj;

    #endregion

    /// <summary>
    /// The -1 default is always replaced, because the only constructor assigns it.
    /// </summary>
    protected int _threadIndex = -1;

    public int GetThreadIndex()
    {
        return _threadIndex;
    }

    protected int _threadsCount = 1;

    public int GetThreadsCount()
    {
        return _threadsCount;
    }

    /// <summary>
    /// ThreadIndex and ThreadsCount receive ProcessGivenItem's index and count arguments.
    /// </summary>
    public ThreadSafeMsgQueueEventArgs(object callerRefObj, T queueItem, object refObj, int ThreadIndex,
        int ThreadsCount)
    {
        _queueItem = queueItem;
        _refObj = refObj;
        _threadIndex = ThreadIndex;
        _threadsCount = ThreadsCount;
        _caller_refobj = callerRefObj;
    }
}
