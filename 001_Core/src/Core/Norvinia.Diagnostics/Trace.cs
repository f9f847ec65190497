using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;


namespace Norvinia.Diagnostics
{
	/// <summary>
	/// Buffers trace lines written by the calling threads and writes them to the trace targets on a background thread.
	/// </summary>
	public class Trace {
        #region Segment_supporting_response_codes_for_contexts_CODES
        /// <summary>
        /// Sets the trace context of the calling thread. It is used as the channel name of traces written without one.
        /// </summary>
        /// <param name="v"></param>
        public static void SetCtx(string v)
        {
            TraceContext.TraceCtx.Value = v;
        }
        #endregion

        public static bool SynchConsoleMode = false;

		// Known types
		//
		public enum Type { Fatal, Error, Warn, App, Info, Debug, Msg, Gen, Bytes, NMI };


		// Delegate declaration
		//
		public delegate void LineMonitorCb(string e);

		// Delegate declaration
		//
		public delegate bool TraceFilterCb(int totWriteCount,int winWriteCount,double dtMs,DateTime fullTimestamp,string traceClass, ref string message);

		// Delegate declaration
		//
		public delegate void SemanticTraceMonitor(string channel, int tracetype, string message);

		static string debugTimestampFormat = df.gs.ks();
		static string[] traceClassNames = { df.gs.kT(), df.gs.kt(), df.gs.kU(), df.gs.ku(), df.gs.kV(), df.gs.kv(), df.gs.kW(), df.gs.kw(), df.gs.kX(), df.gs.kx() };
		static SemanticTraceMonitor SemCb								= null;
		static LineMonitorCb lineMonitorCb								= null;
		static TraceFilterCb traceFilterCb								= null;
		static string logonIPfragment									= df.gs.kY();
		static int PerThreadClassFilterLen								= 2500;	// filter is applied inside this time limit
		static bool[] DTcls                                             = new bool[13];
		static int[] typesCount                                         = new int[13];
		static int pmTotalCount											=    0,
					totalCount											=    0,
					winCount											=    0,
					traceRateLimit										=  100;
		static bool traceEnabled										=    false,
					timestampTraceStart									=    false,
					BL_exceptionLogger									=    false;
		static bool startHaveConsole                                    =    false;
		static DateTime lastTraceDate                                   = DateTime.MinValue;
		static DepratecatedTraceCompatibilityAdapter compTrace          = new DepratecatedTraceCompatibilityAdapter();
		// Tracing thread management:
		//
		static DateTime tzero                                           = DateTime.Now;    // trace begin timestamp
		static bool LogWarningActive                                    = true;    // during the first PerThreadClassFilterLen ms all classes but Debug are traced
		static string traceFilterMaskRestore                            = df.gs.B();
		static bool traceFilterMaskSpecialOpen                          = false;
		static DateTime pmLastTimestampOfTr                             = DateTime.Now.ToUniversalTime();

		static List<System.Diagnostics.TraceListener> tm                = new List<System.Diagnostics.TraceListener> { new System.Diagnostics.DefaultTraceListener() };		// a list of trace targets
		static List<LogEntry> wb                                        = new List<LogEntry>();	// written by main thread / read by BL thread
		static List<LogEntry> toTr                                      = new List<LogEntry>();	// moved to here by BL thread / read by BL thread		// Background Layer
		// thread synchronizing objects:
		static Mutex BL_DataAccessA                                     = new Mutex();
		static Mutex BL_DataAccessB                                     = new Mutex();// also flushMutex
		static Thread BL_TracingThread                                  = null;        // background layer tracing thread
		static AutoResetEvent BL_SomethingToTrace                       = new AutoResetEvent(false);
		static StringBuilder sb                                         = new StringBuilder(2048);

