/*
 * Tracks NMS request transactions from sending to reply or timeout. NmsTrnContexts keeps a
 * mutex-guarded list of NorviniaNmsContext objects. HandleNMSRequest sends one request frame and,
 * when a reply is expected, blocks in WaitForReply, polling until a reply, a one-shot timer or a
 * cancel ends the wait. PushToTrnContext routes incoming frames by matching them against each
 * context's expected request ids and passes each match to HandleResponse. Timeouts, cancels,
 * rejections and no-reply requests all end in FinishCurrent, which builds the response, reports it
 * through the protocol callback, marks the context closed and has NmsTrnContexts drop it from the
 * list.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Norvinia.Diagnostics;
using Norvinia.Data.Nms1;
using Norvinia.Protocol.Nmsg1v2;
using Norvinia.Protocol.Transaction;

namespace Norvinia.Protocol
{
    public class NorviniaNmsContext
    {
        /// <summary>
        /// Delegate to ProtocolNMS to dismiss ctx object
        /// </summary>
        public delegate void dlgContexDispose(NorviniaNmsContext ctx, ushort nmsReqId);
        /// <summary>
        /// Delegate to ProtocolNMS to dismiss ctx object
        /// </summary>
        protected dlgContexDispose _dlgContextDispose;

        /// <summary>
        /// Serializes FinishCurrent, so a timer-thread timeout and a caller-thread finish cannot
        /// both close the same transaction.
        /// </summary>
        private object _decrDataMutex = new object();
        /// <summary>
        /// Stays the default handler until HandleNMSRequest selects one for the request's item and
        /// frame content.
        /// </summary>
        public NMSRequestHandlers.requestHandler _requestHandler = NMSRequestHandlers.DefaultHandler;

        /// <summary>
        /// Replies collected for the current request; FinishCurrent builds the response from them
        /// and then clears the list.
        /// </summary>
        private List<NMSContent> _gotReplies = new List<NMSContent>();

        /// <summary>Timer to emulate delay between ACK and response </summary>
        public volatile System.Timers.Timer _aTimer = new System.Timers.Timer();
        /// <summary>
        /// Owning protocol object that supplies mutexes, frame sending, diagnostic counters and the
        /// result callback.
        /// </summary>
        protected ProtocolNMS _proto;

        /// <summary> client request packet to be processed.</summary>
        public NMSRequest _req;

        /// <summary> client text transaction item. One text request can generate (aggregate) multiple NMS requests. </summary>
        TextTransactionItem _origTransaction;

        /// <summary> generic work queue id. Can be used to recognize tasks on the list of running seqs. </summary>
        int _myJobId;

        /// <summary> Waiting for NMS response. Default value is true. </summary>
        public volatile bool _waitingResp;

        /// <summary> Special flag to prevent delayed silence to dismiss transactions prematurelly.
        /// </summary>
        public volatile bool _transactionClosed;

        /// <summary> NMS request ID itself. </summary>
        public ushort _nmsReqId;

        /// <summary> NMS Request ID to wait ACK for. </summary>
        public ushort expectedAckReqId;

        /// <summary> NMS Request ID of the expected response. </summary>
        public ushort expectedResponseReqId;

        /// <summary> Mutex to access function "cancel" </summary>
        volatile CancellationTokenSource _cancel = new CancellationTokenSource();

        /// <summary>
        /// Guards replacing, cancelling, reading and disposing _cancel, which happen on different
        /// threads.
        /// </summary>
        readonly object _lockCancel = new object();

        /// <summary>
        /// Response of the last HandleNMSRequest call, including the empty invalid one built when
        /// no response was recorded.
        /// </summary>
        public NMSResponse resp;
        /// <summary>
        /// Both counters are reset to zero at the start of each WaitForReply.
        /// </summary>
        public int expected_count = 0;
        public int got_values = 0;

        /// <summary>
        /// The callback is the owner's removal hook, which FinishCurrent invokes once the
        /// transaction closes.
        /// </summary>
        public NorviniaNmsContext(dlgContexDispose callback, ProtocolNMS proto, NMSRequest req, ushort nmsReqId)
        {
            _dlgContextDispose = callback;
            _proto = proto;
            _aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            // With AutoReset off the timer fires once per Start, so each wait or restart yields at
            // most one timeout.
            _aTimer.AutoReset = false;

            _req = req;
            _origTransaction = req.GetOriginalTextTransaction();
            _waitingResp = true;
            _transactionClosed = false;
            _nmsReqId = nmsReqId;

            // An ACK carries the request's own id, while value and error replies carry the id
            // derived by NMSRequestID.GetResponse.
            expectedAckReqId = _nmsReqId;
            expectedResponseReqId = NMSRequestID.GetResponse(expectedAckReqId);
        }

        ~NorviniaNmsContext()
        {
        }

        /// <summary>
        /// Returns the live list itself, so the caller sees it emptied when FinishCurrent clears
        /// it.
        /// </summary>
        public List<NMSContent> GetReplies()
        {
            return _gotReplies;
        }

        /// <summary>
        /// Sends the request and returns its response. With waitForReply it blocks until a reply
        /// handler, the timeout or a cancel ends the wait; otherwise it finishes right after
        /// sending. A rejected request is finished as an error without sending anything.
        /// </summary>
        public NMSResponse HandleNMSRequest(bool waitForReply, JobQueueMeta meta)
        {
            string trcMsg = "";
            int minSleepBeforeAckMs = 0;
            string sRes = "";

            // The buffer reset, counter bump, reply clearing and default timeout below all run
            // while the protocol's receive mutex is held.
            _proto.ReceiveGetMutex();
            _transactionClosed = false;

            _myJobId = meta.iJobId;

            TextTransactionItem? iTrnOrig = _origTransaction;
            if (_proto.GetBufResetOpts() == 1)
            {
                Trace.Debug("NMS 1: at first request of connection " + _proto.GetMediaTraceName() + "  " + _req.TextTrnWorkQueueId.ToString() + " there was a possible performance issue. Wiping rx buffer.");
                _proto.ClearDataBuffer();
            }
            int currCountReq = _proto.IncDiagCountReq();
            Trace.Debug("ProtocolNMS.HandleNMSRequest 3");
            _gotReplies.Clear();

            // A non-positive timeout means none was set, so the protocol-wide transaction timeout
            // is used.
            if (_req.TimeoutMs <= 0)
            {
                _req.TimeoutMs = _proto.GetTrnTimeoutMs();
            }
            _proto.ReceiveReleaseMutex();

            string networkMsg = "Network: ";
            if (_req.IsProtocolInternal)
            {
                networkMsg = "Proto Internal ";
            }

            BinaryDataAtom? origBinData = null;

            // Only a request carrying exactly one data item is checked for a fire-and-forget
            // operation.
            if (_req.TrnData.Count == 1)
            {
                origBinData = _req.TrnData.GetAt(0);

                if (origBinData.ItemOp != null)
                {
                    // Maps operation name fragments to a pause in ms. A match turns off waiting
                    // for a reply and sleeps that long before finishing. The first key found
                    // during enumeration wins. An ItemOp of "ValueAccessAuth" also contains
                    // "ValueAccess", so enumeration order decides between 1 and 10 ms.
                    System.Collections.Generic.Dictionary<string, int> items = new System.Collections.Generic.Dictionary<string, int>();

                    items.Add("GetEx", 1000);
                    items.Add("BufferInput", 500);
                    items.Add("ValueTransAssign", 200);
                    items.Add("ConnectorModeTable", 25);
                    items.Add("DelAssign", 100);
                    items.Add("ValueSpec", 50);
                    items.Add("ValueAccessAuth", 1);
                    items.Add("ValueAccess", 10);
                    items.Add("ValuFormat32", 5);
                    foreach (KeyValuePair<string, int> kvp in items)
                    {
                        if (origBinData.ItemOp != null) if (origBinData.ItemOp.IndexOf(kvp.Key) >= 0)
                            {
                                waitForReply = false;
                                minSleepBeforeAckMs = kvp.Value;
                                break;
                            }
                    }
                }
            }

            string originalItemType = "";
            if (origBinData != null)
            {
                originalItemType = " orig.itemType:" + NmsConsts.GetWellKnownName(origBinData.DataId);
            }

            Trace.Msg("Nms req started: " + _proto.GetMediaTraceName() + "  seq(trn): " + _req.TextTrnWorkQueueId.ToString() + "->nms:" + _req.GetWorkQueueId().ToString() + "  " + NMSFrameUtil.toString(_req.GetContent()) +
                " seq_diag_req:" + currCountReq.ToString() + " " + networkMsg + originalItemType + meta.GetTraceId("  has job seq ") + " waitResp:" + waitForReply.ToString());

            // An item timeout strictly between 0 and 600000 ms applies only to this call. For
            // example, with a request timeout of 5000 and an item timeout of 20000, the wait lasts
            // 20000 ms and TimeoutMs is set back to 5000 afterwards.
            int tmpTimeout = _req.TimeoutMs;
            if (origBinData != null && origBinData.TrnTimeoutMs > 0 && origBinData.TrnTimeoutMs < 600000)
            {
                _req.TimeoutMs = origBinData.TrnTimeoutMs;
            }

            // SelectHandler may change origBinData and sets sRes to the rejection text when it
            // refuses the operation.
            _requestHandler = NMSRequestHandlers.SelectHandler(ref origBinData, _req.GetFrame().Content, ref sRes);

            // Delegates are equal when they refer to the same method and target, so a fresh
            // delegate can be compared to test whether the rejection handler was chosen.
            if (_requestHandler != new NMSRequestHandlers.requestHandler(NMSRequestHandlers.RejectionHandler))
            {
                lock (_lockCancel)
                {
                    // Each send gets a fresh token source, so a cancel meant for an earlier wait
                    // cannot end this one.
                    _cancel?.Dispose();
                    _cancel = null;
                    _cancel = new CancellationTokenSource();
                }

                if (!waitForReply)
                {
                    // Without a reply to wait for, no retries are left for this request.
                    _req.TriesLeft = 0;
                }
                _proto.SendFrame(_req, _req.GetSendFunction(), _req.GetFrame());

                if (waitForReply)
                {
                    WaitForReply(_req.TimeoutMs);
                }
                else
                {
                    if (minSleepBeforeAckMs > 0)
                    {
                        // The sleep is the delay taken from the operation table, applied after the
                        // frame is sent and before the transaction is closed.
                        Thread.Sleep(minSleepBeforeAckMs);
                    }

                    _waitingResp = false;
                    trcMsg = "no response expected";
                    FinishCurrent(true, "", trcMsg, "msgNoWaitForResp");
                }
            }
            else
            {
                // A rejection without its own text is reported as "ERR 255 ".
                if (sRes.Length < 1)
                {
                    sRes = "ERR 255 ";
                }

                FinishCurrent(false, sRes, trcMsg, "msgIllegalOperation");
            }
            _req.TimeoutMs = tmpTimeout;

            // The response was created by FinishCurrent. If none exists, an empty one marked not
            // done and not valid is built so callers never get null.
            NMSResponse nmsResponse = (NMSResponse?)_req.GetResponse();

            resp = nmsResponse;
            if (nmsResponse == null)
            {
                _req.CreateResponse(null);
                _req.AddrFromAsString = _req.GetSourceDevice().ToString();
                _req.AddrToAsString = _req.GetDestinationDevice().ToString();
                nmsResponse = (NMSResponse?)_req.GetResponse();
                resp = nmsResponse;

                _req.DoneOK = false;
                resp.DoneOK = false;
                nmsResponse.Valid = false;
            }

            // Tags the response with the request's work queue id so the caller can pair them.
            nmsResponse.SetWorkQueueId(_req.GetWorkQueueId());

            return nmsResponse;
        }

        /// <summary>
        /// Waiting for response timeout occured
        /// </summary>
        /// <param name="callArg"></param>
        protected void handleOnTimeout(string callArg)
        {
            string trcMsg = "";
            // Runs on the timer's thread when the wait times out, and on the waiting thread when
            // WaitForReply sees a cancel.
            Trace.Warn("ProtocolNMS.OnTimedEvent response timeout happened (" + _req.TimeoutMs.ToString() + " ms), nms req id " + callArg);
            // Under the array-get-all handler, a timeout after at least one reply marks the end of
            // the array, so the transaction finishes as success.
            if (_requestHandler == new NMSRequestHandlers.requestHandler(NMSRequestHandlers.ArrayGetAllHandler) && _gotReplies.Count > 0)
            {
                Trace.Warn("NMS: Because of special item handler = ArrayGetAllHandler, overriding timeout exception.");
                FinishCurrent(true, "", trcMsg, "arrayTimeout");
            }
            else
            {
                _proto.IncDiagCountTimeout();
                // The request's own error text is preferred over the generic "ERR 255".
                string rxText = (_req.OptErrorText.Length > 0) ? _req.OptErrorText : "ERR 255";

                FinishCurrent(false, rxText, trcMsg, "timeoutMsg");
            }

            if (_aTimer != null)
            {
                _aTimer.Stop();
                _aTimer.Enabled = false;
            }
        }

        protected void OnTimedEvent(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            handleOnTimeout("NMS reqId:" + _nmsReqId.ToString());
        }

        /// <summary>
        /// Add NMS response
        /// </summary>
        /// <param name="cntRx"></param>
        public void AddReply(NMSContent cntRx)
        {
            if (_waitingResp)
            {

                Trace.Debug("NMS: Response packed in trn. context. Total: " + (_gotReplies.Count + 1).ToString());
                _gotReplies.Add(cntRx);
            }
        }

        /// <summary>
        /// Only sets the cancel flag, which WaitForReply polls and then turns into a timeout-style
        /// finish. When _cancel is null no wait is active and nothing happens. Exceptions from
        /// Cancel are logged, not thrown.
        /// </summary>
        public void AbortTransaction(string reason)
        {
            lock (_lockCancel)
            {
                try
                {
                    _cancel?.Cancel();
                }
                catch (Exception e)
                {
                    Trace.Warn("NMS: Cancel error: " + e.Message);
                }
            }
            Trace.Debug("NMS: Cancel called");
            Trace.Debug("NMS: Cancel CancellationTokenSource:" + _nmsReqId.ToString());
        }

        /// <summary>
        /// Poll for return value with timeout or cancel.
        /// </summary>
        /// <param name="timeOut"></param>
        protected void WaitForReply(int timeOut)
        {
            bool doCancel = false;
            expected_count = 0;
            got_values = 0;
            Trace.Debug("NMS: Waiting for reply, non-blocking mode version. Req Id: " + _nmsReqId.ToString());
            _aTimer.Stop();
            _aTimer.Interval = timeOut;
            _waitingResp = true;
            _aTimer.Start();
            _aTimer.Enabled = true;
            DateTime dtBegin = DateTime.Now;
            DateTime poll;
            while (_waitingResp && !doCancel)
            {
                lock (_lockCancel)
                {
                    doCancel = _cancel.Token.IsCancellationRequested;
                }
                if (!doCancel)
                {
                    Thread.Sleep(3);

                    poll = DateTime.Now;
                    // About once per second of waiting the protocol is told the upstream is still
                    // active. For example, after 1003 ms the mark is set and the one-second window
                    // starts again.
                    if ((int)poll.Subtract(dtBegin).TotalMilliseconds > 999)
                    {
                        dtBegin = poll;
                        _proto.MarkUpStreamEventSeen();
                    }
                }
            }

            // handles normal timeout as well as cancel.
            if (doCancel)
            {
                Trace.Debug("NMS:  Canceled");
                _aTimer.Stop();
                _aTimer.Enabled = false;
                _waitingResp = false;
                handleOnTimeout(" trn abort");
            }

            // The token source is disposed and cleared after each wait, so a later
            // AbortTransaction finds null and does nothing.
            lock (_lockCancel)
            {
                if (_cancel != null)
                {
                    try
                    {
                        _cancel.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                _cancel = null;
            }
        }
        /// <summary>
        /// Handles a reply that PushToTrnContext matched to this context, which holds the list
        /// mutex during the call. Order matters: addresses are checked, counters and the ACK time
        /// are updated, listeners are told, the selected handler acts, and then the frame is
        /// recorded on the request.
        /// </summary>
        public void HandleResponse(NMSContent cntRx)
        {
            _proto.CheckReplyAddresses(this, cntRx);

            Trace.Msg("Nms rsp: " + _proto.GetMediaTraceName() + "   seq(trn): " + _req.TextTrnWorkQueueId.ToString() + "->nms:" + _req.GetWorkQueueId().ToString() + "   " + NMSFrameUtil.toString(cntRx));
            if (cntRx.Command.Type == NMSCommand.commandType.ERROR)
            {
                _proto.IncDiagCountError();
            }
            else if (cntRx.Command.Type == NMSCommand.commandType.VALUE)
            {
                _proto.IncDiagCountValue();
            }
            else if (cntRx.Command.Type == NMSCommand.commandType.ACK && _req.AckDurationMs == 0)
            {
                // registrate fact that controller already has got this frame
                try
                {
                    _req.AckDurationMs = (int)(DateTime.Now.Subtract(_req.dtTrnStart).TotalMilliseconds);
                }
                catch (Exception)
                {
                    Trace.Error("NMS: Date conversion error. Not so important, magick stopwatch will be reset.");
                }
            }

            _proto.AuxBargAboutMsgIn(cntRx);
            _proto.evResponseReceived(this, cntRx);

            _requestHandler(_proto, this, cntRx);
            _req.Record(cntRx);

            // Each non-ACK reply restarts the timeout while the timer is running, so the limit
            // counts from the latest reply rather than from the send.
            if (cntRx.Command.Type != NMSCommand.commandType.ACK)
            {
                Trace.Msg("Nms req " + _proto.GetMediaTraceName() + "  seq(trn): " + _req.TextTrnWorkQueueId.ToString() + "->nms:" + _req.GetWorkQueueId().ToString() + "  response arrived within timeout");

                if (_aTimer.Enabled)
                {
                    _aTimer.Stop();
                    _aTimer.Start();        // restart timeout timer
                }
            }
        }

        /// <summary>
        /// Hook for the special handling of ERR 5 on ValueAccessAuth items.
        /// </summary>
        protected void HandleValueAccessAuthError5()
        {
        }

        /// <summary>
        /// Closes the transaction: builds the request's response from the collected replies,
        /// applies the status, reports it, stops the timer and marks the context closed. A second
        /// call after closing only logs and returns, without calling the removal hook again. The
        /// removal hook runs outside the lock.
        /// </summary>
        public void FinishCurrent(bool doneOK, string rxText, string rxMsg, string rxTrnAbortMsg = "")
        {
            bool doDispose = false;
            lock (_decrDataMutex)
            {
                bool xprotectedNetwork = _req.IsProtocolInternal;
                string msgOk = "";
                bool lDoneOK = doneOK;
                if (!doneOK)
                {
                    msgOk = "[ERR " + rxText + "]";
                }

                string what = "Transaction " + _proto.GetMediaTraceName() + " seq(trn): " + _req.TextTrnWorkQueueId.ToString() + "->nms:" + _req.GetWorkQueueId().ToString() + " got " + _gotReplies.Count.ToString() + " values to [" + msgOk + "] to " + _req.TimeoutMs.ToString() + " ms " + rxMsg + " " + rxTrnAbortMsg;

                if (_transactionClosed)
                {
                    Trace.Warn("*****************************************************************************");
                    Trace.Warn(what + "  ** TRANSACTION ALREADY CLOSED ***");
                    Trace.Warn("*****************************************************************************");

                    return;
                }

                if (!doneOK)
                {
                    Trace.Warn(what);
                }
                else
                {
                    Trace.Debug(what);
                }

                BinaryDataAtom? origContent = null;
                {
                    // A ValueAccessAuth item answered with text containing "err 5" is reported as
                    // OK. The later retry check and NmsContentsToStdTrnItem still receive the
                    // caller's doneOK.
                    if (_req.TrnData.Count == 1)
                    {
                        origContent = _req.TrnData.GetAt(0);
                        if (origContent.ItemOp != null)
                        {
                            if (origContent.ItemOp.IndexOf("ValueAccessAuth") >= 0 && rxText.ToLower().IndexOf("err 5") >= 0)
                            {
                                HandleValueAccessAuthError5();

                                Trace.Warn("NMS: Special handling of item ValueAccessAuth (0/0/255) = ERR 5 on nmsReqSrc:" + _proto.GetMediaTraceName() + "  seq(trn): " + _req.TextTrnWorkQueueId.ToString() + "->nms:" + _req.GetWorkQueueId().ToString() + " to OK");
                                lDoneOK = true;
                            }
                        }
                    }
                }
                _req.CreateResponse(_gotReplies);
                _req.AddrFromAsString = _req.GetSourceDevice().ToSubUnitString();
                _req.AddrToAsString = _req.GetDestinationDevice().ToSubUnitString();
                Response netResponse = (Response)_req.GetResponse();

                _req.DoneOK = lDoneOK;
                netResponse.DoneOK = lDoneOK;
                netResponse.Valid = lDoneOK;
                netResponse.OptErrorText = rxText;
                netResponse.OptMsg = rxMsg;

                // Protocol-internal requests skip conversion to text items and the
                // RECEIVE_TRN_ITEM callback.
                if (!xprotectedNetwork)
                {
                    // An error whose text NmsConsts classifies as not worth retrying sets the
                    // remaining tries to zero on both the request and the response.
                    if (!string.IsNullOrEmpty(rxText) && !doneOK && !NmsConsts.DoRetriesAfterError(rxText))
                    {
                        Trace.Warn("NMS: Error on request nmsReqSrc:" + _proto.GetMediaTraceName() + "  seq(trn): " + _req.TextTrnWorkQueueId.ToString() + "->nms:" + _req.GetWorkQueueId().ToString() + " expects no retries");
                        _req.TriesLeft = 0;
                        netResponse.TriesLeft = _req.TriesLeft;
                    }

                    _proto.NmsContentsToStdTrnItem(this, true, ((NMSResponse)netResponse).GetResponses(), netResponse, doneOK, rxText, rxMsg);

                    Trace.Debug("NMS: " + _proto.GetMediaTraceName() + "  Fetched value .. reqId = " + netResponse.GetWorkQueueId().ToString());
                    _proto.MakeCallBack(IProtocol.cbType.RECEIVE_TRN_ITEM, netResponse);
                }

                {
                    // Clearing _waitingResp ends the polling loop in WaitForReply and stops
                    // AddReply from collecting further replies.
                    _waitingResp = false;
                    if (_aTimer != null)
                    {
                        _aTimer.Stop();
                        _aTimer.Enabled = false;
                    }
                }

                TextTransactionItem? iTrnOrig = _origTransaction;
                Trace.Warn("*****************************************************************************");
                Trace.Warn(what + "  ***  TRANSACTION CLOSED  ***");
                Trace.Warn("*****************************************************************************");

                // Set inside the lock before disposal, so any later finish, such as a timer firing
                // late, takes the early-return path.
                _transactionClosed = true;
                _gotReplies.Clear();

                _proto.MarkUpStreamEventSeen();
                Trace.Warn(what + "  ***  TERMINATED  ***");
                doDispose = true;
            }
            // Dismiss us from parent NMS object
            if (doDispose && _dlgContextDispose != null)
            {
                _dlgContextDispose(this, _nmsReqId);
            }
        }
    }

    /// <summary>
    /// Holds the open transaction contexts of a protocol connection. Every public method takes
    /// _datamutex around list access.
    /// </summary>
    public class NmsTrnContexts
    {
        protected List<NorviniaNmsContext> _transactions = new List<NorviniaNmsContext>();
        protected Mutex _datamutex = new Mutex();
        public NmsTrnContexts()
        {
        }
        /// <summary>
        /// Returns the list size after adding, including the new item.
        /// </summary>
        public int Add(NorviniaNmsContext newItem)
        {
            _datamutex.WaitOne();
            _transactions.Add(newItem);
            int rtc = _transactions.Count;
            _datamutex.ReleaseMutex();
            return rtc;
        }

        /// <summary>
        /// Wires the new context's removal hook to ContexDispose, so closing a context takes it out
        /// of this list.
        /// </summary>
        public NorviniaNmsContext Add(ProtocolNMS proto, NMSRequest req, ushort requestId, out int newCount)
        {
            NorviniaNmsContext newContext = new NorviniaNmsContext(new NorviniaNmsContext.dlgContexDispose(ContexDispose), proto, req, requestId);

            newCount = Add(newContext);
            return newContext;
        }
        /// <summary>
        /// Picks a context still waiting for a reply and cancels it. The cancel call is made after
        /// releasing _datamutex; the finish it triggers removes the context through DeleteByReqId,
        /// which takes the mutex again.
        /// </summary>
        public void AbortTransaction(string reason)
        {
            int i = 0;
            Trace.Debug("NMS: AbortTransaction");
            Trace.Debug("NMS: " + Count().ToString() + " transaction(s) blocking NMS queue. final reason: " + reason);
            Trace.Debug("NMS: AbortTransaction");
            _datamutex.WaitOne();
            // The last waiting context in the list is selected, because _unprotectedIterator keeps
            // the last match.
            NorviniaNmsContext selected = _unprotectedIterator(delegate (NorviniaNmsContext x, int y) { return x._waitingResp ? 0 : -1; }, false, out i);
            if (selected != null)
            {
                Trace.Debug("**********************************************");
                Trace.Debug("NMS: AbortTransaction for waiting item: " + reason);
                Trace.Debug("**********************************************");
            }
            else
            {
                Trace.Debug("NMS: WaitingResp still not aborted");
                Trace.Debug("NMS: Abort reason: " + reason);
                Trace.Debug("NMS: WaitingResp still not aborted");
            }
            _datamutex.ReleaseMutex();
            if (selected != null)
            {
                selected.AbortTransaction(reason);
            }
        }

        /// <summary>
        /// Returns the list size, read under the mutex.
        /// </summary>
        public int Count()
        {
            int ret = -1;

            _datamutex.WaitOne();
            ret = _transactions.Count;
            _datamutex.ReleaseMutex();

            return ret;
        }
        public delegate int ctxCompareDel(NorviniaNmsContext ctx, int idx);

        /// <summary>
        /// The caller must hold _datamutex. Scans the whole list and keeps the last context for
        /// which fn returns 0. For example, in [A waiting, B idle, C waiting] a waiting test
        /// returns C with idx 2. With doDel set, that entry is removed. With no match it returns
        /// null and idx -1.
        /// </summary>
        public NorviniaNmsContext _unprotectedIterator(ctxCompareDel fn, bool doDel, out int idx)
        {
            NorviniaNmsContext? result = null;
            idx = -1;
            int foundIdx = -1;
            int i = 0;

            _transactions.ForEach(
                delegate (NorviniaNmsContext ctx)
                {
                    if (fn(ctx, i) == 0)
                    {
                        result = ctx;
                        foundIdx = i;
                    }
                    i++;
                }
            );
            idx = foundIdx;
            if (doDel && idx > -1)
            {
                _transactions.RemoveAt(idx);
            }
            return result;
        }

        /// <summary>
        /// Removes the last context whose own request id equals reqId and returns it. found reports
        /// whether any entry matched.
        /// </summary>
        public NorviniaNmsContext DeleteByReqId(ushort reqId, out bool found)
        {
            _datamutex.WaitOne();
            int idx = -1;
            found = false;
            bool foundInList = false;
            ctxCompareDel funcAckedFor = delegate (NorviniaNmsContext ctx, int i)
            {
                if (ctx._nmsReqId == reqId)
                {
                    foundInList = true;
                    return 0;
                }
                return -1;
            };

            NorviniaNmsContext? result = _unprotectedIterator(funcAckedFor, true, out idx);
            found = foundInList;
            _datamutex.ReleaseMutex();
            return result;
        }

        /// <summary>
        /// Finds the context an incoming frame belongs to and passes it to HandleResponse while
        /// holding _datamutex. An ACK matches expectedAckReqId; a value or error matches
        /// expectedResponseReqId or, for a silence request, the context's own id. Returns whether
        /// the frame was handed to a context.
        /// </summary>
        public bool PushToTrnContext(NMSContent cntRx)
        {
            /// ordinary responses have request id = context request id + 1
            long rspReqId = cntRx.RoutingData.RequestID;
            bool isDirectData = cntRx.Command.Type == NMSCommand.commandType.ERROR || cntRx.Command.Type == NMSCommand.commandType.VALUE;
            bool isAck = cntRx.Command.Type == NMSCommand.commandType.ACK;

            ctxCompareDel funcAckedFor = delegate (NorviniaNmsContext ctx, int i)
            {
                if (isAck && rspReqId == ctx.expectedAckReqId)
                {
                    return 0;
                }
                else if (isDirectData && rspReqId == ctx.expectedResponseReqId)
                {
                    return 0;
                }
                else if (isDirectData && rspReqId == ctx._nmsReqId)
                {
                    /// Response on silence req.
                    Trace.Warn("NMS: Response:" + ctx._nmsReqId.ToString("X4") + " to Silence or Ack. Acking:" + ctx.expectedResponseReqId.ToString("X4") + "  reqid.pkt:" + rspReqId.ToString("X4"));
                    return 0;
                }
                else
                {
                    return -1;
                }
            };
            int idx = -1;
            bool matched = false;

            // System.Threading.Mutex lets its owning thread acquire it again, so a handler that
            // finishes the transaction can reach DeleteByReqId from inside this lock.
            _datamutex.WaitOne();
            NorviniaNmsContext? valueAccessLast = _unprotectedIterator(funcAckedFor, false, out idx);

            if (valueAccessLast != null)
            {
                matched = true;
                if (isDirectData)
                {
                    NMSValueID req_reqValueId = (NMSValueID)(ushort)0;
                    NMSValueID msgValueId = (NMSValueID)(ushort)0;

                    // Both ids fall back to zero if either lookup throws.
                    try
                    {
                        req_reqValueId = valueAccessLast._req.GetValueId();
                        msgValueId = cntRx.Command.GetNmsId();
                    }
                    catch (System.Exception)
                    {
                        req_reqValueId = (NMSValueID)(ushort)0;
                        msgValueId = (NMSValueID)(ushort)0;
                    }

                    // A value id different from the request's drops the frame unless NmsConsts
                    // marks that id as allowed to answer differently. Logging of the mismatch is
                    // controlled separately.
                    if (req_reqValueId != null && msgValueId != null && req_reqValueId != msgValueId)
                    {
                        if (!NmsConsts.IsAbnormalValueResponse(req_reqValueId.ToDottedString()))
                        {
                            Trace.Error("NMS: Response addr missmatch: req.dst:" + req_reqValueId.ToDottedString() + " != msg.dst:" + msgValueId.ToDottedString());
                            matched = false;
                        }
                        if (!NmsConsts.DoNotEmitWarnOrErrorOfResId(req_reqValueId.ToDottedString()))
                        {
                            Trace.Warn("NMS: Response addr missmatch: req.dst:" + req_reqValueId.ToDottedString() + " != msg.dst:" + msgValueId.ToDottedString());
                        }
                    }
                }

                if (matched)
                {
                    valueAccessLast.HandleResponse(cntRx);
                }
            }

            _datamutex.ReleaseMutex();
            if (valueAccessLast == null)
            {
                if (isAck)
                {
                    Trace.Warn("NMS: Transaction not found for ack.responseReqId: " + rspReqId.ToString("X4"));
                }
                else if (isDirectData)
                {
                    Trace.Warn("NMS: Event or response incoming, but transaction not found for nmsReqId: " + rspReqId.ToString("X4"));
                }
            }
            return matched;
        }

        /// <summary>
        /// Removal hook called by a context's FinishCurrent after it closes; it deletes the context
        /// by its request id.
        /// </summary>
        protected void ContexDispose(NorviniaNmsContext ctx, ushort nmsReqId)
        {
            Trace.Debug("NMS: Removing [" + nmsReqId.ToString("X4") + "] from transaction list.");
            bool found = false;

            DeleteByReqId(nmsReqId, out found);
            // The remaining count is read only for the trace message.
            int cnt = _transactions.Count;

            Trace.Debug("NMS: Removed [" + nmsReqId.ToString("X4") + "] from transaction list found: " + found.ToString() + " remaining in list: " + cnt.ToString());
        }
    }
}
