namespace Protocol {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using App.Logging;
    using App.Text;
    using Conversions;

    /// <summary>
    /// Transaction item
    /// </summary>
    public class Transaction3
    {
        public DateTime dtExecutionStart = System.DateTime.Now;
        public DateTime dtExecutionEnd = System.DateTime.Now;

        /// <summary>
        /// Types of trafic requests
        /// </summary>
        public enum TransactionType
        {
            NOT_SET,
            GET,
            SET,
            VALUE,
            STATUS,
            PING,
            WINK,
            RESTART,
            IDENTITY,
            SPONT,
            TEST,
            OPEN,
            CLOSE,
            TRANSP,
            INTERNAL,
            GetValidate,
            SETVLD,
            MEDIAEXCHANGE
        }

        public const string DataAtomKeyValueSeparator = "=";
        public const string DataAtomSeparator = ";";

        protected CompletionHandler _completionHandler;
        protected int _iWorkQueueId;
        public int CmJobId;
        protected int _iNetworkConnectionWorkQueueId;
        public int SubTrnItemsOrigTotal;
        public int SubTrnItemsTotal;
        public int SubTrnItemsReceived;
        public bool Aborted;
        public bool AbortedForClose;
        public bool CloseWhenDone;
        protected SendDataHandler _sendData;
        protected TransactionType _trnType;
        private Object context;
        private Object context2;
        private Object context3;
        private Object _refTrnItem;
        private Transaction3 _upstreamResponse;
        private Transaction3 _ttiOrig;

        protected ManualResetEvent _mrevIsReady = new ManualResetEvent(false);

        private List<string> _ongoingTrns = new List<string>();
        private Object _ongoingTrnsLock = new Object();

        /// <summary>
        /// Attributes of the transaction
        /// </summary>
        public Transaction2 Content = new Transaction2();

        /// <summary>
        /// Frame of a transparent transaction
        /// </summary>
        public string transpframe = StringTable.GetString2();

        /// <summary>
        /// Trace - started sub jobs
        /// </summary>
        /// <returns>Number of started sub jobs</returns>
        public int AddOngoingTransaction(int trnid)
        {
            return AddOngoingTransaction(trnid.ToString());
        }

        /// <summary>
        /// Trace - started sub jobs
        /// </summary>
        /// <returns>Number of started sub jobs</returns>
        public int AddOngoingTransaction(string jobid)
        {
            int result = 0;
            lock (_ongoingTrnsLock) {
                if (!_ongoingTrns.Exists(delegate(string o){ return o == jobid; })) {
                    _ongoingTrns.Add(jobid);
                    Logger.LogDebug(
                        StringTable.LookupString1177() + jobid + StringTable.LookupString1178() +
                        _ongoingTrns.Count.ToString()
                    );
                } else {
                    Logger.LogErrorMessage(
                        StringTable.LookupString1177() + jobid + StringTable.LookupString1179() +
                        _ongoingTrns.Count.ToString()
                    );
                }
                result = _ongoingTrns.Count;
            }

            return result;
        }


        /// <summary>
        /// Trace - ended sub jobs
        /// </summary>
        /// <returns>Number of sub jobs still running</returns>
        public int RemoveOngoingTransaction(string jobid)
        {
            int result = 0;

            lock (_ongoingTrnsLock) {
                if (_ongoingTrns.Exists(delegate(string o){ return o == jobid; })) {
                    _ongoingTrns.Remove(jobid);
                    Logger.LogDebug(
                        StringTable.LookupString1180() + jobid + StringTable.LookupString1181() +
                        _ongoingTrns.Count.ToString()
                    );
                } else {
                    Logger.LogErrorMessage(
                        StringTable.LookupString1180() + jobid + StringTable.LookupString1182() +
                        _ongoingTrns.Count.ToString()
                    );
                }
                result = _ongoingTrns.Count;
            }

            return result;
        }

        /// <summary>
        /// Trace - started sub jobs
        /// </summary>
        /// <returns>Number of started sub jobs</returns>
        public int GetOngoingTransactionCount()
        {
            int result = 0;

            lock (_ongoingTrnsLock) {
                result = _ongoingTrns.Count;
            }

            return result;
        }

