using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace App.Logging
{
	/// <summary>
	/// some common dot functions
	/// </summary>
	public partial class ProcessRunner
	{
		/// <summary>
		/// Called when capturing output of an external command
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		public delegate void OutputLineHandler(bool p1,string p2);

		#region small helper functions

		/// <summary>
		/// registeres a callback for incoming external data from the next execution of an external command
		/// here the callback is used for receiving results of normal calls to external processes.
		/// </summary>
		/// <param name="p">Function pointer which is called</param>
		public void SetOutputHandler(OutputLineHandler p)
		{
			_processOutputHandler = new ProcessOutputHandler(p);
		}

		/// <summary>
		/// registeres a callback for incoming external data from the next execution of an external command.
		/// there are actually two possible callbacks - SetOutputHandler is to receive standard output streams
		/// SetStderrOutputHandler is to receive std_err outputs which is used when external commands generate error messages
		/// which need to be handled
		/// This is to get stderr output of the current external command.
		/// </summary>
		/// <param name="p">Function pointer which is called</param>
		public void SetStderrOutputHandler(OutputLineHandler p)
		{
			_processStderrOutputHandler= new ProcessOutputHandler(p);
		}

		#endregion

		#region external calls

		/// <summary>
		/// starts an external application hidden and waits for its termination.
		/// the command line given to this function is used for the call.
		/// </summary>
		/// <param name="workdir">working directory for the launched process</param>
		/// <param name="command">App to execute</param>
		/// <param name="args">command line parameters</param>
		/// <returns>Exit Code of the external programm</returns>
		public int RunHiddenWait(string workdir, string command, string args)
		{
			//variables {
			var retval = 0;
			Process prc = new Process();
			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;

			//settings for the the process
			startInfo.FileName = command;
			startInfo.WorkingDirectory = workdir;
			startInfo.Arguments = args;
			prc.StartInfo = startInfo;
			Logger.ReportInfo("dot.ext_Start " + command);

			//call the process }
			_startTime = System.DateTime.Now;
			prc.Start();
			_processId = prc.Id;
			if (!prc.HasExited)
			{
				prc.WaitForExit();
			}

			if (!prc.HasExited)
			{
				Logger.LogWarn(Resource.FailedToExecuteExternalProcess);
			}

			if (prc.HasExited)
			{
				try
				{
					retval = prc.ExitCode;
				}
				catch (Exception)
				{
					Logger.LogWarn(Resource.FailedToQueryTheExitcodeOfTheLastProgram);
				}
				_processId = -1;
			}
			_stopTime = System.DateTime.Now;
			Logger.ReportInfo(Resource.ExecutionsTakes + _stopTime.Subtract(_startTime).TotalMilliseconds.ToString(Resource._0_00_00) + Resource.ExitCodeIsEq + retval.ToString());
			return prc.ExitCode;

		}


		/// <summary>
		/// starts an external application.
		/// the command is handed over to "cmd.exe"
		/// </summary>
		/// <param name="command">command to execute</param>
		/// <returns>Exit Code of the external programm</returns>
		public int Execute(string command)
		{
			return ExecuteCommand(command, false);
		}

		/// <summary>
		/// starts an external application.
		/// without shellExec the command is handed over to "cmd.exe",
		/// otherwise it is started by the windows shell execute facility
		/// </summary>
		/// <param name="command">command to execute</param>
		/// <param name="shellExec">on true the command is directly handed over to the windows shell execute facility</param>
		/// <returns>Exit Code of the external programm, 0 on shell execution</returns>
		public int ExecuteCommand(string command, bool shellExec)
		{
			int retval = 0;
			Process prc = new Process();
			ProcessStartInfo startInfo = new ProcessStartInfo();
			if (!shellExec)
			{
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;
				startInfo.FileName = "cmd.exe";
				startInfo.Arguments = Resource._c_ + command;
			}
			else
			{
				startInfo.UseShellExecute = true;
				startInfo.FileName = command;
			}

			prc.StartInfo = startInfo;
			Logger.ReportInfo(Resource.dotExt_Start + command);


			_startTime = System.DateTime.Now;
			prc.Start();
			_processId = prc.Id;
			Thread.Sleep(100);
			if (shellExec)
			{
				return 0;
			}
			if (!prc.HasExited)
			{
				prc.WaitForExit(20000);
			}

			if (!prc.HasExited)
			{
				Logger.LogWarn(Resource.FailedToExecuteExternalProcess);
			}

			if (prc.HasExited)
			{
				try
				{
					retval = prc.ExitCode;
				}
				catch (Exception)
				{
					Logger.LogWarn(Resource.FailedToQueryTheExitcodeOfTheLastProgram);
				}
				_processId = -1;
			}
			_stopTime = System.DateTime.Now;
			Logger.ReportInfo(Resource.ExecutionsTakes + _stopTime.Subtract(_startTime).TotalMilliseconds.ToString(Resource._0_00_00) + Resource.ExitCodeIsEq + retval.ToString());


			return retval;

		}

		/// <summary>
		/// Triggered to get the syscmd response
		/// </summary>
		/// <param name="sender">used sender</param>
		/// <param name="e">sent arguments</param>
		protected void OnSysOutputReceived(object sender, DataReceivedEventArgs e)
		{
			if (_processOutputHandler == null)
			{
				_sysCmdCumulatingResponse += e.Data + Environment.NewLine;
			}
			else
			{
				_processOutputHandler(true, e.Data);
			}

		}

		/// <summary>
		/// triggered when os syscmd is completed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnSysProcessExited(object sender, EventArgs e)
		{
			_sysCmdExecuting = false;
			Logger.ReportInfo(Resource.SyscmdExit);
			if (_processOutputHandler != null)
			{
				_processOutputHandler(false, string.Empty);
			}
		}

		/// <summary>
		/// starts a process with the given commandline
		/// by opening a new "cmd.exe /C" shell instance
		/// </summary>
		/// <param name="command">cmdline to execute</param>
		/// <returns></returns>
		public string ExecuteAndCapture(string command)
		{
			return ExecuteAndCapture(command, false);
		}

		/// <summary>
		/// starts a process with the given commandline
		/// by opening a new "cmd.exe /C" shell instance
		/// if shellExecFlag is given the windows shell execute facility is used
		/// </summary>
		/// <param name="command">cmdline to execute</param>
		/// <param name="shellExecFlag">on true the windows shell execute facility is used</param>
		/// <returns></returns>
		public string ExecuteAndCapture(string command, bool shellExecFlag)
		{
			Process prc = new Process();
			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			startInfo.FileName = "cmd.exe";
			startInfo.Arguments = Resource._c_ + command;
			startInfo.RedirectStandardOutput = !shellExecFlag;
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = shellExecFlag;
			startInfo.StandardOutputEncoding = shellExecFlag ? null : System.Text.Encoding.ASCII;
			prc.StartInfo = startInfo;
			prc.EnableRaisingEvents = true;
			prc.Exited += new EventHandler(OnSysProcessExited);
			prc.OutputDataReceived += new DataReceivedEventHandler(OnSysOutputReceived);
			_sysCmdExecuting = false;
			Logger.ReportInfo(Resource.syscmdExt_Start + command);


			_startTime = System.DateTime.Now;
			_sysCmdCumulatingResponse = string.Empty;

			bool started = false;
			try
			{
				prc.Start();
				_processId = prc.Id;
				started = true;
				_sysCmdExecuting = true;
			}
			catch (Exception ex)
			{
				Logger.ReportError(Resource.syscmdStartUnsucc + command);
				Logger.ReportError(ex.ToString());
				_processId = -1;
			}

			if (started)
			{
				if (!shellExecFlag)
					prc.BeginOutputReadLine();
				if (prc.WaitForExit(10000))
				{
					prc.WaitForExit();
				}
				else if (!shellExecFlag)
				{
					prc.CancelOutputRead();
				}
				_processId = -1;
			}
			_stopTime = System.DateTime.Now;
			Logger.ReportInfo("Execution took " + _stopTime.Subtract(_startTime).TotalMilliseconds.ToString(Resource._0_00_00) + "ms");


			return _sysCmdCumulatingResponse;

		}

		/// <summary>
		/// extended sys_Start function
		/// starts the given programm name and passes all additional commandline operators as arguments
		/// to the opened command shell
		/// </summary>
		/// <param name="command">command line to execute</param>
		/// <returns>true on sucessfull startup</returns>
		public bool StartFromCommandLine(string command)
		{
			bool retflag = false;
			string myCommand = Resource._Empty_;
			string args = Resource._Empty_;
			command = command.Trim();
			if (command.StartsWith(Resource._DQ_))
			{
				int index = command.IndexOf(Resource._DQ_, 1);
				if (index >= 1)
				{
					retflag = true;
					myCommand = command.Substring(1, index - 1);
					args = command.Substring(index + 1);
				}
			}
			if (retflag == false)
			{
				var splitted = command.Split(new char[] { ' ' });
				myCommand = splitted[0];
				for (int i = 1; i < splitted.Length; i++)
				{
					if (i > 1)
						args += Resource._SpaceS;

					args += splitted[i];
				}
			}


			return StartProcess(myCommand, args);
		}

		/// <summary>
		/// extended sys_Start function
		/// starts the given programm name and passes the additional args
		/// to the new process handle.
		/// </summary>
		/// <param name="command">command to execute </param>
		/// <param name="args">and arguments</param>
		/// <param name="workdir">working directory for the called process</param>
		/// <param name="shellUse">used as the CreateNoWindow setting of the started process</param>
		/// <returns>true on sucessfull startup</returns>
		public bool StartProcess(string command, string args, string workdir, bool shellUse)
		{
			if (_extProcessRunning)
			{
				Logger.NotifyWarn(Resource.CallNotExecutedAnotherProcessIsActive);
				return false;
			}
			_stopTime = System.DateTime.Now;
			_startTime = _stopTime;
			_userProcess = new System.Diagnostics.Process();
			_userProcess.StartInfo.RedirectStandardOutput = true;
			_userProcess.StartInfo.RedirectStandardError = true;
			_userProcess.StartInfo.RedirectStandardInput = true;
			_userProcess.StartInfo.FileName = command;
			_userProcess.StartInfo.UseShellExecute = false;
			_userProcess.StartInfo.Arguments = args;
			_userProcess.StartInfo.CreateNoWindow = shellUse;
			_userProcess.StartInfo.WorkingDirectory = workdir;
			Logger.ReportInfo(Resource.extStartWithArg + command + Resource.argIsEq + args);
			bool startupFlag = false;
			_extProcessRunning = true;
			try
			{
				_userProcess.Start();

				_processId = _userProcess.Id;
				_userProcess.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(OnUserOutputReceived);
				_userProcess.BeginOutputReadLine();
				_userProcess.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(OnUserErrorReceived);
				_userProcess.BeginErrorReadLine();

				_userProcess.Exited += new System.EventHandler(OnUserProcessExited);
				_userProcess.EnableRaisingEvents = true;
				startupFlag = true;
			}
			catch (System.Exception ex)
			{

				Logger.ReportError(Resource.CannotStartExt + command + Resource.withArgEq + args);
				Logger.ReportError(ex.ToString());
				_processId = -1;
				_extProcessRunning = false;
				startupFlag = false;

			}

			//return 
			if (startupFlag)
			{
				_stopTime = System.DateTime.Now;
				_startTime = _stopTime;
				Logger.ReportInfo(Resource.ExtCallOK_);

			}

			return startupFlag;
		}

		/// <summary>
		/// triggerd by data retrieved from the external command
		/// internal function used with the computed call
		/// </summary>
		/// <param name="sender">used sender</param>
		/// <param name="e">event with string data</param>
		protected void OnUserOutputReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{

				string stringToOut = e.Data;
				stringToOut = stringToOut.Trim();
				if (stringToOut.Length > 0)
				{
					Logger.ReportInfo(Resource.ExtData + e.Data);
				}
				if (_processOutputHandler != null)
				{
					_processOutputHandler(true, stringToOut);
				}
			}
		}

		/// <summary>
		/// triggerd by error data retrieved from the external command
		/// used with the computed call
		/// </summary>
		/// <param name="sender">used sender</param>
		/// <param name="e">event with string data</param>
		protected void OnUserErrorReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				string stringToOut = e.Data;
				stringToOut = stringToOut.Trim();
				if (stringToOut.Length > 0)
				{
					Logger.ReportInfo(Resource.ExtData + e.Data);
				}
				if (_processStderrOutputHandler != null)
				{
					_processStderrOutputHandler(true, stringToOut);
				}
			}
		}

		/// <summary>
		/// sends a string to the input handle of the external programm.
		/// </summary>
		/// <param name="buf">written value</param>
		/// <returns>true on ouccess</returns>
		public bool WriteToInput(string buf)
		{
			bool retValue = IsRunning();
			if (retValue)
			{
				_userProcess.StandardInput.Write(buf);
			}

			return retValue;
		}

		/// <summary>
		/// writes a string as a new line to the external programm.
		/// </summary>
		/// <param name="line">input line to write</param>
		/// <returns>true on success</returns>
		public bool WriteLineToInput(string line)
		{
			bool retValue = IsRunning();
			if (retValue)
			{
				_userProcess.StandardInput.WriteLine(line);
			}

			return retValue;
		}
		/// <summary>
		/// returns if an external process or an syscmd is active
		/// </summary>
		/// <returns>true when exe is active</returns>
		public bool IsRunning()
		{
			if (_extProcessRunning || _sysCmdExecuting)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// waits for the the start process to terminate.
		/// </summary>
		/// <param name="maxWaitTime">time in ms after which the wait is reported as exceeded</param>
		/// <returns>true when process was closed within maxWaitTime</returns>
		public bool WaitUntilDone(double maxWaitTime)
		{
			bool retValue = true;
			Thread.Sleep(10);
			if (!IsRunning())
			{
				Logger.LogWarn(Resource.Ext_Failure);
				return false;
			}
			System.DateTime t1 = System.DateTime.Now;
			while (IsRunning())
			{
				Thread.Sleep(1);
				if (System.DateTime.Now.Subtract(t1).TotalMilliseconds > maxWaitTime)
				{
					retValue = false;
					break;
				}
			}
			Logger.ReportInfo(Resource.ExtThreadWaitIsOK + retValue.ToString());
			return retValue;
		}
		#endregion
	}
}
