/*
 * Holds the text form of transactions. TextDataAtom is one text data item, filled from a
 * BinaryDataAtom by CopyFromBda. TextFrameContent is one text transaction frame with its
 * addressing, error, retry and timing counters. verb, prot, media, from and to are alias
 * properties over stored fields, and verb also remembers the first verb ever set. The copy
 * constructor clones a frame's settings and counters but starts with no data items.
 */
using System;
using System.Collections.Generic;
using Norvinia.Conversions;

namespace Norvinia.Protocol.Transaction
{
    /// <summary>
    /// Text counterpart of BinaryDataAtom; ArrIdx -1 means no array index.
    /// </summary>
    public class TextDataAtom
    {
        public NucleiCore Nuclei;
        public string ID;
        public string Value;
        public string Name;
        public string EType;
        public string EVldRule;
        public string ERule;
        public DataEncoding Encoding;
        
        public string CommonOp;
        public string OvrdFrom;
        public string OvrdTo;
        public string OvrdAddr;
        public int ArrIdx;
        public string ItemOp;
        public string Opt1;
        public int TrnTimeoutMs;
        public int TranspFrameEndTmoMs;    // TransparentFrameEnd messages will be searched until this TO;
        public bool Processed;
        public int OptDelayMs;

        public int TrnDurationMs;
        public int AckDurationMs;
        public string OptErrorMsg;
        public string Status = df.gs.EK();
        public string OptMsg = df.gs.B();
        public int Retries;
        public int Repeats;

        public DateTime TrnStartDt;
        
        protected void _Init()
        {
            Nuclei = new NucleiCore();
            ID = df.gs.B();
            Encoding = DataEncoding.BinASCHEX;
            Value = df.gs.B();
            Name = df.gs.B();
            EType = df.gs.B();
            EVldRule = df.gs.B();
            ERule = df.gs.B();

            OptDelayMs = 0;
            TrnDurationMs = 0;
            AckDurationMs = 0;
            TrnTimeoutMs = 0;
            TranspFrameEndTmoMs = 0;
            ArrIdx = -1;
            Retries = 0;
            Repeats = 0;
            Processed = false;
            OptErrorMsg = df.gs.B();
            Status = df.gs.EK();
            OptMsg = df.gs.B();
        }

        public TextDataAtom()
        {
            this._Init();
        }

        /// <summary>
        /// Value is formatted with this atom's own Encoding, which is BinASCHEX after construction,
        /// not the encoding of the source. Nuclei is copied into a new NucleiCore. Name, EType,
        /// EVldRule, ERule, Encoding, Processed and TrnStartDt are left as they were.
        /// </summary>
        public void CopyFromBda(BinaryDataAtom bda)
        {
            Nuclei = new NucleiCore(bda.Nuclei);
            ID = bda.DataId;
            Value = bda.GetDataString(Encoding);
            CommonOp = bda.CommonOp;
            OvrdFrom = bda.OvrdFrom;
            OvrdTo = bda.OvrdTo;
            OvrdAddr = bda.OvrdAddr;
            Opt1 = bda.Opt1;
            OptDelayMs = bda.OptDelayMs;
            TrnDurationMs = bda.TrnDurationMs;
            AckDurationMs = bda.AckDurationMs;
            TrnTimeoutMs = bda.TrnTimeoutMs;
            TranspFrameEndTmoMs = bda.TranspFrameEndTmoMs;

            OptErrorMsg = bda.OptErrorMsg;
            Status = bda.Status;
            OptMsg = bda.OptMsg;
            ArrIdx = bda.ArrIdx;
            ItemOp = bda.ItemOp;
            Retries = bda.Retries;
            Repeats = bda.Repeats;
        }
    }

    /// <summary>
    /// One text transaction frame. It keeps an error budget, counts of errors, connection errors
    /// and retries, and its timeouts and timings.
    /// </summary>
    public class TextFrameContent
    {
        public string trnid = df.gs.B();
        public string verbattr = df.gs.B();
        public DateTime c_ts = DateTime.Now;
        public DateTime exec_start_ts = DateTime.MinValue;

        string _auxText = df.gs.B();
        string _origverb;
        public string operation = df.gs.P();
        public string protocol = df.gs.JW();
        public string protopts = df.gs.B();
        public string network = df.gs.B();

        public int contmoms = -1;
        public int postconntmoms = -1;

        public string fromdevice = df.gs.B();
        public string todevice = df.gs.B();
        string traceName = df.gs.B();
        
        public int datacount;
        public List<TextDataAtom> Data = new List<TextDataAtom>();

        public string status = df.gs.EK();
        public string errorStatus = df.gs.B();
        public string opt1 = df.gs.B();
        
        public string meta1 = string.Empty;  //Microseconds duration of PreProc/Core/PostProc, no parallelism

        public int parallelism = 1;

        public int bufreset = -1;

        /// <summary>
        /// errorcount and errorbudget both read and write errlimit, so setting either one changes
        /// both.
        /// </summary>
        public int errorcount 
        {
            get { return this.errlimit; }
            set { this.errlimit = value; }
        }
        public int errorbudget
        {
            get { return this.errlimit; }
            set { this.errlimit = value; }
        }

        int errlimit;
        public int maxreceive;

        int errsoccured;
        public int errorsoccured { get { return this.errsoccured; } }
        
        public string ignoreerrors = df.gs.B();
        int connErrsOccured;
        public int connErrorsOccured {get { return this.connErrsOccured; } }

