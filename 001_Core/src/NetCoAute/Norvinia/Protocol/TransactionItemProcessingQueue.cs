using System;
using System.Collections.Generic;
using Norvinia.Protocol.Transaction;
using Norvinia.Diagnostics;
using Norvinia.Queue;
using System.Threading;

namespace Norvinia.Protocol
{
    /// <summary>
    /// Holds a thread-safe queue of transaction items and a pool of worker threads. Each worker
    /// repeatedly calls TransactionItemProcessingSweep, which decides under lock (_queue) whether
    /// that worker may take the front item. The item then runs outside the lock through the queue's
    /// ProcessGivenItem, which reaches the handlers attached in _InitQueue.
    /// </summary>
    public class TransactionItemProcessingQueue
    {
        /// <summary>
        /// Callback shapes: a job handler keyed by work id, an exception handler, an
        /// all-work-consumed notifier, and a job handler that receives a JobQueueMeta with thread
        /// and job counters.
        /// </summary>
        public delegate TransactionItem appJobHandlerDelegate(int iJobId, TransactionItem trnItem);
        public delegate void appJobExceptionHandlerDelegate(int iJobId, TransactionItem trnItem, ThreadSafeMsgQueueExceptionEventArgs args);
        public delegate void appAllWorkConsumedDelegate(int iJobId, TransactionItem trnItem);
        public delegate TransactionItem appJobHandlerNewDelegate(TransactionItem trnItem, JobQueueMeta trnMeta);

        /// <summary>
        /// DoWork and DoTransactionWork check this before _pfnProcessMeta; the constructor sets
        /// only _pfnProcessMeta.
        /// </summary>
        private appJobHandlerDelegate _pfnProcess;
        private appJobExceptionHandlerDelegate _pfnProcessException;
        private appAllWorkConsumedDelegate _pfnAllWorkConsumed;
        private appJobHandlerNewDelegate _pfnProcessMeta;

        /// <summary>
        /// Once Stop sets this, PostTransactionItemEx returns -1 and every sweep reports idle
        /// without touching the queue.
        /// </summary>
        protected bool stop;
        /// <summary>
        /// Starts signaled, so WaitForAllDone on a fresh queue does not block; it is reset on each
        /// post and set when the last executing item finishes with nothing queued.
        /// </summary>
        protected System.Threading.ManualResetEvent _mrevIsAllDone = new System.Threading.ManualResetEvent(true);
        /// <summary>
        /// Next work id handed out by PostTransactionItemEx, so the first posted item gets 1000,
        /// the next 1001, and so on.
        /// </summary>
        protected int iWorkQueueId = 1000;
        protected string _name = df.gs.B();
        protected int _cfgMaxParallel = 1;
        /// <summary>
        /// Pruned of stopped workers in GetWorkerCount under _els; list positions matter because
        /// _AddMissingWorkers enables new workers by index.
        /// </summary>
        protected List<WorkProcessingThread> _workers = new List<WorkProcessingThread>();

        ThreadSafeMsgQueue<TransactionItem> _queue = new ThreadSafeMsgQueue<TransactionItem>();

        /// <summary>
        /// Serializes _AddMissingWorkers so two concurrent callers do not both create the missing
        /// workers.
        /// </summary>
        private object _idleCriticalSec = new object();

        private object _els = new object();

        /// <summary>
        /// Incremented for each post and overwritten with the queue size after each finished job in
        /// DoTransactionWork.
        /// </summary>
        int prev_empty_count;

        /// <summary>
        /// Items dequeued by a sweep and not yet finished; changed only under lock (_queue) and
        /// read together with the queue size to decide when all work is done.
        /// </summary>
        int _executingCount;

        public TransactionItemProcessingQueue(
            appJobHandlerNewDelegate defaultFunction,
            appJobExceptionHandlerDelegate pfnProcessException, string name, appAllWorkConsumedDelegate pfnAllWorkConsumedCutOff,
            int parallel)
        {
            // parallel is the initial worker count; with 0 or less, _AddMissingWorkers creates no
            // workers because its first count check fails.
            _cfgMaxParallel = parallel;

            // Workers are created here, before _name is assigned below, so each
            // WorkProcessingThread receives the initial _name value rather than the name argument.
            _InitQueue();

            this._pfnProcessMeta = defaultFunction;
            _name = name;

            _pfnProcessException = pfnProcessException;

            // Without an exception callback, the WorkException handler attached in _InitQueue is
            // detached again, so exceptions the queue reports are not routed to this class.
            if (_pfnProcessException == null)
            {
                _queue.OnProcessItemException -= WorkException;
            }

            // May be null; DoTransactionWork checks it before calling.
            _pfnAllWorkConsumed = pfnAllWorkConsumedCutOff;
        }

