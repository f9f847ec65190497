using System;
using System.Collections.Generic;
using System.Threading;
using Conversions;
using Messages;
using Messages2;
using App.Text;

namespace Protocol
{
    /// <summary>
    /// One NMS request in flight: sends it, collects its ACK and replies through the response handler,
    /// and ends on the last reply, an error or the timeout.
    /// </summary>
    public class TransactionJob
    {
        public delegate void JobDisposeHandler(TransactionJob job, ushort requestId);

        private JobDisposeHandler _dispose;
        private NmsClient _proto;
        private object _finishLock = new object();
        private List<Packet> _gotReplies = new List<Packet>();
        private TransactionHandlers.ResponseHandler _responseHandler = TransactionHandlers.HandleDefaultResponse;
        private volatile bool _closed;
        private volatile bool _cancelled;

        public System.Timers.Timer _aTimer = new System.Timers.Timer();
        public Request _req;
        public volatile bool _waitingResp = true;
        public ushort _reqId;
        public ushort expectedAckReqId;
        public ushort expectedResponseReqId;
        public int expected_count = 0;
        public int got_values = 0;

        public TransactionJob(JobDisposeHandler dispose, NmsClient proto, Request req, ushort requestId)
        {
            _dispose = dispose;
            _proto = proto;
            _req = req;
            _reqId = requestId;
            expectedAckReqId = requestId;
            expectedResponseReqId = RequestIdGenerator.IncrementId(requestId);
            _aTimer.AutoReset = false;
            _aTimer.Elapsed += delegate { OnTimeout(); };
        }

        public List<Packet> PrepTrnResponse()
        {
            return _gotReplies;
        }

        public void AddOrReplaceValue(Packet reply)
        {
            lock (_finishLock)
            {
                if (_waitingResp)
                {
                    _gotReplies.Add(reply);
                }
            }
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        public Response TrnSend(bool waitForReply, Norvinia.Protocol.JobQueueMeta meta)
        {
            _proto.AcquireRecvLock();
            _proto.IncrementRequestCount();
            if (_req.TimeoutMs <= 0)
            {
                _req.TimeoutMs = _proto.GetTrnTimeoutMs();
            }
            _proto.ReleaseRecvLock();

            DataItem item = ((Transaction)_req).SingleItem();
            string match = StringTable.GetString2();
            _responseHandler = TransactionHandlers.SelectResponseHandler(ref item, _req.GetResponses(), ref match);
            _req.dtTrnStart = DateTime.Now;
            expected_count = 0;
            got_values = 0;
            _proto.SendFrame(_req, _req.GetSendDataHandler(), _req.SingleItemIndex());
            if (waitForReply)
            {
                WaitForReply(_req.TimeoutMs);
            }
            else
            {
                TrnComplete(true, StringTable.GetString2(), StringTable.GetString2(), StringTable.GetString2());
            }

            Response response = (Response)_req.GetResponse();
            if (response == null)
            {
                _req.AddResponses(new List<Packet>());
                response = (Response)_req.GetResponse();
                _req.DoneOK = false;
                response.DoneOK = false;
                response.SetValid(false);
            }
            return response;
        }

        private void WaitForReply(int timeoutMs)
        {
            _aTimer.Interval = timeoutMs;
            _aTimer.Start();
            DateTime lastSeen = DateTime.Now;
            while (_waitingResp && !_cancelled)
            {
                Thread.Sleep(3);
                if ((DateTime.Now - lastSeen).TotalMilliseconds > 999)
                {
                    lastSeen = DateTime.Now;
                    _proto.IO_Done();
                }
            }
            if (_cancelled)
            {
                OnTimeout();
            }
        }

        private void OnTimeout()
        {
            _aTimer.Stop();
            if (_closed)
            {
                return;
            }
            if (_responseHandler == new TransactionHandlers.ResponseHandler(TransactionHandlers.HandleGetAllResponse) && _gotReplies.Count > 0)
            {
                TrnComplete(true, StringTable.GetString2(), StringTable.GetString2(), StringTable.GetString2());
            }
            else
            {
                _proto.IncrementTimeoutCount();
                TrnComplete(false, _req.OptErrorText.Length > 0 ? _req.OptErrorText : StringTable.GetString37(), StringTable.GetString2(), StringTable.GetString2());
            }
        }

        /// <summary>
        /// Takes a reply that the registry matched to this request
        /// </summary>
        public void HandleResponse(Packet reply)
        {
            _proto.ValidateResponseAddresses(this, reply);
            FrameKinds.FrameKind kind = reply.GetCommand().GetClientProtoTypeClass();
            if (kind == FrameKinds.FrameKind.ERROR)
            {
                _proto.IncrementErrorCount();
            }
            else if (kind == FrameKinds.FrameKind.VALUE)
            {
                _proto.IncrementValueCount();
            }
            _proto.LogFrameResult(reply);
            _proto.RaiseResponseReceived(this, reply);
            _responseHandler(_proto, this, reply);
            _req.ReceivePacket(reply);
            if (kind != FrameKinds.FrameKind.ACK && _aTimer.Enabled)
            {
                _aTimer.Stop();
                _aTimer.Start();
            }
        }

        /// <summary>
        /// Ends the request: builds its response from the replies and removes it from the registry
        /// </summary>
        public void TrnComplete(bool doneOK, string rxText, string rxMsg, string rxTrnAbortMsg)
        {
            lock (_finishLock)
            {
                if (_closed)
                {
                    return;
                }
                _req.AddrFromAsString = _req.GetFirstRequestId().ToDottedString();
                _req.AddrToAsString = _req.SingleItem().ToDottedString();
                _req.AddResponses(_gotReplies);
                Response response = (Response)_req.GetResponse();
                _req.DoneOK = doneOK;
                response.DoneOK = doneOK;
                response.SetValid(doneOK);
                response.OptErrorText = rxText;
                response.OptMsg = rxMsg;
                if (!_req.IsProtocolInternal)
                {
                    _proto.BuildResponseFrames(this, true, response.GetResponseList(), response, doneOK, rxText, rxMsg);
                }
                _waitingResp = false;
                _aTimer.Stop();
                _closed = true;
                _gotReplies = new List<Packet>();
                _proto.IO_Done();
                _dispose(this, _reqId);
            }
        }
    }

