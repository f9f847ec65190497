/*
 * Provides the shared behaviour of a byte connection whose transport-specific open, read, write,
 * close and timeout steps come from subclasses through the abstract *Impl methods. Initialize
 * parses a connection string and hands its parameters to ApplyMediaSettings. Open calls OpenImpl
 * and then runs the prefix exchange in SendAndExpect, while Disconnect and Close2 run the suffix
 * exchange before CloseImpl. Write and Read wrap WriteImpl and ReadImpl with call counters,
 * activity timestamps and byte tracing, which SimulateExceptions uses to throw configured test
 * exceptions. ProcessCidBytes pulls an RVCID out of inbound bytes, and events reach one registered
 * handler through FireEvent.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using App.Logging;
using Conversions;


namespace Protocol
{
    public abstract class ConnectionBase
    {
        /// <summary>
        /// Signature of the callback that FireEvent invokes; FireEvent passes the connection itself
        /// as sender.
        /// </summary>
        public delegate void ConnectionEventHandler( object sender, ConnectionEvent connectionEvent );

        public enum ConnectionEvent
        {
            /// <summary>
            /// Integer values follow declaration order (NONE is 0, EXCEPTION is 5), and
            /// RecordException writes that integer into its log entry rather than the name.
            /// </summary>
            NONE, CONNECTED, RX_BYTES, TX_BYTES, DISCONNECTED, EXCEPTION, RX_EXCEPTION, TX_EXCEPTION, CONNECTION_LOST, UPSTREAM_RVCID_RCVD
        }
        // General things    
        protected string _connectionString = "";
        /// <summary>
        /// Current event handler; every access in this class happens under _callBackLock.
        /// SendAndExpect sets it to null for the whole exchange so that prefix and suffix traffic
        /// raises no events.
        /// </summary>
        protected ConnectionBase.ConnectionEventHandler eventH;
        /// <summary>
        /// Holds the handler that SendAndExpect removed until its finally block puts it back, then
        /// returns to null.
        /// </summary>
        protected ConnectionBase.ConnectionEventHandler _restingEventH;
        /// <summary>
        /// Exception tally; RecordException, GetExceptionCount and ResetExceptionCount read or
        /// change it through AddToCounter so those updates are serialized by _safeAddToSumMutex.
        /// </summary>
        protected int _exceptionCount;
        protected Mutex _safeAddToSumMutex = new Mutex(false);
        protected object _callBackLock = new object();
        private string _uniqueMCI = "";
        /// <summary>
        /// Caps how many bytes of each written buffer Write formats into the byte trace; Read
        /// traces every byte it receives.
        /// </summary>
        public int maxTraceHLen = 1000;
        
        // Connection prefix suffix
        public string RVCID = "";
        public string CONNPREFIX = "";
        public string CONNPREFIX_RES = "";
        public string CONNPREFIX_TYPE = Media.cPROCESS;
        public string CONNSUFFIX = "";
        public string CONNSUFFIX_RES = "";
        public string CONNSUFFIX_TYPE = Media.cPROCESS;
        /// <summary>
        /// Rebuilt by SendAndExpect from the expected text on each exchange that waits for a reply,
        /// then fed one received byte at a time.
        /// </summary>
        public ByteSequenceMatcher CONNPfxSfxExpectMatcher;
        /// <summary>
        /// Bounds the reply wait loop in SendAndExpect in milliseconds; the timeoutMs argument
        /// there only decides whether the wait happens at all.
        /// </summary>
        public int CONNPfxSfxTimeoutMs = 5000;
        public const string cRVCID_NAME = "rvcid";
        public const string cCONNTMO_NAME = "conntmo";
        public const string cCONNPREFIXTYPE_NAME = "prefixtype";
        public const string cCONNPREFIX_NAME = "prefix";
        public const string cCONNPREFIX_RES_NAME = "prefix_res";
        public const string cCONNSUFFIXTYPE_NAME = "suffixtype";
        public const string cCONNSUFFIX_NAME = "suffix";
        public const string cCONNSUFFIX_RES_NAME = "suffix_res";
        protected DateTime DtCreated;
        /// <summary>
        /// When false, ProcessCidBytes scans incoming bytes for an RVCID; when true the scan is
        /// skipped.
        /// </summary>
        public bool ConnectionOutBound = true;
        public DateTime DtOpened = DateTime.MinValue;
        /// <summary>
        /// Set by Open, by every Write and by each Read that returns bytes; the idle simulation
        /// compares its age with cfgSimIdleExceptionInactMs.
        /// </summary>
        protected DateTime DtLastActivity = DateTime.MinValue;
        /// <summary>
        /// Time of the last simulated idle exception, used to limit them to one per
        /// cfgSimIdleExceptionFreqS seconds.
        /// </summary>
        protected DateTime DtLastSimInactExc = DateTime.MinValue;
        // Simulator exceptions
        public string cfgSimExceptionMode = "";
        public int cfgSimReadExceptionCallCount = 0;
        public int cfgSimWriteExceptionCallCount = 0;
        public int cfgSimIdleExceptionInactMs = 0;
        public int cfgSimIdleExceptionFreqS = 15;
        /// <summary>
        /// Incremented on every Write and reset to 0 when a simulated write exception fires.
        /// </summary>
        protected int _WriteImplCallCounter;
        /// <summary>
        /// Incremented on every Read and reset to 0 when a simulated read exception fires.
        /// </summary>
        protected int _ReadImplCallCounter;
        /// <summary>
        /// Counter value seen by the previous read-side SimulateExceptions call, so the same count
        /// cannot trigger twice without a Read in between.
        /// </summary>
        protected int _lastSeenReadImplCallCounter;
        protected int _ReadImplLastExceptionCounterVal;
        // RVCID words
        public const string cCidMagicWordStart = "+CID.";      
        public const string cCidMagicWordEnd = ".DIC+";
        public const int cCidBufferSize = 128;
        /// <summary>
        /// Holds only the first cCidBufferSize bytes of inbound data; ProcessCidBytes never writes
        /// past that size.
        /// </summary>
        protected byte[] cidBuffer = new byte[cCidBufferSize];
        protected int cidBytesRead;
        /// <summary>
        /// Buffer index just after the start marker, or -1 until the start marker has matched.
        /// </summary>
        protected int cidStartIndex = -1;
        /// <summary>
        /// Set to the index within the chunk passed to ProcessCidBytes where the end marker
        /// completed, not to an index into cidBuffer.
        /// </summary>
        protected int cidEndIndex = -1;
        protected ByteSequenceMatcher cidWordMatchStart;
        protected ByteSequenceMatcher cidWordMatchEnd;
        protected bool cidStartReceived = false;
        protected bool cidEndReceived = false;
        protected long totalBytesRead = 0;
        protected int _connectionTmoMs;
        /// <summary>
        /// Serializes Open against Disconnect and Close2; Open's own call to Disconnect re-enters
        /// it on the same thread, which lock allows.
        /// </summary>
        private readonly Object _openCloseLock = new Object();
        /// <summary>
        /// Serializes Write calls so traces and WriteImpl calls from different threads do not
        /// interleave; Read takes no lock.
        /// </summary>
        private readonly Object _writeLock = new Object();
 
      	public abstract string GetAddress();
		public abstract string GetEndpoint();

        public abstract bool IsWritable();
		public abstract bool IsReadable();

        public abstract bool IsConnected();

        protected abstract void OpenImpl();

        protected abstract void WriteImpl(byte[] buffer, int offset, int count);

        protected abstract int ReadImpl(byte[] buffer, int offset, int count);

        protected abstract void CloseImpl();

		protected abstract void SetTimeoutImpl(int timeoutMs);

		protected abstract void SetReadTimeoutImpl(int timeoutMs);

        /// <summary>
        /// Called by Initialize with the media subtype and the key=value pairs parsed from the
        /// connection string.
        /// </summary>
        protected abstract void ApplyMediaSettings(string media, Dictionary<string, string> parameters);     

        public string UniqueMci
        {
            get { return _uniqueMCI; }
            set { _uniqueMCI = value; }
        }

        /// <summary>
        /// Values outside the declared members, which a cast can produce, map to UNKNOWN.
        /// </summary>
        public string GetEventName(ConnectionEvent connectionEvent)
        {
            switch (connectionEvent)
            {
                case ConnectionEvent.NONE: return "NONE";
                case ConnectionEvent.CONNECTED: return "CONNECTED";
                case ConnectionEvent.RX_BYTES: return "RX_BYTES";
                case ConnectionEvent.TX_BYTES: return "TX_BYTES";
                case ConnectionEvent.DISCONNECTED: return "DISCONNECTED";
                case ConnectionEvent.EXCEPTION: return "EXCEPTION";
                case ConnectionEvent.RX_EXCEPTION: return "RX_EXCEPTION";
                case ConnectionEvent.TX_EXCEPTION: return "TX_EXCEPTION";
                case ConnectionEvent.CONNECTION_LOST: return "CONNECTION_LOST";
                case ConnectionEvent.UPSTREAM_RVCID_RCVD: return "UPSTREAM_RVCID_RCVD";
                default: return "UNKNOWN";
            }
        }

        public string GetRvcid()
        {
            return this.RVCID;
        }

        /// <summary>
        /// Copies inbound bytes into cidBuffer and feeds each to the start matcher until it reports
        /// a match, then to the end matcher. When the end matches, the bytes from cidStartIndex up
        /// to the end marker are decoded as UTF-8 into RVCID. Example: with cidStartIndex 5, the
        /// end matching at cidBytesRead 14 and an end matcher buffer length of 5, the 4 bytes at
        /// indices 5 to 8 become the RVCID.
        /// </summary>
        protected void ProcessCidBytes(byte[] bytes)
        {
            bool found = false;
            // Outbound connections skip the scan, so their RVCID stays whatever was assigned to
            // it.
            if (this.ConnectionOutBound == false)
            {
                if (this.cidBytesRead < (ConnectionBase.cCidBufferSize - 1) ) //if we haven't read these many bytes in CID gobble buffer
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        // The outer test blocks new calls once 127 bytes are held; this one stops
                        // a single large chunk from running past the 128-byte buffer, and its
                        // remaining bytes are dropped.
                        if (this.cidBytesRead < ConnectionBase.cCidBufferSize)
                        {
                            this.cidBuffer[this.cidBytesRead++] = bytes[i];
                            if (this.cidStartReceived == false)
                            {
                                found = this.cidWordMatchStart.MatchNextByte(bytes[i]);
                                if (this.cidStartReceived == false) //we might've updated depending on call above - to avoid too many locks go this way
                                {
                                    if (found == true)
                                    {
                                        Logger.LogInfoAlt("CID " + this.GetEndpoint() + " RVCID Start arrived");
                                        this.cidStartReceived = true;
                                        // cidBytesRead has already moved past the current byte, so
                                        // the RVCID starts at the next byte stored.
                                        this.cidStartIndex = this.cidBytesRead;
                                    }
                                }
                            }
                            else
                            {
                                found = this.cidWordMatchEnd.MatchNextByte(bytes[i]);
                                // After the end has matched, later bytes are still buffered and
                                // matched but RVCID is not changed again.
                                if (this.cidEndReceived == false)
                                {
                                    if (found == true)
                                    {
                                        Logger.LogInfoAlt("CID " + this.GetEndpoint() + " RVCID End arrived");
                                        
                                        var cid = Encoding.UTF8.GetString(this.cidBuffer, this.cidStartIndex, this.cidBytesRead - this.cidStartIndex - this.cidWordMatchEnd.GetBufferLength());
                                        this.RVCID = cid;
                                        this.cidEndReceived = true;
                                        this.cidEndIndex = i;
                                        Logger.LogInfoAlt("CID " + this.GetEndpoint() + " RVCID Updated to " + cid);
                                    }
                                }
                            }               
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds the ID once from the endpoint with '/' removed and caches it in UniqueMci; ':' is
        /// removed only from the returned copy. For an endpoint 'a/b:c' the cache holds 'ab:c' and
        /// 'abc' is returned. While the endpoint is null the cache stays empty, so the build is
        /// tried again on every call.
        /// </summary>
        public string GetUniqueId()
        {
            if (string.IsNullOrEmpty(this.UniqueMci)) //first thing to do:- if _uniqueMCI is not set
            {
                this.UniqueMci = "";
                if (this.GetEndpoint() != null) //if connection string is valid
                {
                    this.UniqueMci = this.UniqueMci + this.GetEndpoint().Replace("/", ""); //update unique MCI to proper ID
                }               
            }

            return this.UniqueMci.Replace(":", ""); //return the MCI we have as of now
           
        }

        public string GetTraceName()
        {
            return this.GetUniqueId();
        }

        /// <summary>
        /// Adds increment to counter under _safeAddToSumMutex and returns counter / divisor, or 0
        /// when divisor is not positive. A zero increment with a divisor above 99000 zeroes the
        /// counter instead, which is how ResetExceptionCount works; callers pass (0, 1) to read and
        /// (1, 0) to add one. If the mutex is not obtained within 10 s, the counter is left as it
        /// is, a fatal entry is logged and 0 is returned.
        /// </summary>
        public int AddToCounter(ref int counter, int increment, int divisor)
        {
            bool tm = this._safeAddToSumMutex.WaitOne(10 * 1000, false); //Wait 10sec maximum on mutex (this should never happen)
            int avg = 0;
            if (tm == true)
            {
                counter = counter + increment;
                if (increment == 0)
                {
                    if (divisor > 99 * 1000)
                    {
                        counter = 0;
                    }
                }
                if (divisor > 0)
                    avg = counter / divisor;
                this._safeAddToSumMutex.ReleaseMutex();
            }
            else
            {
                Logger.LogFatalWithSource(GetTraceName(), "Impossible to acquire mutex for Avgq");
            }
            return avg;
        }

        public void ReportException()
        {
            this.RecordException(ConnectionEvent.EXCEPTION, "");           
        }

        public void RecordException(ConnectionEvent connectionEvent, string details)
        {
            int val = this.AddToCounter(ref _exceptionCount, 0, 1);
            Logger.LogErrorWithSource(GetTraceName(), "Error detected:" + GetUniqueId() + "@" + val.ToString()+"-"+((int)connectionEvent).ToString()+"-"+ details);
            this.AddToCounter(ref _exceptionCount, 1, 0);
            this.FireEvent(connectionEvent);
        }

        public int GetExceptionCount()
        {
            return this.AddToCounter(ref _exceptionCount, 0, 1);
        }

        public void ResetExceptionCount()
        {
            Logger.LogDebugWithSource(GetTraceName(), "Failover resetting exception count for MCI:" + GetUniqueId());
            // 999999 is above the 99000 threshold in AddToCounter, so this call zeroes the count.
            this.AddToCounter(ref _exceptionCount, 0, 999999);
        }

        /// <summary>
        /// The handler runs while _callBackLock is held, so SetEventHandler and SendAndExpect on
        /// other threads wait until it returns. With no handler, including during SendAndExpect,
        /// the event is only logged as a warning.
        /// </summary>
        public void FireEvent(ConnectionEvent connectionEvent)
        {
            lock (this._callBackLock)
            {
                if (this.eventH != null)
                {
                    this.eventH(this, connectionEvent);
                    return;
                }
                else
                {
                    Logger.LogWarnWithSource(GetTraceName(), "Event Callback not registered for " + connectionEvent.ToString() + " on " + this.GetAddress() + ";" + this.GetEndpoint());
                }
            }
        }

        public void SetEventHandler(ConnectionEventHandler handler)
        {
            lock (this._callBackLock)
            {
                this.eventH = handler;
            }
        }

		public bool HasEventHandler
		{
			get
			{
				bool result = false;
				lock (this._callBackLock)
				{
					result = (this.eventH != null);
				}
				return result;
			}
		}

        /// <summary>
        /// Returns true when sequence occurs at some start i with offset &lt;= i &lt;= offset +
        /// count - sequence.Length, comparing byte by byte. Example: buffer {1,2,3,4}, offset 1,
        /// count 3, sequence {3,4} tries i = 1 and then matches at i = 2. A null buffer or sequence
        /// gives false, and an empty sequence matches at the first position tried when count is not
        /// negative.
        /// </summary>
        protected bool ContainsSequence(byte[] buffer, int offset, int count, byte[] sequence)
        {
            bool flag;
            if (buffer == null)
            {
                flag = false;
            }
            else
            {
                if (sequence == null)
                {
                    flag = false;
                }
                else
                {
                    if (sequence.Length > offset + count)
                    {
                        flag = false;
                    }
                    else
                    {
                        for (int i = offset; i <= offset + count - sequence.Length; i++)
                        {
                            flag = true;
                            for (int j = 0; j < sequence.Length; j++)
                            {
                                if (buffer[i + j] != sequence[j])
                                {
                                    flag = false;
                                    break;
                                }
                            }
                            if (flag == true)
                            {
                                return flag;
                            }
                        }
                        flag = false;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Writes a tab-indented block that marks a simulated exception in the trace and shows the
        /// configured mode.
        /// </summary>
        protected void TraceSimulation(string mode)
        {
            Logger.LogWithSource(GetTraceName(), "\t");
            Logger.LogWithSource(GetTraceName(), "\t" + GetTraceName() + " simulated exception");
            Logger.LogWithSource(GetTraceName(), "\t" + GetTraceName() + " " + mode + " Mode: " + (this.cfgSimExceptionMode != null ? cfgSimExceptionMode : "NULL"));
            Logger.LogWithSource(GetTraceName(), "\t" + GetTraceName() + " simulated exception");
        }

        /// <summary>
        /// Throws InvalidOperationException to mimic a transport fault, and only while
        /// cfgSimExceptionMode is non-empty. TX checks the idle rule and then the write-count rule;
        /// RX checks only the read-count rule. With cfgSimWriteExceptionCallCount 3, the rule fires
        /// once _WriteImplCallCounter reaches 3 and resets the counter to 0, so three more counted
        /// writes are needed before it can fire again.
        /// </summary>
        protected void SimulateExceptions(string direction, byte[] buffer, int offset, int count)
        {
            if (!string.IsNullOrEmpty(this.cfgSimExceptionMode))
            {
                bool simulate = false;
                if (direction == Media.cTXBYTES)
                {
                    // The idle rule needs a positive inactivity limit and mode text containing
                    // 'sim-** IDLE **'. It fires after that many ms without activity, at most once
                    // per cfgSimIdleExceptionFreqS seconds; DtLastSimInactExc starts at MinValue,
                    // so the first eligible call throws.
                    if ((this.cfgSimIdleExceptionInactMs > 0) && this.cfgSimExceptionMode.IndexOf("sim-** IDLE **") > -1)
                    {
                        if (DateTime.Now.Subtract(this.DtLastActivity).TotalMilliseconds > this.cfgSimIdleExceptionInactMs)
                        {
                            if (DateTime.Now.Subtract(this.DtLastSimInactExc).TotalSeconds > this.cfgSimIdleExceptionFreqS)
                            {
                                this.DtLastSimInactExc = DateTime.Now;

                                this.TraceSimulation("sim-** IDLE **");
                                throw new System.InvalidOperationException("sim-** IDLE **");
                            }
                        }
                    }
                }

                else if (direction == Media.cRXBYTES)
                {
                    if (this.cfgSimExceptionMode.IndexOf(Media.cRXBYTES) > -1)
                    {
                        // The last test keeps repeated calls with no Read in between from throwing
                        // again at the same count.
                        if (this.cfgSimReadExceptionCallCount > 0 && this._ReadImplCallCounter == this.cfgSimReadExceptionCallCount && this._lastSeenReadImplCallCounter != this._ReadImplCallCounter)
                        {
                            this._ReadImplCallCounter = 0;
                            simulate = true;
                        }

                        if (simulate)
                        {
                            this.TraceSimulation("sim-" + Media.cRXBYTES);
                            throw new System.InvalidOperationException("sim-RXBYTES");
                        }
                    }
                      // Remembers the counter for the next RX check; the RX branch ends here and
                      // never reaches the TX count rule below.
                      this._lastSeenReadImplCallCounter = this._ReadImplCallCounter;
                      return;
                }

                if ((direction == Media.cTXBYTES) && (this.cfgSimExceptionMode.IndexOf(Media.cTXBYTES) > -1))
                {
                    if (this.cfgSimWriteExceptionCallCount > 0 && this._WriteImplCallCounter == this.cfgSimWriteExceptionCallCount)
                    {
                        this._WriteImplCallCounter = 0;
                        simulate = true;
                    }

                    if (simulate)
                    {
                        this.TraceSimulation("sim-" + Media.cTXBYTES);
                        throw new System.InvalidOperationException("sim-" + Media.cTXBYTES);
                    }
                }
            }
        }

        public void SetConnectionString(string connectionString)
        {
            this._connectionString = connectionString;
        }

        public string GetConnectionString()
        {
            return this._connectionString;
        }
        
        /// <summary>
        /// Sends text and optionally waits for expected, decoding both by type: hex for cBINARY,
        /// and UTF-8 with &amp;lt; &amp;gt; &amp;amp; &amp;quot; unescaped for cEXPECT and cREGEXP.
        /// The reply is read one byte at a time into CONNPfxSfxExpectMatcher until it reports a
        /// match or CONNPfxSfxTimeoutMs passes. The result is true when nothing is expected or the
        /// match completed, and the handler is restored in finally even if a write or read throws.
        /// </summary>
        public bool SendAndExpect(string stage, string type, string text, string expected, int timeoutMs)
        {
            bool flag = true;

            // An empty type or cPROCESS, which is the default for both prefix and suffix, sends
            // nothing, waits for nothing and reports success.
            if (String.IsNullOrEmpty(type) || type == Media.cPROCESS)
            {
                return true;
            }


            // Temporarily remove the events
            lock (this._callBackLock)
            {
                this._restingEventH = this.eventH;
                this.eventH = null;
            }
            try
            {
            System.Threading.Thread.Sleep(10);

            if (text.Length > 0) //Some prefix is avaiable
            {
                Logger.LogDebugWithSource(GetTraceName(), "Timer Tick - CON PFX Tx ascii:" + this.GetAddress() + ";" + this.GetEndpoint() + "-" + stage);

                this._exceptionCount = 0; //reset exceptions for CON PFX

                string connTxtStr = text;
                if (type == Media.cBINARY)
                {
                    this.WriteAll(new List<byte>(BinaryText.HexToBytes(connTxtStr)));
                }
                else if (type == Media.cPROCESS)
                {
                    connTxtStr = connTxtStr.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                    this.WriteAll(new List<byte>(Encoding.UTF8.GetBytes(connTxtStr)));
                    this.WriteAll(new List<byte>(Encoding.UTF8.GetBytes("\r")));
                }
                else if (type == Media.cEXPECT || type == Media.cREGEXP)
                {
                    connTxtStr = connTxtStr.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                    this.WriteAll(new List<byte>(Encoding.UTF8.GetBytes(connTxtStr)));
                }
                System.Threading.Thread.Sleep(5); //flush write
            }


            // The wait happens only when a reply is expected and timeoutMs is positive; otherwise
            // flag keeps its initial true.
            if (expected.Length > 0 && timeoutMs > 0) //assertion on results & resuts available
            {

                Logger.LogDebugWithSource(GetTraceName(), "Timer Tick - CON PFX Rx ascii:" + this.GetAddress() + ";" + this.GetEndpoint() + "-" + stage);

                flag = false;

                string connResStr = expected;
                if ((type == Media.cEXPECT) || (type == Media.cPROCESS) || (type == Media.cREGEXP))
                {
                    connResStr = connResStr.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                }

                if (type == Media.cBINARY)
                {
                    this.CONNPfxSfxExpectMatcher = new ByteSequenceMatcher(BinaryText.HexToBytes(connResStr));
                }
                else if (type == Media.cREGEXP || type == Media.cEXPECT)
                {
                    this.CONNPfxSfxExpectMatcher = new ByteSequenceMatcher(connResStr);
                }
                else if (type == Media.cPROCESS)
                {
                    this.CONNPfxSfxExpectMatcher = new ByteSequenceMatcher(connResStr);
                }

                // Only data[0] is used; asking Read for one byte at a time means no reply byte is
                // consumed after the match completes.
                byte[] data = new byte[2];

                int msElapsed = 0;
                DateTime timeNow = DateTime.Now;

                int readBytes = 0;

                do //read char by char until match completion or timeout
                {
                    if (this.IsReadable())
                    {
                        readBytes = this.Read(data, 0, 1);
                        if (readBytes > 0 && CONNPfxSfxExpectMatcher.MatchNextByte(data[0]))
                        {
                            flag = true;
                        }
                    }
                    msElapsed = (int)(DateTime.Now.Subtract(timeNow).TotalMilliseconds);

                    // Sleeps 1 ms only when the last read returned nothing, so a steady stream is
                    // read without delay.
                    if (readBytes == 0 && flag == false && msElapsed < this.CONNPfxSfxTimeoutMs)
                    {
                        System.Threading.Thread.Sleep(1);
                    }

                } while (msElapsed < this.CONNPfxSfxTimeoutMs && flag == false);
            }
            }
            finally
            {
                // Restore the events
                lock (this._callBackLock)
                {
                    this.eventH = this._restingEventH;
                    this._restingEventH = null;
                }
            }
            return flag;
        }

        /// <summary>
        /// Opens the transport if it is not already connected and then runs the prefix exchange. If
        /// OpenImpl leaves the connection closed, DtOpened goes back to MinValue and the method
        /// returns without throwing. If the prefix exchange fails, Disconnect closes the link,
        /// which also runs the suffix exchange, and an exception is thrown.
        /// </summary>
        public void Open()
        {
            lock (this._openCloseLock)
            {
                this.DtOpened = DateTime.Now;
                this.DtLastActivity = DateTime.Now;

                Logger.LogDebugWithSource(GetTraceName(), "CON OPEN:" + this.GetAddress() + ";" + this.GetEndpoint());
                this._exceptionCount = 0;
                if (this.IsConnected() == false)
                {
                    this.OpenImpl(); //open connection
                    if (this.IsConnected() == true)
                    {
                        // Stamped again so DtOpened reflects when OpenImpl finished rather than
                        // when the attempt began.
                        this.DtOpened = DateTime.Now;

                        if (!SendAndExpect(Media.cRVCID, this.CONNPREFIX_TYPE, this.CONNPREFIX, this.CONNPREFIX_RES, CONNPfxSfxTimeoutMs))
                        {
                            this.Disconnect(); //close connection
                            Logger.LogErrorWithSource(GetTraceName(), "CON PFX Failed; Closing:" + this.GetAddress() + ";" + this.GetEndpoint());
                            throw new Exception("CON PFX failed in:" + this.GetAddress() + ";" + this.GetEndpoint());
                        }
                    }
                    else
                    {
                        this.DtOpened = DateTime.MinValue;
                        return;
                    }
                }
                else
                {
                    Logger.LogDebugWithSource(GetTraceName(), "CON OPEN:" + this.GetAddress() + ";" + this.GetEndpoint() + "- already open!");
                }
            }
        }

        /// <summary>
        /// Unlike WriteAll, sends nothing when the connection reports it is not connected, and the
        /// bytes are not kept for a later try.
        /// </summary>
        public void Send(List<byte> bytes)
        {
            if (this.IsConnected())
            {
                this.Write(bytes.ToArray(), 0, bytes.Count);
            }
        }

        private void WriteAll(List<byte> bytes)
        {
            this.Write(bytes.ToArray(), 0, bytes.Count);
        }

        /// <summary>
        /// Makes a single Read of up to 255 bytes and appends only the bytes actually returned; a
        /// TimeoutException is logged and leaves the list unchanged.
        /// </summary>
        public void Receive(List<byte> bytes)
        {
            if (this.IsConnected())
            {
                try
                {
                    byte[] array = new byte[255];
                    int num = this.Read(array, 0, array.Length);
                    byte[] array2 = new byte[num];
                    Array.Copy(array, array2, num);
                    bytes.AddRange(array2);
                }
                catch (System.TimeoutException)
                {
                    Logger.LogWarnWithSource(GetTraceName(), "Attemptingg to read past valid data, socket" + this.GetEndpoint());
                }
            }
        }

        /// <summary>
        /// Defaults for connections that keep no pending data: nothing is received, nothing is
        /// pending and the count is 0.
        /// </summary>
        public virtual int ReceiveImpl(List<byte> bytes)
        {
            return 0;
        }

        public virtual List<byte> GetPendingBytes()
        {
            return new List<byte>();
        }

        public virtual int GetPendingCount()
        {
            return 0;
        }

        /// <summary>
        /// Writes are serialized by _writeLock. The call counter and activity time are updated and
        /// the bytes traced before WriteImpl runs, so they change even when WriteImpl throws.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            bool bFlag = false;
            lock (this._writeLock)
            {
                this._WriteImplCallCounter++;
                this.DtLastActivity = DateTime.Now;
                bFlag = true;

                Logger.LogBytesWithSource(GetTraceName(), "=x\t" + GetUniqueId() + " writing:" + count.ToString("000#") + " [" + BinaryText.FormatBytesSeparated(buffer, Math.Min(this.maxTraceHLen, count), ";"));

                this.WriteImpl(buffer, offset, count);
            }
            if (bFlag == false)
            {
                Logger.LogWarn("Impossible to write (" + count.ToString() + ")");
            }
        }

        /// <summary>
        /// DtLastActivity changes only when ReadImpl returns bytes, so reads that return 0 do not
        /// count as activity for the idle simulation.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            this._ReadImplCallCounter++;
            int nRet = this.ReadImpl(buffer, offset, count);
            if (nRet > 0) {
                this.DtLastActivity = DateTime.Now;
                Logger.LogBytesWithSource( GetTraceName(), "=>\t" + GetUniqueId() + " received:" + nRet.ToString("000#") + " [" + BinaryText.FormatBytesSeparated(buffer, nRet, ";"));
            }
            return nRet;
        }
                	
        /// <summary>
        /// With force set, the suffix exchange and CloseImpl run even when IsConnected reports
        /// false. A failed suffix exchange is only logged; the transport is closed and DtOpened
        /// reset either way.
        /// </summary>
        private void CloseCore(bool force)
        {
            lock (this._openCloseLock)
            {
                if (force || this.IsConnected())
                {
                    Logger.LogDebugWithSource(GetTraceName(), "CON SUFFIX " + this.GetAddress() + ";" + this.GetEndpoint() + "-tx for " + this.CONNSUFFIX.Length + " break=" + force.ToString());
                    if (!SendAndExpect(Media.cSUFFIX, this.CONNSUFFIX_TYPE, this.CONNSUFFIX, this.CONNSUFFIX_RES, CONNPfxSfxTimeoutMs))
                    {
                        Logger.LogWarnWithSource(GetTraceName(), "CON SUFFIX for - Failed " + this.GetAddress() + ";" + this.GetEndpoint() + "-rx");
                    }
                    this.CloseImpl(); //close connection
                    this.DtOpened = DateTime.MinValue;
                    return;               
                }
                else
                {
                    Logger.LogDebugWithSource( GetTraceName(), "CON SUFFIX for " + this.GetAddress() + ";" + this.GetEndpoint() + " not performed as connection is closed" );
                }
            }
        }

        public void Disconnect()
        {
            this.CloseCore(false);
        }

        public void Close2(bool force)
        {
            this.CloseCore(force);
        }

        public void SetConnectionTimeout(int timeoutMs)
        {
            this._connectionTmoMs = timeoutMs;
        }

        public int GetConnectionTimeout()
        {
            return this._connectionTmoMs;
        }

		public void SetTimeout(int timeoutMs)
		{
			this.SetTimeoutImpl(timeoutMs);
		}

		public void SetReceiveTimeout(int timeoutMs)
		{
			this.SetReadTimeoutImpl(timeoutMs);
		}

        /// <summary>
        /// Stores the connection string, then passes its media subtype and parsed parameters to
        /// ApplyMediaSettings. Both parts must be non-empty, otherwise the failure is logged and an
        /// exception thrown, with _connectionString already replaced.
        /// </summary>
        public void Initialize(string connectionString)
        {
            this._connectionString = connectionString;
            string media = MediaTypeParser.GetMediaSubtype(connectionString);
            string mediaString = MediaTypeParser.GetMediaParameterText(connectionString);
            if (!string.IsNullOrEmpty(media) && !string.IsNullOrEmpty(mediaString))
            {
                Dictionary<string, string> parameters = MediaTypeParser.ParseParameters(mediaString);
                ApplyMediaSettings(media, parameters); //set up special attributes
            }
            else
            {
                Logger.LogErrorWithSource(GetTraceName(), "Failed to obtain manadtory connection string parameters on string: " + connectionString + "Use format such as: xMedia=\"xX;yParA=zz;yParB=vv;\" or upperProtocol://lowerProtocol:Interface;key=value;....");
                throw new Exception("Failed to obtain manadtory connection string parameters on string: " + connectionString + "Use format such as: xMedia=\"xX;yParA=zz;yParB=vv;\" or upperProtocol://lowerProtocol:Interface;key=value;....");
            }
        }

    }
}
