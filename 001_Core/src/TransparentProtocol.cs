using System;
using System.Collections.Generic;
using System.Threading;
using Messages;
using Messages2;

namespace Protocol
{
    /// <summary>
    /// Transparent protocol: sends the bytes of a request as they are and takes everything received
    /// until the request's timeout, or until the line stays silent for the data item's frame-end time, as its reply.
    /// </summary>
    public class TransparentProtocol : ProtocolBase
    {
        private const int cDefaultFrameEndTimeoutMs = 2500;
        private object _recvLock = new object();
        private List<byte> _totalReceived = new List<byte>();
        private DateTime _lastReceived = DateTime.Now;

        public TransparentProtocol(Dictionary<string, string> settings)
        {
        }

        public override string GetProtocolName()
        {
            return App.Text.StringTable.LookupString893();
        }

        public override bool IsMultiFrameSupported()
        {
            return false;
        }

        public override void ProcessReceivedBuffer()
        {
            lock (_recvLock)
            {
                _lastReceived = DateTime.Now;
                _totalReceived.AddRange(_receivedDataBuffer);
                _receivedDataBuffer.Clear();
            }
            IO_Done();
        }

        public override Transaction BeginTransaction(int tid, Transaction workitem)
        {
            if (workitem.GetTransactionType() != Transaction.TransactionType.REQUEST)
            {
                workitem.SendData(workitem.CreateFirstFrame(), workitem.GetInDataBuffer());
                workitem.DoneOK = true;
                return null;
            }
            Request request = (Request)workitem;
            DataItem item = workitem.SingleItem();
            int frameEndMs = item != null ? item.TranspFrameEndTmoMs : 0;
            if (request.TimeoutMs <= 0)
            {
                request.TimeoutMs = cDefaultFrameEndTimeoutMs;
            }
            lock (_recvLock)
            {
                _totalReceived.Clear();
            }
            List<byte> data = new List<byte>();
            request.SingleItemIndex().Serialize(data);
            Transaction.SendDataHandler send = request.GetSendDataHandler() ?? _defaultSendFunc;
            if (send != null)
            {
                send(request, data);
            }

            DateTime start = DateTime.Now;
            bool waiting = true;
            while (waiting)
            {
                Thread.Sleep(5);
                lock (_recvLock)
                {
                    waiting = (DateTime.Now - start).TotalMilliseconds <= request.TimeoutMs
                        && !(frameEndMs > 0 && _totalReceived.Count > 0 && (DateTime.Now - _lastReceived).TotalMilliseconds > frameEndMs);
                }
            }

            request.AddResponses(new List<Packet>());
            Response response = (Response)request.GetResponse();
            lock (_recvLock)
            {
                response.AddResponses(new List<byte>(_totalReceived));
            }
            request.DoneOK = true;
            response.DoneOK = true;
            response.SetValid(true);
            return response;
        }
    }
}