		/// <summary>
		/// Switches the tracing on or off; switching it off closes the trace.
		/// </summary>
		public static bool Enabled {  get {return traceEnabled;}
			set { if (value==false) { 
					if (traceEnabled)
					Close();
				}
				else
					pmTotalCount++;
				traceEnabled=value;
			}
		}
		static TraceListenerMemoryBuffer memListener                    = null;
		static string traceClass                                        = df.gs.B();
		static string WhatDeviceMaker                                   = df.gs.B();
		/// <summary>
		/// Adds another trace target.
		/// </summary>
		/// <param name="listener"></param>
		public static void AddListener(System.Diagnostics.TraceListener listener) {
			BL_DataAccessB.WaitOne();
			tm.Add (listener);
			BL_DataAccessB.ReleaseMutex();
		}
		static bool UsedConsoleOndle = false;
		/// <summary>
		/// Adds the console as a trace target (only once).
		/// </summary>
		public static void AddListenerConsole() {
			if (UsedConsoleOndle==false) { UsedConsoleOndle = true;
				TraceListenerConsole tlc = new TraceListenerConsole ();
				AddListener (tlc);
			}
		}
		/// <summary>
		/// Adds a file as a trace target (only once), switches the tracing on and writes the trace header.
		/// See also "Configure".
		/// </summary>
		public static void AddListenerFileOutput(string outputFile, bool resetToEmptyFile) {
			if (startHaveConsole==false) {
				traceEnabled = true;
				startHaveConsole = true;
				BL_DataAccessB.WaitOne();
				tm.RemoveAll(l => l is TextWriterTraceListener);
				BL_DataAccessB.ReleaseMutex();
				AddListener (new TextWriterTraceListener (outputFile, resetToEmptyFile));
                string switchingRestOfOutputToConsoleInfo = df.gs.ky();
				if (SynchConsoleMode) { switchingRestOfOutputToConsoleInfo = df.gs.kZ();}
				// Write first trace header as Non Maskable Info trace message.
				NMIWrite (df.gs.kz());
				NMIWrite (df.gs.LA() + System.DateTime.Now.ToString (df.gs.La()) + df.gs.LB() + switchingRestOfOutputToConsoleInfo + df.gs.Lb() + traceClass);
			}
		}


		/// <summary>
		/// Sets the trace class filter and the trace targets.
		/// </summary>
		public static void Configure(string configurationBits,
                                    string traceFilterMask__or__traceFilename,
                                    string traceFile) {
            bool tlis = false;
			WhatDeviceMaker = traceFilterMask__or__traceFilename;
			SetFilter (false,configurationBits.Replace (df.gs.LC(), df.gs.B()));

			if (String.IsNullOrEmpty(traceFile)==false && traceFile.Length>2 && traceFile != df.gs.Lc()) {
				AddListenerFileOutput (traceFile, true);
                tlis = true;
			}

			if (configurationBits.IndexOf ('O') > -1) {
				if (tlis==false) {
					AddListenerFileOutput (df.gs.LD(), true);
				}
			}
		}

		/// <summary>
		/// Enables or disables trace outputs based on the given configuration.
		/// </summary>
		/// <param name="addFilter">whether to append new filter or define the new set</param>
		/// <param name="configurationBits">e.g. "+BFEWAIDMGCO"</param>
		static void SetFilter(bool addFilter, string configurationBits) {

			if (addFilter==false) {
				traceFilterMaskRestore = configurationBits;
				traceFilterMaskSpecialOpen = true;
			}
			if (String.IsNullOrEmpty(configurationBits)) {
				Enabled = false;
				return; }
			if (configurationBits == df.gs.Dr() || configurationBits == df.gs.Kf() || configurationBits == df.gs.j()
                || configurationBits == df.gs.Lc())
			{
				Enabled = false;
				return;
			}

			if (configurationBits.IndexOf (df.gs.Ld()) == 0 || configurationBits.ToLower ().IndexOf (df.gs.LE()) == 0 || configurationBits.ToLower ().IndexOf (df.gs.Le()) == 0) {
				configurationBits = configurationBits.Replace (df.gs.LE(), df.gs.LF());
				configurationBits = configurationBits.Replace (df.gs.Ld(), df.gs.LF());
			}
			if (configurationBits.IndexOf (df.gs.CI()) == 0 || configurationBits.IndexOf (df.gs.Lf()) == 0) {
				configurationBits = configurationBits.Replace(df.gs.CI(), df.gs.LG()).Replace (df.gs.Lf(), df.gs.LG());
			}

			if (configurationBits != null)
				traceClass = configurationBits;

			pmTotalCount++;
			for (int i = 0; i < DTcls.Length; i++) {
				DTcls[i] = false;
			}
			DTcls[(int)Type.NMI] = true;
			
			bool addMode = true;
			string configurationBitsUpper = configurationBits.ToUpper ();
			for (int i = 0; i < configurationBitsUpper.Length; i++) { // foreach char in a string
				switch (configurationBitsUpper [i]) {
				case 'B': DTcls[(int)Type.Bytes] = addMode; break;
				case 'F': DTcls[(int)Type.Fatal] = addMode; break;
				case 'E': DTcls[(int)Type.Error] = addMode; break;
				case 'W': DTcls[(int)Type.Warn] = addMode; break;
				case 'A': DTcls[(int)Type.App] = addMode; break;
				case 'I': DTcls[(int)Type.Info] = addMode; break;
				case 'D': DTcls[(int)Type.Debug] = addMode; break;
				case 'M': DTcls[(int)Type.Msg] = addMode; break;
				case 'G': DTcls[(int)Type.Gen] = addMode; break;
				case 'C': AddListenerConsole (); break;
				case 'O': AddListenerFileOutput (df.gs.LD(), false); break;
				case 'L': debugTimestampFormat = df.gs.Lg(); break;
				case 'S': debugTimestampFormat = df.gs.Lg(); break;
				case 'Q': debugTimestampFormat = null; break;
				case 'T': timestampTraceStart = true; break;
				case '-': addMode = false; break;
				case '+': addMode = true; break;
				case '!': Enabled = true; break;
				default: break;
				}
			}
		}


