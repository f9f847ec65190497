/*
 * Event-argument types that carry either a queued item or an exception to handlers, together with
 * an opaque reference object, an optional caller reference object, and a worker thread index and
 * count. Each constructor overload fills one more of these fields, and fields not given keep their
 * defaults. Building an ExceptionEventArgs also writes the error to the log at once, so each
 * instance produces one log entry.
 */
using System;
using App.Logging;
using App.Text;

namespace Protocol
{
    /// <summary>
    /// Read-only after construction: only the constructors assign the fields, and the properties
    /// and getters just return them.
    /// </summary>
    public class QueueEventArgs<T0> : EventArgs
    {
        protected T0 _queueItem;

        protected object _refObj;

        protected object _caller_refobj;

        public T0 QueueItem
        {
            get { return this._queueItem; }
        }

        public object RefObject
        {
            get { return this._refObj; }
        }

        public object CallerRefObject
        {
            get { return this._caller_refobj; }
        }

        /// <summary>
        /// Stays -1 when the overload used takes no thread index; the thread count likewise stays
        /// at 1.
        /// </summary>
        protected int _threadIndex = -1;

        protected int _threadsCount = 1;

        public int GetThreadIndex()
        {
            return this._threadIndex;
        }

        public int GetThreadsCount()
        {
            return this._threadsCount;
        }

        public QueueEventArgs(T0 queueItem)
        {
            this._queueItem = queueItem;
        }

        public QueueEventArgs(T0 queueItem, object refObj)
        {
            this._queueItem = queueItem;
            this._refObj = refObj;
        }

        public QueueEventArgs(T0 queueItem, object refObj, int threadIndex)
        {
            this._queueItem = queueItem;
            this._refObj = refObj;
            this._threadIndex = threadIndex;
        }

        public QueueEventArgs(T0 queueItem, object refObj, int threadIndex, int threadsCount)
        {
            this._queueItem = queueItem;
            this._refObj = refObj;
            this._threadIndex = threadIndex;
            this._threadsCount = threadsCount;
        }

        /// <summary>
        /// Only this overload sets CallerRefObject, and it takes that object as the first argument,
        /// before the queue item.
        /// </summary>
        public QueueEventArgs(object callerRefObj, T0 queueItem, object refObj, int threadIndex, int threadsCount)
        {
            this._queueItem = queueItem;
            this._refObj = refObj;
            this._threadIndex = threadIndex;
            this._threadsCount = threadsCount;
            this._caller_refobj = callerRefObj;
        }
    }

    /// <summary>
    /// Carries an exception to event handlers; the thread index and count it stores are protected
    /// with no public getter in this type.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        protected Exception exception;

        protected object _refObject;

        protected object _caller_refobj;

        public Exception Error
        {
            get { return this.exception; }
        }

        public object RefObject
        {
            get { return this._refObject; }
        }

        public object CallerRefObject
        {
            get { return this._caller_refobj; }
        }

        protected int _threadIndex = -1;

        protected int _threadsCount = 1;

        /// <summary>
        /// error must not be null, because every overload calls error.ToString() for the log line
        /// before storing it, which throws NullReferenceException on null.
        /// </summary>
        public ExceptionEventArgs(Exception error)
        {
            Logger.LogErrorMessage(StringTable.GetString326() + error.ToString());
            exception = error;
        }

        public ExceptionEventArgs(Exception error, object refObject)
        {
            Logger.LogErrorMessage(StringTable.GetString326() + error.ToString());
            exception = error;
            _refObject = refObject;
        }

        /// <summary>
        /// Overloads taking a thread index append it to the log line after the text from
        /// StringTable.GetString327(); the thread count and caller object are stored but not
        /// logged.
        /// </summary>
        public ExceptionEventArgs(Exception error, object refObject, int threadIndex)
        {
            Logger.LogErrorMessage(StringTable.GetString326() + error.ToString() + StringTable.GetString327() + threadIndex.ToString());
            exception = error;
            _refObject = refObject;
            _threadIndex = threadIndex;
        }

        public ExceptionEventArgs(Exception error, object refObject, int threadIndex, int threadsCount)
        {
            Logger.LogErrorMessage(StringTable.GetString326() + error.ToString() + StringTable.GetString327() + threadIndex.ToString());
            exception = error;
            _refObject = refObject;
            _threadIndex = threadIndex;
            _threadsCount = threadsCount;
        }

        public ExceptionEventArgs(Exception error, object callerRefObj, object refObject, int threadIndex, int threadsCount)
        {
            Logger.LogErrorMessage(StringTable.GetString326() + error.ToString() + StringTable.GetString327() + threadIndex.ToString());
            exception = error;
            _refObject = refObject;
            _threadIndex = threadIndex;
            _threadsCount = threadsCount;
            _caller_refobj = callerRefObj;
        }
    }
}
