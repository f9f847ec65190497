/*
 * Holds the header and bookkeeping of one protocol transaction: verb and original verb, protocol,
 * network, device endpoints, address, timeouts, parallelism, and a list of DataItem2 entries.
 * Accessor pairs wrap the private fields. A few setters normalise input: null or empty values fall
 * back to table defaults, and a protocol gets a separator appended. RecordError,
 * RecordConnectionError and RecordRetry increment counters that callers read back. The copy
 * constructor clones the header and counters but starts with an empty Data list.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zlib;
using App.Logging;
using App.Text;

namespace Protocol
{
    public class Transaction2
    {
        public const string cDefaultProtocol = "norvinia_nmsg1p2:";
        public const string cDefaultVerb = "GET";
        public string trnid = StringTable.GetString2();
        public string verbattr = StringTable.GetString2();
        /// <summary>
        /// Set when the object is built; the copy constructor replaces it with the source's
        /// timestamp.
        /// </summary>
        public System.DateTime c_ts = System.DateTime.Now;
        public System.DateTime exec_start_ts = System.DateTime.MinValue;
        private string orig_verb;
        private string _appmsgtype = StringTable.GetString2();
        public string operation = StringTable.GetString30();
        public string protocol = StringTable.GetString1171();
        public string protopts = StringTable.GetString2();
        public string network = StringTable.GetString2();
        public string fromdevice = StringTable.GetString2();
        public string todevice = StringTable.GetString2();
        private string _addr = StringTable.GetString2();
        /// <summary>
        /// -1 here and in postconntmoms is the default set by both constructors, distinct from an
        /// explicit 0.
        /// </summary>
        public int contmoms = -1;
        public int postconntmoms = -1;
        /// <summary>
        /// The copy constructor does not copy this list, so a copied transaction starts with no
        /// data items.
        /// </summary>
        public List<DataItem2> Data = new List<DataItem2>();
        public int datacount;
        public string status = StringTable.GetCachedText630();
        public string errorStatus = StringTable.GetString2();
        public string opt1 = StringTable.GetString2();
        public string meta1 = string.Empty;
        public int parallelism = 1;
        /// <summary>
        /// Backs both the ErrorBudget and the ErrorBudgetLimit accessors, so setting one also
        /// changes what the other returns.
        /// </summary>
        private int _errorbudget;
        public int bufreset = -1;
        public int maxreceive;
        private int _errorsOccuredCount;
        public string ignoreerrors = StringTable.GetString2();
        private int _connectionErrorsOccuredCount;
        /// <summary>
        /// Returned by GetRetriesCount but never changed by RecordRetry, which increments the
        /// public retriesOccuredCount instead.
        /// </summary>
        private int _retriesCount;
        public int retriesOccuredCount;
        public int retrybudget;
        private int _timeoutMs;
        private int _transpFrameEndTmoMs;
        private int _timing;
        public int TrnDurationMs;
        public int TrnCoreDurationMs;
        public DataEncoding Encoding;
        [System.Runtime.CompilerServices.SpecialName]
        public string GetOperation()
        {
            return this.operation;
        }

        /// <summary>
        /// A null argument restores the default operation and leaves the original verb alone. Only
        /// the first non-null value is also stored as the original verb. For example,
        /// SetOperation("A") followed by SetOperation("B") leaves operation "B" and original verb
        /// "A", unless SetOriginalVerb is called.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetOperation(string aa)
        {
            if (aa == null)
            {
                this.operation = StringTable.GetString30();
                return;
            }

            this.operation = aa;
            if (this.orig_verb == null)
            {
                this.orig_verb = aa;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetOriginalVerb()
        {
            return this.orig_verb;
        }

        /// <summary>
        /// Overrides the verb captured by SetOperation. Null or empty resets it to the same default
        /// that SetOperation uses for null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetOriginalVerb(string aa)
        {
            if (string.IsNullOrEmpty(aa))
            {
                this.orig_verb = StringTable.GetString30();
                return;
            }

            this.orig_verb = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetAppMsgType()
        {
            return this._appmsgtype;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetAppMsgType(string aa)
        {
            this._appmsgtype = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetProtocol()
        {
            return this.protocol;
        }

        /// <summary>
        /// Null or empty restores the default protocol. Any other value has the table separator
        /// appended when it does not already contain it, so a value that already has it is kept
        /// unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetProtocol(string aa)
        {
            if (string.IsNullOrEmpty(aa))
            {
                this.protocol = StringTable.GetString1171();
                return;
            }

            this.protocol = aa;
            if (this.protocol.Length > 0 && this.protocol.IndexOf(StringTable.GetString70()) < 0)
            {
                this.protocol += StringTable.GetString70();
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetNetwork()
        {
            return this.network;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetNetwork(string aa)
        {
            this.network = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetFromDevice()
        {
            return this.fromdevice;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetFromDevice(string aa)
        {
            this.fromdevice = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetToDevice()
        {
            return this.todevice;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetToDevice(string aa)
        {
            this.todevice = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetAddr()
        {
            return this._addr;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetAddr(string aa)
        {
            this._addr = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetRetriesCount()
        {
            return this._retriesCount;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRetriesCount(int aa)
        {
            this._retriesCount = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetErrorBudget()
        {
            return this._errorbudget;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetErrorBudget(int aa)
        {
            this._errorbudget = aa;
        }

        /// <summary>
        /// Reads and writes the same field as GetErrorBudget and SetErrorBudget.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int GetErrorBudgetLimit()
        {
            return this._errorbudget;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetErrorBudgetLimit(int aa)
        {
            this._errorbudget = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetErrorsOccurredCount()
        {
            return this._errorsOccuredCount;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetErrorsOccurredCount(int aa)
        {
            this._errorsOccuredCount = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetConnectionErrorsCount()
        {
            return this._connectionErrorsOccuredCount;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetConnectionErrorsCount(int aa)
        {
            this._connectionErrorsOccuredCount = aa;
        }

        /// <summary>
        /// Logs the operation, the address and the count before and after, then increments the
        /// error count and returns the new value. Starting from 0, the first call logs 0 and 1 and
        /// returns 1.
        /// </summary>
        public int RecordError()
        {
            Logger.LogDebug(StringTable.GetString1172() + this.operation + StringTable.GetString1173() + this._addr + StringTable.GetString1174() + this._errorsOccuredCount.ToString() + StringTable.LookupString867() + (this._errorsOccuredCount + 1).ToString());
            this._errorsOccuredCount++;
            return this._errorsOccuredCount;
        }

        /// <summary>
        /// Same counting as RecordError, but without logging.
        /// </summary>
        public int RecordConnectionError()
        {
            this._connectionErrorsOccuredCount++;
            return this._connectionErrorsOccuredCount;
        }

        /// <summary>
        /// Logs like RecordError, then increments and returns retriesOccuredCount. _retriesCount is
        /// left untouched.
        /// </summary>
        public int RecordRetry()
        {
            Logger.LogDebug(StringTable.GetString1175() + this.operation + StringTable.GetString1176() + this._addr + StringTable.GetString1174() + this.retriesOccuredCount.ToString() + StringTable.LookupString867() + (this.retriesOccuredCount + 1).ToString());
            this.retriesOccuredCount++;
            return this.retriesOccuredCount;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetTimeoutMs()
        {
            return this._timeoutMs;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTimeoutMs(int aa)
        {
            this._timeoutMs = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetTiming()
        {
            return this._timing;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTiming(int aa)
        {
            this._timing = aa;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetTransportFrameEndTimeoutMs()
        {
            return this._transpFrameEndTmoMs;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTransportFrameEndTimeoutMs(int aa)
        {
            this._transpFrameEndTmoMs = aa;
        }

        /// <summary>
        /// Re-applies the field defaults explicitly: zero counters, error budget and timeouts, and
        /// -1 for both connection timeouts.
        /// </summary>
        public Transaction2()
        {
            this.datacount = 0;
            this.status = StringTable.GetCachedText630();
            this.errorStatus = StringTable.GetString2();
            this._appmsgtype = StringTable.GetString2();
            this.SetErrorBudgetLimit(0);
            this._errorsOccuredCount = 0;
            this.ignoreerrors = StringTable.GetString2();
            this._retriesCount = 0;
            this.retrybudget = 0;
            this._timeoutMs = 0;
            this._transpFrameEndTmoMs = 0;
            this._timing = 0;
            this.contmoms = -1;
            this.postconntmoms = -1;
        }

        /// <summary>
        /// Copies identity, routing header, timeouts and counters from the source. Data, datacount,
        /// errorStatus and the connection error count start fresh, and TrnDurationMs,
        /// TrnCoreDurationMs and Encoding are not copied.
        /// </summary>
        public Transaction2(Transaction2 aa)
        {
            this.trnid = aa.trnid;
            this.verbattr = aa.verbattr;
            this.c_ts = aa.c_ts;
            this.exec_start_ts = aa.exec_start_ts;
            this._appmsgtype = aa._appmsgtype;
            this.orig_verb = aa.orig_verb;
            this.operation = aa.operation;
            this.protocol = aa.protocol;
            this.protopts = aa.protopts;
            this.network = aa.network;
            this.contmoms = aa.contmoms;
            this.postconntmoms = aa.postconntmoms;
            this.fromdevice = aa.fromdevice;
            this.todevice = aa.todevice;
            this._addr = aa._addr;
            this.datacount = 0;
            this.status = aa.status;
            // An empty or null source status is replaced by the default, so a copy never carries
            // an empty status.
            if (string.IsNullOrEmpty(this.status))
            {
                this.status = StringTable.GetCachedText630();
            }

            this.errorStatus = StringTable.GetString2();
            this.opt1 = aa.opt1;
            this.meta1 = aa.meta1;
            this.parallelism = aa.parallelism;
            this.bufreset = aa.bufreset;
            // Goes through the accessors, which read and write the same budget field.
            this.SetErrorBudgetLimit(aa.GetErrorBudgetLimit());
            this.maxreceive = aa.maxreceive;
            // Error and retry counts carry over, so a copied transaction keeps counting toward the
            // same totals as its source.
            this._errorsOccuredCount = aa._errorsOccuredCount;
            this.ignoreerrors = aa.ignoreerrors;
            this._retriesCount = aa._retriesCount;
            this.retriesOccuredCount = aa.retriesOccuredCount;
            this.retrybudget = aa.retrybudget;
            this._timeoutMs = aa._timeoutMs;
            this._transpFrameEndTmoMs = aa._transpFrameEndTmoMs;
            this._timing = aa._timing;
        }
    }
}