        /// <summary>
        /// Forgets all started sub jobs
        /// </summary>
        public void ClearOngoingTransactions()
        {
            lock (_ongoingTrnsLock) {
                _ongoingTrns.Clear();
            }
        }

        /// <summary>
        /// Trace - ended sub jobs
        /// </summary>
        /// <returns>Number of sub jobs still running</returns>
        public int RemoveOngoingTransaction(int trnid)
        {
            return RemoveOngoingTransaction(trnid.ToString());
        }

        /// <summary>
        /// Sub-jobs are started?
        /// </summary>
        public Boolean IsSubJobsStarted()
        {
            return this._execSubJobsStarted;
        }

        /// <summary>
        /// Sets whether sub-jobs are started
        /// </summary>
        public void SetSubJobsStarted(Boolean value)
        {
            this._execSubJobsStarted = value;
        }
        private Boolean _execSubJobsStarted;

        /// <summary>
        /// Sub-jobs are ended?
        /// </summary>
        public Boolean IsSubJobsEnded()
        {
            return this._execSubJobsEnded;
        }

        /// <summary>
        /// Sets whether sub-jobs are ended
        /// </summary>
        public void SetSubJobsEnded(Boolean value)
        {
            this._execSubJobsEnded = value;
        }
        private Boolean _execSubJobsEnded;

        /// <summary>
        /// Operation name
        /// </summary>
        public String TransactionName
        {
            get
            {
                return Content.GetOperation();
            }
            set
            {
                Content.SetOperation(value);
            }
        }

        /// <summary>
        /// Application message type
        /// </summary>
        public String Origin
        {
            get
            {
                return Content.GetAppMsgType();
            }
            set
            {
                Content.SetAppMsgType(value);
            }
        }

        /// <summary>
        /// Protocol
        /// </summary>
        public String Destination
        {
            get
            {
                return Content.GetProtocol();
            }
            set
            {
                Content.SetProtocol(value);
            }
        }

        /// <summary>
        /// Network
        /// </summary>
        public String Network
        {
            get
            {
                return Content.network;
            }
            set
            {
                this.Content.network = value;
            }
        }

        /// <summary>
        /// From Device Id
        /// </summary>
        public String FromDevice
        {
            get
            {
                return Content.fromdevice;
            }
            set
            {
                this.Content.fromdevice = value;
            }
        }

        /// <summary>
        /// To Device Id
        /// </summary>
        public String ToDevice
        {
            get
            {
                return Content.todevice;
            }
            set
            {
                this.Content.todevice = value;
            }
        }

        /// <summary>
        /// Transaction Data
        /// </summary>
        public List<DataItem2> DataItems
        {
            get
            {
                return Content.Data;
            }
            set
            {
                Content.Data = value;
            }
        }

        /// <summary>
        /// Transaction contmoms
        /// </summary>
        public Int32 ContentMomCount
        {
            get
            {
                return Content.contmoms;
            }
            set
            {
                Content.contmoms = value;
            }
        }

        /// <summary>
        /// Transaction PostConntmoms
        /// </summary>
        public Int32 PostConnectMomCount
        {
            get
            {
                return Content.postconntmoms;
            }
            set
            {
                Content.postconntmoms = value;
            }
        }
        /// <summary>
        /// Transaction IgnoreErrors
        /// </summary>
        public string IgnoreErrors
        {
            get
            {
                return Content.ignoreerrors;
            }
        }

        /// <summary>
        /// Records a connection error on the content and returns its result
        /// </summary>
        public int GetItemCount()
        {
            Logger.LogDebug(StringTable.LookupString1183() + Content.GetOperation() +
                StringTable.GetCachedText523() + _iWorkQueueId.ToString());
            return Content.RecordConnectionError();
        }

        /// <summary>
        /// Returns the connection error count of the content
        /// </summary>
        public int GetContentItemCount()
        {
            return Content.GetConnectionErrorsCount();
        }

