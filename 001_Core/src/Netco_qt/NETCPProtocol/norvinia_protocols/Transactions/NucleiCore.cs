/*
 * Defines the transaction data model. NucleiCore holds shared text attributes. BinaryDataAtom
 * carries one data item's bytes together with its options and timing. TransactionDataList groups
 * atoms, and TransactionItem is the base for requests and responses. An item's atoms live in
 * TrnData; when exactly one atom is present, its ArrIdx selects an array operation. Response
 * copies the text-transaction link, counters, timing and addresses from its request and links the
 * two items to each other.
 */
using System;
using System.Collections.Generic;

using Norvinia.Conversions;

namespace Norvinia.Protocol.Transaction
{
    #region General (Ganaral) structures

    /// <summary>
    /// Set of text attributes shared by data atoms. The copy constructor copies every field value
    /// one by one.
    /// </summary>
    public class NucleiCore
    {
        public string prot;
        public string verb;
        public string origin_id;
        public string refid;
        public string data_id;
        public string comment;
        
        public string rule;
        
        public int in_parallel;
        public int in_threadidx;

        public NucleiCore()
        { 
            this.prot = df.gs.B();
            this.verb = df.gs.B();
            this.origin_id = df.gs.B();
            this.refid = df.gs.B();
            this.data_id = df.gs.B();
            this.comment = df.gs.B();
            this.rule = df.gs.B();

            this.in_parallel = 1;
            this.in_threadidx = 0; //p_idx = 0, setup at external level, 
                             //open transation counts from 1 to N*parallel
        }

        public NucleiCore(NucleiCore n)
        { 
            this.prot = n.prot;
            this.verb = n.verb;
            this.origin_id = n.origin_id;
            this.refid = n.refid;
            this.data_id = n.data_id;
            this.comment = n.comment;
            this.rule = n.rule;
            
            this.in_parallel = n.in_parallel; 
            this.in_threadidx = n.in_threadidx;
        }
    }

    /// <summary>
    /// One data item of a transaction. It holds the bytes in Data, an id in DataId, an optional
    /// array index (-1 means none) and per-item options and timing. TextDataAtom.CopyFromBda copies
    /// these out.
    /// </summary>
    public class BinaryDataAtom
    {
        public NucleiCore Nuclei;
        private string dataid;   // short id
        public List<byte> Data;
        private object param;
        private int arridx;
        private string itemOp;

        public string Opt1;
        public string Status = df.gs.EK();
        public string OptMsg = df.gs.B();
        public string OptErrorMsg;
        public string origfrom;
        public string origto;
        public string OvrdFrom;
        public string OvrdTo;
        public string OvrdAddr;
        public string CommonOp;
        public int OptDelayMs;
        public int Retries;
        public int Repeats;
        public int TrnDurationMs;
        public int AckDurationMs;
        public int TrnTimeoutMs;
        public int TranspFrameEndTmoMs;
        private TransactionItem.trnOperType _OpType;
        public int ProtoOpt;
        public int ProtoOptPar;

        public DataEncoding DataEncodingInfo;

        /// <summary>
        /// Defaults shared by every constructor: no array index (-1), BinASCHEX encoding, operation
        /// NOT_SET, zero retries, repeats and timeouts, and a fresh NucleiCore. Nuclei must exist
        /// before DataId is assigned, which is why each constructor calls this first.
        /// </summary>
        protected void _Init()
        {
            arridx = -1;
            this.DataEncodingInfo = DataEncoding.BinASCHEX;
            _OpType = TransactionItem.trnOperType.NOT_SET;
            if (_OpType == TransactionItem.trnOperType.NOT_SET) _OpType = TransactionItem.trnOperType.NOT_SET;
            ProtoOpt = 0;
            ProtoOptPar = 0;
            TrnTimeoutMs = 0;
            TranspFrameEndTmoMs = 0;
            Retries = 0;
            Repeats = 0;

            //parser2 fields
            Nuclei = new NucleiCore();
            Status = df.gs.EK();
            OptMsg = df.gs.B();
        }

