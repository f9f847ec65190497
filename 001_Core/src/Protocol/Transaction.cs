/*
 * Represents one protocol transaction: its data items, timing and retry counters, text addresses,
 * an optional send callback and a link to the related text-level Transaction3. Callers fill it
 * through CopyFrom, CopyBasicsFrom, AddDataItems and the setters, then one thread may block in
 * WaitForReady while another calls SetValid to release it. Two type values are kept apart:
 * OperType names the action, such as GET, SET or a virtual control step, while the protected
 * transaction type says whether it is a request, response, spontaneous message or error notice.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App.Logging;
using App.Text;

namespace Protocol
{
    /// <summary>
    ///     A transaction item between layers of session, presentation and application
    /// </summary>
    public class Transaction
    {
        private Transaction _otherTrnItem;
        public DataItem refBda;
        public bool IsProtocolInternal;
        public DateTime dtTrnStart;


        public string OptErrorText = StringTable.GetString2();
        public string OptMsg = StringTable.GetString2();

        public int TextTrnItemsTotal;

        public int TextTrnItemsThis;

        public bool WentToExecByProtocol;
        public int OptDelayMs;

        public int TimeoutMs;
        public int TrnDurationMs;
        public int AckDurationMs;
        public int parallelism = 1;

        public int Retries;
        public int Repeats;
        public int TriesLeft;

        public bool DoneOK;
        public bool IsError;
        public bool NetwrkConnInternal;
        public bool is_executing;

        /// <summary>
        ///     An id of a worker, which may process data in parallel.
        /// </summary>
        protected int _iWorkQueueId;

        private object refobject;
        protected SendDataHandler _sendData;

        public string AddrFromAsString = StringTable.GetString2();

        public string AddrToAsString = StringTable.GetString2();

        /// <summary>
        /// Starts unset; SetValid sets it and nothing here resets it, so after the first signal
        /// every WaitForReady call returns at once.
        /// </summary>
        protected ManualResetEvent _mrevIsReady = new ManualResetEvent(false);

        /// <summary>
        ///     A buffer for data items from be-s (not nucleus'es), by GET for instance.
        /// </summary>
        protected List<byte> _inDataListBuffer;

        /// <summary>
        ///     This transaction type is transport/transfer independent.
        /// </summary>
        protected TransactionType _trnType;

        /// <summary>
        /// Defaults to NOT_SET, which OperName still names and IsControlOperation reports as false.
        /// </summary>
        public OperationType OperType = OperationType.NOT_SET;

        /// <summary>
        ///     The container of be-s data set.
        /// </summary>
        protected DataItemList _dataContent = new DataItemList();

        /// <summary>
        /// Text-level item this transaction was built from; CopyBasicsFrom, CopyFrom and LookupText
        /// reach it, and GetResponseList reads its work queue id.
        /// </summary>
        private Transaction3 _iRelatedTextTransactionItem;

        public Transaction()
        {
        }

        public Transaction OtherTransaction()
        {
            return _otherTrnItem;
        }

        public void SetOtherTransaction(Transaction value)
        {
            _otherTrnItem = value;
        }

        /// <summary>
        /// Sets the ready event whatever bValue holds, releasing threads blocked in WaitForReady.
        /// </summary>
        public void SetValid(bool bValue)
        {
            _mrevIsReady.Set();
        }

        /// <summary>
        /// Returns the live list, not a copy; CopyFrom and AddDataItems append to it through this
        /// accessor.
        /// </summary>
        public DataItemList GetResponses()
        {
            return _dataContent;
        }

        /// <summary>
        /// Returns the related Transaction3's work queue id, or 0 when no related item is linked.
        /// </summary>
        public int GetResponseList()
        {
            if (_iRelatedTextTransactionItem != null)
                return _iRelatedTextTransactionItem.GetWorkQueueId();

            return 0;
        }

        /// <summary>
        /// True only for the four VIRT_ operations; every other value, NOT_SET included, gives
        /// false.
        /// </summary>
        public bool IsControlOperation()
        {
            switch (OperType)
            {
                case OperationType.VIRT_OPEN:
                    return true;
                case OperationType.VIRT_CLOSE:
                    return true;
                case OperationType.VIRT_TTI_JOB_START:
                    return true;
                case OperationType.VIRT_TTI_JOB_END:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each OperationType to display text from StringTable; a value outside the enum, such
        /// as one cast from an int, falls to the default text.
        /// </summary>
        public string OperName()
        {
            switch (OperType)
            {
                case OperationType.NOT_SET:
                    return StringTable.GetString336();
                case OperationType.GET:
                    return StringTable.GetString30();
                case OperationType.SET:
                    return StringTable.GetString32();
                case OperationType.VALUE:
                    return StringTable.LookupString1102();
                case OperationType.PING:
                    return StringTable.LookupString1103();
                case OperationType.STATUS:
                    return StringTable.LookupString1104();
                case OperationType.ERROR:
                    return StringTable.GetString136();
                case OperationType.DELAYONLY:
                    return StringTable.LF();
                case OperationType.GETALL:
                    return StringTable.Lf();
                case OperationType.TRANSP:
                    return StringTable.LG();
                case OperationType.GETVLD:
                    return StringTable.Lg();
                case OperationType.SETVLD:
                    return StringTable.LH();
                case OperationType.MEDIAEXCHANGE:
                    return StringTable.Lh();
                case OperationType.VIRT_OPEN:
                    return StringTable.LI();
                case OperationType.VIRT_CLOSE:
                    return StringTable.GetCachedText669();
                case OperationType.VIRT_TTI_JOB_START:
                    return StringTable.Li();
                case OperationType.VIRT_TTI_JOB_END:
                    return StringTable.LJ();

                default:
                    return StringTable.Lj();
            }
        }

        /// <summary>
        /// Unlike CopyFrom, this stamps a fresh start time instead of copying the source's, copies
        /// no content, and takes the reference object through CreateFirstFrame, which only returns
        /// the stored object.
        /// </summary>
        public void CopyBasicsFrom(Transaction trnItem)
        {
            refBda = trnItem.refBda;
            dtTrnStart = DateTime.Now;
            SetRelatedTextItem(trnItem.RelatedTextItem());
            SetWorkQueueId(trnItem.GetWorkQueueId());
            SetRefObject(trnItem.CreateFirstFrame());
            TimeoutMs = trnItem.TimeoutMs;
            parallelism = trnItem.parallelism;
        }

        /// <summary>
        /// Forwards the interval to the related Transaction3's sub-transaction total; with no
        /// related item it does nothing.
        /// </summary>
        public void LookupText(int onceTimeoutPeerInterval)
        {
            var sipItem = RelatedTextItem();
            if (sipItem != null)
                sipItem.IncrementSubTrnTotal(onceTimeoutPeerInterval);
        }

        public void CopyFrom(ref Transaction trnItem)
        {
            CopyFrom(ref trnItem, true);
        }

        public void CopyFromWithoutContent(ref Transaction trnItem)
        {
            CopyFrom(ref trnItem, false);
        }

        /// <summary>
        /// Copies counters, timing, flags, addresses, queue id, related item and send handler;
        /// Repeats, IsError, OperType and the transaction type are not copied. With
        /// flgCopyContentAsWell the source's items are appended by reference after any items
        /// already held, so calling it twice adds them twice.
        /// </summary>
        public void CopyFrom(ref Transaction trnItem, bool flgCopyContentAsWell)
        {
            refBda = trnItem.refBda;
            dtTrnStart = trnItem.dtTrnStart;
            TextTrnItemsTotal = trnItem.TextTrnItemsTotal;
            TextTrnItemsThis = trnItem.TextTrnItemsThis;
            WentToExecByProtocol = trnItem.WentToExecByProtocol;
            OptDelayMs = trnItem.OptDelayMs;
            TimeoutMs = trnItem.TimeoutMs;
            TrnDurationMs = trnItem.TrnDurationMs;
            AckDurationMs = trnItem.AckDurationMs;
            Retries = trnItem.Retries;
            TriesLeft = trnItem.TriesLeft;
            DoneOK = trnItem.DoneOK;

            OptErrorText = trnItem.OptErrorText;
            OptMsg = trnItem.OptMsg;
            NetwrkConnInternal = trnItem.NetwrkConnInternal;
            AddrFromAsString = trnItem.AddrFromAsString;
            AddrToAsString = trnItem.AddrToAsString;

            _iWorkQueueId = trnItem._iWorkQueueId;
            _iRelatedTextTransactionItem = trnItem._iRelatedTextTransactionItem;
            _sendData = trnItem._sendData;
            parallelism = trnItem.parallelism;
            // Other properties are not relevant here.

            if (dtTrnStart.Year < 2)
                dtTrnStart = DateTime.Now;

            if (flgCopyContentAsWell)
                foreach (var fsipdBd in trnItem.GetResponses().Items())
                    GetResponses().Add(fsipdBd);
        }

        /// <summary>
        /// Appends each item object itself to this transaction's content, after any items already
        /// present.
        /// </summary>
        public void AddDataItems(ref DataItemList fsipdBdList)
        {
            foreach (var fsipdBd in fsipdBdList.Items()) GetResponses().Add(fsipdBd);
        }

        /// <summary>
        /// Returns the count of content items, or 0 without a list; DescribeTransaction and
        /// ToTextItem use this count as is.
        /// </summary>
        public int GetFirstRequestId()
        {
            return GetResponses() == null ? 0 : GetResponses().Count();
        }

        /// <summary>
        ///     Is valud only if there is one item.
        /// </summary>
        /// <returns></returns>
        public DataItem SingleItem()
        {
            DataItem value = null;

            // Gives null for zero items or for two or more, so a multi-item transaction has no
            // single item.
            if (GetResponses() != null)
                if (GetResponses().Count() == 1)
                    value = GetResponses().GetItem(0);

            return value;
        }

        /// <summary>
        /// Returns -1 when there is no single item; otherwise that item's array index, which is
        /// also -1 if it was never set.
        /// </summary>
        public int SingleItemIndex()
        {
            var dostV = -1;
            DataItem nBd = null;

            nBd = SingleItem();
            if (nBd != null)
                dostV = nBd.ArrayIndex();

            return dostV;
        }

        public void SetRelatedTextItem(Transaction3 doundRequest)
        {
            _iRelatedTextTransactionItem = doundRequest;
        }

        public Transaction3 RelatedTextItem()
        {
            return _iRelatedTextTransactionItem;
        }

        /// <summary>
        /// Replaces the buffer reference with the caller's list instead of appending to it.
        /// </summary>
        public void AddResponses(List<byte> breceivedBdaList)
        {
            _inDataListBuffer = breceivedBdaList;
        }

        public List<byte> GetInDataBuffer()
        {
            return _inDataListBuffer;
        }

        public void SetRefObject(object value)
        {
            refobject = value;
        }

        /// <summary>
        /// Returns the object stored by SetRefObject; nothing is created.
        /// </summary>
        public object CreateFirstFrame()
        {
            return refobject;
        }

        protected void SetTransactionType(TransactionType trnItemType)
        {
            _trnType = trnItemType;
        }

        protected void ChangeTransactionType(TransactionType trnItemType)
        {
            SetTransactionType(trnItemType);
        }

        public TransactionType GetTransactionType()
        {
            return _trnType;
        }

        public TransactionType GetTransactionKind()
        {
            return GetTransactionType();
        }

        /// <summary>
        /// Formats the enum with a format string from StringTable; AddTransaction cuts the first
        /// three characters of this text for its logs, so the text must be at least three
        /// characters long there.
        /// </summary>
        public string TransactionTypeText()
        {
            return _trnType.ToString(StringTable.LookupString996());
        }

        public void SetWorkQueueId(int value)
        {
            _iWorkQueueId = value;
        }

        public int GetWorkQueueId()
        {
            return _iWorkQueueId;
        }

        /// <summary>
        /// Invokes the handler with the given source and bytes; with no handler set, the call is
        /// skipped.
        /// </summary>
        public void SendData(object obj_src, List<byte> receivedBdaList)
        {
            if (_sendData != null)
                _sendData(obj_src, receivedBdaList);
        }

        public void SetSendDataHandler(SendDataHandler value)
        {
            _sendData = value;
        }

        public SendDataHandler GetSendDataHandler()
        {
            return _sendData;
        }

        /// <summary>
        ///     Blocking method until response to this item is arrived or timeout.
        /// </summary>
        public void WaitForReady()
        {
            // Waits up to 60000 ms (60 s); on timeout it logs a warning and returns normally, so
            // the caller cannot tell a timeout from a signalled event.
            if (!_mrevIsReady.WaitOne(60000, false))
            {
                Logger.LogWarn(StringTable.LK());
                return;
            }

            Logger.LogDebug(StringTable.Lk());
        }

        /// <summary>
        /// Builds a one-line summary of queue id, operation name, destination, item count and error
        /// text, joined by StringTable separators.
        /// </summary>
        public virtual string DescribeTransaction()
        {
            return StringTable.LL() + GetWorkQueueId() + StringTable.Ll()
                   + OperName() + StringTable.LM() + AddrToAsString + StringTable.Lm()
                   + GetFirstRequestId() + StringTable.LN() + OptErrorText + StringTable.GetCachedText539();
        }

        /// <summary>
        ///     A possible way to extent this item information without using the serialization mechanisms.
        /// </summary>
        /// <returns></returns>
        public virtual string ToString2()
        {
            // The base version returns an empty string; subclasses may override it to add detail.
            return string.Empty;
        }

        /// <summary>
        /// Callback type stored by SetSendDataHandler and called by SendData with a source object
        /// and a byte list.
        /// </summary>
        public delegate void SendDataHandler(object p0, List<byte> p1);

        public enum OperationType
        {
            NOT_SET,
            GET,
            SET,
            VALUE,
            PING,
            STATUS,
            ERROR,
            DELAYONLY,
            GETALL,
            TRANSP,

            GETVLD,
            SETVLD,

            MEDIAEXCHANGE,

            VIRT_OPEN,

            VIRT_CLOSE,

            VIRT_TTI_JOB_START,

            VIRT_TTI_JOB_END
        }

        public enum TransactionType
        {
            NOT_SET,
            REQUEST,
            RESPONSE,
            SPONTANEOUS,
            ERRORNOTIF
        }
    } // end class
}