		#region Helpers_for_Write'ers

		// Writes the entries of a list to a context aware trace target
		//
		static void WriteLineLE(IContextAwareTraceListener tm_,List<LogEntry> le) {

			foreach( object l in le ) {
				tm_.WriteLineLE ((LogEntry)l);
			}
		}

		// Flushes a trace target right after its entries when immediate flushing is on
		//
		static void FlushIfImmediate(System.Diagnostics.TraceListener tm_) {
			if (BL_exceptionLogger) {
				tm_.Flush();
			}
		}

		// Passes the entries of a list to the line monitor
		//
		static void Write_(List<LogEntry> le_) {
			foreach( LogEntry l in le_ ) {
				lineMonitorCb(l.message);
			}
		}


		// Writes the entries of the write buffer to all trace targets
		//
		static void Flush() {
			BL_DataAccessB.WaitOne ();
			try {

			foreach (System.Diagnostics.TraceListener l in tm) {
				// Loop through all trace sinks
				IContextAwareTraceListener cl = l as IContextAwareTraceListener;
				if (cl != null) {
					WriteLineLE (cl, toTr);
				}
			}

			foreach (System.Diagnostics.TraceListener l in tm) {
				FlushIfImmediate (l);
			}

			if (lineMonitorCb != null) {
				Write_ (toTr);
			}

            toTr.Clear();

			lastTraceDate = DateTime.Now;

			if (BL_exceptionLogger == false) {
				foreach (System.Diagnostics.TraceListener l in tm) {
					l.Flush ();
				}
			}
			} finally {
				BL_DataAccessB.ReleaseMutex ();
			}

		}

		// The background thread that writes the buffered entries to the trace targets
		//
		static void BL_Thread() {

			bool haveSomethingToTrace = false;
			bool forceTrace = false;
			bool notifyFlush = false;
			bool wokenUpByTimeout = false;

			int rbCount = 0,
				wbCount = 0;

			while (Enabled==true) {

				wokenUpByTimeout = BL_SomethingToTrace.WaitOne (100, false);	// Auto Reset wait for BL_SomethingToTrace
				BL_DataAccessA.WaitOne ();									// need to access wb
				rbCount = wb.Count;
				wbCount = toTr.Count;
				BL_DataAccessA.ReleaseMutex ();

				forceTrace = false;

				if (rbCount > 0 || wbCount > 0) {		// something to trace?
					wokenUpByTimeout = true;
					if (wbCount > 255) {					// Too much stuff buffered?
						forceTrace = true;
					}
				}

				if (wokenUpByTimeout==true) {

					haveSomethingToTrace = false;
					notifyFlush = false;

					BL_DataAccessA.WaitOne();
					if (rbCount > 0 || wbCount > 0) { // something to trace?
						if (DateTime.Now.Subtract (lastTraceDate).TotalMilliseconds > 500) {
							notifyFlush = true;	// write every N ms
						}
						foreach (LogEntry l in wb) {
							if( l.message.IndexOf (df.gs.LH())==0) {
								forceTrace = true;
							} else {
								toTr.Add (l);
							}
						}
						wb.Clear();
						if ((notifyFlush == true && toTr.Count > 0) || forceTrace == true) {
							haveSomethingToTrace = true;
						}
					}
					BL_DataAccessA.ReleaseMutex ();

					if (haveSomethingToTrace) {
						Flush ();
					}
					System.Threading.Thread.Sleep (1);
				}
			}
			BL_DataAccessA.WaitOne ();
			foreach (LogEntry l in wb) {
				if (l.message.IndexOf (df.gs.LH()) != 0) {
					toTr.Add (l);
				}
			}
			wb.Clear();
			BL_DataAccessA.ReleaseMutex ();
			Flush();
		}