        /// <summary>
        /// Actuall size of the queue.
        /// </summary>
        public int GetItemCount()
        {
            return (_queue.GetQueueSize());
        }

        /// <summary>
        /// Actuall number of the worker threads.
        /// </summary>
        public int GetWorkerCount()
        {
            // Stopped workers are pruned before counting, so the result is the number still
            // running; walking backwards keeps the remaining indexes valid during RemoveAt.
            lock (_els)
            {
                if (_workers.Count > 0)
                { // delete all stopped
                    for (int idx = _workers.Count - 1; idx >= 0; idx--)
                    {
                        if (_workers[idx].IsStopped())
                        {
                            _workers.RemoveAt(idx);
                        }
                    }
                }
            }
            return (_workers.Count);
        }

        /// <summary>
        /// Starts workers until the requested parallelism is reached.
        /// </summary>
        protected void _AddMissingWorkers(string caller, int parallel)
        {
            lock (_idleCriticalSec)
            {
                // Because stopped workers are pruned first, a pool of 3 with one stopped worker
                // reports 2 and gets one replacement.
                int logical_currCount = GetWorkerCount();
                int currActiveCount = logical_currCount;

                if (logical_currCount < parallel)
                {  // ... in Pause mode , and without new tasks coming but are missing
                    // start extras in paused state , then enable, this will happen when all threads checked by caller
                    Trace.Debug(df.gs.Hl() + caller + df.gs.HM() + currActiveCount.ToString() + df.gs.de() + parallel.ToString());
                    // Each new worker is started paused (false) with the next thread index.
                    // Example: with 1 live worker and parallel 3, workers with indexes 1 and 2 are
                    // created, and the loop ends once the count reaches 3.
                    do
                    {
                        WorkProcessingThread worker = new WorkProcessingThread(this._name);
                        worker.StartSweep(currActiveCount++, TransactionItemProcessingSweep, false, this._name);
                        _workers.Add(worker);
                    } while (GetWorkerCount() < parallel);

                    // Workers are enabled only after all of them have been added, so none of them
                    // sweeps while the list is still growing; this assumes the new workers occupy
                    // positions logical_currCount through parallel-1.
                    for (int startIndex = logical_currCount; startIndex < parallel; startIndex++)
                    {  // we want to wait till exit of thread loop assignements, so in paused and starting in enabled state
                        _workers[startIndex].Enable();
                    }

                    Trace.Debug(df.gs.Hl() + caller + df.gs.Hm() + GetWorkerCount().ToString() + df.gs.de() + parallel.ToString());
                }
            }
        }

        /// <summary>
        /// Adds the transaction request for queue to be executed.
        /// It may not be in parallel if Queue was deactivated with Queue = false from application.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="top"></param>
        public int PostTransactionItemEx(TransactionItem item, bool top)
        {
            // Returns -1 once stopped, otherwise the work id assigned to the item.
            int iWorkId = 0;
            int cutOff = 0;

            if (stop)
            {
                return (-1);
            }

            /// work item dispach confirmation emulation , to support SyncQueue operation.
            lock (_queue)
            {
                // The event is reset and the id is assigned under the queue lock, so ids stay
                // unique across concurrent posts and the event is cleared before the item becomes
                // visible to sweeps.
                _mrevIsAllDone.Reset();
                iWorkId = iWorkQueueId++;
                item.SetWorkQueueId(iWorkId);
                prev_empty_count++;  // How many out !!!
            }

            // With top set, the item goes to the front, so the next sweep peeks it first.
            if (!top)
            {
                _queue.Post(item);
            }
            else
            {
                _queue.PostToFront(item);
            }

            lock (_queue)
            {
                // Queue length after posting; used only in the trace line below.
                cutOff = _queue.Count;
            }

            Trace.Debug(_name, df.gs.Hr() + top + df.gs.HS() + item.TextTrnWorkQueueId + df.gs.Ew() + item.GetWorkQueueId() + df.gs.E() + item.GetTrnItemOperTypeAsText() + df.gs.Hs() + _workers.Count + df.gs.HT() + cutOff);

            return (iWorkId);
        }