        /// <summary>
        /// Translates an operation name into a transaction type
        /// </summary>
        /// <param name="strVerb">Operation name</param>
        /// <returns>Transaction type, NOT_SET if unknown</returns>
        public TransactionType ParseTransactionType(string strVerb)
        {
            string verb = strVerb.Trim().ToUpper();

            if (verb == StringTable.GetString336()) {
                return TransactionType.NOT_SET;
            }
            if (verb == StringTable.GetString30()) {
                return TransactionType.GET;
            }
            if (verb == StringTable.GetString32()) {
                return TransactionType.SET;
            }
            if (verb == StringTable.LookupString1102()) {
                return TransactionType.VALUE;
            }
            if (verb == StringTable.LookupString1104()) {
                return TransactionType.STATUS;
            }
            if (verb == StringTable.LookupString1103()) {
                return TransactionType.PING;
            }
            if (verb == StringTable.LookupString1184()) {
                return TransactionType.WINK;
            }
            if (verb == StringTable.LookupString1185()) {
                return TransactionType.RESTART;
            }
            if (verb == StringTable.LookupString1186() || verb == StringTable.LookupString1187()) {
                return TransactionType.IDENTITY;
            }
            if (verb == StringTable.LookupString1188()) {
                return TransactionType.SPONT;
            }
            if (verb == StringTable.LookupString1189()) {
                return TransactionType.TEST;
            }
            if (verb == StringTable.LookupString1190()) {
                return TransactionType.OPEN;
            }
            if (verb == StringTable.LookupString1191()) {
                return TransactionType.CLOSE;
            }
            if (verb == StringTable.LookupString1192() || verb == StringTable.LookupString1156()) {
                return TransactionType.TRANSP;
            }
            if (verb == StringTable.LookupString1193()) {
                return TransactionType.INTERNAL;
            }
            if (verb == StringTable.LookupString1157()) {
                return TransactionType.GetValidate;
            }
            if (verb == StringTable.LookupString1158()) {
                return TransactionType.SETVLD;
            }
            if (verb == StringTable.LookupString1159()) {
                return TransactionType.MEDIAEXCHANGE;
            }
            return TransactionType.NOT_SET;
        }

        /// <summary>
        /// Translates the transaction type into its operation name
        /// </summary>
        /// <returns>Operation name</returns>
        public string TransactionTypeToString()
        {
            switch (_trnType) {
            case TransactionType.NOT_SET:
                return StringTable.GetString336();
            case TransactionType.GET:
                return StringTable.GetString30();
            case TransactionType.SET:
                return StringTable.GetString32();
            case TransactionType.VALUE:
                return StringTable.LookupString1102();
            case TransactionType.STATUS:
                return StringTable.LookupString1104();
            case TransactionType.PING:
                return StringTable.LookupString1103();
            case TransactionType.WINK:
                return StringTable.LookupString1184();
            case TransactionType.RESTART:
                return StringTable.LookupString1185();
            case TransactionType.IDENTITY:
                return StringTable.LookupString1187();
            case TransactionType.SPONT:
                return StringTable.LookupString1188();
            case TransactionType.TEST:
                return StringTable.LookupString1189();
            case TransactionType.OPEN:
                return StringTable.LookupString1190();
            case TransactionType.CLOSE:
                return StringTable.LookupString1191();
            case TransactionType.TRANSP:
                return StringTable.LookupString1156();
            case TransactionType.INTERNAL:
                return StringTable.LookupString1193();
            case TransactionType.GetValidate:
                return StringTable.LookupString1157();
            case TransactionType.SETVLD:
                return StringTable.LookupString1158();
            case TransactionType.MEDIAEXCHANGE:
                return StringTable.LookupString1159();
            default:
                return StringTable.LookupString1194();
            }
        }

        /// <summary>
        /// Operator to return a ToString for this object
        /// </summary>
        /// <returns>string ToString for object</returns>
        public override string ToString() {
            return this.Serialize();
        }

