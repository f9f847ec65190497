using System;
using System.Diagnostics;

namespace App.Logging
{
	/// <summary>
	/// add's the ability to display trace messages to the used console
	/// setup with 
	/// Trace.Listeners.Clear();
	/// Trace.Listeners.Add(new ConsoleTraceListener());
	/// </summary>
	public class ConsoleTraceListener : TraceListener
	{
		/// <summary>
		/// create new tracer instance
		/// </summary>
		public ConsoleTraceListener()
		{
		}

		/// <summary>
		/// Write the text to the console without \n
		/// </summary>
		/// <param name="message"></param>
		public override void Write(string message)
		{	
			Console.Write(message);
		}

		/// <summary>
		/// Write a new line to the console
		/// </summary>
		/// <param name="message"></param>
		public override void WriteLine(string message)
		{
			Console.WriteLine(message);
		}
		
		/// <summary>
		/// not implemented
		/// </summary>
		public override void Close()
		{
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
		/// always returns true
		/// </summary>
		/// <returns></returns>
		private bool CheckFilename()
		{
			return true;
		}

	}
}
