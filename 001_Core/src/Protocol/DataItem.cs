/*
 * Models one addressed unit of data: a byte payload with its routing attributes, address
 * overrides, array index, item operation and transfer options, plus a list wrapper that holds many
 * such units. The item's data id and its Routing.origin_id are kept linked: setting the id fills
 * an empty origin_id, and the copy constructor falls back from an empty id to origin_id. Every
 * constructor runs Initialize first, so Nuclei exists before SetDataId reads it. The payload can
 * be turned into encoded text through AffixSet.Encoder, read back from it, or formatted for
 * display through BinaryText.
 */
using System.Collections.Generic;
using App.Logging;
using App.Text;
using Conversions;

namespace Protocol
{
    /// <summary>
    /// Routing attributes for one item; ProcessTransaction reads verb to override the message's
    /// operation for that item, and origin_id tracks the owning DataItem's data id.
    /// </summary>
    public class Routing
    {
        public string prot;

        // verb-based am attributes
        public string verb;
        public string origin_id;

        public string refid;
        public string data_id;
        public string comment;
        public string rule;
        public int in_parallel;
        public int in_threadidx;

        public string Verb()
        {
            return verb;
        }

        public void SetVerb(string value)
        {
            verb = value;
        }


        public Routing()
        {
            prot = StringTable.GetString2();
            verb = StringTable.GetString2();
            origin_id = StringTable.GetString2();
            refid = StringTable.GetString2();
            data_id = StringTable.GetString2();
            comment = StringTable.GetString2();
            rule = StringTable.GetString2();
            in_parallel = 1;
            in_threadidx = 0;
        }

        /// <summary>
        /// Field-by-field copy, used by the DataItem copy constructor so the copy gets its own
        /// Routing instance and later edits to one item's routing leave the other's alone.
        /// </summary>
        public Routing(Routing uNuclei)
        {
            prot = uNuclei.prot;
            verb = uNuclei.verb;
            origin_id = uNuclei.origin_id;
            refid = uNuclei.refid;
            data_id = uNuclei.data_id;
            comment = uNuclei.comment;
            rule = uNuclei.rule;
            in_parallel = uNuclei.in_parallel;
            in_threadidx = uNuclei.in_threadidx;
        }
    } // end class

    public class DataItem
    {
        public Routing Nuclei;

        public List<byte> Data;

        /// <summary>
        /// Caller-supplied object carried with the item; the copy constructor copies the reference,
        /// so both items point at the same object.
        /// </summary>
        private object _refobject;

        private string _dataId;

        /// <summary>
        /// The index in result output data array, if results size bigger than single item.
        /// Used in mode pattern T => xR, where T - single request, xR the results.
        /// </summary>
        private int _arrIdx;

        /// <summary>
        /// Item operation text; ProcessTransaction searches it for marker substrings to choose
        /// array commands such as get-count, get-all, delete-all, add-item or set-item.
        /// </summary>
        private string _itemOp;

        /// <summary>
        /// Flag text that AddTransaction hands to Request.ParseFlags; when null or empty, a
        /// protocol setting supplies the flags instead.
        /// </summary>
        public string Opt1;

        public string OptErrorMsg;

        // Meta information unit addresses 
        public string origfrom;
        public string origto;
        /// <summary>
        /// When not null, OvrdFrom and OvrdTo replace the message-wide source and destination
        /// address for this item alone in ProcessTransaction.
        /// </summary>
        public string OvrdFrom;
        public string OvrdTo;
        public string OvrdAddr;

        public string CommonOp;
        public int OptDelayMs;

        public int Retries, Repeats;
        public int TrnDurationMs;
        public int AckDurationMs;
        public int TrnTimeoutMs;
        public int TranspFrameEndTmoMs;

        private Transaction.OperationType ProtoTrnType;
        /// <summary>
        /// ProcessTransaction sets ProtoOpt to 2 when it builds a count query and to 4 when it
        /// builds a delete-all request, with ProtoOptPar set to the item's zero-based position in
        /// the incoming list.
        /// </summary>
        public int ProtoOpt, ProtoOptPar;
        public DataEncoding DataEncodingInfo;
        public string Status = StringTable.GetCachedText630();
        public string OptMsg = StringTable.GetString2();