        /// <summary>
        /// Return a ToString for this object
        /// </summary>
        /// <returns>string ToString for object</returns>
        public string Serialize() {
            return this.SerializeFrame(false);
        }
        /// <summary>
        /// Return a ToString for this object
        /// </summary>
        /// <returns>string ToString for object</returns>
        public string SerializeFrame(bool bVerbParamsOnly) {
            string result = StringTable.GetString2();

            if (!bVerbParamsOnly) {
                result = result +
                    this.TransactionName + StringTable.GetCachedText391() +
                    this.Destination + StringTable.GetCachedText391() +
                    this.Network + StringTable.GetCachedText391() +
                    this.FromDevice + StringTable.GetCachedText391() +
                    this.ToDevice + StringTable.GetCachedText391();
            }

            bool bPutFilled = false;
            if (this.DataItems.Count > 0) {
                string sIdx = StringTable.GetString2();
                foreach (DataItem2 da in this.DataItems) {
                    if (bPutFilled) {
                        result+= StringTable.LookupString1195();
                    }
                    if (da.ArrIdx >= 0) {
                        sIdx = StringTable.GetCachedText538() + da.ArrIdx.ToString() + StringTable.GetCachedText539();
                    } else {
                        sIdx = StringTable.GetString2();
                    }
                    if (string.IsNullOrEmpty(da.ID)) {
                        result += da.Value;
                    } else {
                        result = result +
                            da.ID + sIdx + StringTable.LookupString1196() + da.Value;
                    }
                    bPutFilled = true;
                }
            }
            if (this._trnType == TransactionType.TRANSP) {
                result+= this.transpframe.Replace(
                    StringTable.GetCachedText391(), StringTable.GetString191());
            }
            return result;
        }

        /// <summary>
        /// Writes this transaction to the console
        /// </summary>
        public void PrintToConsole()
        {
            Console.WriteLine(ToString());
        }

        /// <summary>
        /// Fills in the fields of this transaction from its string description:
        /// type, destination, network, from device, to device and data atoms
        /// </summary>
        /// <param name="strFrom">String description of transaction</param>
        public void ParseFrame(string strFrom)
        {
            int fieldIndex = 0;
            string[] fields = strFrom.Trim().Split(new char[] { '/' });
            string dataPart = StringTable.GetString2();

            this.FromDevice = StringTable.GetString2();
            this.ToDevice = StringTable.GetString2();
            Aborted = false;
            if (Content == null) {
                Content = new Transaction2();
            }
            this.DataItems.Clear();

            if (fields.Length > 5) {
                // data atoms are everything behind the fifth separator
                int pos = strFrom.IndexOf('/');
                int found = 1;
                while (found < 5) {
                    pos = strFrom.IndexOf('/', pos + 1);
                    if (pos > 0) {
                        found++;
                    }
                }
                dataPart = strFrom.Substring(pos + 1);
            }

            transpframe = StringTable.GetString2();
            foreach (string field in fields) {
                switch (fieldIndex) {
                case 0:
                    _trnType = this.ParseTransactionType(field);
                    this.TransactionName = field;
                    break;
                case 1:
                    this.Destination = field;
                    break;
                case 2:
                    this.Network = field;
                    break;
                case 3:
                    this.FromDevice = field;
                    break;
                case 4:
                    this.ToDevice = field;
                    break;
                case 5:
                    ParseDataAtoms(dataPart);
                    break;
                }
                fieldIndex++;
            }
        }

        /// <summary>
        /// Splits the data part of a transaction string into data atoms
        /// </summary>
        /// <param name="dataPart">Separated pairs ID[index]=value</param>
        private void ParseDataAtoms(string dataPart)
        {
            if (string.IsNullOrEmpty(dataPart) || dataPart.Trim().Length == 0) {
                return;
            }

            string[] atoms = dataPart.Split(StringTable.LookupString1195().ToCharArray());
            this.DataItems.Clear();
            foreach (string atom in atoms) {
                DataItem2 da = new DataItem2();
                int arrIdx = -1;
                string id = StripArrayIndex(atom, ref arrIdx);

                if (atom.IndexOf(StringTable.LookupString1196()) > 0) {
                    string[] pair = atom.Split(StringTable.LookupString1196().ToCharArray(), 2);
                    id = StripArrayIndex(pair[0], ref arrIdx);
                    da.ID = id;
                    da.ArrIdx = arrIdx;
                    da.Value = pair[1];
                } else {
                    da.ID = id;
                    da.Value = StringTable.GetString2();
                    da.ArrIdx = arrIdx;
                }
                this.DataItems.Add(da);
            }
        }