        /// <summary>
        /// Copies another atom. Data is copied byte by byte into a new list, so later changes to
        /// one atom's bytes do not reach the other, while param refers to the same object. Opt1,
        /// CommonOp, OptDelayMs, TrnDurationMs and AckDurationMs are not copied and keep their
        /// defaults.
        /// </summary>
        public BinaryDataAtom(BinaryDataAtom b)
        {
            _Init();
            this.Nuclei = new NucleiCore(b.Nuclei);
            this.DataEncodingInfo = b.DataEncodingInfo;
            this.param = b.param;
            this.dataid = b.dataid;
            // A source with an empty id takes the origin id from its copied Nuclei instead.
            if(dataid.Length < 1 && Nuclei.origin_id.Length > 0) 
                dataid = Nuclei.origin_id; 
            this.OptErrorMsg = b.OptErrorMsg;
            this.OvrdFrom = b.OvrdFrom;
            this.OvrdTo = b.OvrdTo;
            this.OvrdAddr = b.OvrdAddr;
            this.arridx = b.arridx;
            this.Data = null;
            this.ProtoOptPar = b.ProtoOptPar;
            this.ProtoOpt = b.ProtoOpt;
            this.origfrom = b.origfrom;
            this.origto = b.origto;
            this.TrnTimeoutMs = b.TrnTimeoutMs;
            this.TranspFrameEndTmoMs = b.TranspFrameEndTmoMs;
            Status = b.Status;
            OptMsg = b.OptMsg;
            Retries = b.Retries;
            Repeats = b.Repeats;

            // A source with null Data gives null Data; otherwise a new list holding the same bytes
            // is made.
            if (b.Data != null)
            {
                this.Data = new List<byte>();
                foreach (byte B in b.Data)
                {
                    this.Data.Add(B);
                }
            }
        }

        /// <summary>
        /// The DataId setter already copies the id into origin_id when origin_id is empty. data_id
        /// must be non-null because its Length is read. The byte list is stored as given, so the
        /// caller and the atom share it.
        /// </summary>
        public BinaryDataAtom(string data_id, List<byte> data_bytes)
        {
            _Init();

            this.DataId = data_id;
            if (Nuclei.origin_id.Length < 1 && data_id.Length > 0)
                Nuclei.origin_id = data_id;
            this.Data = data_bytes;
            param = null;
        }

        /// <summary>
        /// Same as the two-argument constructor, but also keeps p as the param object.
        /// </summary>
        public BinaryDataAtom(string data_id, List<byte> data_bytes, object p)
        {
            _Init();

            this.DataId = data_id;
            if (Nuclei.origin_id.Length < 1 && data_id.Length > 0)
                Nuclei.origin_id = data_id;
            this.Data = data_bytes;
            param = p;
        }

        /// <summary>
        /// Setting the id also fills Nuclei.origin_id when that is empty, so Nuclei must already
        /// exist.
        /// </summary>
        public string DataId
        {
            get { return dataid; }
            set
            {
                dataid = value;
                if (Nuclei.origin_id.Length < 1)
                    Nuclei.origin_id = dataid; 
            }
        }

        public int ArrIdx  // arridx, added to core 2024.10.30
        {
            get { return arridx; }
            set { arridx = value; }
        }
        public string ItemOp
        {
            get { return itemOp; }
        }

        /// <summary>
        /// Stores the given list itself without copying it.
        /// </summary>
        public void SetData(List<byte> new_data)
        {
            this.Data = new_data;
        }
        /// <summary>
        /// Formats the bytes as BinASCHEX through DataEncodingPresentation; ToString uses this same
        /// form.
        /// </summary>
        public string GetDataString()
        {
            return GetDataString(DataEncoding.BinASCHEX);
        }
        public string GetDataString(DataEncoding destinationEncoding)
        {
            return DataEncodingPresentation.ByteListToString(destinationEncoding, this.Data);
        }
        public override string ToString()
        {
            return this.GetDataString();
        }
    }

