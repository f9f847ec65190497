/*
 * Sends console output through a static on/off flag and keeps one return code and message. The
 * first SetReturnValue call wins and later calls change nothing. ReportResult prints a success or
 * error line based on the code, and it is silenced by the same flag.
 */
using System;

namespace App.Logging
{
	/// <summary>
	/// summary description for ConsoleOutput.
	/// </summary>
	public static class ConsoleOutput
	{
		/// <param name="p">standard output enable flag</param>
		public static void SetOutputEnabled(bool p)
		{
			_output_on = p;
		}

		public static void Write(string p)
		{
			if(_output_on)
			{
				Console.Write(p);
			}
		}

		public static void WriteLine()
		{
			if (_output_on)
			{
				Console.WriteLine();
			}		
		}

		/// <param name="p">output text terminated with endl</param>
		public static void WriteLine(string p)
		{
			if (_output_on)
			{
				Console.WriteLine(p);
			}
		}
		/// <param name="r">return value</param>
		/// <param name="m">message</param>
		public static void SetReturnValue(int r, object m)
		{
			
			// Only the first call stores values. Later calls keep the earlier code and message.
			if(!_retvalSet)
			{
				_retvalSet = true;
				_retval = r;
				// Any non-string object throws an InvalidCastException here, after _retvalSet and
				// _retval are already set. A null passes through as null.
				_retmessage = (string)m;
			}
		}

		private static bool _retvalSet = false;
		private static int _retval = 0;
		private static string _retmessage = "";

		public static bool HasReturnValue()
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

		public static void ReportResult(int r, string m)
		{
			// Zero counts as success. Any other value, negative ones included, takes the error
			// branch.
			if(r == 0)
			{
				if(_output_on)
				{
					WriteLine("NES prog has terminated with success: " + m);
				}
			}
			else
			{
				if(_output_on)
				{
					WriteLine("NES prog has terminated with ERROR RETVAL " + r.ToString() + " " + m);
				}
			}		
		}

		/// <summary>
		/// Starts as true, so output stays on until SetOutputEnabled(false) is called.
		/// </summary>
		private static bool _output_on = true; // output enabled flag
	}
}