        /// <summary>
        /// Removes a trailing [index] from an ID and returns the index found
        /// </summary>
        /// <param name="id">ID possibly holding an index</param>
        /// <param name="arrIdx">Index found, -1 if not a number; unchanged when no index</param>
        /// <returns>ID without the index</returns>
        private static string StripArrayIndex(string id, ref int arrIdx)
        {
            int open = id.IndexOf('[');
            int length = id.IndexOf(']') - open - 1;
            if (open > 0 && length > 0) {
                if (!BinaryText.TryParseInt(id.Substring(open + 1, length).Trim(), out arrIdx)) {
                    arrIdx = -1;
                }
                if (arrIdx >= 0) {
                    id = id.Replace(string.Concat(StringTable.GetCachedText538(), arrIdx.ToString(),
                        StringTable.GetCachedText539()), StringTable.GetString2());
                }
            }
            return id;
        }

        /// <summary>
        /// Increments total number of outstanding sub-transactions waiting for confirmations
        /// </summary>
        /// <param name="iIncrement">Number of new sub-transactions</param>
        public void IncrementSubTrnTotal(int iIncrement)
        {
            SubTrnItemsTotal += iIncrement;
        }

        /// <summary>
        /// Fill-in From-To-Verb-Attr-TrnId
        /// </summary>
        /// <param name="ttiFrom">From this object</param>
        /// <param name="bExactCopy">Wheter to copy the content exactly or not</param>
        protected void CopyFrom(Transaction3 ttiFrom, bool bExactCopy)
        {
            SubTrnItemsTotal = 0;
            SubTrnItemsReceived = 0;
            Aborted = false;

            _trnType = ttiFrom._trnType;

            _iWorkQueueId = ttiFrom._iWorkQueueId;
            transpframe = ttiFrom.transpframe;
            _sendData = ttiFrom._sendData;
            _completionHandler = ttiFrom._completionHandler;
            context = ttiFrom.context;
            context2 = ttiFrom.context2;
            context3 = ttiFrom.context3;
            _refTrnItem = ttiFrom._refTrnItem;
            if (bExactCopy) {
                Content = new Transaction2(ttiFrom.Content);
                CopyContentFields(ttiFrom, this);
                Content.status = ttiFrom.Content.status;
                Content.errorStatus = ttiFrom.Content.errorStatus;
            } else {
                this.SetContentDirect(ttiFrom.Content);
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public Transaction3(Transaction3 ttiFrom)
        {
            this.CopyFrom(ttiFrom, false);
            this.SetContentDirect(ttiFrom.Content);
        }

        /// <summary>
        /// Copy constructor - exact copy of the content or shared content
        /// </summary>
        public Transaction3(Transaction3 ttiFrom, bool bExactCopy)
        {
            this.CopyFrom(ttiFrom, bExactCopy);
        }


        /// <summary>
        /// Copies the content fields
        /// </summary>
        public static void CopyContentFields(Transaction3 ttiFrom, Transaction3 ttiTo)
        {
            ttiTo.Content.trnid = ttiFrom.Content.trnid;

            ttiTo.Content.SetOperation(ttiFrom.Content.GetOperation());
            ttiTo.Content.verbattr        = ttiFrom.Content.verbattr;
            ttiTo.Content.SetNetwork(ttiFrom.Content.GetNetwork());
            ttiTo.Content.SetFromDevice(ttiFrom.Content.GetFromDevice());
            ttiTo.Content.SetToDevice(ttiFrom.Content.GetToDevice());
            ttiTo.Content.retrybudget     = ttiFrom.Content.retrybudget;
            ttiTo.Content.meta1           = ttiFrom.Content.meta1;
            ttiTo.Content.parallelism     = ttiFrom.Content.parallelism;
            ttiTo.Content.ignoreerrors     = ttiFrom.Content.ignoreerrors;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Transaction3()
        {
            Aborted = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Transaction3(string strFrom)
        {
            this.ParseFrame(strFrom);
        }

        /// <summary>
        /// Constructor: Enlists a transaction item according to given parameters.
        /// </summary>
        /// <param name="strFrom">String description of transaction</param>
        /// <param name="completionHandler">Callback operation when transaction finishes</param>
        /// <param name="context">Pointer to context for threads</param>
        public Transaction3(string strFrom, CompletionHandler completionHandler, Object context)
        {
            this.ParseFrame(strFrom);

            this.SetCompletionHandler(completionHandler, context);
        }


        /// <summary>
        /// Sets the completion handler of this TTI.
        /// </summary>
        /// <param name="completionHandler">Callback operation when transaction finishes</param>
        public void SetCompletionHandler(CompletionHandler completionHandler)
        {
            this._completionHandler = completionHandler;
        }


        /// <summary>
        /// Returns the completion handler of this TTI.
        /// </summary>
        /// <returns>handler</returns>
        public CompletionHandler GetCompletionHandler()
        {
            return this._completionHandler;
        }

        /// <summary>
        /// Sets the completion handler of this TTI and its context.
        /// </summary>
        /// <param name="completionHandler">Callback operation when transaction finishes</param>
        /// <param name="context">Context passed to the handler</param>
        public void SetCompletionHandler(CompletionHandler completionHandler, Object context)
        {
            this._completionHandler = completionHandler;
            this.context = context;
        }

        /// <summary>
        /// Sets user defined variable to pass via TTI to further treatment
        /// </summary>
        /// <param name="inUserVariable">New user variable value</param>
        public void SetContextObject(Object inUserVariable)
        {
            this.context = inUserVariable;
        }

        /// <summary>
        /// Returns user defined variable passed via TTI coming from other TTI treatment
        /// </summary>
        /// <returns>User defined variable value value</returns>
        public Object GetContextObject()
        {
            return this.context;
        }

        /// <summary>
        /// Sets user defined variable to pass via TTI to further treatment
        /// </summary>
        /// <param name="inUserVariable">New user variable value</param>
        public void SetContextObject2(Object inUserVariable)
        {
            this.context2 = inUserVariable;
        }

        /// <summary>
        /// Returns user defined variable passed via TTI coming from other TTI treatment
        /// </summary>
        /// <returns>User defined variable value value</returns>
        public Object GetContextObject2()
        {
            return this.context2;
        }


        /// <summary>
        /// Sets user defined variable to pass via TTI to further treatment
        /// </summary>
        /// <param name="inUserVariable">New user variable value</param>
        public void SetContextObject3(Object inUserVariable)
        {
            this.context3 = inUserVariable;
        }

        /// <summary>
        /// Returns user defined variable 3 passed via TTI coming from other TTI treatment
        /// </summary>
        /// <returns>User defined variable 3 value</returns>
        public Object GetContextObject3()
        {
            return this.context3;
        }

        /// <summary>
        /// Sets the referenced transaction item
        /// </summary>
        /// <param name="inTticookie">New referenced item</param>
        public void SetRefTrnItem(Object inTticookie)
        {
            this._refTrnItem = inTticookie;
        }

        /// <summary>
        /// Returns the referenced transaction item
        /// </summary>
        /// <returns>Referenced item</returns>
        public Object GetRefTrnItem()
        {
            return this._refTrnItem;
        }

        /// <summary>
        /// Sets the associated work queue
        /// </summary>
        /// <param name="iWorkQueue">Associated work queue</param>
        public void SetWorkQueueId(int iWorkQueue)
        {
            this._iWorkQueueId = iWorkQueue;
        }

        /// <summary>
        /// Returns the associated work queue
        /// </summary>
        /// <returns>Associated work queue</returns>
        public int GetWorkQueueId()
        {
            return this._iWorkQueueId;
        }

        /// <summary>
        /// Returns the associated NetworkConnection work queue
        /// </summary>
        /// <returns>Associated work queue</returns>
        public int GetNetworkConnectionWorkQueueId()
        {
            return this._iNetworkConnectionWorkQueueId;
        }

        /// <summary>
        /// Sets the associated work queue
        /// </summary>
        /// <param name="iNetworkConnectionWorkQueueId">Associated work queue</param>
        public void SetNetworkConnectionWorkQueueId(int iNetworkConnectionWorkQueueId)
        {
            this._iNetworkConnectionWorkQueueId = iNetworkConnectionWorkQueueId;
        }

        /// <summary>
        /// Sets the original transaction item.
        /// </summary>
        /// <param name="refTti">original transaction item</param>
        public void SetTtiOriginal(Transaction3 refTti)
        {
            this._ttiOrig = refTti;
        }

        /// <summary>
        /// Returns the original transaction item.
        /// </summary>
        /// <returns>transaction</returns>
        public Transaction3 GetTtiOriginal()
        {
            return this._ttiOrig;
        }

        /// <summary>
        /// Sets the upstream response transaction item.
        /// </summary>
        /// <param name="refTti">upstream response transaction item</param>
        public void SetUpstreamResponse(Transaction3 refTti)
        {
            this._upstreamResponse = refTti;
        }

        /// <summary>
        /// Gets the upstream response transaction item.
        /// </summary>
        /// <returns>upstream response transaction item</returns>
        public Transaction3 GetUpstreamResponse()
        {
            return this._upstreamResponse;
        }

        /// <summary>
        /// Set the transaction type info
        /// </summary>
        /// <param name="trnType">Transaction type info</param>
        public void SetTransactionType(TransactionType trnType)
        {
            this._trnType = trnType;
            // keep the content operation aligned with _trnType
            this.Content.SetOperation(this.TransactionTypeToString());
        }

        /// <summary>
        /// Return the transaction type
        /// </summary>
        /// <returns>Transaction type info</returns>
        public TransactionType GetTransactionType()
        {
            return this._trnType;
        }

        /// <summary>
        /// Sets a copy of the given content and derives the transaction type from it.
        /// </summary>
        /// <param name="lstFields">List of attributes of the TTI</param>
        public void SetContent(Transaction2 lstFields)
        {
            this.Content = new Transaction2(lstFields);
            this.SetTransactionType(this.ParseTransactionType(this.Content.GetOperation()));
            this.TransactionName = lstFields.GetOperation();
        }

        /// <summary>
        /// Sets the given content without copy and derives the transaction type from it.
        /// </summary>
        /// <param name="lstFields">List of attributes of the TTI</param>
        public void SetContentDirect(Transaction2 lstFields)
        {
            string strOperation = lstFields.GetOperation();
            this.Content = lstFields;
            this.SetTransactionType(this.ParseTransactionType(this.Content.GetOperation()));
            this.TransactionName = strOperation;
        }



        /// <summary>
        /// Returns true if the transaction is a status or internal one
        /// </summary>
        /// <returns>Is this a status or internal transaction</returns>
        public bool IsStatusOrInternal()
        {
            if( this._trnType == TransactionType.STATUS     ||
                this._trnType == TransactionType.INTERNAL     ) {
                return true;
            } else {
                return false;
            }
        }



        /// <summary>
        /// Calls the completion handler, if any
        /// </summary>
        /// <param name="ttiRsp">Response transaction</param>
        /// <returns>Whether a handler was called</returns>
        public bool InvokeCompletion(Transaction3 ttiRsp)
        {
            if (this._completionHandler == null)
            {
                return false;
            }

            this._completionHandler(this, ttiRsp, this.context);
            return true;
        }

        /// <summary>
        /// Signals that the transaction is ready
        /// </summary>
        public void SignalReady()
        {
            _mrevIsReady.Set();
        }

        /// <summary>
        /// Waits up to one minute until the transaction is ready
        /// </summary>
        public void WaitUntilReady()
        {
            if (!_mrevIsReady.WaitOne(60000, false)) {
                Logger.LogWarn(StringTable.LookupString1197() + this.GetWorkQueueId().ToString());
                return;
            }
            Logger.LogDebug(StringTable.LookupString1198() + this.GetWorkQueueId().ToString());
        }

        /// <summary>
        /// Description of the transaction
        /// </summary>
        /// <returns>Description</returns>
        public virtual string GetDescription()
        {
            return string.Empty;
        }

        public delegate void
            CompletionHandler(object onqueue_cb_iface, Transaction3 instance, Object context);

        public delegate void
            SendDataHandler(List<byte> lstByteData);
    }



    /// <summary>
    /// Monitors the achievement of executing a set of stated byte sequences
    /// 
    /// </summary>
    public class ByteSequenceMatcher
    {
        /// <summary>
        /// Byte array containing a certain pattern or match condition
        /// </summary>
        private byte[]  _byteBuf;
        /// <summary>
        /// Index of placemnet in buffer of comparison matching
        /// </summary>
        private int _indexIn;
        /// <summary>
        /// Counter of returned full matches
        /// </summary>
        private int _totalMatchCount;


        /// <summary>
        /// Constructor to initialize internal _byte_buf as an array of bytes containing the match condition from a given string
        /// </summary>
        /// <param name="lstString">List of byte from param</param>
        public ByteSequenceMatcher(string lstString)
        {
           _byteBuf = ConvertToByteArray(lstString);
        }
        /// <summary>
        /// Constructor to initialize internal _byte_buf as an array of bytes containing the match condition from a given array of bytes
        /// </summary>
        /// <param name="lstString">List of byte from param</param>
        public ByteSequenceMatcher(byte[] lstString)
        {
           _byteBuf = lstString;
        }

        /// <summary>
        /// Returns an array of bytes from a string
        /// </summary>
        /// <param name="lstString">List of byte from param</param>
        private
                byte[] ConvertToByteArray(string lstString)
        {
            System.Text.Encoding utf8 = new System.Text.UTF8Encoding();
                    return utf8.GetBytes(
                            lstString);
        }

        /// <summary>
        /// Returns the internal length of byte buffer
        /// </summary>
        /// <returns>Length</returns>
        public int GetBufferLength()
        {
                return _byteBuf.Length;
        }

        /// <summary>
        /// Returns the number of full matches
        /// </summary>
        /// <returns>Number of full matches</returns>
        public int GetTotalMatchCount()
        {
                return _totalMatchCount;
        }

        /// <summary>
        /// Whenever the byte buffer contains a full matched byte sequence, returns true (meaning "happened")
        /// </summary>
        /// <param name="inByte">One-byte to compare</param>
        public bool MatchNextByte(byte inByte)
        {
                if( inByte == _byteBuf[_indexIn] ) {
                        _indexIn++;

                        if( _indexIn >= _byteBuf.Length ) {
                                _indexIn = 0;
                                _totalMatchCount++;
                                return true;
                        }
                } else {
                        _indexIn = FallbackIndex(_byteBuf, _indexIn, inByte);
                }
        return false;
        }

        /// <summary>
        /// Length of the longest pattern prefix ending with the given byte after the current partial match
        /// </summary>
        /// <param name="pattern">Bytes searched for</param>
        /// <param name="matched">Number of pattern bytes matched before the given byte</param>
        /// <param name="inByte">Byte that broke the current match</param>
        /// <returns>New match position</returns>
        public static int FallbackIndex(byte[] pattern, int matched, byte inByte)
        {
                for (int k = matched; k > 0; k--) {
                        bool ok = pattern[k - 1] == inByte;
                        for (int i = 0; ok && i < k - 1; i++) {
                                ok = pattern[i] == pattern[matched - k + 1 + i];
                        }
                        if (ok) {
                                return k;
                        }
                }
                return 0;
        }
    }
}
