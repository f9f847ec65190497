/*
 * Implements a binary NMS protocol endpoint. Received bytes are parsed into frames. Each frame
 * either goes to the pending transaction context it answers or, for GETVAL, SETVAL and MULTI
 * commands, is acknowledged at once and raised to the upper layer as a received transaction item.
 * Outgoing work enters through ExecuteTransactionItem, which drains a shared queue: each request
 * gets a fresh request id and a context that runs the exchange, and response items are sent
 * directly. FinishInternalStep, CheckReplyAddresses and NmsContentsToStdTrnItem take a transaction
 * context; they close a request, check reply addresses, and turn collected NMS contents into
 * binary data atoms. A receive mutex guards the byte and frame buffers, a send mutex serializes
 * writes, and a lock object guards the transaction queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Norvinia.Configuration;
using Norvinia.Data;
using Norvinia.Data.Nms1;
using Norvinia.Protocol.Nmsg1v2;
using Norvinia.Protocol.Transaction;
using Norvinia.Diagnostics;

namespace Norvinia.Protocol
{
    /// <summary>
    /// Overrides members of IProtocol, so IProtocol acts as a base class here. It supplies the
    /// received byte buffer, the default send function, the trace name and the callback helpers
    /// used below.
    /// </summary>
    public class ProtocolNMS : IProtocol
    {
        
        public static ushort cEnd_id                       = 4095;
        public static ushort cCount_id                     = 1;
        /// <summary>
        /// Value id for the GETALL operation. The first constructed instance builds it, and every
        /// later instance shares it.
        /// </summary>
        public static NMSValueID cGetAll_id = null;

        public delegate void ResponseObserver(object sender, NMSContent content);

        /// <summary>
        /// Optional callback invoked by evResponseReceived; while it is null, responses are not
        /// forwarded.
        /// </summary>
        private ResponseObserver _responseObserver;
        private int _protocolOpts;
        /// <summary>
        /// Diagnostic counters for requests, values, errors and timeouts; they are only changed and
        /// read under _diagLock.
        /// </summary>
        private int _diagReq;
        private int _diagVal;
        private int _diagErr;
        private int _diagTim;
        /// <summary>
        /// Job metadata for the two-argument ExecuteTransactionItem; it is created on first use and
        /// reused for every later call.
        /// </summary>
        private JobQueueMeta _defaultJobMeta;

        private object _trnListLock = new object();
        /// <summary>
        /// A System.Threading.Mutex is owned by the thread that acquires it, so each WaitOne must
        /// be released on that same thread. This one guards _receivedDataBuffer and
        /// _receivedFrameBuffer.
        /// </summary>
        protected Mutex _recvMutex = new Mutex();
        /// <summary>
        /// Serializes writes in SendFrame so that frames from different threads are not
        /// interleaved.
        /// </summary>
        protected Mutex _sendmutex = new Mutex();
        protected Mutex _UpstreamFrameProcessMutex = new Mutex();
        /// <summary>
        /// Frames parsed by ProcessDataBuffer and waiting for ProcessFrameBuffer.
        /// </summary>
        protected List<NMSContent> _receivedFrameBuffer = new List<NMSContent>();
        /// <summary>
        /// Transaction timeout in milliseconds, overridden by the TrnTimeoutMs setting and exposed
        /// through GetTrnTimeoutMs.
        /// </summary>
        private int _trnTimeoutMs = 4000;
        private int _bufResetOpts = -1;
        private NmsTrnContexts _trnContexts = new NmsTrnContexts();
        /// <summary>
        /// Source of request ids; each executed request takes the next value from IncrementAndGet.
        /// </summary>
        private NMSRequestID _requestId = new NMSRequestID(false);
        /// <summary>
        /// Queue of pending items, drained in order by ExecuteTransactionItem. It is public, so
        /// entries added by other code are handled by whichever call is running.
        /// </summary>
        public List<TransactionItem> _InternalTrnList = new List<TransactionItem>();
        /// <summary>
        /// Scratch list that HandleUnsolicitedFrame uses to pass a single content to
        /// NmsContentsToStdTrnItem; it is cleared after each use.
        /// </summary>
        private List<NMSContent> _unsolicitedContents = new List<NMSContent>();
        private object _diagLock = new object();

        public override string Name
        {
            get
            {
                return "NMS";
            }
        }

        public ProtocolNMS(Dictionary<string, string> settings)
        {
            // Each setting falls back to its default when absent: options 0, timeout 4000 ms,
            // buffer reset options -1.
            _protocolOpts = FlexSettings.GetIntWithDefaultValue(settings, "ProtocolOpts", 0);
            _trnTimeoutMs = FlexSettings.GetIntWithDefaultValue(settings, "TrnTimeoutMs", 4000);
            _bufResetOpts = FlexSettings.GetIntWithDefaultValue(settings, "BufResetOpts", -1);
            // cGetAll_id is static, so only the first instance builds it.
            if (cGetAll_id == null)
            {
                cGetAll_id = new NMSValueID(NmsConsts.Get(NmsConsts.Operation.GETALL, NmsConsts.Part.DataId));
            }
            Trace.Warn(" ");
            Trace.Warn(" ");
            Trace.Warn("****************************************");
            Trace.Warn("ProtocolNMS created");
            Trace.Warn("****************************************");
            Trace.Warn(" ");
        }

        public override bool IsTextProtocol()
        {
            return false;
        }

        #region Diag counts

        /// <summary>
        /// Increments the counter and returns the new value. The lock makes increment and read one
        /// step, so two callers never receive the same result.
        /// </summary>
        public int IncDiagCountReq()
        {
            int retVal = 0;
            lock (_diagLock)
            {
                Interlocked.Increment(ref _diagReq);
                retVal = _diagReq;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the current count without changing it; AuxBargAboutMsgIn logs this value.
        /// </summary>
        public int GetDiagCountValue()
        {
            int retVal = 0;
            lock (_diagLock)
            {
                retVal = _diagVal;
            }
            return retVal;
        }

        public int IncDiagCountValue()
        {
            int retVal = 0;
            lock (_diagLock)
            {
                Interlocked.Increment(ref _diagVal);
                retVal = _diagVal;
            }
            return retVal;
        }

        public int GetDiagCountError()
        {
            int retVal = 0;
            lock (_diagLock)
            {
                retVal = _diagErr;
            }
            return retVal;
        }

        public int IncDiagCountError()
        {
            int retVal = 0;
            lock (_diagLock)
            {
                Interlocked.Increment(ref _diagErr);
                retVal = _diagErr;
            }
            return retVal;
        }

        public int IncDiagCountTimeout()
        {
            int retVal = 0;
            lock (_diagLock)
            {
                Interlocked.Increment(ref _diagTim);
                retVal = _diagTim;
            }
            return retVal;
        }

        #endregion

        public int GetBufResetOpts()
        {
            return _bufResetOpts;
        }

        /// <summary>
        /// Acquire and release must be paired on the same thread, because a Mutex held by one
        /// thread cannot be released by another.
        /// </summary>
        public void ReceiveGetMutex()
        {
            _recvMutex.WaitOne();
        }

        public void ReceiveReleaseMutex()
        {
            _recvMutex.ReleaseMutex();
        }

        public int GetTrnTimeoutMs()
        {
            return _trnTimeoutMs;
        }

        /// <summary>
        /// Parses _receivedDataBuffer into frames appended to _receivedFrameBuffer while holding
        /// the receive mutex. The mutex is released before the frames are handled, because handling
        /// sends ACKs and calls upward.
        /// </summary>
        public override void ProcessDataBuffer()
        {
            _recvMutex.WaitOne();
            NMSFrameUtil.HandleIncomingData(_receivedDataBuffer, _receivedFrameBuffer, _traceName);
            // Read while the mutex is still held; the buffer can change afterwards, which
            // ProcessFrameBuffer checks again.
            bool hasFrames = _receivedFrameBuffer.Count > 0;
            _recvMutex.ReleaseMutex();
            if (hasFrames)
            {
                ProcessFrameBuffer();
            }
        }

        public override void AbortTransaction(string reason)
        {
            _trnContexts.AbortTransaction(reason);
        }

        /// <summary>
        /// Copies and clears the pending frames under the receive mutex, then handles each one
        /// outside the lock in arrival order. Frames parsed in the meantime collect for the next
        /// pass.
        /// </summary>
        private void ProcessFrameBuffer()
        {
            _recvMutex.WaitOne();
            if (!(_receivedFrameBuffer.Count > 0))
            {
                _recvMutex.ReleaseMutex();
                // Empty buffer: the mutex is released first, then the thread pauses 1 ms before
                // returning.
                Thread.Sleep(1);
                return;
            }
            List<NMSContent> frames = new List<NMSContent>(_receivedFrameBuffer);
            _receivedFrameBuffer.Clear();
            _recvMutex.ReleaseMutex();
            foreach (NMSContent content in frames)
            {
                HandleFrame(content);
            }
        }

        /// <summary>
        /// Forwards a response content to the registered observer and does nothing when none is
        /// set; the context argument is not passed on.
        /// </summary>
        public void evResponseReceived(NorviniaNmsContext ctx, NMSContent content)
        {
            if (_responseObserver != null)
            {
                Trace.Warn("ProtocolNMS: response received, notifying observer");
                _responseObserver.Invoke(this, content);
            }
        }

        /// <summary>
        /// All calls without metadata share one JobQueueMeta.
        /// </summary>
        public override TransactionItem ExecuteTransactionItem(int jobId, TransactionItem item)
        {
            if (_defaultJobMeta == null)
            {
                _defaultJobMeta = new JobQueueMeta();
            }
            return ExecuteTransactionItem(jobId, item, _defaultJobMeta);
        }

        /// <summary>
        /// Synchronized locks on the instance, so only one ExecuteTransactionItem runs at a time.
        /// The item is queued, and the loop drains the whole queue, including items others added.
        /// Requests get a new id and a context and run through HandleNMSRequest; response items are
        /// sent at once. The result is the response of the last request handled, or null if none
        /// was handled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override TransactionItem ExecuteTransactionItem(int jobId, TransactionItem item, object meta)
        {
            NMSResponse response = null;
            TransactionItem current = null;
            JobQueueMeta jobMeta = (JobQueueMeta)meta;
            lock (_trnListLock)
            {
                _InternalTrnList.Add(item);
            }
            // The count is read outside the lock and checked again inside it. If the list emptied
            // in between, current and response become null and the call returns null.
            while (_InternalTrnList.Count > 0)
            {
                lock (_trnListLock)
                {
                    if (_InternalTrnList.Count > 0)
                    {
                        current = _InternalTrnList[0];
                        _InternalTrnList.RemoveAt(0);
                    }
                    else
                    {
                        current = null;
                        response = null;
                    }
                }
                if (current != null)
                {
                    if (current.GetTransactionItemType() == TransactionItem.trnType.REQUEST)
                    {
                        NorviniaNmsContext ctx = null;
                        lock (_trnListLock)
                        {
                            // The new id is written into the request before the context is added,
                            // and the context is registered under that same id.
                            ushort newId = _requestId.IncrementAndGet();
                            if (newId != 4)
                            {
                                Trace.Debug("ProtocolNMS: new request id assigned");
                            }
                            ((NMSRequest)current).SetRequestId(newId);
                            ushort reqId = newId;
                            int ctxCount = 0;
                            ctx = _trnContexts.Add(this, (NMSRequest)current, reqId, out ctxCount);
                            Trace.Debug("----------------------------------------");
                            Trace.Debug("ProtocolNMS[" + GetMediaTraceName() + "] execute job=" + jobId.ToString() + " id=" + reqId.ToString() + " (0x" + reqId.ToString("X4") + ") contexts=" + ctxCount.ToString() + " reqId=" + ((NMSRequest)current).GetRequestId().ToString());
                            Trace.Debug("----------------------------------------");
                        }
                        // Runs outside the list lock, so other threads can queue items while this
                        // request is in progress.
                        response = ctx.HandleNMSRequest(true, jobMeta);
                    }
                    else
                    {
                        Trace.Debug("ProtocolNMS[" + GetMediaTraceName() + "] sending response");
                        List<byte> data = new List<byte>();
                        NMSResponse outResponse = (NMSResponse)current;
                        // The stored request id is raised by one before the frame is built; for
                        // example, a stored 7 goes out as 8.
                        outResponse.SetRequestId((ushort)(outResponse.GetRequestId() + 1));
                        outResponse.CreateFrame().GetData(data);
                        // Sent through the response's own send function and marked done; this
                        // branch leaves the returned response unchanged.
                        outResponse.CallSendFunction(this, data);
                        current.DoneOK = true;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Logs the current value or error counter for VALUE and ERROR contents without
        /// incrementing it; other command types are ignored.
        /// </summary>
        public void AuxBargAboutMsgIn(NMSContent content)
        {
            if (content.Command.Type == NMSCommand.commandType.VALUE)
            {
                Trace.Debug("ProtocolNMS: VALUE messages received (" + GetDiagCountValue().ToString() + ")");
                return;
            }
            if (content.Command.Type == NMSCommand.commandType.ERROR)
            {
                Trace.Debug("ProtocolNMS: ERROR messages received (" + GetDiagCountError().ToString() + ")");
            }
        }

        /// <summary>
        /// Always sets OvrdFrom to the content's sender. OvrdTo is set only when the content's
        /// receiver differs from defTo; otherwise the atom keeps its existing OvrdTo.
        /// </summary>
        protected void MarkNonDefaults(NMSContent content, ref string defFrom, ref string defTo, ref BinaryDataAtom bda)
        {
            bda.OvrdFrom = content.From.ToSubUnitString();
            if (defTo != content.To.ToSubUnitString())
            {
                bda.OvrdTo = content.To.ToSubUnitString();
            }
        }

        /// <summary>
        /// Counts the contents of the given command type; an empty list gives 0.
        /// </summary>
        protected int GetNMSCommandTypeCount(List<NMSContent> contents, NMSCommand.commandType type)
        {
            int count = 0;
            if (contents.Count > 0)
            {
                foreach (NMSContent content in contents)
                {
                    if (content.Command.Type == type)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Reverses the original atom's addresses into the reply atom: from and to swap, and the
        /// address is kept, falling back to the new from when empty. Example: original from A, to
        /// B, empty address gives from B, to A, address B. A null original leaves bda unchanged.
        /// </summary>
        protected void CopyRevOrigBdaAddresses(ref BinaryDataAtom origBda, ref BinaryDataAtom bda)
        {
            if (origBda != null)
            {
                bda.OvrdFrom = origBda.OvrdTo;
                bda.OvrdTo = origBda.OvrdFrom;
                bda.OvrdAddr = origBda.OvrdAddr;
                if (string.IsNullOrEmpty(bda.OvrdAddr))
                {
                    bda.OvrdAddr = bda.OvrdFrom;
                }
            }
        }

        /// <summary>
        /// Adds one atom per data-bearing content to item.TrnData, or a single status atom when the
        /// call reports an error or message and no VALUE content exists. Nothing is added once the
        /// item already holds data, so repeated calls add no duplicates.
        /// </summary>
        public void NmsContentsToStdTrnItem(NorviniaNmsContext ctx, bool fromRequest, List<NMSContent> contents, TransactionItem item, bool isOk, string errorMsg = "", string msg = "")
        {
            List<byte> data = null;
            BinaryDataAtom bda = null;
            int arrIdx = -1;
            NMSAddress fromAddr = new NMSAddress(item.AddrFromAsString);
            NMSAddress toAddr = new NMSAddress(item.AddrToAsString);
            string defFrom = fromAddr.ToSubUnitString();
            string defTo = toAddr.ToSubUnitString();
            TextTransactionItem origText = item.GetOriginalTextTransaction();
            // With an original text transaction, the defaults come from its content with roles
            // swapped: the text's to becomes defFrom and its from becomes defTo.
            if (origText != null)
            {
                fromAddr = (NMSAddress)origText.Content.to;
                NMSAddress origFrom = (NMSAddress)origText.Content.from;
                defFrom = fromAddr.ToSubUnitString();
                defTo = origFrom.ToSubUnitString();
            }
            int valueCount = GetNMSCommandTypeCount(contents, NMSCommand.commandType.VALUE);
            // Status path: taken when the call failed, carries an error text, or succeeded with a
            // message. It returns early only when no VALUE content exists and the item is still
            // empty; otherwise the contents are converted below.
            if (!isOk || !string.IsNullOrEmpty(errorMsg) || isOk && !string.IsNullOrEmpty(msg))
            {
                if (valueCount == 0 && item.TrnData.Count == 0)
                {
                    if (!isOk)
                    {
                        Trace.Warn("NmsContentsToStdTrnItem[" + GetMediaTraceName() + "] no values, error: " + errorMsg);
                    }
                    else
                    {
                        Trace.Debug("NmsContentsToStdTrnItem[" + GetMediaTraceName() + "] no values: " + errorMsg);
                    }
                    data = new List<byte>();
                    // The status atom copies the first request atom with its array index, or is
                    // built from the request's value id with empty data and index -1. This path
                    // reads ctx._req, so it needs a context.
                    if (ctx._req.TrnData.Count > 0)
                    {
                        arrIdx = ctx._req.TrnData.GetAt(0).ArrIdx;
                        bda = new BinaryDataAtom(ctx._req.TrnData.GetAt(0));
                    }
                    else
                    {
                        bda = new BinaryDataAtom(ctx._req.GetValueId().ToDottedString(), data, null);
                    }
                    bda.OptErrorMsg = errorMsg;
                    bda.OptMsg = msg;
                    bda.ArrIdx = arrIdx;
                    // Addresses come from the reversed reference atom when the request has one;
                    // otherwise from the defaults, with the address set to the from value.
                    if (ctx._req.refBda != null)
                    {
                        CopyRevOrigBdaAddresses(ref ctx._req.refBda, ref bda);
                    }
                    else
                    {
                        bda.OvrdFrom = defFrom;
                        bda.OvrdTo = defTo;
                        bda.OvrdAddr = bda.OvrdFrom;
                    }
                    item.TrnData.Add(bda);
                    return;
                }
            }
            if (contents.Count > 0 && item.TrnData.Count == 0)
            {
                int arrCount = -1;
                foreach (NMSContent content in contents)
                {
                    arrCount = -1;
                    arrIdx = content.ArrIdx;
                    data = new List<byte>();
                    // A non-negative ArrIdx marks an array element, so the element bytes and the
                    // array count are taken; -1 copies the whole data content.
                    if (arrIdx >= 0)
                    {
                        content.Command.GetArrayDataContent(data, out arrCount);
                        Trace.Debug("NmsContentsToStdTrnItem[" + GetMediaTraceName() + "] array index " + arrIdx.ToString() + ", count " + arrCount.ToString() + ", bytes " + data.Count.ToString() + ", trace " + _traceName);
                    }
                    else
                    {
                        content.Command.GetDataContentListCopy(data);
                    }
                    string dataId = string.Empty;
                    string error = string.Empty;
                    bool addItem = true;
                    switch (content.Command.Type)
                    {
                        // ERROR uses the request's value id and the text "Error <code> <text>";
                        // for example, code 5 gives "Error 5 " followed by that code's text.
                        case NMSCommand.commandType.ERROR:
                            NMSCommandError errCmd = (NMSCommandError)content.Command;
                            ushort errCode = (ushort)errCmd.ErrorCode;
                            dataId = ctx._req.GetValueId().ToDottedString();
                            error = "Error " + errCode.ToString() + " " + errCmd.GetErrorCodeText();
                            break;
                        case NMSCommand.commandType.SETVAL:
                            dataId = ((NMSCommandSetVal)content.Command).NMSValueID.ToDottedString();
                            break;
                        case NMSCommand.commandType.GETVAL:
                            dataId = ((NMSCommandGetVal)content.Command).ValueID.ToDottedString();
                            break;
                        case NMSCommand.commandType.VALUE:
                            dataId = ((NMSCommandValue)content.Command).ValueID.ToDottedString();
                            break;
                        // ACK and any other unlisted command type produce no atom.
                        case NMSCommand.commandType.ACK:
                            addItem = false;
                            break;
                        default:
                            addItem = false;
                            break;
                    }
                    if (addItem)
                    {
                        BinaryDataAtom reqBda = null;
                        if (ctx != null && ctx._req != null)
                        {
                            reqBda = ctx._req.TrnData.GetAt(0);
                        }
                        // Without a request atom, a new atom is built from the content, with
                        // reversed reference addresses when available. With one, the request atom
                        // is copied and only its data id and data are replaced; its addresses come
                        // from the reversed reference atom only when OvrdFrom is still empty.
                        if (reqBda == null)
                        {
                            bda = new BinaryDataAtom(dataId, data, null);
                            if (ctx != null && ctx._req != null && ctx._req.refBda != null)
                            {
                                CopyRevOrigBdaAddresses(ref ctx._req.refBda, ref bda);
                            }
                        }
                        else
                        {
                            bda = new BinaryDataAtom(reqBda);
                            if (ctx != null && ctx._req.refBda != null && string.IsNullOrEmpty(bda.OvrdFrom))
                            {
                                bda.OvrdFrom = ctx._req.refBda.OvrdTo;
                                bda.OvrdAddr = bda.OvrdFrom;
                                bda.OvrdTo = ctx._req.refBda.OvrdFrom;
                            }
                            bda.DataId = dataId;
                            bda.SetData(data);
                        }
                        // Runs after the address setup above, so the content's own sender always
                        // ends up in OvrdFrom.
                        MarkNonDefaults(content, ref defFrom, ref defTo, ref bda);
                        if (!string.IsNullOrEmpty(error))
                        {
                            bda.OptErrorMsg = error;
                        }
                        bda.ArrIdx = arrIdx;
                        item.TrnData.Add(bda);
                    }
                }
                Trace.WriteLine("NmsContentsToStdTrnItem[" + GetMediaTraceName() + "] contents " + contents.Count.ToString() + ", items " + item.TrnData.Count.ToString() + ", trace " + _traceName);
            }
        }

        /// <summary>
        /// Serializes the frame and sends it through sendFunc, or through the default send function
        /// when sendFunc is null; with neither, nothing is sent. The finally block releases the
        /// send mutex even if sending throws.
        /// </summary>
        public void SendFrame(object sender, TransactionItem.sendData sendFunc, NMSFrame frame)
        {
            _sendmutex.WaitOne();
            try
            {
                List<byte> data = new List<byte>();
                frame.GetData(data);
                if (sendFunc != null)
                {
                    sendFunc.Invoke(sender, data);
                }
                else if (_defaultSendFunc != null)
                {
                    _defaultSendFunc.Invoke(sender, data);
                }
            }
            finally
            {
                _sendmutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Compares reply addresses with the request and logs mismatches. They are corrected in
        /// place only when the original text transaction's protocol options contain "fixaddr". An
        /// ACK should carry the request's own from and to; a VALUE or ERROR reply should carry the
        /// reversed pair.
        /// </summary>
        public void CheckReplyAddresses(NorviniaNmsContext ctx, NMSContent reply)
        {
            NMSContent request = ctx._req.GetContent();
            TextTransactionItem origText = ctx._req.GetOriginalTextTransaction();
            bool doFix = false;
            if (origText != null && origText.Content.protopts.IndexOf("fixaddr") >= 0)
            {
                doFix = true;
            }
            bool isData = reply.Command.Type == NMSCommand.commandType.ERROR || reply.Command.Type == NMSCommand.commandType.VALUE;
            bool isAck = reply.Command.Type == NMSCommand.commandType.ACK;
            string addrInfo = "request " + request.From.ToSubUnitString() + " -> " + request.To.ToSubUnitString() + ", reply " + reply.From.ToSubUnitString() + " -> " + reply.To.ToSubUnitString();
            string action = "address mismatch (not corrected)";
            if (doFix)
            {
                action = "address mismatch (corrected)";
            }
            if (isAck)
            {
                NMSCommandAck ack = (NMSCommandAck)reply.Command;
                // ACKs are checked when the request went to a unicast address or the ACK is
                // ACK_OK; a non-OK ACK to a non-unicast request is not checked.
                if (!NmsConsts.IsNonUnicastAddress(request.To.ToSubUnitString()) || ack.AckType == NMSCommand.ackType.ACK_OK)
                {
                    if (!reply.To.Equals(request.To) || !reply.From.Equals(request.From))
                    {
                        Trace.Warning("Fix4273[" + GetMediaTraceName() + "] ACK " + action + ": " + addrInfo);
                        if (doFix)
                        {
                            reply.From = request.From;
                            reply.To = request.To;
                        }
                    }
                }
            }
            if (isData)
            {
                if (!NmsConsts.IsNonUnicastAddress(request.To.ToSubUnitString()))
                {
                    if (!reply.To.Equals(request.From) || !reply.From.Equals(request.To))
                    {
                        Trace.Warning("Fix4273[" + GetMediaTraceName() + "] reply " + action + ": " + addrInfo + ".");
                        if (doFix)
                        {
                            reply.From = request.To;
                            reply.To = request.From;
                            // Returns after correcting a data reply; ACK and data replies exclude
                            // each other, so nothing is left to check.
                            return;
                        }
                    }
                }
                else if (!NmsConsts.IsLocalAddress(request.From.ToSubUnitString()) && !request.From.Equals(reply.To))
                {
                    // Non-unicast request from a non-local sender whose reply is not addressed
                    // back to it: only a warning is logged, with no correction.
                    Trace.Warning("Fix4273: non-unicast request from " + request.From.ToSubUnitString() + " answered to " + reply.To.ToSubUnitString());
                }
            }
        }

        /// <summary>
        /// Builds the response from the context's replies and copies the outcome to the request
        /// and, if GetResponse returns one, to the response. Then it clears the waiting flag,
        /// disables the context's timer and calls MarkUpStreamEventSeen.
        /// </summary>
        public void FinishInternalStep(NorviniaNmsContext ctx, bool ok, string errorText)
        {
            string info = "FinishInternalStep ok=" + ok.ToString() + " msg=" + errorText + " trace=" + _traceName + " timeoutMs=" + ctx._req.TimeoutMs.ToString();
            if (!ok)
            {
                Trace.Warn(info);
            }
            else
            {
                Trace.Debug(info);
            }
            ctx._req.CreateResponse(ctx.GetReplies());
            ctx._req.DoneOK = ok;
            Response response = ctx._req.GetResponse();
            if (response != null)
            {
                response.DoneOK = ok;
                response.Valid = ok;
                response.OptErrorText = errorText;
            }
            ctx._waitingResp = false;
            ctx._aTimer.Enabled = false;
            MarkUpStreamEventSeen();
        }

        /// <summary>
        /// GETVAL, SETVAL and MULTI count as requests from the peer; every other type counts as a
        /// reply to one of this side's transactions.
        /// </summary>
        private bool IsUnsolicitedRequest(ref NMSContent content)
        {
            NMSCommand.commandType type = content.Command.Type;
            switch (type)
            {
                case NMSCommand.commandType.GETVAL:
                    return true;
                case NMSCommand.commandType.MULTI:
                    return true;
            }
            if (type == NMSCommand.commandType.SETVAL)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replies go to the matching transaction context; a reply that no context accepts is
        /// logged and dropped.
        /// </summary>
        private void HandleFrame(NMSContent content)
        {
            if (!IsUnsolicitedRequest(ref content))
            {
                if (!_trnContexts.PushToTrnContext(content))
                {
                    Trace.Error("HandleFrame[" + GetMediaTraceName() + "] no transaction for frame " + NMSFrameUtil.toString(content) + " (dropped)");
                    return;
                }
            }
            else
            {
                Trace.Debug("HandleFrame[" + GetMediaTraceName() + "] unsolicited request");
                HandleUnsolicitedFrame(content);
            }
        }

        /// <summary>
        /// Every unsolicited frame is acknowledged with ACK_OK over reversed routing, before and
        /// regardless of conversion. SETVAL and GETVAL also become a request item, filled through
        /// NmsContentsToStdTrnItem and passed up with RECEIVE_TRN_ITEM. For MULTI no item is built,
        /// so only the ACK is sent.
        /// </summary>
        private void HandleUnsolicitedFrame(NMSContent content)
        {
            Trace.Debug("HandleUnsolicitedFrame[" + GetMediaTraceName() + "] start");
            TransactionItem item = null;
            if (content.Command is NMSCommandValue)
            {
                Trace.Debug("HandleUnsolicitedFrame[" + GetMediaTraceName() + "] VALUE");
                item = new NMSResponse(new NMSRequest(), content);
            }
            else if (content.Command is NMSCommandSetVal || content.Command is NMSCommandGetVal)
            {
                item = NMSRequest.CreateFromContent(content);
            }
            NMSCommandAck ack = new NMSCommandAck(content.Command.Type, NMSCommand.ackType.ACK_OK);
            NMSRoutingData routing = new NMSRoutingData(content.RoutingData);
            routing.Reverse();
            NMSFrame frame = new NMSFrame(new NMSContent(routing, ack));
            Trace.Debug("HandleUnsolicitedFrame[" + GetMediaTraceName() + "] sending ACK");
            // The frame itself is passed as the sender, and the null send function makes SendFrame
            // use the default one.
            SendFrame(frame, null, frame);
            if (item != null)
            {
                item.AddrFromAsString = content.RoutingData.Source.ToString();
                item.AddrToAsString = content.RoutingData.Destination.ToString();
                _unsolicitedContents.Add(content);
                // No context exists here; isOk true with empty messages keeps
                // NmsContentsToStdTrnItem out of the status path, which needs one.
                NmsContentsToStdTrnItem(null, false, _unsolicitedContents, item, true, string.Empty, string.Empty);
                _unsolicitedContents.Clear();
            }
            if (item != null)
            {
                MakeCallBack(IProtocol.cbType.RECEIVE_TRN_ITEM, item);
                MarkUpStreamEventSeen();
            }
        }
    }
}