        /// <summary>
        /// Appends to the back of the queue; the return value follows the same rules as
        /// PostTransactionItemEx.
        /// </summary>
        public int PostTransactionItem(TransactionItem item)
        {
            return (PostTransactionItemEx(item, false));
        }

        public bool IsActive()
        {
            return (!stop);
        }

        /// <summary>
        /// Repeated calls only trace and return. The order matters: stop is set first so sweeps
        /// stop taking items, workers are paused so they finish their current item, leftover items
        /// are dropped, and only then are the workers stopped and the list emptied.
        /// </summary>
        public void Stop()
        {
            Trace.Debug(_name, df.gs.Ht());
            if (stop)
            {
                Trace.Debug(df.gs.HU());
                return;
            }

            stop = true;
            Trace.Debug(_name, df.gs.Hu() + GetWorkerCount().ToString() + df.gs.f());
            System.Threading.Thread.Sleep(20);
            _workers.ForEach(n => n.Pause());          // pause and wait for currently processed do not accept new ones from queue
            Trace.Debug(_name, df.gs.HV());
            _queue.Clear();                            // remove by leftover content
            Trace.Debug(_name, df.gs.Hv() + GetWorkerCount().ToString() + df.gs.f());
            _workers.ForEach(n => n.Stop());           // stop all of not finished by exit
            Trace.Debug(_name, df.gs.HW());
            _workers.Clear();
            Trace.Debug(_name, df.gs.Hw());
        }

        /// <summary>
        /// Sets calling thread synchronously till all current work is consumed or timeouted.
        /// </summary>
        public void WaitForAllDone()
        {
            // Returns at once when nothing is queued or executing. Otherwise it blocks for up to
            // 60000 ms on the all-done event and only traces on timeout, so the caller gets no
            // sign that work may still be pending.
            int itemCount = 0;

            lock (_queue)
            {
                itemCount = _queue.GetQueueSize() + _executingCount;
            }

            if (itemCount == 0)
            {
                return;
            }

            if (!_mrevIsAllDone.WaitOne(60000))
            {
                Trace.Warn(this._name, df.gs.HX());
            }
            else
            {
                Trace.Debug(this._name, df.gs.Hx());
            }
        }


