/*
 * Defines an abstract byte-stream connection whose public Open, Close, Read and Write wrap
 * transport-specific Impl methods, adding byte traces, activity timestamps, call counters and
 * optional simulated faults. Open calls OpenImpl and then runs a prefix handshake through
 * PrefixSuffixHandler, closing and throwing if the expected reply never arrives; Close runs the
 * suffix handshake before CloseImpl, and both hold _openMediaStateLock. During a handshake the
 * event handler is parked in _restingEventH, so MakeDelegateCall only traces a warning instead of
 * calling it. The exception count is kept through SafeAddToSum under a mutex, and ApplyMedia
 * splits a connection string with MediaFactory before handing type and parameters to
 * ApplyMediaImpl.
 */
namespace Norvinia.Media
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Text;
    using System.Threading;
    using System.Net.Sockets;
    using System.Linq;
    using Norvinia.Conversions;
    using Norvinia.Diagnostics;

    /// <summary>
    /// Subclasses supply the transport through the abstract query and Impl members; callers are
    /// meant to use the public wrappers, which add the locking, tracing and fault simulation around
    /// each Impl call.
    /// </summary>
    public abstract class IMediaInterface
    {

        /// <summary>
        /// Codes delivered to the registered handler through MakeDelegateCall;
        /// GetMediaEventCodeName turns each one into display text for traces.
        /// </summary>
        public enum eventCode
        {
            NONE,
            CONNECTED,
            RX_BYTES,
            TX_BYTES,
            DISCONNECTED,
            EXCEPTION,
            RX_EXCEPTION,
            TX_EXCEPTION,
            CONNECTION_LOST,
            UPSTREAM_RVCID_RCVD
        };

        /// <summary>
        /// MakeDelegateCall passes the media instance itself as sender.
        /// </summary>
        public delegate void eventHandler(object sender, eventCode code);
        /// <summary>
        /// The active handler, read and replaced only under _callBackLock; PrefixSuffixHandler sets
        /// it to null for the length of a handshake and restores it afterwards.
        /// </summary>
        protected IMediaInterface.eventHandler eventH;
        /// <summary>
        /// Holds the active handler while a handshake runs; the finally block in
        /// PrefixSuffixHandler moves it back into eventH and clears it.
        /// </summary>
        protected IMediaInterface.eventHandler _restingEventH;
        /// <summary>
        /// Incremented through SafeAddToSum by ReportException; Open and a handshake that sends
        /// bytes set it straight back to zero.
        /// </summary>
        protected int _exceptionCount;
        /// <summary>
        /// Rebuilt for each handshake expect phase from the expected reply, then fed one received
        /// byte at a time.
        /// </summary>
        public WMatch CONNPfxSfxExpectMatcher;
        protected DateTime DtCreated;
        /// <summary>
        /// Cache for GetUniqueMediaConnectionId; while it is null or empty the id is rebuilt from
        /// GetUniqueConnectionId on the next call.
        /// </summary>
        public string UniqueMCI { get; set; } = "";

        public abstract string GetMediaName();
        public abstract string GetUniqueConnectionId();
        public abstract bool IsTextHandshakeSelected();
        /// <summary>
        /// Polled by the handshake expect loop before each one-byte Read, so the loop never blocks
        /// inside ReadImpl waiting for data.
        /// </summary>
        public abstract bool IsDataToReadAvailable();
        /// <summary>
        /// Gates Open, CloseMedia (unless forced), WriteList and ReadList.
        /// </summary>
        public abstract bool IsOpen();

        /* Provide implementation specific open and close calls.
         */
        protected abstract void OpenImpl();
        /// <summary>
        /// Called only from Write, inside _writeLock.
        /// </summary>
        protected abstract void WriteImpl(byte[] buf, int offset, int count);
        /// <summary>
        /// Called only from Read; the count it returns is passed through ApplyReceivedByteErrors
        /// with the requested count as the upper bound.
        /// </summary>
        protected abstract int ReadImpl(byte[] buf, int offset, int count);
        /// <summary>
        /// Called by CloseMedia after the suffix handshake has been tried, whether or not it
        /// succeeded.
        /// </summary>
        protected abstract void CloseImpl();
        /// <summary>
        /// Receives the media type and the parameter map that ApplyMedia parsed from the connection
        /// string.
        /// </summary>
        protected abstract void ApplyMediaImpl(string mediaType, Dictionary<string, string> parms);


        protected string _connectionString = "";
        /// <summary>
        /// Created unowned; it serializes every SafeAddToSum call, and a waiter gives up after 10
        /// seconds.
        /// </summary>
        protected Mutex _safeAddToSumMutex = new Mutex(false);
        /// <summary>
        /// Guards eventH and _restingEventH; MakeDelegateCall holds it for the whole callback, so
        /// SetEventHandler on another thread waits until a running callback returns.
        /// </summary>
        protected object _callBackLock = new object();

        /// <summary>
        /// Caps how many bytes of each transmit are hex-dumped to the trace; received bytes are
        /// dumped in full.
        /// </summary>
        public int maxTraceHLen = 1000;
        /// <summary>
        /// RVCID detection in CheckRVCIDBytesReceive only runs when this is false.
        /// </summary>
        public bool ConnectionOutBound = true;
        protected string _usedMediaConnectionString = "";

        /// <summary>
        /// Stays empty until CheckRVCIDBytesReceive finds the bytes between the start and end
        /// words.
        /// </summary>
        public string RVCID = "";
        /// <summary>
        /// For prefix and suffix, the plain field is what gets sent, _RES is the reply to wait for,
        /// and _TYPE picks the encoding: "X" parses hex, "T" sends text followed by a separate
        /// carriage return, "H" or "HT" sends text alone, and empty or "None" skips the handshake.
        /// </summary>
        public string CONNPREFIX = "";
        public string CONNPREFIX_RES = "";
        public string CONNPREFIX_TYPE = "T";
        public string CONNSUFFIX = "";
        public string CONNSUFFIX_RES = "";
        public string CONNSUFFIX_TYPE = "T";
        /// <summary>
        /// The expect loop in PrefixSuffixHandler uses this field as its deadline; the
        /// expectTimeoutMs argument only decides whether waiting happens at all.
        /// </summary>
        public int CONNPfxSfxTimeoutMs = 5000;

        /// <summary>
        /// Scanned for the substrings "idle", "ReadImpl" and "WriteImpl"; empty or null disables
        /// every simulated exception.
        /// </summary>
        public string cfgSimExceptionMode = "";
        /// <summary>
        /// With N above zero, a ReadImpl check throws when the read call counter is a multiple of
        /// N; zero disables it.
        /// </summary>
        public int cfgSimReadExceptionCallCount = 0;
        public int cfgSimWriteExceptionCallCount = 0;
        /// <summary>
        /// Idle simulation needs at least this many milliseconds since DtLastActivity and fires at
        /// most once per cfgSimIdleExceptionFreqS seconds.
        /// </summary>
        public int cfgSimIdleExceptionInactMs = 0;
        public int cfgSimIdleExceptionFreqS = 15;
        /// <summary>
        /// Both counters rise by one per Write or Read call and drive every modulus test in the
        /// simulation code.
        /// </summary>
        protected int _WriteImplCallCounter = 0;
        protected int _ReadImplCallCounter = 0;
        /// <summary>
        /// Written by the ReadImpl check only when it does not throw; a check whose counter equals
        /// this value does not throw.
        /// </summary>
        protected int _lastSeenReadImplCallCounter = 0;
        /// <summary>
        /// Refreshed by Open, every Write and every Read that returns bytes; the idle simulation
        /// measures inactivity from it.
        /// </summary>
        protected DateTime DtLastActivity = DateTime.MinValue;
        protected DateTime DtLastSimInactExc = DateTime.MinValue;

        /// <summary>
        /// Master switch for ApplyReceivedByteErrors; the three counts below apply only while it is
        /// true.
        /// </summary>
        public bool cfgSimRxByteErrorsEnabled = false;
        public int cfgSimRxByteErrorModifiedMsgCount = 0; // a modification to one byte in every Nth received message such that the resulting message length is the same
        public int cfgSimRxByteRandomByteAddedMsgCount = 0; // addition of a Random byte in every Nth received message such that the received message length is incremened by 1
        public int cfgSimRxByteRemovedMsgCount = 0; // removal of a byte in every Nth received message such that the resulting message length is decremented by 1
        /// <summary>
        /// One generator picks the positions to modify, remove or insert and the value of an
        /// inserted byte.
        /// </summary>
        private readonly Random _rng = new Random();

        // RVCID Byte Detection Globals
        protected byte[] cidBuffer = new byte[128];
        /// <summary>
        /// Number of bytes stored so far in cidBuffer; it never exceeds the buffer's 128 slots.
        /// </summary>
        protected int cidBytesRead = 0;
        /// <summary>
        /// Position in cidBuffer just after the last byte of the start word, which is where the
        /// RVCID text begins.
        /// </summary>
        protected int cidStartIndex = -1;
        /// <summary>
        /// Set to the index within the current receive buffer, not within cidBuffer, of the byte
        /// that completed the end word.
        /// </summary>
        protected int cidEndIndex = -1;
        /// <summary>
        /// Neither matcher is assigned in this class, so both must be set before inbound bytes
        /// reach CheckRVCIDBytesReceive.
        /// </summary>
        protected WMatch cidWordMatchStart;
        protected WMatch cidWordMatchEnd;
        protected bool cidStartReceived = false;
        protected bool cidEndReceived = false;

        // Accounting
        protected long totalBytesRead = 0;
        /// <summary>
        /// Stored by SetConnTimeout; no method in this class reads it.
        /// </summary>
        protected int _connectionTmoMs = 0;

        // Automic Flags
        private object _writeLock = new object();

        public IMediaInterface()
        {
            DtCreated = default(DateTime);
        }

        public void SetUsedMediaConnectionString(string v)
        {
            _usedMediaConnectionString = v;
        }
        public string GetUsedMediaConnectionString()
        {
            return _usedMediaConnectionString;
        }

        /// <summary>
        /// Any value outside the listed codes maps to "unknown".
        /// </summary>
        public string GetMediaEventCodeName(IMediaInterface.eventCode v)
        {
            switch (v)
            {
                case IMediaInterface.eventCode.NONE:
                    return "none";
                case IMediaInterface.eventCode.CONNECTED:
                    return "Connected";
                case IMediaInterface.eventCode.RX_BYTES:
                    return "Receiving";
                case IMediaInterface.eventCode.TX_BYTES:
                    return "Transmitting";
                case IMediaInterface.eventCode.DISCONNECTED:
                    return "Disconnected";
                case IMediaInterface.eventCode.EXCEPTION:
                    return "Exception Occured";
                case IMediaInterface.eventCode.RX_EXCEPTION:
                    return "Unspecified Receive Exception";
                case IMediaInterface.eventCode.TX_EXCEPTION:
                    return "Unspecified Transmit Exception";
                case IMediaInterface.eventCode.CONNECTION_LOST:
                    return "Connection Lost";
                case IMediaInterface.eventCode.UPSTREAM_RVCID_RCVD:
                    return "Upstream RVCID Received";
                default:
                    return "unknown";
            }
        }

        public string GetMediaRVCID()
        {
            return RVCID;
        }

        /// <summary>
        /// Copies each received byte into cidBuffer and feeds it to the start matcher until the
        /// start word completes, then to the end matcher; when the end word completes, the bytes
        /// between the two words are decoded as UTF-8 into RVCID. Example: if the start word
        /// completes on the third stored byte, cidStartIndex is 3; if a two-byte end word completes
        /// when cidBytesRead reaches 9, the text is 9 - 3 - 2 = 4 bytes starting at index 3.
        /// </summary>
        protected void CheckRVCIDBytesReceive(byte[] buf)
        {
            bool rVal = false;

            if (!ConnectionOutBound)
            {
                // Entry needs fewer than 127 stored bytes, while the per-byte check below stops
                // only at 128, so a buffer arriving at 126 can still fill both remaining slots.
                if (cidBytesRead < 127)
                { // ok to continue accumulating receive bytes even if we are still looking for both or one or the other of the RVCID Words
                    for (int counter = 0; counter < buf.Length; counter++)
                    {
                        if (cidBytesRead < 128)
                        {
                            cidBuffer[cidBytesRead++] = buf[counter];
                            // After the start word is seen, each byte goes to the end matcher;
                            // after the end word is seen, bytes are still stored and matched but
                            // RVCID is no longer changed.
                            if (!cidStartReceived) // then we are looking for the start word of the RVCID
                            {
                                rVal = cidWordMatchStart.CheckNextByte(buf[counter]);
                                if (!cidStartReceived) // we've seen the whole start word or not at all
                                {
                                    if (rVal)
                                    { // start word detected, save position and wait for the end word
                                        Norvinia.Diagnostics.Trace.Info("RVCID Check " + GetUniqueConnectionId() + " Word Start Detected.");
                                        cidStartReceived = true;
                                        cidStartIndex = cidBytesRead;
                                    }
                                }
                            }
                            else
                            {
                                rVal = cidWordMatchEnd.CheckNextByte(buf[counter]);
                                if (!cidEndReceived) // if both are detected, rVal will still be false due to this check.
                                {
                                    if (rVal)
                                    { // end word detected, harvest the received byte digits in between the start word and the end word, then stop.
                                        Norvinia.Diagnostics.Trace.Info("RVCID Check " + GetUniqueConnectionId() + " Word Stop Detected.");
                                        // The length subtracts the end word so only the bytes
                                        // between the words are decoded.
                                        string curString = System.Text.Encoding.UTF8.GetString(cidBuffer, cidStartIndex, cidBytesRead - cidStartIndex - cidWordMatchEnd.GetLength());
                                        RVCID = curString;
                                        cidEndReceived = true;
                                        cidEndIndex = counter;
                                        Norvinia.Diagnostics.Trace.Info("RVCID Check " + GetUniqueConnectionId() + " Upsttream RVCID Located: " + curString + ".");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds the id once from GetUniqueConnectionId with '/' turned into '~' and caches it;
        /// backslashes become '~' on every return, including for a value set directly through
        /// UniqueMCI. If GetUniqueConnectionId returns null the cache stays empty and is retried
        /// next call.
        /// </summary>
        public string GetUniqueMediaConnectionId()
        {
            if (string.IsNullOrEmpty(UniqueMCI))
            {
                UniqueMCI = "";

                if (GetUniqueConnectionId() != null)
                {
                    // Utilize the overrided media-name from the media's implementation.
                    UniqueMCI += GetUniqueConnectionId().Replace("/", "~");
                }
            }
            return UniqueMCI.Replace(@"\", "~");
        }

        /// <summary>
        /// Short alias used as the tag on every trace line in this class.
        /// </summary>
        public string GetCID()
        {
            return GetUniqueMediaConnectionId();
        }



        /// <summary>
        /// One method with three modes, all under the mutex: addVal 0 with divVal above 99000
        /// resets loc to zero; divVal above zero returns loc / divVal after adding addVal, so
        /// divVal 1 reads the value; divVal 0 only adds. Example: with loc 3, (0, 1) returns 3 and
        /// (1, 0) makes loc 4 and returns 0. On a mutex timeout loc is untouched and 0 is returned.
        /// </summary>
        public int SafeAddToSum(ref int loc, int addVal, int divVal)
        {

            // wait for the mutex to open but never wait more than 10 secs
            bool b = _safeAddToSumMutex.WaitOne(10000, false);

            int rVal = 0;
            if (b)
            {
                loc += addVal;
                if (addVal == 0 && divVal > 99000)
                {
                    loc = 0; // reset
                }
                else if (divVal > 0)
                {
                    // Integer division truncates: loc 250 with divVal 100 returns 2.
                    rVal = loc / divVal; // return percent % addVal/divVal   loc is always zero in this case.	
                }
                _safeAddToSumMutex.ReleaseMutex();
            }
            else
            {
                Norvinia.Diagnostics.Trace.Fatal(GetCID(), "SafeAddToSum Failed to get Handle on Mutex!");
            }
            return rVal;
        }

        public void ReportException()
        {
            ReportException(IMediaInterface.eventCode.EXCEPTION, "");
        }

        /// <summary>
        /// Traces the count as it was before this exception, so the first exception logs 0, then
        /// increments it and reports the code to the handler.
        /// </summary>
        public void ReportException(IMediaInterface.eventCode code, string excDescription)
        {
            int negOne = SafeAddToSum(ref _exceptionCount, 0, 1);
            Norvinia.Diagnostics.Trace.Error(GetCID(), "InetMedia Exception # " + GetUniqueMediaConnectionId() + ":" + negOne.ToString() + ":" + ((int)code).ToString() + ":" + excDescription);
            SafeAddToSum(ref _exceptionCount, 1, 0);
            MakeDelegateCall(code);
        }


        /// <summary>
        /// Reads the count through SafeAddToSum with add 0 and divide 1, so the read is taken under
        /// the same mutex as the increments.
        /// </summary>
        public int GetExceptionCount()
        {
            int noOpp = SafeAddToSum(ref _exceptionCount, 0, 1);
            return noOpp;
        }

        /// <summary>
        /// Exceptions thrown by the handler are traced and swallowed, so they never reach the code
        /// that raised the event; with no handler hooked, only a warning is traced.
        /// </summary>
        public void MakeDelegateCall(IMediaInterface.eventCode codeArg)
        {
            lock (_callBackLock)
            {
                if (eventH != null)
                {
                    try
                    {
                        eventH(this, codeArg);
                    }
                    catch (Exception ex2)
                    {
                        Norvinia.Diagnostics.Trace.Error(GetCID(), "MakeMediaDelegateCall Exception: for Event: " + codeArg.ToString() + ". " + ex2.Message);
                    }
                }
                else
                {
                    Norvinia.Diagnostics.Trace.Warn(GetCID(), "MakeMediaDelegateCall() EventH is null!: for Event: " + codeArg.ToString() + " of Media: " + GetMediaName());
                }
            }
        }

        public void SetEventHandler(IMediaInterface.eventHandler func)
        {
            lock (_callBackLock)
            {
                eventH = func;
            }
        }

        /// <summary>
        /// Takes the same lock as the setter, so it returns false for the whole time a handshake
        /// has parked the handler.
        /// </summary>
        public bool IsEventHandlerHooked
        {
            get
            {
                bool val = false;
                lock (_callBackLock)
                {
                    val = (eventH != null);
                }
                return val;
            }
        }


        /// <summary>
        /// Frames the simulated-fault line with marker lines and a leading blank line so it stands
        /// out in the trace.
        /// </summary>
        protected void writeSimulatedExceptionToTrace(string addstr)
        {
            Norvinia.Diagnostics.Trace.NMIWrite(GetCID(), "");
            Norvinia.Diagnostics.Trace.NMIWrite(GetCID(), "" + GetCID() + ":SimulatingException:");
            Norvinia.Diagnostics.Trace.NMIWrite(GetCID(), "" + GetCID() + ": " + addstr + ": " + ((cfgSimExceptionMode != null) ? cfgSimExceptionMode : "[Null]"));
            Norvinia.Diagnostics.Trace.NMIWrite(GetCID(), "" + GetCID() + ":SimulatingException:");
        }

        /// <summary>
        /// The method argument selects which check runs; the checks throw InvalidOperationException
        /// and otherwise return without effect.
        /// </summary>
        protected void checkThrowSimulatedException(string method, byte[] buf, int offset, int count)
        {
            // For debug purposes, allow method of forcing 'periodic' exceptions...
            if (!string.IsNullOrEmpty(this.cfgSimExceptionMode))
            {
                bool doThrow = false;

                if (method == "GetQueueDepth")
                {
                    if (cfgSimIdleExceptionInactMs > 0                // Idle Ex ms was set and
                        && (cfgSimExceptionMode.IndexOf("idle") > -1))   // we are in Idle Ex mode
                    {
                        // With DtLastActivity still at MinValue, the elapsed time is huge, so the
                        // inactivity test passes.
                        if (System.DateTime.Now.Subtract(DtLastActivity).TotalMilliseconds > cfgSimIdleExceptionInactMs)  // must be inact for at least N Ms
                        {
                            // DtLastSimInactExc starts at MinValue, so the first idle check that
                            // passes the inactivity test always throws.
                            if (DateTime.Now.Subtract(DtLastSimInactExc).TotalSeconds > cfgSimIdleExceptionFreqS)    // but only simulate once per N seconds
                            {
                                DtLastSimInactExc = DateTime.Now;
                                this.writeSimulatedExceptionToTrace("GetQueueDepth(idle)");
                                throw new InvalidOperationException("Always throw an inactivity timeout exception in Idle Ex Sim mode.");
                            }
                        }
                    }
                }
                else if (method == "ReadImpl")
                {
                    if (cfgSimExceptionMode.IndexOf("ReadImpl") > -1)
                    {
                        // Example with N 4: counter 8 throws unless 8 was already recorded as last
                        // seen; because a throw skips the recording below, a repeat check at the
                        // same counter throws again.
                        if (cfgSimReadExceptionCallCount > 0 && ((_ReadImplCallCounter % cfgSimReadExceptionCallCount) == 0) && (_lastSeenReadImplCallCounter != _ReadImplCallCounter))
                        {
                            doThrow = true;
                        }
                        if (doThrow)
                        {
                            this.writeSimulatedExceptionToTrace("ReadImpl");
                            throw new InvalidOperationException("InetMedia Simulated Exception in ReadImpl!");
                        }
                    }
                    _lastSeenReadImplCallCounter = _ReadImplCallCounter;
                }
                else if (method == "WriteImpl")
                {
                    if (cfgSimExceptionMode.IndexOf("WriteImpl") > -1)
                    {
                        // No last-seen guard here: every check made while the write counter is a
                        // multiple of N throws.
                        if (cfgSimWriteExceptionCallCount > 0 && ((_WriteImplCallCounter % cfgSimWriteExceptionCallCount) == 0))
                        {
                            doThrow = true;
                        }
                        if (doThrow)
                        {
                            this.writeSimulatedExceptionToTrace("InetMedia Simulated Exception in WriteImpl!");
                            throw new InvalidOperationException("InetMedia Simulated Exception in WriteImpl!");
                        }
                    }
                }
            }
        }

        // Returns resulting msgLen possibly with one byte in that returned range modified such that
        // the contents of the new message range differs from the original msgLen bytes
        // or has one more byte inserted with a rand() value, or has one fewer byte with an arbitrary byte removed
        // never returns any value > maxMsgLen
        protected int ApplyReceivedByteErrors(byte[] buf, int offset, int msgLen, int maxMsgLen)
        {
            // Nothing changes when simulation is off or nothing was read, including a zero or
            // negative count. The three faults run in order modify, remove, add, so when the
            // counter is a multiple of several counts they stack in one call.
            if (cfgSimRxByteErrorsEnabled && msgLen > 0)
            {
                if (cfgSimRxByteErrorModifiedMsgCount > 0 && ((_ReadImplCallCounter % cfgSimRxByteErrorModifiedMsgCount) == 0))
                {
                    int modIdx = offset + _rng.Next(msgLen);
                    // XOR with 0xAA always changes the byte while keeping the length.
                    buf[modIdx] = (byte)(buf[modIdx] ^ 0xAA);
                    this.writeSimulatedExceptionToTrace("ApplyReceivedByteErrors(modified-msg): modIdx=" + (modIdx - offset).ToString() + " applied.");
                }
                // Requiring more than one byte keeps at least one byte in the message.
                if (cfgSimRxByteRemovedMsgCount > 0 && ((_ReadImplCallCounter % cfgSimRxByteRemovedMsgCount) == 0) && (msgLen > 1))
                {
                    int remIdx = offset + _rng.Next(msgLen);
                    // Shifts the tail left over the removed byte; the old last byte stays in the
                    // buffer past the new length.
                    for (int i = remIdx; i < offset + msgLen - 1; ++i)
                    {
                        buf[i] = buf[i + 1];
                    }
                    msgLen--;
                    this.writeSimulatedExceptionToTrace("ApplyReceivedByteErrors(removed-msg): remIdx=" + (remIdx - offset).ToString() + " applied and new msgLen=" + msgLen.ToString() + ".");
                }
                // Requiring msgLen below maxMsgLen keeps the grown message within the caller's
                // requested count.
                if (cfgSimRxByteRandomByteAddedMsgCount > 0 && ((_ReadImplCallCounter % cfgSimRxByteRandomByteAddedMsgCount) == 0) && (msgLen < maxMsgLen))
                {
                    // Next(msgLen + 1) allows insertion after the last byte. Example: msgLen 4 and
                    // addIdx offset + 1 move bytes 1 to 3 into 2 to 4, put a random byte at 1 and
                    // return 5.
                    int addIdx = offset + _rng.Next(msgLen + 1);
                    for (int i = (offset + msgLen); i > addIdx; --i)
                    {
                        buf[i] = buf[i - 1];
                    }
                    buf[addIdx] = (byte)_rng.Next(256);
                    msgLen++;
                    this.writeSimulatedExceptionToTrace("ApplyReceivedByteErrors(added-msg rndbyte): addIdx=" + (addIdx - offset).ToString() + " applied and new msgLen=" + msgLen.ToString() + ".");
                }
            }
            return msgLen;
        }

        public void SetConnectionString(string str)
        {
            _connectionString = str;
        }

        public string GetConnectionString()
        {
            return _connectionString;
        }

        public DateTime DtOpened = DateTime.MinValue;

        /// <summary>
        /// Sends the value in the chosen encoding, then reads one byte at a time until the expect
        /// matcher completes or the timeout passes. Returns true when no handshake is configured or
        /// no reply is expected, and false only when an expected reply times out. Exceptions from
        /// Write or Read propagate, but the finally block still restores the handler.
        /// </summary>
        public bool PrefixSuffixHandler(string txOrRx, string handshakeType, string value, string expect, int expectTimeoutMs)
        {
            bool rVal = true;
            if (string.IsNullOrEmpty(handshakeType) || handshakeType == "None")
            {
                return true; // no pfx or sfx handshake is enabled.
            }
            lock (_callBackLock)
            {
                _restingEventH = eventH;
                eventH = null;
            }

            try
            {
            // Short pause before the first handshake byte is sent.
            Thread.Sleep(10);
            if (value.Length > 0)
            {
                Norvinia.Diagnostics.Trace.Debug(GetCID(), "Media: " + GetMediaName() + "/" + GetUniqueConnectionId() + " Applying " + txOrRx + " ");
                _exceptionCount = 0;
                string valCpy = value;
                if (handshakeType == "X")
                {
                    writeBuffer(new List<byte>(Norvinia.Conversions.TypeConverter.GetBytesFromHexString(valCpy)));
                }
                else if (handshakeType == "T")
                {
                    // "~r" and "~R" become carriage return and "~n" becomes line feed; any "~"
                    // left after that becomes the literal text "~n~r", because the replacement is
                    // not applied again. Example: "AT~r" sends "AT" plus CR, and "A~B" sends
                    // "A~n~rB".
                    valCpy = valCpy.Replace("~r", "\r").Replace("~R", "\r").Replace("~n", "\n").Replace("~", "~n~r");
                    writeBuffer(new List<byte>(System.Text.Encoding.UTF8.GetBytes(valCpy)));
                    writeBuffer(new List<byte>(System.Text.Encoding.UTF8.GetBytes("\r")));
                }
                else if (handshakeType == "H" || handshakeType == "HT")
                {
                    valCpy = valCpy.Replace("~r", "\r").Replace("~R", "\r").Replace("~n", "\n").Replace("~", "~n~r");
                    writeBuffer(new List<byte>(System.Text.Encoding.UTF8.GetBytes(valCpy)));
                }
                Thread.Sleep(5); // minimal time delay btw Tx and Rx handshakes
            }
            // The wait runs only when both an expected reply and a positive timeout are given;
            // otherwise rVal stays true.
            if (expect.Length > 0 && expectTimeoutMs > 0)
            {
                Norvinia.Diagnostics.Trace.Debug(GetCID(), "Media: " + GetMediaName() + "/" + GetUniqueConnectionId() + " Applying " + txOrRx + " EXPECT ");
                rVal = false;
                string expCpy = expect;
                // Text types get the same escape translation as the sent value so the reply can
                // contain CR and LF.
                if (handshakeType == "H" || handshakeType == "T" || handshakeType == "HT")
                {
                    expCpy = expCpy.Replace("~r", "\r").Replace("~R", "\r").Replace("~n", "\n").Replace("~", "~n~r");
                }

                if (handshakeType == "X")
                {
                    CONNPfxSfxExpectMatcher = new WMatch(Norvinia.Conversions.TypeConverter.GetBytesFromHexString(expCpy));
                }
                else if (handshakeType == "H" || handshakeType == "HT")
                {
                    CONNPfxSfxExpectMatcher = new WMatch(expCpy);
                }
                else if (handshakeType == "T")
                {
                    CONNPfxSfxExpectMatcher = new WMatch(expCpy);
                }
                //Especially for suffix (where a disconnect might also be hapening), as soon as we see what we meant to see, we've received
                //the expected thing, and it doesn't matter if we see more bytes (like, protocol responses after the ETX?) , as long as they don't mess up our expected input first!!!
                byte[] loopBackResp = new byte[2];
                // Holds elapsed milliseconds since the wait began, compared against
                // CONNPfxSfxTimeoutMs.
                int respLen = 0;
                DateTime dttm = DateTime.Now;
                int read = 0;
                do
                {
                    // Each byte goes through Read, so handshake bytes count toward the read
                    // counter and can receive simulated byte errors.
                    if (IsDataToReadAvailable())
                    {
                        read = Read(loopBackResp, 0, 1);
                        if (read > 0)
                        {
                            // Once the matcher completes, the loop ends, so bytes after the reply
                            // stay unread for the normal receive path.
                            if (CONNPfxSfxExpectMatcher.CheckNextByte(loopBackResp[0]))
                            {
                                rVal = true;
                            }
                        }

                    }
                    respLen = (int)DateTime.Now.Subtract(dttm).TotalMilliseconds;
                    // The 1 ms pause applies only while read is still zero and nothing has matched
                    // yet.
                    if (read == 0 && !rVal && respLen < CONNPfxSfxTimeoutMs)
                    {
                        Thread.Sleep(1);
                    }
                } while (respLen < CONNPfxSfxTimeoutMs && !rVal);
            }
            }
            finally
            {
            // Runs even when the handshake throws, so the handler is never left parked.
            lock (_callBackLock)
            {
                eventH = _restingEventH;
                _restingEventH = null;
            }
            }
            return rVal;
        }

        /// <summary>
        /// Serializes Open against Close, so a handshake in one cannot overlap the other.
        /// </summary>
        private readonly Object _openMediaStateLock = new Object();

        /// <summary>
        /// If the media is already open only a trace is written; if OpenImpl leaves it closed,
        /// DtOpened is reset and the call returns without error. A failed prefix handshake closes
        /// the media and throws.
        /// </summary>
        public void Open()
        {
            lock (_openMediaStateLock)
            {
                DtOpened = DateTime.Now;
                DtLastActivity = DateTime.Now;
                Norvinia.Diagnostics.Trace.Debug(GetCID(), "Open " + GetMediaName() + "/" + GetUniqueConnectionId());
                _exceptionCount = 0;
                if (!IsOpen())
                {
                    OpenImpl();
                    if (IsOpen())
                    {
                        DtOpened = DateTime.Now;

                        if (!PrefixSuffixHandler("prefix", CONNPREFIX_TYPE, CONNPREFIX, CONNPREFIX_RES, CONNPfxSfxTimeoutMs))
                        {
                            // Close re-enters _openMediaStateLock on the same thread, which the
                            // lock permits, and tries the suffix handshake before CloseImpl.
                            Close();
                            Norvinia.Diagnostics.Trace.Error(GetCID(), "Media ConnectionPrefix FAILED ... Closing..." + GetMediaName() + "/" + GetUniqueConnectionId());
                            throw new Exception("Open Of Media: " + GetMediaName() + "/" + GetUniqueConnectionId() + ".");
                        }
                    }
                    else
                    {
                        DtOpened = DateTime.MinValue;
                        return;
                    }
                }
                else
                {
                    Norvinia.Diagnostics.Trace.Debug(GetCID(), "Open " + GetMediaName() + "/" + GetUniqueConnectionId() + " Failed! Was Already Open!");
                }
            }
        }

        /// <summary>
        /// Sends nothing when the media is closed.
        /// </summary>
        public void WriteList(List<byte> buf)
        {
            if (IsOpen())
            {
                Write(buf.ToArray<byte>(), 0, buf.Count);
            }
        }

        /// <summary>
        /// Used by the handshake and skips the IsOpen check that WriteList makes.
        /// </summary>
        private void writeBuffer(List<byte> buf)
        {
            Write(buf.ToArray(), 0, buf.Count);
        }

        /// <summary>
        /// Appends at most 255 bytes per call. A TimeoutException is traced and swallowed, leaving
        /// buf unchanged; other exceptions propagate.
        /// </summary>
        public void ReadList(List<byte> buf)
        {
            if (IsOpen())
            {
                try
                {
                    byte[] readbuf = new byte[255];
                    int read = Read(readbuf, 0, readbuf.Length);
                    byte[] b = new byte[read];
                    Array.Copy(readbuf, b, read);
                    buf.AddRange(b);
                }
                catch (TimeoutException)
                {
                    Norvinia.Diagnostics.Trace.Warn(GetCID(), "TimeoutException returned by " + GetUniqueConnectionId());
                }
            }
        }
        // Overide this in child connection if you only accept input with certian commands (like LD30270D!!)
        public virtual int WriteToInput(List<byte> buf)
        {
            return 0;
        }

        // Mutex write is here!                                 
        public void Write(byte[] buf, int offset, int count)
        {
            bool write_succeeded = false;

            // Serializes the counter, timestamp, trace and WriteImpl, so concurrent writers never
            // interleave their bytes.
            lock (_writeLock)
            {
                _WriteImplCallCounter++;
                DtLastActivity = DateTime.Now;

                write_succeeded = true;

                // The hex dump is cut at maxTraceHLen bytes while WriteImpl still sends all count
                // bytes.
                Norvinia.Diagnostics.Trace.Bytes(GetCID(), "TX Bytes " + GetUniqueMediaConnectionId() + " " + count.ToString("00#") + " [" + TypeConverter.BytesToSpacedHexStringByLen(buf, Math.Min(maxTraceHLen, count), " "));
                WriteImpl(buf, offset, count);

            }

            if (!write_succeeded)
            {
                Norvinia.Diagnostics.Trace.Warn("Minor Exception:  Write() Failed for " + count.ToString() + " bytes: Rxed Another Write Request!");
            }
        }

        // Mutex read is here!
        public int Read(byte[] buf, int offset, int count)
        {
            // Incremented before ReadImpl, so the modulus checks in ApplyReceivedByteErrors see
            // this call's number.
            _ReadImplCallCounter++; // start at 1

            int read = ReadImpl(buf, offset, count);

            // Passing count as the upper bound keeps an inserted byte within the range the caller
            // asked for.
            read = ApplyReceivedByteErrors(buf, offset, read, count);

            // Reads that return nothing neither refresh DtLastActivity nor write a trace.
            if (read > 0)
            {
                DtLastActivity = DateTime.Now;

                Norvinia.Diagnostics.Trace.Bytes(GetCID(), "RX Bytes " + this.GetUniqueMediaConnectionId() + " " + read.ToString("00#") + " [" + TypeConverter.BytesToSpacedHexStringByLen(buf, read, " "));
            }
            return read;
        }

        /// <summary>
        /// forceIt runs the suffix handshake and CloseImpl even when IsOpen reports closed; a
        /// failed suffix only warns and closing goes ahead.
        /// </summary>
        private void CloseMedia(bool forceIt)
        {
            lock (_openMediaStateLock)
            {
                if (forceIt || IsOpen())
                {
                    Norvinia.Diagnostics.Trace.Debug(GetCID(), "Close " + GetMediaName() + " [" + GetUniqueConnectionId() + "] Invoking Suffix Handshake (Expected=" + CONNSUFFIX.Length.ToString() + ") For Media Type: Forceibly: " + forceIt.ToString());
                    if (!PrefixSuffixHandler("suffix", CONNSUFFIX_TYPE, CONNSUFFIX, CONNSUFFIX_RES, CONNPfxSfxTimeoutMs))
                    {
                        Norvinia.Diagnostics.Trace.Warn(GetCID(), "Media ConnectionSuffix FAILED ... Closing..." + GetMediaName() + " " + GetUniqueConnectionId() + ": Suffix Handshake Not Fulfilled!");
                    }
                    CloseImpl();
                    // MinValue marks the media as not opened.
                    DtOpened = DateTime.MinValue;
                }
                else
                {
                    Norvinia.Diagnostics.Trace.Debug(GetCID(), "Close " + GetMediaName() + " [" + GetUniqueConnectionId() + "] No Action Taken: Media Was Not Opened");
                }
            }
        }

        public void Close()
        {
            CloseMedia(false);
        }

        public void SetConnTimeout(int t)
        {
            _connectionTmoMs = t;
        }

        /// <summary>
        /// The connection string is stored before it is checked, so a rejected string still
        /// replaces the previous one; an empty type or parameter part is traced and thrown as an
        /// exception.
        /// </summary>
        public void ApplyMedia(string connection)
        {
            _connectionString = connection;

            string mediaType = MediaFactory.getMediaType(connection);
            string parmString = MediaFactory.getMediaParameterString(connection);

            if (!string.IsNullOrEmpty(mediaType) && !string.IsNullOrEmpty(parmString))
            {
                Dictionary<string, string> parms = MediaFactory.getParameters(parmString);
                ApplyMediaImpl(mediaType, parms);
            }
            else
            {
                Norvinia.Diagnostics.Trace.Error(GetCID(), "Invalid Media Type for ConnectionString: " + connection + ".");
                throw new Exception("ApplyMedia Failed With Invalid Media ConnectionString: " + connection + ".");
            }


        }
    }
}
