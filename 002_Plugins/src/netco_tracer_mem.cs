using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

namespace App.Logging
{
	/// <summary>
	/// add's the ability to display trace messages in a memory buffer.
	/// an internal buffer of 1200 lines(default) is used to cache all new
	/// trace messages.
	/// The last _traceBufLineCount lines are stored in-memory in a list.
	/// Data can be read back, by using the GetTraceText function.
	/// Setup with 
	/// Trace.Listeners.Clear();
	/// Trace.Listeners.Add(new MemoryTraceListener());
	/// </summary>
	public class MemoryTraceListener : TraceListener
	{
		/// <summary>
		/// mutex for multithreaded access to tracelines
		/// </summary>
		private Mutex _memTraceMutex; 

		/// <summary>
		/// string list which holds all collected tracelines
		/// </summary>
		private List<string> _traceBufList; 

		/// <summary>
		/// buffer line coutn of the buffered tracelines
		/// default is 1200
		/// </summary>
		private int _traceBufLineCount = 1200;

		/// <summary>
		/// constructor - inits the mutex and the
		/// buffer
		/// </summary>
		public MemoryTraceListener()
		{
			_memTraceMutex = new Mutex(false);
			_traceBufList = new List<string>();
		}

		/// <summary>
		/// Write the specified text to the trace
		/// </summary>
		/// <param name="message"></param>
		public override void Write(string message)
		{
			AddTraceLine(message);
		}

		/// <summary>
		/// Write the specified text + \n to the trace
		/// </summary>
		/// <param name="message"></param>
		public override void WriteLine(string message)
		{
			AddTraceLine(message);
		}

		/// <summary>
		/// method to purge the stored messages
		/// </summary>
		public override void Close()
		{
			if (_traceBufList != null && _memTraceMutex.WaitOne(2000, false))
			{
				_traceBufList.Clear();
				_memTraceMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// not implemented
		/// </summary>
		public override void Flush()
		{
		}
		/// <summary>
		/// not implemented
		/// </summary>
		protected override void WriteIndent()
		{
		}

		/// <summary>
		/// always returns true since data is always collected in the memory
		/// </summary>
		/// <returns></returns>
		private bool CheckFilename()
		{
			return true;
		}


		/// <summary>
		/// used to add a new trace line str to the collecting ram buffer
		/// </summary>
		/// <param name="str"></param>
		private void AddTraceLine(string str)
		{
			if (_memTraceMutex.WaitOne(2000, false))
			{
				if (_traceBufList.Count > _traceBufLineCount)
				{
					_traceBufList.RemoveAt(0);
				}
				_traceBufList.Add(str);
				_memTraceMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Returns the last _traceBufLineCount lines of the ram trace buffer.
		/// Multithreaded safe is achieved using a read/write mutex.
		/// parameter "num" is not used.
		/// </summary>
		/// <param name="num">not used - return all collected lines</param>
		/// <returns></returns>
		public string GetTraceText(int num)
		{
			string retval = string.Empty;
			System.Text.StringBuilder nesResponse = new System.Text.StringBuilder(_traceBufLineCount * 140);
			if (_memTraceMutex.WaitOne(2000, false))
			{
				foreach (string line in _traceBufList)
				{
					nesResponse.Append(line);
					nesResponse.Append(Resource.NewLine);
				}
				_memTraceMutex.ReleaseMutex();
			}
			retval = nesResponse.ToString();
			nesResponse.Length = 0;
			nesResponse.Capacity = 1;
			return retval;
		}
	}
}