        /// <summary>
        /// Called from each worker's loop. It returns true when the worker should go idle and sets
        /// executedJob when an item was run. Every decision about taking the front item is made
        /// under lock (_queue), while the item itself runs outside the lock so other workers can
        /// sweep meanwhile.
        /// </summary>
        protected bool TransactionItemProcessingSweep(WorkProcessingThread worker, out bool executedJob)
        {
            bool hasItem = false;
            // Placeholder instance that Peek replaces when an item is present.
            Norvinia.Protocol.Transaction.TransactionItem workItem = new Norvinia.Protocol.Transaction.TransactionItem();

            executedJob = false;

            // While stopping, the sweep skips all work and reports idle.
            bool idleLoopDesired = this.stop;
            // Back logging one
            TextTransactionItem ChildTran = null;

            if (!idleLoopDesired)
            {
                lock (_queue)
                {
                    // enableCount becomes the front item's parallelism, meaning how many workers
                    // it allows; the default is 1.
                    int enableCount = 1;
                    int maxCount = GetWorkerCount();
                    int queueCount = _queue.Count;
                    int workerIndex = worker.GetThreadIndex();

                    int conursAnythingCount1st = 0;
                    int howManyIsBehind = 0;
                    bool exitFilter = false;

                    hasItem = _queue.Peek(ref workItem);

                    if (hasItem)
                    {
                        enableCount = workItem.parallelism;
                        // When the item belongs to a text transaction, that transaction's count of
                        // ongoing sub-items is read, so an end marker can wait for siblings that
                        // are still running.
                        ChildTran = workItem.GetOriginalTextTransaction();
                        if (ChildTran != null)
                        {
                            _ = ChildTran.ExecSubJobsStarted;
                            conursAnythingCount1st = ChildTran.OngoingTrnGetCount();
                        }
                        // A parallelism below 1 is treated as 1.
                        if (enableCount < 1)
                        {
                            enableCount = 1;
                        }

                        // A VIRT_TTI_JOB_END item marks the end of a transaction's jobs and gets
                        // the extra ordering checks below.
                        exitFilter = (workItem.OperType == TransactionItem.trnOperType.VIRT_TTI_JOB_END);
                    }

                    if (!hasItem)
                    {
                        enableCount = 1;
                    }

                    if (exitFilter)
                    { // work only 
                        // With only the marker queued this stays 1; otherwise it is set from
                        // Filter, using a callback that returns 1 for each queued item sharing the
                        // marker's TextTrnWorkQueueId.
                        howManyIsBehind = 1;
                        if (queueCount > 1)
                        {
                            howManyIsBehind = _queue.Filter(delegate (TransactionItem onePick, int curpos, int itemCnt)
                            {
                                Trace.Debug(_name, df.gs.qy() + onePick.TextTrnWorkQueueId.ToString() + df.gs.Ew() + onePick.GetWorkQueueId().ToString() + df.gs.qZ() + workItem.TextTrnWorkQueueId + df.gs.Ew() + workItem.GetWorkQueueId().ToString() + df.gs.qz() + itemCnt);
                                return (onePick.TextTrnWorkQueueId == workItem.TextTrnWorkQueueId ? 1 : 0);
                            });
                        }
                    }

                    // Built once and reused by every trace in the decision below.
                    string dbg = df.gs.HY() + workerIndex + df.gs.HK() + maxCount + df.gs.Hy() + queueCount + df.gs.HZ() + enableCount + df.gs.Hz() + exitFilter + df.gs.hA() + conursAnythingCount1st + df.gs.ha() + howManyIsBehind + df.gs.hB() + workItem.TextTrnWorkQueueId + df.gs.Ew() + workItem.GetWorkQueueId();

                    // While other work of the same transaction is still running or queued, the end
                    // marker must not run. With the marker alone in the queue nothing is taken;
                    // otherwise it is dequeued and reposted at the back. Example: 0 ongoing plus 2
                    // matching queued items gives 2 > 1, so the marker moves behind its sibling.
                    if (conursAnythingCount1st + howManyIsBehind > 1)
                    {    // also not virtual operation so just do unlock ,and skip
                        if (exitFilter)
                        {
                            if (queueCount == 1)
                            { // do nothing
                                hasItem = false;
                            }
                            else
                            {
                                hasItem = _queue.TryDequeue(out workItem);
                                // Keeps the all-done event cleared while the pending marker is
                                // briefly out of the queue.
                                _mrevIsAllDone.Reset();
                                _queue.Post(workItem);
                                hasItem = false;
                                Trace.Debug(this._name, df.gs.hb() + workItem.GetWorkQueueId().ToString() + df.gs.hC() + dbg);
                            }
                        }
                    }

                    // With maxCount workers: an item is dequeued only when its parallelism equals
                    // or exceeds maxCount. Example: with 4 workers and parallelism 2, workers 2
                    // and 3 go idle and workers 0 and 1 skip this round. An empty queue or a
                    // held-back marker leads to the idle check just below.
                    if (!hasItem || (hasItem && enableCount == maxCount))
                    { // if empty nothing to do
                        // For an empty queue enableCount is 1, so with no ongoing sub-items every
                        // worker above index 0 goes idle and worker 0 keeps polling.
                        if (!hasItem && conursAnythingCount1st == 0 && enableCount < maxCount && workerIndex + 1 > enableCount)
                        {
                            hasItem = false;
                            idleLoopDesired = true;
                            Trace.Debug(_name, df.gs.hc() + dbg);
                        }
                    }
                    else if (enableCount < maxCount && workerIndex + 1 > enableCount)
                    {   // excess threads if not expi is logically paused
                        Trace.Debug(_name, df.gs.hD() + dbg);
                        hasItem = false;
                        idleLoopDesired = true;
                    }
                    else if (enableCount < maxCount)
                    {
                        Trace.Debug(_name, df.gs.hd() + dbg);
                        hasItem = false;         // something might happen next time when we will not be called by main server loop
                    }
                    else if (enableCount > maxCount)
                    { // later requested more parallelism
                        Trace.Debug(_name, df.gs.hE() + dbg);
                        // Grows the pool to the item's parallelism; this worker then still
                        // dequeues the item in the same pass.
                        this._AddMissingWorkers(df.gs.he(), enableCount);
                    }

                    if (hasItem)
                    {  // finally dequeue
                        hasItem = _queue.TryDequeue(out workItem);
                        if (!hasItem)
                        {            // some CC error by threads racing, nobody should change size of queue
                            Trace.Fatal(_name, df.gs.hF());
                        }
                        else
                        {
                            // The count is raised in the same locked block as the dequeue, so
                            // readers holding lock (_queue) see the item as either queued or
                            // executing.
                            _executingCount++;
                        }
                    }

                    // the end of critical section
                }

                // Runs outside the lock. The item is registered as ongoing in its text transaction
                // for the whole run, so that transaction's end marker is held back meanwhile.
                if (hasItem)
                {
                    executedJob = true;

                    worker.IncExecutedJobs();

                    if (ChildTran != null)
                    {
                        ChildTran.OngoingTrnAdd(workItem.GetWorkQueueId());
                    }

                    /// flag is really running - (it implies getting out from queue, could be getting back - race conditions)
                    /// once only...
                    workItem.is_executing = true;

                    // The handlers attached in _InitQueue are reached through this call;
                    // DoTransactionWork treats a non-null args.CallerRefObj as a
                    // WorkProcessingThread.
                    this._queue.ProcessGivenItem(worker, workItem, worker.GetThreadIndex(), GetWorkerCount());     // very time consuming part

                    workItem.is_executing = false;

                    if (ChildTran != null)
                    {
                        ChildTran.OngoingTrnRemove(workItem.GetWorkQueueId());
                    }

                    // The event is set only when this was the last executing item and nothing is
                    // queued. Example: two workers finishing one after the other; the first leaves
                    // the count at 1, and the second drops it to 0 and signals.
                    lock (_queue)
                    {
                        _executingCount--;
                        if (_executingCount == 0 && _queue.Count == 0)
                        {
                            _mrevIsAllDone.Set();
                        }
                    }
                }
                else if (!idleLoopDesired)
                { // do not disturb
                    // The short sleep keeps a worker that found nothing to take from spinning on
                    // the lock.
                    Thread.Sleep(3);
                }
            }

            return (idleLoopDesired);
        }