    /// <summary>
    /// The NMS requests in flight of one protocol instance; hands each received reply to its request.
    /// </summary>
    public class TransactionContextRegistry
    {
        private List<TransactionJob> _transactions = new List<TransactionJob>();
        private object _lock = new object();

        public TransactionJob CreateJob(NmsClient proto, Request req, ushort requestId, out int newCount)
        {
            TransactionJob job = new TransactionJob(Remove, proto, req, requestId);
            lock (_lock)
            {
                _transactions.Add(job);
                newCount = _transactions.Count;
            }
            return job;
        }

        /// <summary>
        /// Cancels the request that waits for a reply
        /// </summary>
        public void Timeout(string reason)
        {
            TransactionJob waiting;
            lock (_lock)
            {
                waiting = _transactions.FindLast(job => job._waitingResp);
            }
            if (waiting != null)
            {
                waiting.Cancel();
            }
        }

        /// <summary>
        /// Hands a reply to its request: an ACK carries the request id, a VALUE or ERROR the id + 1
        /// </summary>
        public bool Resolve(Packet reply)
        {
            ushort id = reply.GetRouting().GetRequestId();
            FrameKinds.FrameKind kind = reply.GetCommand().GetClientProtoTypeClass();
            bool isData = kind == FrameKinds.FrameKind.ERROR || kind == FrameKinds.FrameKind.VALUE;
            bool isAck = kind == FrameKinds.FrameKind.ACK;
            TransactionJob found;
            lock (_lock)
            {
                found = _transactions.FindLast(job => (isAck && id == job.expectedAckReqId) || (isData && (id == job.expectedResponseReqId || id == job._reqId)));
            }
            if (found != null)
            {
                found.HandleResponse(reply);
            }
            return found != null;
        }

        private void Remove(TransactionJob job, ushort requestId)
        {
            lock (_lock)
            {
                _transactions.Remove(job);
            }
        }
    }
}