		// Creates a thread that writes buffered output to the trace targets
		//
		static void StartFlushingThread() {
			if (BL_TracingThread == null) {
				BL_TracingThread = new Thread (new ThreadStart (BL_Thread));
				BL_TracingThread.IsBackground = true;
				BL_TracingThread.Start();
			}
		}

		/// <summary>
		/// Formats a trace timestamp; without a timestamp format the time since the trace start is given.
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static string FormatTime(DateTime date) {
			if (debugTimestampFormat!=null) {
				return date.ToString(debugTimestampFormat);
			}
			else {
				TimeSpan ts = date.ToUniversalTime().Subtract(tzero.ToUniversalTime());
				return string.Format(df.gs.Lh(), ts.Days, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
			}
		}
		#endregion


		#region Base_trace_operations
		static bool TimestampAndWrite(string channel, DateTime timestampO, Type traceType, string msg) {
			bool ok = true;

			string traceTypeName = traceClassNames[(int)traceType];
			string logSource=df.gs.B();
			if (String.IsNullOrEmpty (channel)==false) {
				logSource = channel;
			} else {
				logSource = TraceContext.TraceCtx.Value ?? df.gs.B();
				if (String.IsNullOrEmpty (logSource))
					logSource = df.gs.B();
			}
            winCount++;
			double msSinceLastTrace = timestampO.Subtract(pmLastTimestampOfTr).TotalMilliseconds;

			#region Last_chance_to_filter_trace_as_we_want
			if (traceFilterCb != null) {
				ok = traceFilterCb (winCount, totalCount, msSinceLastTrace, timestampO, traceTypeName, ref msg);
				if (ok == false) {
					return false;
				}
			}
			#endregion

			if (SemCb != null) {
				SemCb (logSource, (int)traceType, msg);
			}

			BL_DataAccessA.WaitOne ();		// accesses wb

			if (msSinceLastTrace > 1100)
			{   // long pause since the previous trace: mark it in the trace
				double[] advFilterPerformanceLimits = new double[] { 5000, 15000, 30000 };
				Array.ForEach(advFilterPerformanceLimits, c => { if ( msSinceLastTrace > c )
				{
					wb.Add (new LogEntry (df.gs.B(), df.gs.Td()));
				}});
				wb.Add (new LogEntry (df.gs.B(),
					  df.gs.LI() + msSinceLastTrace.ToString(df.gs.cC()) + df.gs.U()));
				Array.ForEach(advFilterPerformanceLimits, c => { if ( msSinceLastTrace > c )
				{
					wb.Add (new LogEntry (df.gs.B(), df.gs.Td()));
				}});
			}

			sb.Length = 0;
			sb.Append (FormatTime(timestampO));

			#region Do_we_need_ever_Relative_Time_at_begining_or_what?
			if (timestampTraceStart) {
				if (msSinceLastTrace > 9999.4) {
					sb.Append(df.gs.Li());
				} else {
					sb.Append(df.gs.br() + ((int)msSinceLastTrace).ToString(df.gs.hp()));
				}
			}
			#endregion

			sb.Append(traceTypeName);

			sb.Append(msg);

			totalCount++;

			if (SynchConsoleMode == false) {
				wb.Add (new LogEntry (logSource, sb.ToString()));
				if (logonIPfragment.IndexOf (traceTypeName) >= 0) {
					wb.Add (new LogEntry (logSource, df.gs.LH()));
				}
				StartFlushingThread();  // start thread if not started yet & ignores repeating calls
			} else {    // *** CONSOLE MODE
				Console.WriteLine(sb.ToString());
			}

			sb.Length=0;

			// remember it for future offset-time measurements
			pmLastTimestampOfTr = timestampO;

			BL_DataAccessA.ReleaseMutex ();
			if (SynchConsoleMode == false) {
				BL_SomethingToTrace.Set ();		// Notify the write thread
			}

			return ok;
		}
		#endregion

		#region Public_interface
		public static void NMIWrite(string text) { if (Enabled == true) TimestampAndWrite (df.gs.B(), DateTime.Now.ToUniversalTime (), Type.NMI, text); }     // Non Maskable Trace
        #endregion

		#region Easy_to_call_helpers_for_TimestampAndWriters_calling
		public static void WriteLine(string x) {if (Enabled == true) WriteLine(df.gs.B(),Type.Gen,x); }
		public static void WriteLine(string channel, Type traceType, string msgExact) {
			if (Enabled == true) {
                bool traceType_ok = DTcls[(int)traceType];
				if (traceType == Type.NMI) {		// Non Maskable Trace
					traceType_ok = true;
				}

				if (channel == null) channel = df.gs.B();

				Interlocked.Increment (ref typesCount[(int)traceType]);
                #region import_from_Qt T5
                if (LogWarningActive && traceType_ok == false) {
					if (DateTime.Now.Subtract (tzero).TotalMilliseconds > PerThreadClassFilterLen) { // check UP-TIME
						LogWarningActive = false;
					} else if (traceType != Type.Debug) {
						traceType_ok = true;
					}
				}
				#endregion

				if (traceType_ok == false) { // let only OK stuff (class based check)
					return;
				}

				string timeIdentifier = channel;
				DateTime utcTime = DateTime.Now.ToUniversalTime();
				#region Frequency_check
				if (TimestampAndWrite (timeIdentifier, utcTime, traceType, msgExact) != false) {
					if (totalCount > traceRateLimit) {
						traceRateLimit += 199;
						TimestampAndWrite (timeIdentifier, DateTime.Now.ToUniversalTime (), Type.Debug, df.gs.LJ() + DateTime.Now.ToUniversalTime ().ToString (df.gs.Lj()) + df.gs.LK() + DateTime.Now.ToString (df.gs.Lj()) + df.gs.Lk() + totalCount.ToString ());
					}
				}
				#endregion
			}
		}

        #region About_NMIWrite_2
		public static void Bytes(string e)			{ 	WriteLine (df.gs.B(), Type.Bytes, e); }

		public static void Error(string e)			{   WriteLine(df.gs.B(), Type.Error, e);	}

		public static void Warn(string e)			{   WriteLine(df.gs.B(), Type.Warn, e);	}
		public static void Warning(string e)		{	WriteLine(df.gs.B(), Type.Warn, e);	}

		public static void Info(string e)			{	WriteLine(df.gs.B(), Type.Info, e);	}

		public static void Debug(string e)			{	WriteLine(df.gs.B(), Type.Debug, e);	}
		public static void Msg(string e)			{ 	WriteLine(df.gs.B(), Type.Msg, e); }
        #endregion

        #region AsocTraces_2
        public static void NMIWrite(string X,string text) { if (Enabled == true) TimestampAndWrite (X, DateTime.Now.ToUniversalTime(), Type.NMI, text); }

		public static void Bytes(string x,string e)			{ WriteLine(x, Type.Bytes, e); }
		public static void Fatal (string x,string e)		{ WriteLine (x, Type.Fatal, e); }
		public static void Error (string x, string e)		{ WriteLine (x, Type.Error, e); }

		public static void Warn(string x, string e)			{ WriteLine (x, Type.Warn, e); }

		public static void Info(string x, string e)			{ WriteLine (x, Type.Info, e); }

		public static void Debug(string x, string e)		{ WriteLine (x, Type.Debug, e); }
		public static void Msg(string x, string e)			{ WriteLine (x, Type.Msg, e); }
        #endregion

		/// <summary>
		/// Switches the tracing off, waits for the tracing thread to write the rest and closes all trace targets.
		/// Do not call any tracing function after closing the trace.
		/// </summary>
		public static void Close() {
			traceEnabled=false;

			if (BL_TracingThread != null) {
				BL_SomethingToTrace.Set();
				BL_TracingThread.Join();

				BL_TracingThread=null;
			}

			foreach (System.Diagnostics.TraceListener i in tm)
			{
				i.Flush();
				i.Close();
			}
			startHaveConsole = false;
		}
		#endregion
	}
}