        /// <summary>
        /// Traces the old and the new count, then increments and returns the new count. For
        /// example, it returns 2 when the count was 1.
        /// </summary>
        public int IncErrorsOccured()
        {
            Diagnostics.Trace.Debug(df.gs.Jw() + this.operation + df.gs.JX() + this.traceName + df.gs.Jx()
                + (this.errsoccured).ToString() + df.gs.gb()
                + (this.errsoccured + 1).ToString());
            return ++this.errsoccured;
        }
        /// <summary>
        /// Increments without tracing and returns the new count.
        /// </summary>
        public int IncConnErrorsOccured()
        {
            return ++this.connErrsOccured;
        }
        
        int retriesOccured;
        public int retriesOccuredCount;
        public int retrybudget;

        /// <summary>
        /// Increments retriesOccuredCount rather than retriesOccured and returns the new value; the
        /// trace shows old and new.
        /// </summary>
        public int IncRetriesOccured()
        {
            Diagnostics.Trace.Debug(df.gs.JY() + this.operation + df.gs.Jy() + this.traceName + df.gs.Jx()
                + (this.retriesOccuredCount).ToString() + df.gs.gb()
                + (this.retriesOccuredCount + 1).ToString());
            return ++this.retriesOccuredCount;
        }

        int _timeoutms;
        public int timeoutms
        {
            get { return this._timeoutms; }
            set { this._timeoutms = value; }
        }
        
        int _timing;
        public int timing
        {
            get { return this._timing; }
            set { this._timing = value; }
        }

        int transpFrameEndTmoMs;
        public int TranspFrameEndTmoMs
        {
            get { return this.transpFrameEndTmoMs; }
            set { this.transpFrameEndTmoMs = value; }
        }

        public int TrnDurationMs;
        public int TrnCoreDurationMs;

        public DataEncoding Encoding;

        /// <summary>
        /// Error and retry budgets, counters and timeouts start at zero. Both connection timeouts
        /// start at -1.
        /// </summary>
        public TextFrameContent()
        { 
            datacount = 0;
            status = df.gs.EK();
            errorStatus = df.gs.B();
            this._auxText = df.gs.B();
            errorbudget = 0;
            errsoccured = 0;
            ignoreerrors = df.gs.B();
            
            retriesOccured = 0;
            retrybudget = 0;
            timeoutms = 0;
            transpFrameEndTmoMs = 0;
            timing = 0;

            contmoms = -1;
            postconntmoms = -1;
        }

        /// <summary>
        /// Copies settings, budgets and counters. Data starts as a new empty list with datacount 0,
        /// and errorStatus is reset. A null or empty status falls back to the default.
        /// connErrsOccured, traceName, Encoding, TrnDurationMs and TrnCoreDurationMs are not
        /// copied.
        /// </summary>
        public TextFrameContent(TextFrameContent fc)
        {
            trnid = fc.trnid;
            verbattr = fc.verbattr;
            // The copy keeps the source's creation and start times instead of taking the current
            // time.
            c_ts = fc.c_ts;
            exec_start_ts = fc.exec_start_ts;
            _auxText = fc._auxText;
            _origverb = fc._origverb;
            operation = fc.operation;
            protocol = fc.protocol;
            protopts = fc.protopts;
            // media, from and to write network, fromdevice and todevice through their aliases.
            media = fc.media;
            contmoms = fc.contmoms;
            postconntmoms = fc.postconntmoms;
            from = fc.from;
            to = fc.to;
            datacount = 0;
            status = fc.status;
            if (string.IsNullOrEmpty(status))
                status = df.gs.EK();
            errorStatus = df.gs.B();
            opt1 = fc.opt1;
            meta1 = fc.meta1;
            parallelism = fc.parallelism;
            bufreset = fc.bufreset;
            errorbudget = fc.errorbudget;
            maxreceive = fc.maxreceive;
            errsoccured = fc.errsoccured;
            ignoreerrors = fc.ignoreerrors;
            retriesOccured = fc.retriesOccured;
            retriesOccuredCount = fc.retriesOccuredCount;
            retrybudget = fc.retrybudget;
            timeoutms = fc.timeoutms;
            transpFrameEndTmoMs = fc.transpFrameEndTmoMs;
            timing = fc.timing;
        }

        /// <summary>
        /// Setting null restores the default operation text and leaves origverb as it is. The first
        /// non-null verb is kept in origverb, and later sets do not change it.
        /// </summary>
        public string verb
        {
            get { return this.operation; }
            set 
            {
                if (value == null)
                { this.operation = df.gs.P(); return; }
                this.operation = value;
                if (this._origverb == null)
                    this._origverb = value;
            }
        }
        public string origverb { get { return this._origverb; } }

        /// <summary>
        /// Null or empty restores the default protocol. Any other value gets the text from
        /// df.gs.aJ() appended unless the value already contains it, so setting the same value
        /// twice gives the same result.
        /// </summary>
        public string prot 
        {
            get { return this.protocol; }
            set 
            {
                if (string.IsNullOrEmpty(value))
                { this.protocol = df.gs.JW(); return; }
                this.protocol = value;
                if (this.protocol.Length > 0 && this.protocol.IndexOf(df.gs.aJ()) < 0)
                    this.protocol += df.gs.aJ();
            }
        }

        /// <summary>
        /// Alias for network; from and to below are likewise aliases for fromdevice and todevice.
        /// </summary>
        public string media { get { return this.network; } set { this.network = value; } }
            
        public string from { get { return this.fromdevice; } set { this.fromdevice = value; } }
        public string to { get { return this.todevice; } set { this.todevice = value; } }
    }
}