    /// <summary>
    /// Thin wrapper over a list of atoms. List exposes the inner list itself, so callers can change
    /// it directly.
    /// </summary>
    public class TransactionDataList
    {
        private List<BinaryDataAtom> dataList = new List<BinaryDataAtom>();
        public TransactionDataList()
        { }
        public List<BinaryDataAtom> List
        {
            get { return dataList;  }
        }
        public int Count
        {
            get { return dataList.Count; }
        }
        /// <summary>
        /// Returns null for an index at or beyond Count. A negative index is not checked and makes
        /// the list indexer throw.
        /// </summary>
        public BinaryDataAtom GetAt(Int32 index)
        {
            if (index < Count)
            {
                return List[index]; // Gives the i'th item in the list
            }
            return null;
        }

        public void Clear()
        {
            dataList.Clear();
        }
        public void Add(BinaryDataAtom item)
        {
            this.dataList.Add(item);
        }
    }

    /// <summary>
    /// Base for every transaction message. It holds the message's data atoms, the text transaction
    /// it came from, the work queue id, timing and retry counters, and the send callback.
    /// </summary>
    public class TransactionItem 
    {
        public delegate void sendData(object sender, List<byte> data);

        public enum trnType
        {
            NOT_SET,
            REQUEST,
            RESPONSE,
            SPONTANEOUS,
            ERRORNOTIF,
            TRANSP
        }
        /// <summary>
        /// The values are numbered explicitly, so each keeps its integer value when cast to or from
        /// int.
        /// </summary>
        public enum trnOperType
        {
            NOT_SET = 0,
            GET = 1,
            SET = 2,
            VALUE = 3,
            PING = 4,
            STATUS = 5,
            ERROR = 6,
            DELAYONLY = 7,
            GETALL = 8,
            TRANSP = 9,
            GETVLD = 10,
            SETVLD = 11,
            MEDIAEXCHANGE = 12,
            VIRT_OPEN = 13,
            VIRT_CLOSE = 14,
            VIRT_TTI_JOB_START = 15,
            VIRT_TTI_JOB_END = 16
        }
        /// <summary>
        /// Only writable from outside through OtherTrnItem. The Response constructor sets it on
        /// both sides to pair a request with its response.
        /// </summary>
        private TransactionItem _otherTransactionItem;
        public BinaryDataAtom refBda;  // to pick all commands and options for this transaction run
        public TransactionItem OtherTrnItem 
        {
            set { _otherTransactionItem = value; }
        }
        public string OptErrorText = df.gs.B();
        public string OptMsg = df.gs.B();

        public bool IsProtocolInternal;
        public DateTime dtTrnStart;
        public int TextTrnItemsTotal;
        public int TextTrnItemsThis;
        public bool WentToExecByProtocol;
        public int OptDelayMs;
        
        public int TimeoutMs;
        public int TrnDurationMs;
        public int AckDurationMs;
        
        public int Retries;
        public int TriesLeft;

        /// <summary>
        /// Defaults to 1, and CopySpawnedFields carries it over to spawned items.
        /// </summary>
        public int parallelism = 1;

        public string AddrFromAsString = df.gs.B();
        public string AddrToAsString = df.gs.B();

        public bool DoneOK;

        public bool NetwrkConnInternal;

        /// <summary>
        /// Created unsignalled. SetDone signals it, and this class never resets it.
        /// </summary>
        protected System.Threading.ManualResetEvent _mrevIsReady = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// The assigned value is ignored, so setting either true or false signals the event.
        /// </summary>
        public bool SetDone
        {
            set { _mrevIsReady.Set(); }  // dummy property: the transaction engine is ready with a txItem result value, may not be OK, but done
        }

        public bool is_executing;  // started to use if exec-time identification must be described
        protected int _iWorkQueueId;

        private object transactionItemRefObject;

