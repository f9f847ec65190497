namespace App.Logging
{
	/// <summary>
	/// wrapper for new tracing thru the tracehandlers
	/// </summary>
	public class Logger2
	{
		/// <summary>
		///0.26 
		/// adds a new file listener
		/// </summary>
		/// <param name="type"></param>
		/// <param name="value"></param>
		public void ForwardTrace(string type, bool value)
		{
			Logger.AddFileListener(type, value);
		}

		/// <summary>
		/// 0.26
		/// util function used to shut down the tracer
		/// </summary>
		public void WriteEmptyLine()
		{
			Logger.Shutdown();
		}


	}
}
