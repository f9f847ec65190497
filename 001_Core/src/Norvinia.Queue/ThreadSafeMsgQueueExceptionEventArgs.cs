/*
 * Event data for OnProcessItemException. It holds the exception, the item that failed, the caller
 * object, and the index and count, and it logs the error as soon as it is built.
 */
using System;
using Norvinia.Diagnostics;

namespace Norvinia.Queue;

public class ThreadSafeMsgQueueExceptionEventArgs : EventArgs
{
    #region attributes

    protected Exception exception;
    public Exception Exception => exception;

    protected object _refObject;
    public object RefObject => _refObject;

    protected object _caller_refobj;

    #endregion

    protected int _threadIndex = -1;
    protected int _threadsCount = 1;

    public ThreadSafeMsgQueueExceptionEventArgs(Exception e, object callerRefObj, object refObject, int ThreadIndex,
        int ThreadsCount)
    {
        // Every exception-args object writes a Trace.Error line with the exception and the index,
        // joined with df.gs strings, before any handler sees it.
        Trace.Error(df.gs.DI() + e + df.gs.Di() + ThreadIndex);
        exception = e;
        _refObject = refObject;
        _threadIndex = ThreadIndex;
        _threadsCount = ThreadsCount;
        _caller_refobj = callerRefObj;
    }
}
