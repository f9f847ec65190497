using System.Collections.Generic;
using App.Text;

namespace Protocol
{
    /// <summary>
    /// Base of the protocols that a DeviceConnection runs over a connection (NMS, transparent, text):
    /// collects the received bytes, sends through the connection's send function and reports to the connection.
    /// </summary>
    public abstract class ProtocolBase
    {
        public enum IO_Event
        {
            RECEIVE_TRN_ITEM = 0,
            ACTIVITY_SEEN = 1
        }

        public delegate void ProcessingHandler(IO_Event ioEvent, ProtocolBase caller, object item);

        /// <summary>
        /// The settings given after the protocol name ("name:key=value;...")
        /// </summary>
        public Dictionary<string, string> ProtocolSettings;

        protected List<byte> _receivedDataBuffer = new List<byte>();

        /// <summary>
        /// Sends the data of a transaction that has no send function of its own
        /// </summary>
        protected Transaction.SendDataHandler _defaultSendFunc;

        protected string _traceName = StringTable.GetString2();

        protected string _traceMedia = StringTable.GetString2();

        private ProcessingHandler _processingHandler = delegate { };

        public abstract string GetProtocolName();

        public abstract bool IsMultiFrameSupported();

        public abstract void ProcessReceivedBuffer();

        public abstract Transaction BeginTransaction(int tid, Transaction workitem);

        public virtual Transaction ExecuteTransaction(int tid, Transaction workitem, object jobmeta)
        {
            return BeginTransaction(tid, workitem);
        }

        public virtual void CancelContextTransactions(string transactionId)
        {
        }

        public void SetDefaultSendFunction(Transaction.SendDataHandler sendFunc)
        {
            _defaultSendFunc = sendFunc;
        }

        public void SetProcessingHandler(ProcessingHandler handler)
        {
            _processingHandler = handler;
        }

        public void SetTraceName(string name)
        {
            _traceName = name;
        }

        public string GetName()
        {
            return _traceName;
        }

        public void SetMediaTraceName(string name)
        {
            _traceMedia = name;
        }

        public string GetInstanceName()
        {
            return _traceMedia;
        }

        public void InvokeProcessingHandler(IO_Event ioEvent, object item)
        {
            _processingHandler(ioEvent, this, item);
        }

        /// <summary>
        /// Tells the connection that the protocol has seen activity
        /// </summary>
        public void IO_Done()
        {
            InvokeProcessingHandler(IO_Event.ACTIVITY_SEEN, null);
        }

        /// <summary>
        /// Takes bytes received on the connection and processes the buffer
        /// </summary>
        public void PushReceivedBytes(List<byte> data)
        {
            if (data.Count > 0)
            {
                _receivedDataBuffer.AddRange(data);
                ProcessReceivedBuffer();
            }
        }
    }
}
