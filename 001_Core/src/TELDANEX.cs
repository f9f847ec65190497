/*
 * A ProtocolBase implementation that sends request transactions, matches answer frames to pending
 * jobs, and acknowledges request frames that arrive unasked. Outgoing work enters
 * ExecuteTransaction, which queues it in _InternalTrnList and drains that queue. Each Request gets
 * a fresh id and a TransactionJob in _trnContexts, then is sent; each Response is serialized and
 * sent directly. Incoming bytes are parsed into _receivedFrameBuffer under _recvMutex,
 * snapshotted, and dispatched. Answers are resolved against _trnContexts, whose handlers finish
 * jobs through BuildResponseFrames and CompleteTransaction. Requests get an ACK and are raised as
 * a RECEIVE_TRN_ITEM event. Diagnostic counters share _diagCountLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Linq;
using Protocol;
using Messages;
using Messages2;
using App.Logging;
using App.Text;

namespace Conversions
{
    /// <summary>
    /// *** NMS protokol ***
    /// </summary>
    public class NmsClient : ProtocolBase
    {
        public const string NMSProtocolName = "norvinia_nmsg1p2";
        public const string NMSProtocolDeprName = "nmsg1p2";
        /// <summary>
        /// Option keys read from the URI parameter dictionary by the constructor.
        /// </summary>
        public const string csParameterErrMod = "errmode";
        public const string csParameterTrnTimeout = "trntmo";
        public const string csParameterBufReset = "bufreset";
        public delegate void FrameReceivedHandler(object p, Packet p1);
        /// <summary>
        /// Combined handler list, changed only through the lock-free add/remove methods below and
        /// invoked by RaiseResponseReceived.
        /// </summary>
        private FrameReceivedHandler ResponseReceived;
        /// <summary>
        /// Guards _InternalTrnList and request-id allocation plus job registration in
        /// ExecuteTransaction.
        /// </summary>
        private object _addNewTransactionLock = new object();
        /// <summary>
        /// Guards _receivedDataBuffer and _receivedFrameBuffer. A Mutex must be released by the
        /// thread that acquired it, so every WaitOne here has its ReleaseMutex on the same thread.
        /// </summary>
        protected Mutex _recvMutex = new Mutex();
        /// <summary>
        /// Serializes SendFrame so frames from different threads are not interleaved on the send
        /// function.
        /// </summary>
        protected Mutex _sendmutex = new Mutex();
        protected Mutex _UpstreamFrameProcessMutex = new Mutex();
        protected List<Packet> _receivedFrameBuffer = new List<Packet>();
        /// <summary>
        /// Id of the value that ends a GETALL answer sequence in HandleGetAllResponse.
        /// </summary>
        public static ushort cEnd_id = 0xfff;
        /// <summary>
        /// Id of the value whose data carries the expected item count in HandleGetAllResponse.
        /// </summary>
        public static ushort cCount_id = 1;
        private const int cDefaultTransactionTimeoutMs = 4000;
        /// <summary>
        /// Transaction timeout in milliseconds, 4000 unless the trntmo option gives another value.
        /// </summary>
        private int _cfgTrnTimeoutMs = cDefaultTransactionTimeoutMs;
        private int _cfgErrorFrameHandleMode = 0;
        /// <summary>
        /// Buffer-reset option, -1 when bufreset is absent.
        /// </summary>
        private int _cfgBufResetOpts = -1;
        private int _diagCountReq = 0;
        private int _diagCountValue = 0;
        private int _diagCountError = 0;
        private int _diagCountTimeout = 0;
        private TransactionContextRegistry _trnContexts = new TransactionContextRegistry();
        /// <summary>
        /// Shared by all instances and set by the first constructor that finds it null.
        /// HandleGetAllResponse compares incoming value ids with it.
        /// </summary>
        public static NmsId cGetAll_id = null;
        /// <summary>
        /// Source of the per-client request ids assigned in ExecuteTransaction.
        /// </summary>
        private RequestIdGenerator _nmsReqId = new RequestIdGenerator(false);
        /// <summary>
        /// Interni fronta pro transakce v ramci jednoho protokolu
        /// napriklad transakce pro zjistovani poctu a nasledny prenos
        /// </summary>
        public List<Transaction> _InternalTrnList = new List<Transaction>();
        /// <summary>
        /// Created once, on the first BeginTransaction, and passed as job metadata to every
        /// transaction started that way.
        /// </summary>
        private Norvinia.Protocol.JobQueueMeta _noJobMeta = null;
        /// <summary>
        /// Scratch list that GenerateResponse fills with one frame, converts and clears again.
        /// </summary>
        private List<Packet> _upstreamContent = new List<Packet>();
        private object _diagCountLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="Conversions.NmsClient"/> class.
        /// </summary>
        /// <param name="pOpts">Parametry protokolu</param>
        public NmsClient(Dictionary<string,string> pOpts)
        {
            // Each option falls back to its default when absent. The error mode key is written as
            // a literal with the same text as csParameterErrMod.
            _cfgErrorFrameHandleMode = ConfigReader.GetInt(pOpts, "errmode", 0);
            _cfgTrnTimeoutMs = ConfigReader.GetInt(pOpts, csParameterTrnTimeout, cDefaultTransactionTimeoutMs);
            _cfgBufResetOpts = ConfigReader.GetInt(pOpts,csParameterBufReset, -1);
            // Only the first constructed client fills the shared GETALL id; later instances reuse
            // it.
            if (cGetAll_id == null)
            {
                cGetAll_id = new NmsId(ProtocolHelper.GetScriptPart(ProtocolHelper.ScriptCommand.GETALL, ProtocolHelper.ResponsePart.DataId));
            }
            Logger.LogWarn(StringTable.GetString8());
            Logger.LogWarn(StringTable.GetString8());
            Logger.LogWarn(StringTable.LookupString1930());
            Logger.LogWarn(StringTable.LookupString1931());
            Logger.LogWarn(StringTable.LookupString1930());
            Logger.LogWarn(StringTable.GetString8());
        }

        /// <summary>
        /// Lock-free add: combine with the value last read and publish it with CompareExchange. If
        /// another thread changed the field in between, CompareExchange returns that newer value,
        /// which differs from previous, so the loop retries on it. Combining with a null list
        /// yields just the handler.
        /// </summary>
        public void AddResponseReceivedHandler(FrameReceivedHandler handler)
        {
            FrameReceivedHandler current = ResponseReceived;
            FrameReceivedHandler previous;
            do
            {
                previous = current;
                FrameReceivedHandler combined = (FrameReceivedHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref ResponseReceived, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Same retry loop as the add method. Delegate.Remove drops the last matching occurrence
        /// and yields null once the list is empty.
        /// </summary>
        public void RemoveResponseReceivedHandler(FrameReceivedHandler handler)
        {
            FrameReceivedHandler current = ResponseReceived;
            FrameReceivedHandler previous;
            do
            {
                previous = current;
                FrameReceivedHandler reduced = (FrameReceivedHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref ResponseReceived, reduced, previous);
            } while (current != previous);
        }

        public int GetTrnTimeoutMs()
        {
            return _cfgTrnTimeoutMs;
        }

        /// <summary>
        /// No range check; the value is stored as given.
        /// </summary>
        public void SetTrnTimeoutMs(int value)
        {
            _cfgTrnTimeoutMs = value;
        }

        public int GetErrorFrameHandleMode()
        {
            return _cfgErrorFrameHandleMode;
        }

        public void SetErrorFrameHandleMode(int value)
        {
            _cfgErrorFrameHandleMode = value;
        }

        public int GetBufResetOpts()
        {
            return _cfgBufResetOpts;
        }

        /// <summary>
        /// Exposes the receive mutex. Callers must release on the same thread; a thread may acquire
        /// it again while holding it, and needs one release per acquire.
        /// </summary>
        public void AcquireRecvLock()
        {
            _recvMutex.WaitOne();
        }
        public void ReleaseRecvLock()
        {
            _recvMutex.ReleaseMutex();
        }
        public int ReadErrorFrameHandleMode()
        {
            return _cfgErrorFrameHandleMode;
        }
        public int ReadTrnTimeoutMs()
        {
            return _cfgTrnTimeoutMs;
        }

        /// <summary>
        /// Incrementing and reading happen inside the same lock, so the returned number is this
        /// call's count. The first call after ResetDiagnosticCounters returns 1. The other
        /// Increment methods follow the same pattern.
        /// </summary>
        public int IncrementRequestCount()
        {
            int ret = 0;
            lock (_diagCountLock)
            {
                Interlocked.Increment(ref _diagCountReq);
                ret = _diagCountReq;
            }
            return ret;
        }
        public int GetValueCount()
        {
            int ret = 0;
            lock (_diagCountLock)
            {
                ret = _diagCountValue;
            }
            return ret;
        }
        public int IncrementValueCount()
        {
            int ret = 0;
            lock (_diagCountLock)
            {
                Interlocked.Increment(ref _diagCountValue);
                ret = _diagCountValue;
            }
            return ret;
        }
        public int GetErrorCount()
        {
            int ret = 0;
            lock (_diagCountLock)
            {
                ret = _diagCountError;
            }
            return ret;
        }
        public int IncrementErrorCount()
        {
            int ret = 0;
            lock (_diagCountLock)
            {
                Interlocked.Increment(ref _diagCountError);
                ret = _diagCountError;
            }
            return ret;
        }
        public int IncrementTimeoutCount()
        {
            int ret = 0;
            lock (_diagCountLock)
            {
                Interlocked.Increment(ref _diagCountTimeout);
                ret = _diagCountTimeout;
            }
            return ret;
        }
        /// <summary>
        /// Zeroes all four counters under the lock that guards their readers, so no reader sees a
        /// partial reset.
        /// </summary>
        public void ResetDiagnosticCounters()
        {
            lock (_diagCountLock)
            {
                _diagCountReq = 0;
                _diagCountValue = 0;
                _diagCountError = 0;
                _diagCountTimeout = 0;
            }
        }

        /// <summary>
        /// Returns the same table string that CreateProtocolInstance maps to this class.
        /// </summary>
        public override string GetProtocolName()
        {
            return StringTable.LookupString892();
        }

        public override bool IsMultiFrameSupported()
        {
            return false;
        }

        /// <summary>
        /// Parsing consumes raw bytes into frames under the receive lock. The lock is released
        /// before dispatch, and ParseOutFrameBuffer takes it again, so frames added in between are
        /// handled too.
        /// </summary>
        public override void ProcessReceivedBuffer()
        {
            _recvMutex.WaitOne();
            FrameParser.ParseFrames(_receivedDataBuffer, _receivedFrameBuffer, _traceName);
            bool needToParse = _receivedFrameBuffer.Count > 0;
            _recvMutex.ReleaseMutex();
            if (needToParse)
            {
                ParseOutFrameBuffer();
            }
        }

        public override void CancelContextTransactions(string transactionId)
        {
            _trnContexts.Timeout(transactionId);
        }

        /// <summary>
        /// Copies and clears the frame buffer under the lock, then processes the copy after
        /// releasing it. Transaction handlers therefore run without the receive lock. With nothing
        /// buffered, it releases the lock and sleeps 1 ms.
        /// </summary>
        private void ParseOutFrameBuffer()
        {
            _recvMutex.WaitOne();
            if (_receivedFrameBuffer.Count < 1)
            {
                _recvMutex.ReleaseMutex();
                Thread.Sleep(1);
                return;
            }
            List<Packet> workArea = new List<Packet>(_receivedFrameBuffer);
            _receivedFrameBuffer.Clear();
            _recvMutex.ReleaseMutex();
            foreach (Packet frame in workArea)
            {
                ProcessUpstreamFrame(frame);
            }
        }

        /// <summary>
        /// Invokes every registered handler with this client as sender and the given frame. Nothing
        /// happens when no handler is registered.
        /// </summary>
        public void RaiseResponseReceived(TransactionJob p, Packet olo)
        {
            if (ResponseReceived != null)
            {
                Logger.LogWarn(StringTable.LookupString1932());
                ResponseReceived(this, olo);
            }
        }

        public override Transaction BeginTransaction(int tid, Transaction workitem)
        {
            if (_noJobMeta == null)
            {
                _noJobMeta = new Norvinia.Protocol.JobQueueMeta();
            }
            return ExecuteTransaction(tid, workitem, _noJobMeta);
        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call, so only one thread drains the
        /// queue at a time. The loop runs until _InternalTrnList is empty, which picks up items
        /// that handlers add while a request is in flight, such as the per-index GetRequests from
        /// HandleGetItemCountResponse. The result is the response of the last request processed, or
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override Transaction ExecuteTransaction(int tid, Transaction workitem, object jobmeta)
        {
            Response response = null;
            Transaction item = null;
            Norvinia.Protocol.JobQueueMeta meta = (Norvinia.Protocol.JobQueueMeta)jobmeta;

            lock (_addNewTransactionLock)
            {
                _InternalTrnList.Add(workitem); 
            }

            while (_InternalTrnList.Count > 0)
            {
                lock (_addNewTransactionLock)
                {
                    if (_InternalTrnList.Count > 0)
                    {
                        item = _InternalTrnList[0];
                        _InternalTrnList.RemoveAt(0);
                    }
                    else
                    {
                        // If another party emptied the list after the loop test, the result is
                        // reset to null and the loop ends.
                        item = null;
                        response = null;
                    }
                }
                if (item != null)
                {
                    if (item.GetTransactionType() == Transaction.TransactionType.REQUEST)
                    {
                        TransactionJob thisJob = null;
                        lock (_addNewTransactionLock)
                        {
                            // pouzij vlastni ID
                            ushort useId = _nmsReqId.NextRequestId();
                            if (useId != 4)
                            {
                                Logger.LogDebug(StringTable.LookupString1933());
                            }
                            ((Request)item).SetRequestId(useId);
                            // The freshly allocated id serves as both the request id and the job's
                            // transaction id in _trnContexts.
                            ushort trnid = useId;
                            int trnctxnum = 0;
                            thisJob = _trnContexts.CreateJob(this, (Request)item, trnid, out trnctxnum);
                            Logger.LogDebug(StringTable.LookupString1934());
                            Logger.LogDebug(StringTable.LookupString1935() + GetInstanceName() + StringTable.LookupString1936() + tid.ToString() + StringTable.LookupString1937() + trnid.ToString() + StringTable.LookupString1938() + trnid.ToString(StringTable.LookupString850()) + StringTable.LookupString1939() + trnctxnum.ToString() + StringTable.LookupString1940() + ((Request)item).OtherTransaction().ToString());
                            Logger.LogDebug(StringTable.LookupString1934());
                        }
                        // Sent after leaving _addNewTransactionLock, so that lock covers only id
                        // allocation and job registration.
                        response = thisJob.TrnSend(true, meta);
                    }
                    else
                    {
                        Logger.LogDebug(StringTable.LookupString1935() + GetInstanceName() + StringTable.LookupString1941());
                        List<byte> dd = new List<byte>();
                        Response internalresponse = (Response)item;
                        // The first request id is advanced by one before the frame is built. As a
                        // ushort it wraps from 65535 to 0.
                        internalresponse.SetFirstRequestId((ushort)(internalresponse.GetFirstRequestId() + 1));
                        internalresponse.CreateFirstFrame().Serialize(dd);
                        internalresponse.SendData(this, dd);
                        // Response items count as done once their bytes are handed to SendData; no
                        // answer is awaited.
                        item.DoneOK = true;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Logs the current VALUE or ERROR counter without changing it; other frame kinds log
        /// nothing.
        /// </summary>
        public void LogFrameResult(Packet olo)
        {
            if (olo.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.VALUE)
            {
                Logger.LogDebug(StringTable.LookupString1942() + GetValueCount().ToString() + StringTable.LookupString1943());
            }
            else if (olo.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR)
            {
                Logger.LogDebug(StringTable.LookupString1944() + GetErrorCount().ToString() + StringTable.LookupString1943());
            }
        }

        /// <summary>
        /// OvrdFrom always becomes the frame's source. OvrdTo is set only when the frame's
        /// destination differs from expectB, as with GETALL answers from other addresses. expectA
        /// is not read.
        /// </summary>
        protected void ApplyOverrideAddresses(Packet olo, ref string expectA, ref string expectB, ref DataItem thisResult)
        {
            thisResult.OvrdFrom = olo.GetSourceAddress().ToDottedString();
            // handle overriding for GETALL
            if (expectB != olo.GetDestAddress().ToDottedString())
            {
                thisResult.OvrdTo = olo.GetDestAddress().ToDottedString();
            }
        }

        /// <summary>
        /// Counts frames whose command class equals msgtype; an empty list gives 0.
        /// </summary>
        protected int CountFramesOfType(List<Packet> frames, FrameKinds.FrameKind msgtype)
        {
            int counter = 0;
            if (frames.Count > 0)
            {
                foreach (Packet frame in frames)
                {
                    if (frame.GetCommand().GetClientProtoTypeClass() == msgtype)
                    {
                        counter++;
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Swaps the source item's From and To into the result and copies its address. An empty
        /// address falls back to the new OvrdFrom. Example: From=A, To=B, address empty gives
        /// From=B, To=A, address B. A null source leaves the result unchanged.
        /// </summary>
        protected void CopyOverrideAddresses(ref DataItem thisJobItem, ref DataItem thisResult)
        {
            if (thisJobItem != null)
            {
                // prohodit opentrans tx/rx
                thisResult.OvrdFrom = thisJobItem.OvrdTo;
                thisResult.OvrdTo = thisJobItem.OvrdFrom;
                thisResult.OvrdAddr = thisJobItem.OvrdAddr;
                if (String.IsNullOrEmpty(thisResult.OvrdAddr))
                {
                    // hack pro novy otrans
                    thisResult.OvrdAddr = thisResult.OvrdFrom;
                }
            }
        }

        /// <summary>
        /// Converts frames into DataItem results on j. If no VALUE frame is present and j has no
        /// results, an error or no-receipt case adds one placeholder carrying emsg and emsg2, then
        /// returns. Otherwise each frame is converted, but only while j has no results yet, so a
        /// second call adds nothing.
        /// </summary>
        public void BuildResponseFrames(TransactionJob trnctx, bool Success, List<Packet> pTrnContent, Transaction j, bool SendRcpt, string emsg = "", string emsg2 = "")
        {
            List<byte> queryprotocontent = null;
            DataItem thisResult = null;
            int queryProtoMetaCount = -1;
            Address senderr = new Address(j.AddrFromAsString);
            Address endaddrr = new Address(j.AddrToAsString);
            // here we get the real source and target addr for report correction cases
            string senderId = senderr.ToDottedString();
            string endaddr = endaddrr.ToDottedString();
            // When a related text item exists, sender and end address come from its To and From
            // devices instead of j's own addresses.
            Transaction3 owner = j.RelatedTextItem();
            if (owner != null)
            {
                senderr = (Address)owner.Content.GetToDevice();
                Address endaddrqq = (Address)owner.Content.GetFromDevice();
                senderId = senderr.ToDottedString();
                endaddr = endaddrqq.ToDottedString();
            }
            int valuesCount = CountFramesOfType(pTrnContent, FrameKinds.FrameKind.VALUE);
            if (SendRcpt == false || !String.IsNullOrEmpty(emsg) || (SendRcpt && !String.IsNullOrEmpty(emsg2)))
            {
                // Only a transaction with no VALUE frames and no results yet gets the placeholder;
                // otherwise conversion continues below.
                if (valuesCount == 0 && j.GetResponses().Count() == 0)
                {
                    // thats critical while sending value!
                    if (SendRcpt == false)
                    {
                        // upload
                        Logger.LogWarn(StringTable.LookupString1945() + GetInstanceName() + StringTable.LookupString1946() + emsg);
                    }
                    else
                    {
                        // download
                        Logger.LogDebug(StringTable.LookupString1945() + GetInstanceName() + StringTable.LookupString1947() + emsg);
                    }

                    queryprotocontent = new List<byte>();
                    // The placeholder copies the request's first result and its array index when
                    // one exists. Otherwise it is built from the operation name with empty data,
                    // and the index stays -1.
                    if (((Transaction)trnctx._req).GetResponses().Count() > 0)
                    {
                        queryProtoMetaCount = ((Transaction)trnctx._req).GetResponses().GetItem(0).ArrayIndex();
                        thisResult = new DataItem(((Transaction)trnctx._req).GetResponses().GetItem(0));
                    }
                    else
                    {
                        thisResult = new DataItem(trnctx._req.OperName().FormatId(), queryprotocontent, null);
                    }
                    thisResult.OptErrorMsg = emsg;
                    thisResult.OptMsg = emsg2;
                    thisResult.SetArrayIndex(queryProtoMetaCount);
                    // With a referenced item, addresses are swapped from it; otherwise the
                    // resolved sender and end address are used, and the override address equals
                    // the sender.
                    if (trnctx._req.refBda != null)
                    {
                        CopyOverrideAddresses(ref trnctx._req.refBda, ref thisResult);
                    }
                    else
                    {
                        thisResult.OvrdFrom = senderId;
                        thisResult.OvrdTo = endaddr;
                        thisResult.OvrdAddr = thisResult.OvrdFrom;
                    }
                    j.GetResponses().Add(thisResult);


                    return;
                }
            }
            if (pTrnContent.Count > 0 && j.GetResponses().Count() == 0)
            {
                int msgCodeInt = -1;
                foreach (Packet frame in pTrnContent)
                {
                    msgCodeInt = -1;
                    // A non-negative array index means register bytes are extracted with a message
                    // code, which is only logged; otherwise the command's data is appended as is.
                    queryProtoMetaCount = frame.GetArrayIndex();
                    queryprotocontent = new List<byte>();
                    if (queryProtoMetaCount >= 0)
                    {
                        frame.GetCommand().NRegBytes(queryprotocontent, out msgCodeInt);
                        Logger.LogDebug(StringTable.LookupString1945() + GetInstanceName() + StringTable.LookupString1948() + queryProtoMetaCount.ToString() + StringTable.LookupString1949() + msgCodeInt.ToString() + StringTable.LookupString1110() + queryprotocontent.Count.ToString() + StringTable.LookupString1223() + _traceName);
                    }
                    else
                    {
                        frame.GetCommand().AppendData(queryprotocontent);
                    }


                    string pval = StringTable.GetString2();
                    string perrq = StringTable.GetString2();
                    bool AddResult = true;
                    // The data id comes from the frame's id for SETVAL, GETVAL and VALUE. ERROR
                    // uses the request's operation name and builds error text from code and
                    // message. ACK and unknown kinds add no result.
                    switch (frame.GetCommand().GetClientProtoTypeClass())
                    {
                        case FrameKinds.FrameKind.ERROR:
                            {
                                ErrorMessage errframe = (ErrorMessage)frame.GetCommand();
                                ushort errcode = (ushort)errframe.ErrorCode();
                                pval = trnctx._req.OperName().FormatId();
                                perrq = StringTable.LookupString1950() + errcode.ToString() + StringTable.GetString8() + errframe.ErrorText();
                            }
                            break;
                        case FrameKinds.FrameKind.SETVAL:
                            pval = ((SetValueRequest)frame.GetCommand()).Id().FormatId();
                            break;
                        case FrameKinds.FrameKind.GETVAL:
                            pval = ((GetValueRequest)frame.GetCommand()).Id().FormatId();
                            break;
                        case FrameKinds.FrameKind.VALUE:
                            pval = ((ValueMessage)frame.GetCommand()).Id().FormatId();
                            break;
                        case FrameKinds.FrameKind.ACK:
                            // k tomu nemuzu nic rict...
                            AddResult = false;
                            break;
                        default:
                            AddResult = false;
                            break;
                    }
                    if (AddResult)
                    {
                        DataItem thisJobItem = null;
                        if (trnctx != null && trnctx._req != null)
                        {
                            thisJobItem = ((Transaction)trnctx._req).GetResponses().GetItem(0);
                        }
                        // Without a first request result, a new item is built and addresses are
                        // swapped from refBda. Otherwise a copy of that result keeps its settings,
                        // gets the frame's id and data, and takes addresses from refBda only if
                        // OvrdFrom is still empty.
                        if (thisJobItem == null)
                        {
                            thisResult = new DataItem(pval, queryprotocontent, null);
                            // call overrides here
                            if (trnctx != null && trnctx._req != null && trnctx._req.refBda != null)
                            {
                                CopyOverrideAddresses(ref trnctx._req.refBda, ref thisResult);
                            }
                        }
                        else
                        {
                            thisResult = new DataItem(thisJobItem);
                            if (trnctx._req.refBda != null && String.IsNullOrEmpty(thisResult.OvrdFrom))
                            {
                                thisResult.OvrdFrom = trnctx._req.refBda.OvrdTo;
                                thisResult.OvrdAddr = thisResult.OvrdFrom;
                                thisResult.OvrdTo = trnctx._req.refBda.OvrdFrom;
                            }
                            thisResult.SetDataId(pval);
                            thisResult.SetData(queryprotocontent);
                        }
                        // Frame addresses are applied last, so the frame's source address replaces
                        // any OvrdFrom set above.
                        ApplyOverrideAddresses(frame, ref senderId, ref endaddr, ref thisResult);
                        if (!String.IsNullOrEmpty(perrq))
                        {
                            thisResult.OptErrorMsg = perrq;
                        }
                        thisResult.SetArrayIndex(queryProtoMetaCount);
                        j.GetResponses().Add(thisResult);
                    }
                }
                Logger.LogGeneral(StringTable.LookupString1945() + GetInstanceName() + StringTable.LookupString1951() + pTrnContent.Count.ToString() + StringTable.LookupString1952() + j.GetResponses().Count().ToString() + StringTable.LookupString1223() + _traceName);
            }
        }

        /// <summary>
        /// Serializes and sends under _sendmutex, released in finally even when the send throws.
        /// Uses acf if given, else the default send function. With neither set, the frame is
        /// dropped silently.
        /// </summary>
        public void SendFrame(object p, Transaction.SendDataHandler acf, Frame packet)
        {
            _sendmutex.WaitOne();
            try
            {
                List<byte> content = new List<byte>();
                packet.Serialize(content);
                if (acf != null)
                {
                    acf(p, content);
                }
                else
                {
                    if (_defaultSendFunc != null)
                    {
                        _defaultSendFunc(p, content);
                    }
                }
            }
            finally
            {
                _sendmutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Checks an answer frame's addresses against the request. An ACK should keep the request's
        /// direction; VALUE and ERROR should reverse it. Mismatches are logged. They are rewritten
        /// to the expected addresses only when the related text item's protocol options contain a
        /// certain table string.
        /// </summary>
        public void ValidateResponseAddresses(TransactionJob _thisjob, Packet olo)
        {
            // adressy z requestu
            Packet reqPayload = _thisjob._req.GetResponses();
            // existuje override?
            Transaction3 applicationDataDlg_ov = ((Transaction)_thisjob._req).RelatedTextItem();
            bool isovr = false;
            if (applicationDataDlg_ov != null && applicationDataDlg_ov.Content.protopts.IndexOf(StringTable.LookupString1953()) >= 0)
            {
                isovr = true;
            }

            // zprava je o neco jineho nez odstenho parametru
            bool rplType = olo.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR || olo.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.VALUE;
            // and client type is ack?
            bool rplAck = olo.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ACK;

            // Both address pairs are formatted once for the warnings below.
            string scrDstReq = StringTable.LookupString1954() + reqPayload.GetSourceAddress().ToDottedString() + StringTable.LookupString1077() + reqPayload.GetDestAddress().ToDottedString() + StringTable.LookupString1955() + olo.GetSourceAddress().ToDottedString() + StringTable.LookupString1077() + olo.GetDestAddress().ToDottedString();

            string nickName = isovr ? StringTable.LookupString1957() : StringTable.LookupString1956() ;

            

            if (rplAck)
            {
                AckMessage ackrpl = (AckMessage)olo.GetCommand();
                // Sync-detection destinations are checked only for ACK_OK.
                if (ProtocolHelper.IsSyncDetectionId(reqPayload.GetDestAddress().ToDottedString()) == false || ackrpl.AckType() == FrameKinds.AckStatus.ACK_OK)
                {
                    if (!(olo.GetDestAddress().Matches(reqPayload.GetDestAddress()) && olo.GetSourceAddress().Matches(reqPayload.GetSourceAddress())))
                    {
                        Logger.LogWarnSecondary(StringTable.LookupString1958() + GetInstanceName() + StringTable.LookupString1959() + nickName + StringTable.GetString202() + scrDstReq);
                        if (isovr)
                        {
                            olo.SetSourceAddress(reqPayload.GetSourceAddress());
                            olo.SetDestAddress(reqPayload.GetDestAddress());
                        }
                    }
                }
            }

            if (rplType)
            {
                // A sync-detection destination skips the direction check. It only warns when the
                // request source is not an array id and differs from the frame's destination.
                if (!ProtocolHelper.IsSyncDetectionId(reqPayload.GetDestAddress().ToDottedString()))
                {
                    if (!(olo.GetDestAddress().Matches(reqPayload.GetSourceAddress()) && olo.GetSourceAddress().Matches(reqPayload.GetDestAddress())))
                    {
                        Logger.LogWarnSecondary(StringTable.LookupString1958() + GetInstanceName() + StringTable.LookupString1960() + nickName + StringTable.GetString202() + scrDstReq + StringTable.LookupString1961());
                        if (isovr)
                        {
                            olo.SetSourceAddress(reqPayload.GetDestAddress());
                            olo.SetDestAddress(reqPayload.GetSourceAddress());
                        }
                    }
                }
                else
                {
                    // sem se vubec nemam co dostat 
                    // protoze logicky pozadavek na vraceni nastaveni muze chodit jen
                    // na broadcast adresu
                    // ...now we allow 'specific' server queries for webscada purposes
                    if (!ProtocolHelper.IsArrayId(reqPayload.GetSourceAddress().ToDottedString()) && !reqPayload.GetSourceAddress().Matches(olo.GetDestAddress()))
                    {
                        Logger.LogWarnSecondary(StringTable.LookupString1962() + reqPayload.GetSourceAddress().ToDottedString() + StringTable.LookupString1963() + olo.GetDestAddress().ToDottedString());
                    }
                }
            }

            
        }

        /// <summary>
        /// Adds the prepared response to the request and copies the result onto the request and its
        /// response message. It then clears the waiting flag and disables the job timer, so no
        /// timeout fires after completion, and finally calls IO_Done.
        /// </summary>
        public void CompleteTransaction(TransactionJob _thisjob, bool success, string msg)
        {
            string donelog = StringTable.LookupString1964() + success.ToString() + StringTable.LookupString1965() + msg + StringTable.GetCachedText461() + _traceName + StringTable.LookupString828() + _thisjob._req.TimeoutMs.ToString();
            if (!success)
            {
                Logger.LogWarn(donelog);
            }
            else
            {
                Logger.LogDebug(donelog);
            }

            // jeste dotlacit status do deployment itemu
            _thisjob._req.AddResponses(_thisjob.PrepTrnResponse());
            _thisjob._req.DoneOK = success;
            ResponseMessage lego = _thisjob._req.GetResponse();
            if (lego != null)
            {
                lego.DoneOK = success;
                lego.SetValid(success);
                lego.OptErrorText = msg;
            }
            _thisjob._waitingResp = false;
            _thisjob._aTimer.Enabled = false;
            IO_Done();
        }

        /// <summary>
        /// GETVAL, MULTI and SETVAL count as requests to answer; every other kind is treated as an
        /// answer to a pending job.
        /// </summary>
        private bool IsReqType(ref Packet frame)
        {
            switch(frame.GetCommand().GetClientProtoTypeClass())
            {
                case FrameKinds.FrameKind.GETVAL:
                    return true;
                case FrameKinds.FrameKind.MULTI:
                    return true;
                case FrameKinds.FrameKind.SETVAL:
                    return true;
            }
            return false;
        }

        
        /// <summary>
        /// Answers that match no pending job in _trnContexts are logged as errors and dropped.
        /// </summary>
        private void ProcessUpstreamFrame(Packet frame)
        {
            if (!IsReqType(ref frame))
            {
                if (!_trnContexts.Resolve(frame))
                {
                    Logger.LogErrorMessage(StringTable.LookupString820() + GetInstanceName() + StringTable.LookupString1966() + FrameParser.FormatMessage(frame) + StringTable.LookupString1967());
                }
            }
            else
            {
                Logger.LogDebug(StringTable.LookupString820() + GetInstanceName() + StringTable.LookupString1968());
                GenerateResponse(frame);
            }
        }

        /// <summary>
        /// Acknowledges an incoming request and turns it into a transaction. A ValueMessage becomes
        /// a Response wrapped around a new empty Request; SetValue and GetValue commands become a
        /// Request. Other commands are only acknowledged.
        /// </summary>
        private void GenerateResponse(Packet reqframe)
        {
            Logger.LogDebug(StringTable.LookupString1969() + GetInstanceName() + StringTable.LookupString1970());
            Transaction dd = null;

            if(reqframe.GetCommand() is ValueMessage)
            {
                Logger.LogDebug(StringTable.LookupString1969() + GetInstanceName() + StringTable.LookupString1971());
                dd = new Response(new Request(), reqframe);
            }
            else if((reqframe.GetCommand() is SetValueRequest) || (reqframe.GetCommand() is GetValueRequest))
            {
                dd = Request.FromPacket(reqframe);
            }
            // The ACK repeats the request's frame kind with ACK_OK status.
            AckMessage respType = new AckMessage(reqframe.GetCommand().GetClientProtoTypeClass(), FrameKinds.AckStatus.ACK_OK);

            // ... pouzij reverzi adresy
            RoutingHeader srcAddr = new RoutingHeader(reqframe.GetRouting());
            // Source and destination are swapped on a copy of the routing, so the ACK returns to
            // the sender while the request frame keeps its addresses.
            srcAddr.SwapAddresses();

            Frame respFrame = new Frame(new Packet(srcAddr, respType));

            Logger.LogDebug(StringTable.LookupString1969() + GetInstanceName() + StringTable.LookupString1972());

            // The ACK goes out before the transaction is built. The frame itself is passed as
            // sender, and the default send function is used.
            SendFrame(respFrame, null, respFrame);


            if (dd == null) return;
            // Transaction addresses come from the original, unswapped routing.
            dd.AddrFromAsString = reqframe.GetRouting().GetSourceAddress().ToString();
            dd.AddrToAsString = reqframe.GetRouting().GetDestAddress().ToString();

            _upstreamContent.Add(reqframe);
            // Runs with no job context and as a receipt, converting just this frame into results
            // on dd.
            BuildResponseFrames(null, false, _upstreamContent, dd, true, StringTable.GetString2(), StringTable.GetString2());
            _upstreamContent.Clear();

            if (dd != null)
            {
                // The finished transaction is raised as a received item before IO_Done.
                InvokeProcessingHandler(ProtocolBase.IO_Event.RECEIVE_TRN_ITEM, dd);
                IO_Done();
            }
        }
    }

}
