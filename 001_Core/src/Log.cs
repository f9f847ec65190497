/*
 * Provides console output behind a process-wide on/off switch, a return code and message where the
 * first setter wins, and three trace listeners that write to time-stamped rotating files, to the
 * console, or to a bounded in-memory buffer. The file listener funnels every write and flush
 * through EnsureOpen, which at most about once per UTC hour re-expands the filename pattern, picks
 * a free numbered file and reopens the writer. LogMessage carries a context string with the text,
 * and the NotifyStarted/NotifyFinished methods of each listener frame it differently. LogFacade
 * only forwards configuration and reset to Logger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.IO;
using App.Logging;
using App.Text;
using Conversions;

namespace App.Logging
{
	public static class Log
	{
		/// <summary>
		/// Guards the return value so only the first SetReturnValue call takes effect.
		/// </summary>
		private static bool _retvalSet=false;
		private static int _retval=0;
		private static string _retmessage=StringTable.GetString2();
		/// <summary>
		/// Shared by every caller in the process; when false, Write, WriteNewLine, WriteLine and
		/// WriteResult print nothing.
		/// </summary>
		private static bool _output_on = true;

		public static void SetOutputEnabled(bool enabled)
		{
			_output_on=enabled;
		}

		public static void Write(string text)
		{
			if(_output_on){
				Console.Write(text);
			}
		}

		public static void WriteNewLine()
		{
			if(_output_on)
			{
				Console.WriteLine();
			}
		}

		public static void WriteLine(string text)
		{
			if(_output_on)
			{
				Console.WriteLine(text);
			}
		}

		/// <summary>
		/// Later calls are ignored once a value is set. The message must be a string or null, since
		/// the cast throws for any other type.
		/// </summary>
		public static void SetReturnValue(int code, object message)
		{
			if (!_retvalSet)
			{
				_retvalSet = true;
				_retval = code;
				_retmessage = (string)message;
			}
		}

		public static bool IsReturnValueSet()
		{
			return _retvalSet;
		}

		public static int GetReturnValue()
		{
			return _retval;
		}

		public static string GetReturnMessage()
		{
			return _retmessage;
		}

		/// <summary>
		/// Code 0 prints the success prefix and the message; any other code prints the error
		/// prefix, the code, a separator and the message.
		/// </summary>
		public static void WriteResult(int code, string message)
		{
			if (code == 0)
			{
				if (_output_on) Log.WriteLine(StringTable.GetResultOkPrefix() + message);
			}
			else
			{
				if (_output_on) Log.WriteLine(StringTable.GetResultErrorPrefix() + code.ToString() + StringTable.GetCachedText741() + message);
			}
		}
	}
}
namespace Messages2
{
	public class FileTraceListener : TraceListener, IUpgradeListener
	{
		#region variable definitions
		/// <summary>
		/// Number of the current rotated file; it is reset to 0 when the zero-index name changes
		/// and raised when a file exists or cannot be opened.
		/// </summary>
		private int						_tracefileIndex = 0;
		/// <summary>
		/// Despite its name, it counts EnsureOpen calls, so existing files are probed only on the
		/// very first call.
		/// </summary>
		private int						_lineCounter=0;
		private const int cMaxTraceIndex = 10;
		internal TextWriter writer;
		public TextWriter Writer
		{
			get
			{
				// Reading the writer may open, rotate or fail to open the file, so the result can
				// be null.
				EnsureOpen();
				return (writer);
			}
			set
			{
				writer = value;
			}
		}

		string							_Filename_in=string.Empty;
		/// <summary>
		/// Starts at MinValue so the first EnsureOpen call always evaluates the filename; the
		/// constructors and Configure reset it to force that again.
		/// </summary>
		DateTime						_lastFilenameCheck= DateTime.MinValue;
		string							_FileName=string.Empty;
		bool							_append=true;
		/// <summary>
		/// FlushIfDue truncates elapsed seconds and compares with greater-than, so with 5 the flush
		/// happens once 6 whole seconds have passed.
		/// </summary>
		int								_autoFlushIntervalSec = 5;
		DateTime						_lastFlushDt = DateTime.Now;
		/// <summary>
		/// Holds the last expansion with index 0, used to detect when the date-based part of the
		/// name has changed.
		/// </summary>
		string							_zeroIndexFilename=StringTable.GetString2();
		#endregion

		#region constructors
			public FileTraceListener()
		{
		}
		public FileTraceListener(Stream stream) : this(stream, string.Empty)
		{
		}
		public FileTraceListener(TextWriter writer)
			: this(writer, string.Empty)
		{
		}
		public FileTraceListener(string fileNamePattern)
		{
			_Filename_in = fileNamePattern;
			_lastFilenameCheck = DateTime.MinValue;
		}
		public FileTraceListener(string fileNamePattern, bool append)
		{
			_Filename_in = fileNamePattern;
			_append = append;
			_lastFilenameCheck = DateTime.MinValue;
		}
		public FileTraceListener(string fileNamePattern, bool append, int autoFlushIntervalSec)
		{
			_Filename_in = fileNamePattern;
			_append = append;
			_autoFlushIntervalSec = autoFlushIntervalSec;
			_lastFilenameCheck = DateTime.MinValue;
		}
		public void Configure(string fileNamePattern, bool append)
		{
			_Filename_in = fileNamePattern;
			_append = append;
			_lastFilenameCheck = DateTime.MinValue;
		}

		/// <summary>
		/// Each token pair substitutes the same format, once for dt as given (UTC from EnsureOpen)
		/// and once for dt converted to local time.
		/// </summary>
		protected string ExpandFilenamePattern(DateTime dt, int fileIndex)
		{
			string rv = _Filename_in;

			rv=rv.Replace(StringTable.GetFilenameToken1(),dt.ToString(StringTable.GetFilenameFormat1()));
			rv=rv.Replace(StringTable.GetFilenameToken2(), dt.ToString(StringTable.GetFilenameFormat2()));

			rv=rv.Replace(StringTable.GetFilenameToken3(),dt.ToString(StringTable.GetFilenameFormat3()));
			rv=rv.Replace(StringTable.GetFilenameToken4(), dt.ToLocalTime().ToString(StringTable.GetFilenameFormat3()));

			rv=rv.Replace(StringTable.GetFilenameToken5(),dt.ToString(StringTable.GetFilenameFormat4()));
			rv=rv.Replace(StringTable.GetFilenameToken6(), dt.ToLocalTime().ToString(StringTable.GetFilenameFormat4()));

			rv=rv.Replace(StringTable.GetFilenameToken7(),dt.ToString(StringTable.GetFilenameFormat5()));
			rv=rv.Replace(StringTable.GetFilenameToken8(), dt.ToLocalTime().ToString(StringTable.GetFilenameFormat5()));

			rv=rv.Replace(StringTable.GetFilenameToken9(),dt.ToString(StringTable.GetFilenameFormat6()));
			rv=rv.Replace(StringTable.GetFilenameToken10(), dt.ToLocalTime().ToString(StringTable.GetFilenameFormat7()));

			rv=rv.Replace(StringTable.GetFilenameToken11(),dt.ToString(StringTable.GetFilenameFormat8()));
			rv=rv.Replace(StringTable.GetFilenameToken12(), dt.ToLocalTime().ToString(StringTable.GetFilenameFormat8()));

			rv=rv.Replace(StringTable.GetFilenameToken13(),dt.ToString(StringTable.GetFilenameFormat9()));
			rv=rv.Replace(StringTable.GetFilenameToken14(), dt.ToLocalTime().ToString(StringTable.GetFilenameFormat9()));

			rv=rv.Replace(StringTable.GetFilenameToken15(),dt.ToLocalTime().ToString(StringTable.GetFilenameFormat10()));


			// An explicit index token is always replaced, even with 0. Otherwise, for an index
			// above 0 and a marker found after position 0, the separator and index are inserted
			// before every marker. For index 0 the name is left unchanged.
			if(rv.IndexOf(StringTable.GetFileIndexToken())>=0){
				rv=rv.Replace(StringTable.GetFileIndexToken(),fileIndex.ToString());
			}else{
				if(rv.IndexOf(StringTable.GetIndexInsertMarker())>0 && fileIndex > 0){
					rv=rv.Replace(StringTable.GetIndexInsertMarker(),StringTable.GetIndexSeparator()+fileIndex.ToString()+StringTable.GetIndexInsertMarker());
				}
			}


			return(rv);
		}
		#endregion

		#region constructors

		public FileTraceListener(Stream stream, string name)
			: base(name)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(StringTable.GetStreamParamName());
			}
			writer = new StreamWriter(stream);
		}
		public FileTraceListener(TextWriter writer, string name)
			: base(name)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(StringTable.GetWriterParamName());
			}
			this.writer = writer;
		}
		public FileTraceListener(string fileName, string name)
			: base(name)
		{
			_FileName = fileName;
		}

		#endregion

		#region Trace write methods
		/// <summary>
		/// Write errors are swallowed so tracing never throws into the caller; the text is then
		/// lost.
		/// </summary>
		public override void Write(string message)
		{
			if (EnsureOpen())
			{
				try
				{
					if (NeedIndent)
						WriteIndent();

					writer.Write(message);
				}
				catch (Exception)
				{
				}

				FlushIfDue();
			}
		}
		public void NotifyStarted(LogMessage ctxMessage)
		{
			if (EnsureOpen())
			{
				try
				{
					if (NeedIndent)
						WriteIndent();

					writer.Write(ctxMessage.message);
				}
				catch (Exception)
				{
				}

				FlushIfDue();
			}
		}
		public override void WriteLine(string message)
		{
			if (EnsureOpen())
			{
				try
				{
					if (NeedIndent)
						WriteIndent();

					writer.WriteLine(message);
					// Makes the next write start with an indent.
					NeedIndent = true;
				}
				catch (Exception)
				{
				}
				FlushIfDue();
			}
		}
		public void NotifyFinished(LogMessage ctxMessage)
		{
			if (EnsureOpen())
			{
				try
				{
					if (NeedIndent)
						WriteIndent();

					// Wraps the context between a fixed prefix and suffix before the message.
					writer.WriteLine(StringTable.GetCachedText538() + ctxMessage.ctx + StringTable.GetContextSuffix() + ctxMessage.message);
					NeedIndent = true;
				}
				catch (Exception)
				{
				}
				FlushIfDue();
			}
		}
		protected void FlushIfDue()
		{
			if ((int)System.DateTime.Now.Subtract(_lastFlushDt).TotalSeconds > _autoFlushIntervalSec)
				Flush();
		}
		#endregion

		#region Trace control methods
		/// <summary>
		/// Sets writer to null so the next EnsureOpen reopens the current file.
		/// </summary>
		public override void Close()
		{
			try
			{
				if(writer!=null)
					writer.Close();
			}
			catch (Exception)
			{
			}
			writer = null;
		}
		public override void Flush()
		{
			try
			{
				if (EnsureOpen())
				{
					// The flush timer restarts only when the file is open.
					_lastFlushDt = DateTime.Now;
					writer.Flush();
				}
			}
			catch (Exception)
			{
			}
		}
		internal string BuildFilePath(DateTime dt, int idx)
		{
			// Path.Combine returns the expanded name unchanged when it is already rooted;
			// otherwise it is placed under the current directory.
			return System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), EnvironmentInfo.ToNativePath(ExpandFilenamePattern(dt,idx)));
		}

		internal bool EnsureOpen()
		{
			bool retval=true;	// if filename unchanged, nothing to do, return true

			// only check for filename change 1x per hour
			DateTime dtUtcNow=DateTime.Now.ToUniversalTime();
			// Re-evaluation happens when the UTC hour, day or month differs from the last check or
			// more than an hour has passed.
			if(dtUtcNow.Hour != _lastFilenameCheck.Hour || dtUtcNow.Day != _lastFilenameCheck.Day || dtUtcNow.Month != _lastFilenameCheck.Month || dtUtcNow.Subtract(_lastFilenameCheck).TotalHours > 1){
				_lastFilenameCheck=dtUtcNow;

				string zeroIndexFilename=BuildFilePath(dtUtcNow, 0);
				if(zeroIndexFilename!=_zeroIndexFilename){
					_tracefileIndex=0;
					_zeroIndexFilename=zeroIndexFilename;
				}
				string newFilename=BuildFilePath(dtUtcNow, _tracefileIndex);
				// The first call steps past existing files, for example from index 0 to 2 when
				// indexes 0 and 1 exist, stopping at 10 even if that file exists.
				if(_lineCounter==0){
					bool needIncIndex=false;
					do{
						needIncIndex = File.Exists(newFilename);
						if(needIncIndex && _tracefileIndex< cMaxTraceIndex){
							newFilename=BuildFilePath(dtUtcNow, ++_tracefileIndex);
						}
					}while(needIncIndex && _tracefileIndex< cMaxTraceIndex);
				}

				// Listeners built from a stream, a writer or a fixed file name have an empty
				// pattern, so their file is never switched here.
				if (newFilename != _FileName && !string.IsNullOrEmpty(_Filename_in))
				{
					if (writer != null)
					{
						writer.Close();
						writer = null;
					}
					_FileName = newFilename;
				}
			}

			// if filename changed, open a new file. Return true if file handle is good

			_lineCounter++;

			if (writer != null)
				return (retval);

			retval=false;

			if (_FileName == null)
				return (retval);

			// The second attempt runs only after an IOException, which moves to the next index;
			// any other exception ends the loop.
			for (int i = 0; i < 2; ++i)
			{
				try
				{
					writer = new StreamWriter(_FileName, _append);
					retval=true;
				}
				catch (System.IO.IOException)
				{
					_FileName = BuildFilePath(dtUtcNow, ++_tracefileIndex);
					continue;
				}
				catch(System.UnauthorizedAccessException)
				{
				}
				catch (Exception)
				{
				}
				break;
			}
			// With _FileName null, later calls return false until the next hourly check assigns a
			// name again.
			if (!retval)
				_FileName = null;

			return (retval);		// return true if file handle is good
		}
		#endregion
	}
}
namespace App.Logging
{
	public static class TraceContext
	{
		/// <summary>
		/// Each thread sees its own value, which stays null until that thread sets it.
		/// </summary>
		public static ThreadLocal<String> TraceCtx = new ThreadLocal<String>();
	}
	public class LogMessage
	{
		public string ctx;
		public string message;
		public LogMessage(string context, string text)
		{
			ctx=context;
			message=text;
		}
		/// <summary>
		/// Lets a plain string be passed where a LogMessage is expected, using the StringTable
		/// default as context.
		/// </summary>
		public static implicit operator LogMessage(string text)
		{
			return new LogMessage(StringTable.GetString2(), text);
		}
		/// <summary>
		/// Throws NullReferenceException for a null LogMessage.
		/// </summary>
		public static explicit operator string(LogMessage ctxMessage)
		{
			return ctxMessage.message;
		}
	}
}
namespace Messages2
{
	public class ConsoleTraceListener : TraceListener, IUpgradeListener
	{
		public ConsoleTraceListener()
		{
		}
		public override void Write(string message)
		{
			Console.Write(message);
		}
		public override void WriteLine(string message)
		{
			Console.WriteLine(message);
		}
		public void NotifyStarted(LogMessage ctxMessage)
		{
			Console.Write((string.IsNullOrEmpty(ctxMessage.ctx) ? StringTable.GetString2() : StringTable.GetString2()) + ctxMessage.message);
		}
		public void NotifyFinished(LogMessage ctxMessage)
		{
			// An empty or null context gets a fixed prefix; otherwise the context is framed as in
			// the file listener.
			Console.WriteLine((string.IsNullOrEmpty(ctxMessage.ctx) ? StringTable.GetNoContextPrefix() : StringTable.GetCachedText538()+ctxMessage.ctx+StringTable.GetContextSuffix()) + ctxMessage.message);
		}
		public override void Close()
		{
		}
		public override void Flush()
		{
		}
		protected override void WriteIndent()
		{
		}
	}
	public class MemoryTraceListener : TraceListener, IUpgradeListener
	{
		Mutex _memTraceMutex;
		List<LogMessage> _traceBufList;
		/// <summary>
		/// Because trimming happens before adding, the list holds up to 1201 entries.
		/// </summary>
		int _traceBufLineCount = 1200;
		public MemoryTraceListener()
		{
			_memTraceMutex = new Mutex(false);
			_traceBufList = new List<LogMessage>();
		}

		public override void Write(string message)
		{
			LogMessage ctxMessage = new LogMessage(StringTable.GetString2(), message);
			AddToBuffer(ctxMessage);
		}
		public override void WriteLine(string message)
		{
			LogMessage ctxMessage = new LogMessage(StringTable.GetString2(), message);
			AddToBuffer(ctxMessage);
		}
		public void NotifyStarted(LogMessage ctxMessage)
		{
			AddToBuffer(ctxMessage);
		}
		public void NotifyFinished(LogMessage ctxMessage)
		{
			AddToBuffer(ctxMessage);
		}
		public override void Close()
		{
			if(_traceBufList!=null && _memTraceMutex.WaitOne(2000, false))
			{
				_traceBufList.Clear();
				_memTraceMutex.ReleaseMutex();
			}
		}
		public override void Flush()
		{
		}
		protected override void WriteIndent()
		{
		}
	    private void AddToBuffer(LogMessage ctxMessage)
		{
			// If the mutex is not acquired within 2000 ms the message is dropped.
			if (_memTraceMutex.WaitOne(2000, false))
			{
				// Removes only the oldest entry: at 1201 entries an add removes one and appends
				// one, keeping 1201.
				if (_traceBufList.Count > _traceBufLineCount)
					_traceBufList.RemoveAt(0);


				_traceBufList.Add(ctxMessage);
				_memTraceMutex.ReleaseMutex();
			}
		}
		public string GetBufferedText(int lines)
		{
			string rv=string.Empty;
			StringBuilder sb= new StringBuilder(_traceBufLineCount * 140);
			if (_memTraceMutex.WaitOne(2000, false))
			{
				int skip = (lines > 0 && lines < _traceBufList.Count) ? _traceBufList.Count - lines : 0;
				foreach (LogMessage msg in _traceBufList)
				{
					if (skip-- > 0)
						continue;
					sb.Append(msg.message);
					// The separator is appended after every message, including the last.
					sb.Append(StringTable.GetCachedText484());
				}
				_memTraceMutex.ReleaseMutex();
			}
			rv=sb.ToString();
			// Shrinks the builder so its large initial buffer is not held after the text is built.
			sb.Length = 0;
			sb.Capacity = 1;
			return(rv);
		}
	}
}
namespace App.Logging
{
	public class LogFacade
	{
		public void Configure(string fileNamePattern, bool append)
		{
			// Adds a file listener through Logger using the pattern and append mode.
			Logger.AddFileListener(fileNamePattern, append);
		}
		public void Reset()
		{
			Logger.Shutdown();
		}
	}
}
