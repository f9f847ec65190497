using System;
using System.Collections.Generic;
using Norvinia.Protocol.Transaction;

namespace Norvinia.Protocol
{
    /// <summary>
    /// This is the basic protocol implementation
    /// </summary>
    public abstract class IProtocol
    {
        #region Members

        protected List<byte> _receivedDataBuffer = new List<byte>();

        /// <summary>
        /// dictionary of protocol settings
        /// </summary>
        public Dictionary<String, String> ProtocolSettings;

        /// <summary>
        /// Holds the default function to transmit data
        /// this is called if an item does NOT specify an TransmitData function
        /// </summary>
        protected TransactionItem.sendData _defaultSendFunc;

        /// <summary>
        /// The callback function definition
        /// </summary>
        /// <param name="type">type of callback</param>
        /// <param name="caller">calling source</param>
        /// <param name="peculiarData">some data the caller wanted to host along</param>
        public delegate int ProtocolCallback(cbType type, Object caller, TransactionItem peculiarData);
        
        /// <summary>
        /// The default event callback function
        /// </summary>
        private ProtocolCallback _callbackHandler = delegate(cbType type, Object caller, TransactionItem peculiarData)
            {
                return 0;
            };

        /// <summary>
        /// last time of an upstream event
        /// </summary>
        private DateTime _lastUpStreamEvent = DateTime.Now;

        /// <summary>
        /// Media trace name 
        /// </summary>
        protected string _traceName = string.Empty;

        /// <summary>
        /// The name of this protocol
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Protocol type
        /// </summary>
        public abstract bool IsTextProtocol();

        protected string _traceMedia = string.Empty;

        #endregion

        #region Methods

        /// <summary>
        /// Sets the callback handler
        /// </summary>
        /// <param name="cbFunction">Handler that listens for callbacks</param>
        public virtual void SetCallBackHandler(ProtocolCallback cbFunction)
        {
            _callbackHandler = cbFunction;
        }

        /// <summary>
        /// Sets the default send function for items
        /// </summary>
        /// <param name="defaultSendFunc">Method to transmit data</param>
        public void SetDefaultSendFunction(TransactionItem.sendData defaultSendFunc)
        {
            _defaultSendFunc = defaultSendFunc;
        }

        /// <summary>
        /// Process the data buffer
        /// </summary>
        public abstract void ProcessDataBuffer();

        /// <summary>
        /// Instructs the protocol to trace name
        /// </summary>
        /// <param name="name">Name of the media (for example port name or ip address</param>
        public void SetTraceName(String name)
        {
            _traceName = name;
        }

        /// <summary>
        /// get the trace name
        /// </summary>
        public string GetTraceName()
        {
            return _traceName;
        }

        /// <summary>
        /// SetMediaTraceName
        /// </summary>
        public void SetMediaTraceName(string name)
        {
            _traceMedia = name;
        }

        /// <summary>
        /// GetMediaTraceName
        /// </summary>
        public string GetMediaTraceName()
        {
            return _traceMedia;
        }

        /// <summary>
        /// Makes a callback to the callback handler
        /// </summary>
        /// <param name="type">Nature of the callback</param>
        /// <param name="peculiarData">Data to integrate</param>
        public int MakeCallBack(cbType type, TransactionItem peculiarData)
        {
            return _callbackHandler.Invoke(type, this, peculiarData);
        }

        /// <summary>
        /// Tells I/O that we've seen some activity.  Primarily for text-based protocols that append without acks.
        /// </summary>
        public void MarkUpStreamEventSeen()
        {
            _lastUpStreamEvent = DateTime.Now;
            MakeCallBack(cbType.ACTIVITY_SEEN, null);
        }

        /// <summary>
        /// Receives data from the media and stores it in the internal buffer
        /// </summary>
        /// <param name="incomingData">The data stream</param>
        public void ReceiveIncomingData(List<byte> incomingData)
        {
            if (incomingData.Count > 0)
            {
                // add to the buffer
                _receivedDataBuffer.AddRange(incomingData);
                // process the data
                ProcessDataBuffer();
            }
        }

        /// <summary>
        /// Clears the data buffer
        /// </summary>
        public void ClearDataBuffer()
        {
            if (_receivedDataBuffer.Count > 0)
            {
                _receivedDataBuffer.Clear();
            }
        }

        /// <summary>
        /// Abort a given transaction
        /// </summary>
        /// <param name="serialNumber">Unique id</param>
        public virtual void AbortTransaction(String serialNumber)
        {
        }

        /// <summary>
        /// Executes a transaction item
        /// </summary>
        /// <param name="timeout">How long to go before timing out (in seconds)</param>
        /// <param name="trnItem">Transaction item to run</param>
        /// <returns>The input TransactionItem, with results and status data set</returns>
        public abstract TransactionItem ExecuteTransactionItem(int timeout, TransactionItem trnItem);

        /// <summary>
        /// Executes a transaction item
        /// </summary>
        /// <param name="timeout">How long to go before timing out (in seconds)</param>
        /// <param name="trnItem">Transaction item to run</param>
        /// <param name="packetCallback">An opaque object that should be sent with a PAKPROCESSOR Callback</param>
        /// <returns>The input TransactionItem, with results and status data set</returns>
        public virtual TransactionItem ExecuteTransactionItem(int timeout, TransactionItem trnItem, Object packetCallback)
        {
            return ExecuteTransactionItem(timeout, trnItem);
        }

        #endregion

        public enum cbType
        {
            RECEIVE_TRN_ITEM = 0,
            ACTIVITY_SEEN = 1,
            QUERY_IS_ABORTED = 2
        }
    } ;
}
