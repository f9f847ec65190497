/*
 * Collects trace lines from any thread and passes them to a set of listeners through a background
 * writer thread. Callers go through WriteLogEntry or its Log* wrappers, which check the per-level
 * flags set by a filter string. WriteTrace then formats a timestamped line and appends it to a
 * shared queue under _queueMutex. WriteLoop moves queued lines into a write queue and calls
 * Output, which hands them to listeners, flushes them and feeds the monitor callback. Output runs
 * once more than 500 ms have passed since the last output, or at once when a flush marker is
 * queued or more than 255 lines wait. Shutdown stops the loop through the enabled flag, drains
 * what is left and closes the listeners, while SynchConsoleMode bypasses the queue and prints
 * directly.
 */
namespace App.Logging
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using App.Text;
    using Messages2;
#endregion
    //
    //----------------------------------------------------------------------------
    /// <summary>
    ///  class that exposes logging facilities
    ///  provides the following:
    ///  a. Named channels for direction of logging messages
    ///  b. Diagnostic counters per logging type
    ///  c. Supports N listeners simultaneously ( default DefaultTraceListener )
    ///  d. Cached calls to reduce file hit rate 
    ///   		( calls are cached and written out only if enough time has passed since last write )
    /// </summary>
    public partial class Logger
    {

        public delegate void MonitorCallback(string s);
        /// <summary>
        /// Called by WriteTrace before a line is queued. rawLineCount already includes this line,
        /// lineCount counts only accepted lines, and deltaMs is the gap since the previous accepted
        /// line. Returning false discards the line, and the message may be rewritten through the
        /// ref parameter.
        /// </summary>
        public delegate bool TraceFilterCallback(int rawLineCount, int lineCount, double deltaMs, DateTime time, string symbol, ref string message);
        /// <summary>
        /// When true, WriteTrace prints each line with Console.WriteLine while holding the queue
        /// mutex, and never queues it or starts the writer thread. Such lines never reach listeners
        /// or the monitor callback.
        /// </summary>
        public static bool SynchConsoleMode = false;
        /// <summary>
        /// Format passed to DateTime.ToString by FormatTimestamp. Filter letters L and S replace
        /// it, and Q sets it to null, which switches to time elapsed since start.
        /// </summary>
        private static string _timestampFormat = StringTable.mw();
        /// <summary>
        /// Indexed by (int)LogLevel, so its order must match the enum. WriteLogEntry indexes it
        /// unchecked, so every enum value needs an entry here.
        /// </summary>
        private static string[] LogSymbols = new string[]
            { StringTable.mX(), StringTable.mx(), StringTable.mY(), StringTable.my(), StringTable.mZ(), StringTable.mz(), StringTable.NA(), StringTable.Na(), StringTable.NB() };

        private static MonitorCallback _monitorCb = null;
        private static Logger.TraceFilterCallback _traceFilterCb = null;

        /// <summary>
        /// A line whose symbol is found in this text by IndexOf is followed in the queue by the
        /// flush marker, so the writer thread outputs it without waiting for the 500 ms timer.
        /// </summary>
        private static string ImmediateFlushTypes = StringTable.Nb();

        #region Public properties

        /// <summary>
        /// Each value is used as an index into _typeEnabled, _diagCounters and LogSymbols.
        /// </summary>
        public enum LogLevel { Fatal, Error, Warn, App, Info, Debug, Msg, Gen, Bytes };
        public const string cFlushImmediately = "<:fsh:>";
        /// <summary>
        /// For this long after type initialization, WriteLogEntry prints levels other than Debug
        /// even when their flag is off.
        /// </summary>
        public const int ciStartUpPeriodMs = 2500;

        /// <summary>
        /// Per-level print flags. EnableType, DisableType and IsTypeEnabled check indexes against
        /// this length, so values outside it are ignored or reported as disabled.
        /// </summary>
        private static bool[] _typeEnabled = new bool[13];
        /// <summary>
        /// Per-level count of WriteLogEntry calls made while logging is enabled, whether or not the
        /// line was printed.
        /// </summary>
        private static int[] _diagCounters = new int[13];
        /// <summary>
        /// Raised by each Enabled = true and by each SetFilters call that gets past the disabling
        /// checks.
        /// </summary>
        private static int _EnableCount = 0;
        /// <summary>
        /// Lines formatted by WriteTrace after the filter callback accepted them. WriteLogEntry
        /// compares it with _lineCountAbsTimeStampPrinted.
        /// </summary>
        private static int _lineCount = 0;
        /// <summary>
        /// Every WriteTrace call, including calls whose lines the filter callback discards.
        /// </summary>
        private static int _rawLineCount = 0;
        /// <summary>
        /// Threshold for the next absolute-timestamp line; WriteLogEntry raises it by 199 each time
        /// it is passed.
        /// </summary>
        private static int _lineCountAbsTimeStampPrinted = 0;
        /// <summary>
        /// Master switch checked by every entry point. It is also the loop condition of the writer
        /// thread, so clearing it ends WriteLoop.
        /// </summary>
        private static bool _enabled = false;
        /// <summary>
        /// Set by filter letter T, which adds the milliseconds since the previous line to each
        /// line. SetFilters never clears it.
        /// </summary>
        private static bool _deltaMs = false;
        private static bool _continous_flush = false;

        /// <summary>
        /// When true, Output flushes each listener right after delivery and before the monitor
        /// callback. When false, the flush comes after the write queue is cleared. In both modes
        /// every listener is flushed on each Output.
        /// </summary>
        public static bool ContinuousFlush
        {
            get { return _continous_flush; }
            set { _continous_flush = value; }
        }

        /// <summary>
        /// WriteLoop outputs buffered lines only when more than this many milliseconds have passed
        /// since the last Output, unless a marker or backlog forces it sooner.
        /// </summary>
        public const int _cNormalFlushRateMs = 500;
        /// <summary>
        /// Starts at MinValue so the first timer check in WriteLoop passes at once.
        /// </summary>
        private static DateTime _dtLastFlush = DateTime.MinValue;

        private static LogFacade _deprecatedAdapter = new LogFacade();

        /// <summary> AppName (as described in config file), added to TraceHeader ( if not empty)
        /// </summary>
        private static string _appName = StringTable.GetString2();

        public static string AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        /// <summary>   shows if tracing is enabled at all
        /// </summary>
        public static bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Setting true only raises the counter and does not start the writer thread, which
                // starts with the first queued line.
                if (value)
                {
                    _EnableCount++;
                }
                else
                {
                    // Only a change from true to false calls Shutdown, which joins the writer
                    // thread and closes the listeners; setting false while already false does
                    // nothing else.
                    if (_enabled)
                    {
                        Shutdown();
                    }
                }
                _enabled = value;
            }
        }

        /// <summary>
        /// Captured at type initialization. It is the base of the startup window in WriteLogEntry
        /// and of relative timestamps in FormatTimestamp.
        /// </summary>
        private static DateTime _dtStart = DateTime.Now;
        /// <summary>
        /// Cleared by the first WriteLogEntry call for a disabled level made after the startup
        /// window; it never becomes true again.
        /// </summary>
        private static bool _startup = true;

        /// <summary>
        /// The last filter given to SetFilters, after its prefix replacements.
        /// </summary>
        public static string TraceFilter { get { return _traceFilter; } }

        /// <summary>
        /// Remembered by non-temporary SetFilters calls so RestoreOriginalFilters can reapply it
        /// after ApplyTemporaryFilters.
        /// </summary>
        private static string _originalFilters = StringTable.GetString2();
        private static bool _originalFiltersSet = false;
        /// <summary>
        /// Time of the last accepted line; WriteTrace measures each line's gap from it.
        /// </summary>
        private static DateTime _dtLastWrite = DateTime.Now;

        #endregion

        public static void SetTraceContext(string traceCtx)
        {
            // WriteTrace uses this value as the source name when the caller passes no object name.
            TraceContext.TraceCtx.Value = traceCtx;
        }

        #region state
        /// <summary>
        /// Enumerated by Output on the writer thread. AddListener, AddFileListener and Output
        /// therefore take _listenerListMutex around every access.
        /// </summary>
        private static List<TraceListener> _listeners = null;
        /// <summary>
        /// Producer side: WriteTrace and DeltaThresholdHelper append to it under _queueMutex, and
        /// WriteLoop empties it.
        /// </summary>
        private static List<LogMessage> _queue = new List<LogMessage>();
        /// <summary>
        /// Consumer side: lines wait here between outputs. WriteLoop fills it under _queueMutex,
        /// and Output, which runs only on the writer thread, reads and clears it.
        /// </summary>
        private static List<LogMessage> _writequeue = new List<LogMessage>();
        //---queue mutex
        private static Mutex _listenerListMutex = new Mutex();
        private static Mutex _queueMutex = new Mutex();

        // writer thread data
        private static Thread _writerTh = null;
        /// <summary>
        /// Set by WriteTrace after each queued line and by Shutdown to wake WriteLoop; the loop
        /// also wakes on its own every 100 ms.
        /// </summary>
        private static AutoResetEvent _tracesToWrite = new AutoResetEvent(false);
        #endregion
        // static methods


        //-- ctors
        static Logger()
        {
            // The list starts with one DefaultTraceListener, so it is never empty before filters
            // add more.
            _listeners = new List<TraceListener>();
            _listeners.Add(new DefaultTraceListener());
        }

        //----------------------------------------------------------------------
        #region (c) chanlogging(adapter)
        // it is just a compatibility adapter
        public static LogFacade DeprecatedAdapter { get { return _deprecatedAdapter; } }
        //----------------------------------------------------------------------
        #endregion
        //----------------------------------------------------------------------
        static StringBuilder _builder = new StringBuilder(2 * 1024);

        /// <summary>
        /// These flags make AddConsoleListener and AddMemoryBufferListener add their listener at
        /// most once. Shutdown does not reset them.
        /// </summary>
        private static bool _tlConsoleAdded = false;
        private static bool _tlMemBufferAdded = false;
        private static global::Messages2.MemoryTraceListener _tlMb = null;

        static string _traceFilter = StringTable.GetString2();
        public static void RestoreOriginalFilters()
        {
            // Does nothing until a non-temporary filter has been applied at least once.
            if (_originalFiltersSet)
            {
                string Filter = _originalFilters;
                SetFilters(false, Filter);
            }
        }

        //===============================================================================
        // some other functions below
        static void SetFilters(bool bAllSet, string Filter)
        {
            // store the original filter set at app startup
            if (!bAllSet)
            {
                // Temporary filters (bAllSet true) leave the remembered original filter untouched.
                _originalFilters = Filter;
                _originalFiltersSet = true;
            }
            // Null or empty disables logging, which also runs Shutdown if logging was enabled.
            if (string.IsNullOrEmpty(Filter))
            {
                Enabled = false;
                return;
            }
            // Each of these four fixed filter texts disables logging in the same way.
            if (Filter == StringTable.GetCachedText545() || Filter == StringTable.lU() || Filter == StringTable.GetString19() || Filter == StringTable.Nf())
            {
                Enabled = false;
                return;
            }

            // Prefixes are matched only at the start of the filter, the last two
            // case-insensitively. The Replace calls then substitute every occurrence,
            // case-sensitively, of the first two texts only.
            if ((Filter.IndexOf(StringTable.Ng()) == 0) ||
                (Filter.ToLower().IndexOf(StringTable.NH()) == 0) ||
                (Filter.ToLower().IndexOf(StringTable.Nh()) == 0))
            {
                Filter = Filter.Replace(StringTable.NH(), StringTable.NI());
                Filter = Filter.Replace(StringTable.Ng(), StringTable.NI());
            }
            // Same prefix-then-replace pattern for a second pair of texts.
            if ((Filter.IndexOf(StringTable.GetString226()) == 0) ||
                (Filter.IndexOf(StringTable.Ni()) == 0))
            {
                Filter = Filter
                    .Replace(StringTable.GetString226(), StringTable.NJ())
                    .Replace(StringTable.Ni(), StringTable.NJ());
            }

            // store filter (incl symbol-expansions) for info query purpose
            if (Filter != null) _traceFilter = Filter;


            _EnableCount++;

            // All level flags are cleared first, so each filter fully redefines which levels
            // print. Listeners and timestamp settings added by earlier filters persist.
            for (int i = 0; i < _typeEnabled.Length; i++)
            {
                _typeEnabled[i] = false;
            }
            bool Plus = true; // Plus = adding types when next one is encountered, minus = removing types

            // Upper-casing makes the letters case-insensitive; characters not listed below are
            // ignored.
            string Upper = Filter.ToUpper();
            for (int index = 0; index < Upper.Length; index++)
                switch (Upper[index])
                {
                    case 'B': // 'Bytes'     - binary data
                        _typeEnabled[(int)LogLevel.Bytes] = Plus;
                        break;
                    case 'F': // 'Fatal'     - fatal errors
                        _typeEnabled[(int)LogLevel.Fatal] = Plus;
                        break;
                    case 'E': // 'Error'
                        _typeEnabled[(int)LogLevel.Error] = Plus;
                        break;
                    case 'W': // 'Warn' - Warning
                        _typeEnabled[(int)LogLevel.Warn] = Plus;
                        break;
                    case 'A': // 'App'    - app traces using Logger.LogApp
                        _typeEnabled[(int)LogLevel.App] = Plus;
                        break;
                    case 'I': // 'Info'   - Info
                        _typeEnabled[(int)LogLevel.Info] = Plus;
                        break;
                    case 'D': // 'Debug'
                        _typeEnabled[(int)LogLevel.Debug] = Plus;
                        break;
                    case 'M': // 'Msg'    - a msg, a lowlevel tracing message
                        _typeEnabled[(int)LogLevel.Msg] = Plus;
                        break;
                    case 'G': // 'Gen'    - General lowlevel trace message
                        _typeEnabled[(int)LogLevel.Gen] = Plus;
                        break;
                    case 'C': // 'Console'  output to console
                        // C ignores Plus and adds the console listener only once.
                        AddConsoleListener();
                        break;
                    case 'O': // default file listener
                        // O adds the default file listener. It has no effect while a file listener
                        // from an earlier call is still active.
                        AddFileListener(StringTable.NG(), false);
                        break;
                    case 'L':
                        _timestampFormat = StringTable.Nj();
                        break;
                    case 'S':
                        _timestampFormat = StringTable.Nj();
                        break;
                    case 'Q':
                        // Null makes FormatTimestamp print time elapsed since start instead of a
                        // clock time.
                        _timestampFormat = null;
                        break;
                    case 'T':
                        // A later '-' does not undo this, since only level letters read Plus.
                        _deltaMs = true;
                        break;
                    case '-': // minus for plus-forthcoming
                        Plus = false;
                        break;
                    case '+': // plus, same as default
                        Plus = true;
                        break;
                    case '!':
                        // Apart from O, which sets _enabled inside AddFileListener, this is the
                        // only letter that enables logging. A filter with neither leaves _enabled
                        // as it was.
                        Enabled = true;
                        break;
                    default:
                        break;
                }
        }

        /// <summary>   enables specific trace type
        /// </summary>
        public static void EnableType(Logger.LogLevel t)
        {
            // Values at or beyond the array length are silently ignored.
            if ((int)t < _typeEnabled.Length)
            {
                _typeEnabled[(int)t] = true;
            }
        }

        /// <summary>   resets diag counters
        /// </summary>
        public static void ResetDiagCounters()
        {
            for (int i = 0; i < _diagCounters.Length; i++)
            {
                _diagCounters[i] = 0;
            }
        }
        /// <summary>   gets diag counter
        /// </summary>
        public static int GetDiagCount(Logger.LogLevel t)
        {
            // No bounds check: a cast value of 13 or more throws IndexOutOfRangeException.
            return _diagCounters[(int)t];
        }
        /// <summary>   checks if tracetype supported
        /// </summary>
        public static bool IsTypeEnabled(LogLevel t)
        {
            return ((int)t < _typeEnabled.Length) && _typeEnabled[(int)t];
        }
        //

        public static void AddListener(TraceListener tl)
        {
            // The mutex keeps the list from changing while Output enumerates it on the writer
            // thread; a change during enumeration would throw InvalidOperationException.
            _listenerListMutex.WaitOne();
            _listeners.Add(tl);
            _listenerListMutex.ReleaseMutex();
        }

        public static void AddConsoleListener()
        {
            if (!_tlConsoleAdded)
            {
                _tlConsoleAdded = true;
                AddListener(new global::Messages2.ConsoleTraceListener());
            }
        }
        public static void AddMemoryBufferListener()
        {
            if (!_tlMemBufferAdded)
            {
                _tlMemBufferAdded = true;
                _tlMb = new global::Messages2.MemoryTraceListener();
                AddListener(_tlMb);
            }
        }

        private static bool _fileTraceEnabled = false;

        public static void AddFileListener(string fnbase, bool Append)
        {
            // Only the first call takes effect until Shutdown clears _fileTraceEnabled; later
            // calls with another file name are ignored.
            if (!_fileTraceEnabled)
            {
                // Sets the field directly rather than the property, so _EnableCount is not raised.
                // This is how filter letter O turns logging on.
                _enabled = true;
                _fileTraceEnabled = true;
                _listenerListMutex.WaitOne();
                // Any existing FileTraceListener is removed first, so this method leaves a single
                // one in the list.
                _listeners.RemoveAll(l => l is global::Messages2.FileTraceListener);
                _listenerListMutex.ReleaseMutex();

                AddListener(new global::Messages2.FileTraceListener(fnbase, Append));
                //
                string ss = StringTable.NC();
                if (SynchConsoleMode)
                {
                    ss = StringTable.Nc();
                }
                // The header lines go through LogTimestamp, which needs only _enabled (just set)
                // and ignores the level flags.
                LogTimestamp(StringTable.ND());
                LogTimestamp(StringTable.Nd() + DateTime.Now.ToString(StringTable.NE()) + StringTable.Ne() + ss);
            }
        }
        public static string GetMemoryBufferLine(int max)
        {
            // Returns an empty string when no memory buffer listener was added.
            if (_tlMemBufferAdded && _tlMb != null)
            {
                return _tlMb.GetBufferedText(max);
            }
            return string.Empty;
        }
        /// <summary>
        /// Monitor delegate implementation, a function used 
        /// to report new trace lines.
        ///
        /// the monitor delegate is called with each written trace line.
        ///
        /// </summary>
        /// <param name="mdm">  delegate/function for UI output of tracelines </param>
        public static void SetMonitorCallback(MonitorCallback mdm)
        {
            // The callback receives each line's text on the writer thread during Output, after the
            // listeners. Lines printed in SynchConsoleMode never reach it.
            _monitorCb = mdm;
        }
        public static void SetMonitorCallbackFor(string ss, MonitorCallback mdm)
        {
            _monitorCb = mdm;
            // The filter is applied as a non-temporary one, so it also replaces the remembered
            // original.
            ApplyFilters(ss);
        }
        /// <summary>
        /// sets a filter that may change or discard each trace line
        /// </summary>
        /// <param name="mdm"></param>
        public static void SetTraceFilterCallback(TraceFilterCallback mdm)
        {
            _traceFilterCb = mdm;
        }

        public static void InitializeWithFilter(string filter, string AppName)
        {
            // Applies the filter without adding a file listener of its own.
            _appName = AppName;
            ApplyFilters(filter);
        }

        /// <summary>
        ///  Initial logging process startup method
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="AppName"></param>
        /// <param name="fname"></param>
        public static void Initialize(string filter,
            string AppName,
            string fname)
        {
            // Records whether an explicit file name produced a file listener, so the default file
            // is not added as well.
            bool UVFileOutLogging = false;
            _appName = AppName;
            // filter must not be null, since Replace is called on it. The NF text is removed
            // before the filter is applied.
            SetFilters(false, filter.Replace(StringTable.NF(), StringTable.GetString2()));

            // fname counts only if it is longer than two characters and differs from one fixed
            // text.
            if (!string.IsNullOrEmpty(fname) && fname.Length > 2 && fname != StringTable.Nf())
            {
                AddFileListener(fname, true); // log = file
                UVFileOutLogging = true;
            }

            // In case 'O' was requested and no file was given, add the default file listener
            if ((filter.IndexOf('O') > -1) && !UVFileOutLogging)
            {
                AddFileListener(StringTable.NG(), true); // log = file
            }
        }
        /// <summary>   sets the trace filter.
        /// </summary>
        /// <param name="f"> direction of logging </param>
        public static void ApplyFilters(string f)
        {
            // Non-temporary: also becomes the filter RestoreOriginalFilters goes back to.
            SetFilters(false, f);
        }

        /// <summary>   sets a filter without replacing the original one
        /// </summary>
        /// <param name="f"> direction of logging </param>
        public static void ApplyTemporaryFilters(string f)
        {
            // Temporary: the remembered original filter stays unchanged.
            SetFilters(true, f);
        }
        /// <summary>   disables a tracetype.
        /// </summary>
        public static void DisableType(Logger.LogLevel t)
        {
            if ((int)t < _typeEnabled.Length)
            {
                _typeEnabled[(int)t] = false;
            }
        }


        /// <summary>
        /// Lines reach only listeners that implement IUpgradeListener. Other TraceListeners, such
        /// as the initial DefaultTraceListener, are only flushed by Output.
        /// </summary>
        private static void Output(IUpgradeListener LLMsg)
        {
            foreach (var item in _writequeue)
            {
                LLMsg.NotifyFinished(item);
            }
        }
        private static void FlushTraceListener(TraceListener Listener)
        {
            // In non-continuous mode the flush is done later, in Output, after the write queue is
            // cleared.
            if (_continous_flush)
            {
                Listener.Flush();
            }
        }
        private static void MemmonitorDisplay()
        {
            // Called only when a monitor callback is set, so _monitorCb is not null here.
            foreach (var item in _writequeue)
            {
                _monitorCb(item.message);
            }
        }

        private static void Output()
        {
            // The listener mutex is held for the whole delivery so the list cannot change
            // mid-enumeration. The finally block releases it even if a listener throws.
            _listenerListMutex.WaitOne();
            try
            {
            foreach (TraceListener Listener in _listeners)
            {
                if (Listener is IUpgradeListener)
                {
                    Output((Listener as IUpgradeListener));
                }
            }
            foreach (TraceListener Listener in _listeners)
            {
                FlushTraceListener(Listener);
            }
            if (_monitorCb != null)
            {
                MemmonitorDisplay();
            }
            // Cleared only after the listeners and the monitor callback have seen every line. No
            // _queueMutex is needed because only the writer thread fills and reads this queue.
            _writequeue.Clear();
            // Restarts the 500 ms timer that WriteLoop checks.
            _dtLastFlush = DateTime.Now;
            if (!_continous_flush)
            {
                foreach (TraceListener Listener in _listeners)
                {
                    Listener.Flush();
                }
            }
            }
            finally
            {
                _listenerListMutex.ReleaseMutex();
            }
        }

        static void WriteLoop()
        {
            bool boutput = false;
            bool bImmediateFlush = false;
            bool ForcedTimeFlush = false;
            bool FlushConsole = false;
            int iQCount = 0;
            int iWQCount = 0;
            // Shutdown clears _enabled and then sets the event, so the loop ends within one pass.
            while (Enabled)
            {
                // Waits up to 100 ms; the result is true when WriteTrace or Shutdown set the
                // event.
                FlushConsole = _tracesToWrite.WaitOne(100, false);
                _queueMutex.WaitOne();
                // Queue sizes are read under the mutex and used below as a snapshot.
                iQCount = _queue.Count;
                iWQCount = _writequeue.Count;
                _queueMutex.ReleaseMutex();
                bImmediateFlush = false;
                // Pending lines make the pass proceed even after a timeout, so buffered lines are
                // eventually written without a new signal.
                if ((iQCount > 0) || (iWQCount > 0))
                {
                    FlushConsole = true;
                    if (iWQCount > 255)
                    {
                        bImmediateFlush = true;
                    }
                }

                if (FlushConsole)
                {
                    boutput = false;
                    ForcedTimeFlush = false;
                    _queueMutex.WaitOne();

                    if ((iQCount > 0) || (iWQCount > 0))
                    {
                        // Example: with the last flush 600 ms ago, 600 > 500 sets ForcedTimeFlush.
                        if (DateTime.Now.Subtract(_dtLastFlush).TotalMilliseconds > _cNormalFlushRateMs)
                        {
                            ForcedTimeFlush = true;
                        }
                        foreach (LogMessage item in _queue)
                        {
                            // Marker lines are not copied to the write queue; they only force an
                            // immediate output.
                            if (item.message.IndexOf(StringTable.NK()) == 0)
                            {
                                bImmediateFlush = true;
                            }
                            else
                            {
                                _writequeue.Add(item);
                            }
                        }

                        _queue.Clear();
                        // Without a forced output, lines stay in _writequeue. A line queued 100 ms
                        // after a flush waits for a later pass once 500 ms have passed.
                        if ((ForcedTimeFlush && _writequeue.Count > 0) || bImmediateFlush)
                        {
                            boutput = true;
                        }
                    }
                    // Released before Output, so producers are not blocked while listeners do
                    // their I/O.
                    _queueMutex.ReleaseMutex();

                    if (boutput)
                    {
                        Output();
                    }
                    Thread.Sleep(1);
                }
            }
            // After the loop ends, remaining lines except markers are moved over and written, so
            // lines queued before Shutdown are not lost.
            _queueMutex.WaitOne();
            _writequeue.AddRange(_queue.FindAll(item => item.message.IndexOf(StringTable.NK()) != 0));
            _queue.Clear();
            _queueMutex.ReleaseMutex();
            Output();   // write any remaining queue items
        }

        static void WriterThreadStart()
        {
            // Called by WriteTrace while it holds _queueMutex, so the null check and the creation
            // cannot run twice at the same time. Shutdown sets the field back to null after Join.
            if (_writerTh == null)
            {
                _writerTh = new Thread(new ThreadStart(WriteLoop));
                _writerTh.Start();
            }
        }

        static public string FormatTimestamp(DateTime d)
        {
            // With a format, the given time is printed as a clock time.
            if (_timestampFormat != null)
            {
                return d.ToString(_timestampFormat);
            }
            else
            {
                // Both values are converted to UTC so the difference does not depend on the
                // DateTime kind. Example: 90.5 s after start yields Days 0, Hours 0, Minutes 1,
                // Seconds 30 and Milliseconds 500.
                TimeSpan ts = d.ToUniversalTime().Subtract(_dtStart.ToUniversalTime());
                return (string.Format(StringTable.Nk(), ts.Days, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds));
            }
        }

        //-----------------------------------------------------------------------------
        private static bool WriteTrace(string object_name, DateTime d, string symbol, string msg)
        {
            // Carries the gap so the helper's instance methods can be passed to Array.ForEach
            // below.
            DeltaThresholdHelper wtrace = new DeltaThresholdHelper();
            bool bret = true;
            string on = StringTable.GetString2();
            // The explicit object name wins, then the trace context value, then a fixed default
            // text.
            if (!string.IsNullOrEmpty(object_name))
            {
                on = object_name;
            }
            else
            {
                on = TraceContext.TraceCtx.Value ?? StringTable.GetString2();
                if (string.IsNullOrEmpty(on))
                {
                    on = StringTable.GetString2();
                }
            }

            // Counted before the filter callback, so discarded lines are included.
            _rawLineCount++;
            // Callers pass d in UTC, and the result is the gap in milliseconds since the previous
            // accepted line.
            wtrace.deltaMs = d.Subtract(_dtLastWrite.ToUniversalTime()).TotalMilliseconds;
            if (_traceFilterCb != null)
            {
                bret = _traceFilterCb(_rawLineCount, _lineCount, wtrace.deltaMs, d, symbol, ref msg);
                // A discarded line leaves _lineCount, _dtLastWrite and the queue unchanged.
                if (!bret)
                {
                    // Filter says discard this trace - e.g. an excessive trace level
                    return bret;
                }
            }

            // Held until after _dtLastWrite is updated. Queue appends, the shared static _builder,
            // _lineCount and _dtLastWrite are all used only under this mutex.
            _queueMutex.WaitOne();

            // For a gap over 1100 ms, notice lines go in before the traced line. Example: for
            // 20000 ms, the 5000 and 15000 thresholds each add a notice, then the gap line, then
            // two alerts.
            if (wtrace.deltaMs > 1.1 * 1000)
            {
                var dy = new double[] { 5 * 1000, 15 * 1000, 30 * 1000 };
                Array.ForEach(dy, wtrace.QueueDelayNotice);
                _queue.Add(new LogMessage(StringTable.GetString2(), StringTable.NL() + wtrace.deltaMs.ToString(StringTable.GetString264()) + StringTable.GetString40()));
                Array.ForEach(dy, wtrace.QueueDelayAlert);
            }

            _builder.Length = 0;
            _builder.Append(
                    FormatTimestamp(d));
            if (_deltaMs)
            {
                // The (int) cast truncates, so 9999.3 prints as 9999. A gap above 9999.4 gets a
                // fixed text instead of a number.
                if (wtrace.deltaMs > 9999.4)
                {
                    _builder.Append(StringTable.Nl());
                }
                else
                {
                    _builder.Append(StringTable.GetString191() + ((int)wtrace.deltaMs).ToString(StringTable.LookupString999()));
                }
            }
            _builder.Append(symbol);
            _builder.Append(msg);
            // Counts accepted lines; WriteLogEntry compares it with the absolute-timestamp
            // threshold.
            _lineCount++;

            if (!SynchConsoleMode)
            {
                _queue.Add(new LogMessage(on, _builder.ToString()));
                // Lines whose symbol is listed in ImmediateFlushTypes are followed by the marker
                // that makes WriteLoop output at once.
                if (ImmediateFlushTypes.IndexOf(symbol) >= 0)
                {
                    _queue.Add(new LogMessage(on, StringTable.NK()));
                }
                WriterThreadStart();
            }
            else
            {
                // Written synchronously under the queue mutex, so console lines from different
                // threads do not interleave.
                Console.WriteLine(_builder.ToString());
            }
            _builder.Length = 0;
            _dtLastWrite = d;
            _queueMutex.ReleaseMutex();
            if (!SynchConsoleMode)
            {
                // Signalled after the mutex is released, so the woken writer thread can take it at
                // once.
                _tracesToWrite.Set();
            }

            return bret;
        }
        //=============================================================================
        /// <summary>   writes general diag line
        /// </summary>
        public static void LogGeneral(string msg)
        {
            if (_enabled)
            {
                WriteLogEntry(StringTable.GetString2(), Logger.LogLevel.Gen, msg);
            }
        }

        /// <summary>   writes general diag string with id
        /// </summary>
        public static void LogGeneral(string id, string msg)
        {
            if (_enabled)
            {
                WriteLogEntry(id, Logger.LogLevel.Gen, msg);
            }
        }
        /// <summary>   writes general diag string with id 
        /// </summary>
        public static void LogGeneralIf(bool bon, string object_name, string msg)
        {
            // The only check here is bon; WriteLogEntry still drops the line when logging is
            // disabled.
            if (bon)
            {
                WriteLogEntry(object_name, Logger.LogLevel.Gen, msg);
            }
        }
        //
        ///<remarks> writes a conditional diagnostic log line </remarks>
        public static void WriteLogEntry(string object_name, Logger.LogLevel t, string msg)
        {

            if (_enabled)
            {
                // Indexed without a bounds check; only values of the enum are expected.
                bool bprint = _typeEnabled[(int)t];
                if (object_name == null)
                {
                    object_name = StringTable.GetString2();
                }
                // Interlocked because any thread may call this without a lock. Lines that are not
                // printed are still counted.
                System.Threading.Interlocked.Increment(ref _diagCounters[(int)t]);


                // During the first 2500 ms, disabled levels other than Debug still print. Example:
                // Info disabled, a call at 1000 ms prints; a call at 3000 ms clears _startup and
                // is not printed.
                if (_startup && !bprint)
                {
                    if (DateTime.Now.Subtract(_dtStart).TotalMilliseconds > ciStartUpPeriodMs)
                    {
                        _startup = false;
                    }
                    else if (t != Logger.LogLevel.Debug)
                    {
                        bprint = true;
                    }
                }
                if (bprint)
                {
                    // The absolute timestamp follows only lines the filter callback accepted.
                    if (WriteTrace(object_name, DateTime.Now.ToUniversalTime(), LogSymbols[(int)t], msg))
                    {
                        // avoid too many absolute timestamps, print them, if necessary, earlier then regular internval
                        if (_lineCount > _lineCountAbsTimeStampPrinted)
                        {
                            _lineCountAbsTimeStampPrinted += 199;
                            // Written through WriteTrace directly, so it ignores the level flags.
                            WriteTrace(object_name, DateTime.Now.ToUniversalTime(), StringTable.mz(), StringTable.NM() +
                                    DateTime.Now.ToUniversalTime().ToString(StringTable.Nm()) + StringTable.NN() +
                                    DateTime.Now.ToString(StringTable.Nm()) + StringTable.Nn());
                        }
                    }
                }
            }
        }

        /// <summary>State the time explicitly.
        /// This is useful if code that has been executed earlier wants 
        /// to output its trace with the time it happened.
        /// </summary>
        public static void WriteLogEntryAt(DateTime d, Logger.LogLevel t, string msg)
        {
            // Unlike WriteLogEntry, there is no startup window, no counter and no absolute
            // timestamp line.
            if (_enabled && _typeEnabled[(int)t])
            {
                WriteTrace(StringTable.GetString2(), d.ToUniversalTime(), LogSymbols[(int)t], msg);
            }
        }

        //----
        // level verbose & general - added for shortness
        /// <summary>   writes general tracemsg
        /// </summary>
        public static void LogTimestamp(string msg)
        {
            // Needs only _enabled: the level flags, counters and startup window do not apply.
            if (_enabled)
            {
                WriteTrace(StringTable.GetString2(), DateTime.Now.ToUniversalTime(), StringTable.NO(), msg);
            }
        }
        /// <summary>   adds bytes trace msg
        /// </summary>
        public static void LogBytes(string s)
        {
            // These wrappers depend on WriteLogEntry for the enabled and level checks.
            WriteLogEntry(StringTable.GetString2(), LogLevel.Bytes, s);
        }
        /// <summary>   adds Fatal trace msg
        /// </summary>
        public static void LogFatal(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Fatal, msg);
        }
        /// <summary>   adds Error trace msg
        /// </summary>
        public static void LogError(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Error, msg);
        }
        public static void LogErrorMessage(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Error, msg);
        }
        /// <summary>   adds warning trace msg
        /// </summary>
        public static void LogWarn(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Warn, msg);
        }
        public static void LogWarnAlt(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Warn, msg);
        }
        public static void LogWarnSecondary(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Warn, msg);
        }
        /// <summary>   adds info trace msg
        /// </summary>
        public static void LogInfo(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Info, msg);
        }
        public static void LogInfoAlt(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Info, msg);
        }
        /// <summary>   adds dbg trace msg
        /// </summary>
        public static void LogDebug(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Debug, msg);
        }
        /// <summary>   adds verb trace msg
        /// </summary>
        public static void LogMsg(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Msg, msg);
        }
        /// <summary>   adds general msg
        /// </summary>
        public static void LogGen(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Gen, msg);
        }
        /// <summary>   app trace msg
        /// </summary>
        public static void LogApp(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.App, msg);
        }
        //----------------------------------------------------------------------
        public static void LogWithSource(string id, string msg)
        {
            if (_enabled)
            {
                // Like LogTimestamp, this ignores the level flags and only needs _enabled.
                WriteTrace(id, System.DateTime.Now.ToUniversalTime(), StringTable.NO(), msg);
            }
        }
        /// <summary>   adds general bytes trace msg
        /// </summary>
        public static void LogBytesWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Bytes, msg);
        }
        /// <summary>   adds general Fatal trace msg
        /// </summary>
        public static void LogFatalWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Fatal, msg);
        }
        /// <summary>   adds general Error trace msg
        /// </summary>
        public static void LogErrorWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Error, msg);
        }
        public static void LogInfoWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Info, msg);
        }
        /// <summary>   adds general warning trace msg
        /// </summary>
        public static void LogWarnWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Warn, msg);
        }
        public static void LogWarnAltWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Warn, msg);
        }
        public static void LogWarnSecondaryWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Warn, msg);
        }
        /// <summary>   adds general info trace msg
        /// </summary>
        public static void LogInfoAltWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Info, msg);
        }
        /// <summary>   adds general dbg trace msg
        /// </summary>
        public static void LogDebugWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Debug, msg);
        }
        /// <summary>   adds general verb trace msg
        /// </summary>
        public static void LogMsgWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Msg, msg);
        }
        /// <summary>   adds specific general msg
        /// </summary>
        public static void LogGenWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.Gen, msg);
        }
        /// <summary>   app trace msg with id
        /// </summary>
        public static void LogAppWithSource(string id, string msg)
        {
            WriteLogEntry(id, LogLevel.App, msg);
        }

        public static void LogGenAndConsole(string msg)
        {
            WriteLogEntry(StringTable.GetString2(), LogLevel.Gen, msg);
            // The console write happens even when logging is disabled.
            Console.WriteLine(msg);
        }

        /// <summary>	General clean up routine.
        /// Stops writer thread, sends remaining messages, flushes and closes all listeners.
        /// </summary>
        public static void Shutdown()
        {
            // stop writer thread 
            _enabled = false;
            // _enabled is already false, so the woken loop exits. Join waits for its final drain
            // of the queue.
            if (_writerTh != null)
            {
                _tracesToWrite.Set();
                _writerTh.Join();
                _writerTh = null;
            }
            // Listeners are flushed and closed but stay in the list. No mutex is taken here; the
            // writer thread, if it was running, has already been joined.
            foreach (TraceListener listener in _listeners)
            {
                listener.Flush();
                listener.Close();
            }
            // Lets a later AddFileListener call add a new file listener.
            _fileTraceEnabled = false;
        }

        /// <summary>
        /// Its methods append to _queue directly and run only from WriteTrace while _queueMutex is
        /// held.
        /// </summary>
        private sealed class DeltaThresholdHelper
        {
            public double deltaMs;

            internal void QueueDelayNotice(double threshold)
            {
                // Appends one notice for each threshold the gap exceeds.
                if (deltaMs > threshold)
                {
                    _queue.Add(new LogMessage(StringTable.GetString2(), StringTable.Vo()));
                }
            }

            internal void QueueDelayAlert(double threshold)
            {
                // Same threshold test as QueueDelayNotice, applied after the gap line has been
                // queued.
                if (deltaMs > threshold)
                {
                    _queue.Add(new LogMessage(StringTable.GetString2(), StringTable.Vo()));
                }
            }
        }
    }
}