        protected sendData _sendData;
        protected List<byte> _inDataListBuffer;   
        protected trnType _trnType;
        /// <summary>
        /// Starts as an empty list when the item is created.
        /// </summary>
        protected TransactionDataList _dataContent = new TransactionDataList();
        public TransactionDataList TrnData
        {
            get { return _dataContent;  }
        }
        public trnOperType OperType;

        private TextTransactionItem _textTransaction;

        public int TextTrnWorkQueueId
        {
            // Gives 0 when no text transaction is attached.
            get
            {
                if (this._textTransaction != null)
                    return this._textTransaction.GetWorkQueueId();
                return 0;
            }
        }
        /// <summary>
        /// Only the four VIRT_ operation types count as virtual.
        /// </summary>
        public bool IsVirtualOperation()
        {
            switch (OperType)
            {
                case trnOperType.VIRT_OPEN:
                    return true;
                case trnOperType.VIRT_CLOSE:
                    return true;
                case trnOperType.VIRT_TTI_JOB_START:
                    return true;
                case trnOperType.VIRT_TTI_JOB_END:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each operation type maps to its own text. A value outside the enum falls through to the
        /// default text.
        /// </summary>
        public string GetTrnItemOperTypeAsText()
        {

            switch (this.OperType)
            {
                case trnOperType.NOT_SET:
                    return df.gs.JN();
                case trnOperType.GET:
                    return df.gs.P();
                case trnOperType.SET:
                    return df.gs.Q();
                case trnOperType.VALUE:
                    return df.gs.iN();
                case trnOperType.PING:
                    return df.gs.@in();
                case trnOperType.STATUS:
                    return df.gs.iO();
                case trnOperType.ERROR:
                    return df.gs.BQ();
                case trnOperType.DELAYONLY:
                    return df.gs.Jn();
                case trnOperType.GETALL:
                    return df.gs.JO();
                case trnOperType.TRANSP:
                    return df.gs.Jo();
                case trnOperType.GETVLD:
                    return df.gs.JP();
                case trnOperType.SETVLD:
                    return df.gs.Jp();
                case trnOperType.MEDIAEXCHANGE:
                    return df.gs.JQ();
                case trnOperType.VIRT_OPEN:
                    return df.gs.Jq();
                case trnOperType.VIRT_CLOSE:
                    return df.gs.eE();
                case trnOperType.VIRT_TTI_JOB_START:
                    return df.gs.JR();
                case trnOperType.VIRT_TTI_JOB_END:
                    return df.gs.Jr();
                default:
                    return df.gs.JS();
            }
        }

        /// <summary>
        /// Copies the shared context from the item being spawned from: the same data atom
        /// reference, text transaction, work queue id, ref object, timeout and parallelism. The
        /// start time is reset to now rather than copied.
        /// </summary>
        public void CopySpawnedFields(TransactionItem i)
        {
            this.refBda = i.refBda;
            dtTrnStart = DateTime.Now;
            SetOriginalTextTransaction(i.GetOriginalTextTransaction());
            SetWorkQueueId(i.GetWorkQueueId());
            SetRefObject(i.GetRefObject());
            TimeoutMs = i.TimeoutMs;
            parallelism = i.parallelism;
        }
        /// <summary>
        /// Raises the originating text transaction's expected count by inc_val; does nothing if
        /// none is attached.
        /// </summary>
        public void IncOrigTextExpectedItemCount(int inc_val)
        {
            TextTransactionItem t = this.GetOriginalTextTransaction();
            if (t != null)
            {
                t.IncTotalToReceiveCount(inc_val);
            }
        }

        /// <summary>
        /// Appends each atom object to TrnData after any atoms already there, so this item and the
        /// source list share the same atoms.
        /// </summary>
        public void CopyBDADataFrom(ref TransactionDataList t)
        {
            foreach (BinaryDataAtom b in t.List)
            {
                this.TrnData.Add(b);
            }
        }

        /// <summary>
        /// Returns the atom only when TrnData holds exactly one; zero or several atoms give null.
        /// </summary>
        public BinaryDataAtom GetSingleBDA()
        {
            BinaryDataAtom b = null;
            if (this.TrnData != null)
            { 
                if (this.TrnData.Count == 1)
                {
                    b = this.TrnData.GetAt(0);
                }
            }
            return b;
        }

        /// <summary>
        /// Example: one atom with ArrIdx 3 gives 3. Two atoms give -1 whatever their indices. One
        /// atom that never had an index also gives -1, from _Init.
        /// </summary>
        public int GetSingleArrayOpIndex()
        {
            int idx = -1; 
            BinaryDataAtom b = null;
            b =  GetSingleBDA();
            if (b != null)
                idx = b.ArrIdx;
                
            return idx;
        }

        public void SetOriginalTextTransaction(TextTransactionItem t_trn)
        {
            this._textTransaction = t_trn;
        }
        public TextTransactionItem GetOriginalTextTransaction()
        {
            return _textTransaction;
        }

     

        public void SetIndataListBuffer(List<byte> data)
        {
            this._inDataListBuffer = data;
        }
        public List<byte> GetIndataListBuffer()
        {
            return this._inDataListBuffer;
        }
        
        public void SetRefObject(object data)
        {
            this.transactionItemRefObject = data;
        }
        public object GetRefObject()
        {
            return this.transactionItemRefObject;
        }
        
        protected void SetTransactionItemType(trnType type)
        {
            this._trnType = type;
        }

        public trnType GetTransactionItemType()
        {
            return this._trnType;
        }

        public string GetTransactionItemTypeAsText()
        {
            return this._trnType.ToString(df.gs.Dd());
        }

        public void SetWorkQueueId(int workQueueID)
        {
            this._iWorkQueueId = workQueueID;
        }
        public int GetWorkQueueId()
        {
            return this._iWorkQueueId;
        }

        /// <summary>
        /// Does nothing when no send function has been set.
        /// </summary>
        public void CallSendFunction(object o, List<byte> data)
        {
            if (this._sendData != null)
            {
                this._sendData(o, data);
            }
        }
        public void SetSendFunction(sendData f)
        {
            this._sendData = f; 
        }
        public sendData GetSendFunction()
        {
            return this._sendData;
        }

    }
    /// <summary>
    /// Each request is marked REQUEST when built; subclasses decide how their response is produced.
    /// </summary>
    public abstract class Request : TransactionItem
    {
        public Request()
        {
            SetTransactionItemType(trnType.REQUEST);
        }

        public abstract Response GetResponse();
    }

    public class Response : TransactionItem
    {
        /// <summary>
        /// Starts false; it is only set through Valid.
        /// </summary>
        private bool _bValid;
        public bool Valid
        {
            get { return this._bValid; }
            set { this._bValid = value; }
        }

        /// <summary>
        /// Links the request and response both ways. From the request it copies the text
        /// transaction, item counters, start time, ack duration, tries left, addresses and delay,
        /// so timing carries on from the request.
        /// </summary>
        public Response(Request request)
        {
            SetTransactionItemType(trnType.RESPONSE);
            
            this.SetOriginalTextTransaction(request.GetOriginalTextTransaction());

            OtherTrnItem = request;
            request.OtherTrnItem = this;

            TextTrnItemsTotal = request.TextTrnItemsTotal;
            TextTrnItemsThis = request.TextTrnItemsThis;
            dtTrnStart = request.dtTrnStart;
            
            AckDurationMs = request.AckDurationMs;
            TriesLeft = request.TriesLeft;

            // Takes the request's error text only when the request has one and this response's own
            // text is empty.
            if(request.OptErrorText.Length > 0 && OptErrorText.Length == 0)  // response may be with error
                OptErrorText = request.OptErrorText;

            AddrFromAsString = request.AddrFromAsString;
            AddrToAsString = request.AddrToAsString;

            OptDelayMs = request.OptDelayMs;
        }
    }

    #endregion

}