        /// <summary>
        /// Initializes the queue.
        /// </summary>
        private void _InitQueue()
        {
            // Handlers are attached before any worker starts, so the first dequeued item already
            // has DoWork and WorkException to go to.
            _queue.OnProcessItem += DoWork;
            _queue.OnProcessItemException += WorkException;

            _AddMissingWorkers(df.gs.Hk(), _cfgMaxParallel);
        }

        /// <summary>
        /// Processes the work.
        /// </summary>
        public void DoWork(object sender, ThreadSafeMsgQueueEventArgs<Norvinia.Protocol.Transaction.TransactionItem> args)
        {
            // When neither job callback is set, the item is traced as fatal and DoTransactionWork
            // is not run, so SetDone is not set for it.
            if (_pfnProcess == null && _pfnProcessMeta == null)
            {
                Trace.Fatal(_name, df.gs.hf() + _name);
                return;
            }

            DoTransactionWork(sender, args);
        }

        /// <summary>
        /// Runs on the worker thread. It calls the plain handler if one is set, or else the meta
        /// handler with a JobQueueMeta filled from the event args and the worker. Then, under the
        /// queue lock, it marks the item done and decides whether all work is consumed.
        /// </summary>
        internal void DoTransactionWork(object sender, ThreadSafeMsgQueueEventArgs<TransactionItem> args)
        {
            int iQueueSize = 0;
            int jobsCount = 0;
            int threadIndex = 0;

            WorkProcessingThread wp = null;

            Trace.SetCtx(this._name);

            if (args.CallerRefObj != null)
            {
                wp = (WorkProcessingThread)args.CallerRefObj;
                jobsCount = wp.GetJobsExecuted();
            }

            lock (_queue)
            {
                iQueueSize = _queue.GetQueueSize();
            }

            Trace.Debug(_name, df.gs.hG() + _name + df.gs.hg() + args.GetThreadIndex() + df.gs.fN() + args.queueItem.TextTrnWorkQueueId + df.gs.hH() + args.queueItem.GetWorkQueueId() + df.gs.hh() + iQueueSize + df.gs.hI() + args.GetThreadIndex() + df.gs.HK() + args.GetThreadsCount());
            Trace.Info(_name, df.gs.hi() + args.GetThreadIndex() + df.gs.HK() + args.GetThreadsCount() + df.gs.aJ() + jobsCount + df.gs.hJ() + args.queueItem.GetWorkQueueId() + df.gs.hj() + args.queueItem.parallelism);

            if (_pfnProcess != null)
            {
                _pfnProcess(args.queueItem.GetWorkQueueId(), args.queueItem);
            }
            else if (_pfnProcessMeta != null)
            {
                // The JobQueueMeta is disposed once the handler returns, so a handler cannot keep
                // using it afterwards.
                using (JobQueueMeta q = new JobQueueMeta())
                {
                    q.ThreadCount = args.GetThreadsCount();
                    q.ThreadIndex = args.GetThreadIndex();
                    q.iJobId = args.queueItem.GetWorkQueueId();
                    // JobsExecuted keeps its default when the event carries no worker reference.
                    if (wp != null)
                    {
                        q.JobsExecuted = wp.GetJobsExecuted();
                    }
                    _pfnProcessMeta(args.queueItem, q);
                }
            }

            lock (_queue)
            {
                iQueueSize = _queue.GetQueueSize();
            }

            Trace.Debug(_name, df.gs.hK() + _name + df.gs.hk() + args.GetThreadIndex() + df.gs.hL() + args.queueItem.TextTrnWorkQueueId + df.gs.Ew() + args.queueItem.GetWorkQueueId() + df.gs.hl() + iQueueSize);

            lock (_queue)
            {
                args.queueItem.SetDone = true;

                int now_empty_count = _queue.GetQueueSize();

                // _executingCount is still 1 here because the sweep decrements it only after this
                // method returns, so 1 means this item is the last one running. The all-consumed
                // callback then runs while the queue lock is held; the lock is reentrant for the
                // same thread.
                if (now_empty_count == 0 && _executingCount == 1)
                {
                    _mrevIsAllDone.Set();
                    Trace.Debug(_name, df.gs.hM() + _name + df.gs.hm() + args.GetThreadIndex() + df.gs.dr() + args.GetThreadsCount());
                    if (_pfnAllWorkConsumed != null)
                    {
                        _pfnAllWorkConsumed(args.queueItem.GetWorkQueueId(), args.queueItem);
                    }
                }
                else
                {
                    Trace.Debug(_name, df.gs.hN() + _name + df.gs.hn() + _queue.GetQueueSize());
                    // The reset keeps WaitForAllDone blocked while items remain queued or other
                    // workers are still executing.
                    _mrevIsAllDone.Reset();
                }

                prev_empty_count = now_empty_count;
            }
        }

        /// <summary>
        /// Does nothing when no exception callback is set. Otherwise it clears the executing flag
        /// and removes the item from its transaction's ongoing set before calling the callback, so
        /// a failed item does not hold back that transaction's end marker.
        /// </summary>
        public void WorkException(object sender, ThreadSafeMsgQueueExceptionEventArgs args)
        {
            if (_pfnProcessException != null)
            {
                TransactionItem workItem = (Norvinia.Protocol.Transaction.TransactionItem)args.RefObject;
                if (workItem != null)
                {
                    workItem.is_executing = false;
                    Norvinia.Protocol.Transaction.TextTransactionItem op_tracker = workItem.GetOriginalTextTransaction();
                    if (op_tracker != null)
                    {
                        op_tracker.OngoingTrnRemove(workItem.GetWorkQueueId());
                    }
                    _pfnProcessException(workItem.GetWorkQueueId(), workItem, args);
                }
            }
        }
    }
}