        /// <summary>
        ///     Set some internal vars only.
        /// </summary>
        protected void Initialize()
        {
            // Defaults shared by all constructors: no array index (-1), hex-ASCII encoding, zero
            // timeouts and retry counts, and a fresh Routing.
            _arrIdx = -1;
            DataEncodingInfo = DataEncoding.BinASCHEX;
            ProtoTrnType = Transaction.OperationType.NOT_SET;
            if (ProtoTrnType == Transaction.OperationType.NOT_SET)
                ProtoTrnType = Transaction.OperationType.NOT_SET;
            ProtoOpt = 0;
            ProtoOptPar = 0;
            TrnTimeoutMs = 0;
            TranspFrameEndTmoMs = 0;
            Retries = 0;
            Repeats = 0;
            // Nuclei has to exist before any constructor calls SetDataId, which reads
            // Nuclei.origin_id.
            Nuclei = new Routing();
            Status = StringTable.GetCachedText630();
            OptMsg = StringTable.GetString2();
        }

        public DataItem()
        {
            Initialize();
        }

        /// <summary>
        ///     Copy constructor
        /// </summary>
        /// <param name="src"></param>
        public DataItem(DataItem src)
        {
            // Starts from the defaults and then copies selected fields; fields not assigned below,
            // such as Opt1, CommonOp, the item op, OptDelayMs and the duration fields, keep their
            // defaults on the copy.
            Initialize();

            // Routing is copied into a new object rather than shared with the source.
            Nuclei = new Routing(src.Nuclei);
            DataEncodingInfo = src.DataEncodingInfo;
            _refobject = src._refobject;
            _dataId = src._dataId;
            // An empty data id on the source is replaced by the copied origin_id when that is
            // non-empty, so the copy still has an id to report.
            if (string.IsNullOrEmpty(_dataId))
                if (Nuclei.origin_id.Length > 0)
                    _dataId = Nuclei.origin_id;

            OptErrorMsg = src.OptErrorMsg;
            OvrdFrom = src.OvrdFrom;
            OvrdTo = src.OvrdTo;
            OvrdAddr = src.OvrdAddr;
            _arrIdx = src._arrIdx;

            Data = null;
            ProtoOptPar = src.ProtoOptPar;
            ProtoOpt = src.ProtoOpt;

            origfrom = src.origfrom;
            origto = src.origto;

            TrnTimeoutMs = src.TrnTimeoutMs;
            TranspFrameEndTmoMs = src.TranspFrameEndTmoMs;
            Status = src.Status;
            OptMsg = src.OptMsg;
            Retries = src.Retries;
            Repeats = src.Repeats;

            // The payload is copied byte by byte into a new list, so changing either list leaves
            // the other intact; a null source payload leaves Data null.
            if (src.Data != null)
            {
                Data = new List<byte>();
                foreach (var bt in src.Data) Data.Add(bt);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="val"></param>
        public DataItem(string addr, List<byte> val)
        {
            Initialize();
            SetDataId(addr);
            if (Nuclei.origin_id.Length < 1)
                if (addr.Length > 0)
                    Nuclei.origin_id = addr;

            // The caller's list is stored as is, not copied, so later changes to it show up in
            // this item.
            Data = val;
            _refobject = null;
        }

        public DataItem(string addr, List<byte> val, object refobject)
        {
            Initialize();
            SetDataId(addr);
            if (Nuclei.origin_id.Length < 1)
                if (addr.Length > 0)
                    Nuclei.origin_id = addr;

            Data = val;
            _refobject = refobject;
        }

        public DataItem(string addr)
        {
            Initialize();
            SetDataId(addr);
            // Unlike the other constructors, origin_id is set to addr unconditionally, and the
            // payload starts as an empty list rather than a caller's list.
            Nuclei.origin_id = addr;
            Data = new List<byte>();
            _refobject = null;
        }


        public string DataId()
        {
            return _dataId;
        }

        /// <summary>
        /// origin_id follows the data id only while it is still empty; if it was empty,
        /// SetDataId(x) followed by SetDataId(y) leaves origin_id at x.
        /// </summary>
        public void SetDataId(string value)
        {
            _dataId = value;
            if (Nuclei.origin_id.Length < 1)
                Nuclei.origin_id = _dataId;
        }

        /// <summary>
        /// Assumes Data is set; an item copied from one with a null payload has none, and this call
        /// would throw.
        /// </summary>
        public int PayloadCount()
        {
            return Data.Count;
        }

        public int ArrayIndex()
        {
            return _arrIdx;
        }

        /// <summary>
        ///     The array index is 0 based
        /// </summary>
        public void SetArrayIndex(int value)
        {
            _arrIdx = value;
        }

        public string ItemOp()
        {
            return _itemOp;
        }

        public void SetItemOp(string value)
        {
            _itemOp = value;
        }

        public byte[] PayloadArray()
        {
            return Data.ToArray();
        }

        public void SetData(List<byte> listDat)
        {
            Data = listDat;
        }

        /// <summary>
        /// Always encodes as hex-ASCII, whatever DataEncodingInfo holds; ToString returns this same
        /// form.
        /// </summary>
        public string ToEncodedString()
        {
            return ToEncodedString(DataEncoding.BinASCHEX);
        }

        public string ToEncodedString(DataEncoding enBDT)
        {
            return AffixSet.Encoder.Encode(enBDT, Data);
        }

        /// <summary>
        /// Replaces Data with a new list built by the encoder from strDat, dropping the old payload
        /// reference.
        /// </summary>
        public void SetEncodedData(DataEncoding enBDT, string strDat)
        {
            Data = AffixSet.Encoder.Encode(enBDT, strDat);
        }

        public string FormatDataHex()
        {
            return BinaryText.FormatByteListJoined(Data, Data.Count, StringTable.GetCachedText391(), true);
        }

        /// <summary>
        /// Raw and TextASC share the ASCII decoder; any encoding not tested here returns the
        /// StringTable default text unchanged.
        /// </summary>
        public string FormatData(DataEncoding enBDT)
        {
            var strRet = StringTable.GetString2();
            if (enBDT == DataEncoding.BinASCHEX)
                strRet = BinaryText.FormatByteListJoined(Data, Data.Count, StringTable.GetCachedText391(), true);
            else if (enBDT == DataEncoding.Raw || enBDT == DataEncoding.TextASC)
                strRet = BinaryText.DecodeAscii(Data.ToArray());
            else if (enBDT == DataEncoding.TextUTF8)
                strRet = BinaryText.DecodeUtf8Trimmed(Data.ToArray());

            return strRet;
        }

        public override string ToString()
        {
            return ToEncodedString();
        }

        public object RefObject()
        {
            return _refobject;
        }

        public void SetRefObject(object value)
        {
            _refobject = value;
        }
    } // end of class

    public class DataItemList
    {
        /// <summary>
        ///     A wrapper for TransNucleusData list.
        /// </summary>
        private List<DataItem> _dataList = new List<DataItem>();

        public DataItemList()
        {
        }

        /// <summary>
        ///     Data list accessor methods.
        /// </summary>
        /// <returns></returns>
        public List<DataItem> Items()
        {
            return _dataList;
        }

        public int Count()
        {
            return _dataList.Count;
        }

        /// <summary>
        /// Only the upper bound is checked: an index at or past Count returns null rather than
        /// throwing.
        /// </summary>
        public DataItem GetItem(int xInd)
        {
            if (xInd < Count())
                return Items()[xInd];

            return null;
        }

        public void Clear()
        {
            _dataList.Clear();
        }

        /// <summary>
        /// Builds the item through the DataItem constructor, so addr becomes the data id and, when
        /// empty, the routing origin_id; val is stored without copying.
        /// </summary>
        public void Add(string addr, List<byte> val)
        {
            _dataList.Add(new DataItem(addr, val));
        }

        public void Add(string addr, List<byte> val, object refobj)
        {
            _dataList.Add(new DataItem(addr, val, refobj));
        }

        /// <summary>
        /// Stores the caller's item object itself, so later changes to it show in the list.
        /// </summary>
        public void Add(DataItem fsipdBd)
        {
            _dataList.Add(fsipdBd);
        }
    } // end of DataItemList class
}
