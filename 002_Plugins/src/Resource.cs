namespace App.Logging
{
	/// <summary>
	/// texts of the trace file listener (netco_tracer*.cs) and of the process runner (Dot.cs)
	/// </summary>
	internal static class Resource
	{
		internal const string _Empty_ = "";
		internal const string _Dot_ = ".";
		internal const string NewLine = "\r\n";
		internal const string stream = "stream";
		internal const string writer = "writer";
		internal const string __month__ = "#month#";
		internal const string __mon__ = "#mon#";
		internal const string __day__ = "#day#";
		internal const string __hour__ = "#hour#";
		internal const string __min__ = "#min#";
		internal const string __ss__ = "#ss#";
		internal const string __year__ = "#year#";
		internal const string __yy__ = "#yy#";
		internal const string _monO__ = "#monO#";
		internal const string _dayO__ = "#dayO#";
		internal const string _hourO__ = "#hourO#";
		internal const string _minO__ = "#minO#";
		internal const string _ssO__ = "#ssO#";
		internal const string _yearO__ = "#yearO#";
		internal const string _yyO__ = "#yyO#";
		internal const string __fileidx__ = "#fileidx#";
		internal const string _fileidx__ = ".log";
		internal const string _MM = "MM";
		internal const string _MMM = "MMM";
		internal const string _dd = "dd";
		internal const string _HH = "HH";
		internal const string _mm = "mm";
		internal const string _ss = "ss";
		internal const string _yyyy = "yyyy";
		internal const string _yy = "yy";
		internal const string _c_ = "/c ";
		internal const string _DQ_ = "\"";
		internal const string _SpaceS = " ";
		internal const string _0_00_00 = "0.00";
		internal const string dotExt_Start = "dot.ext_Start ";
		internal const string syscmdExt_Start = "syscmd.ext_Start ";
		internal const string syscmdStartUnsucc = "syscmd start unsuccessful: ";
		internal const string SyscmdExit = "syscmd exit";
		internal const string extStartWithArg = "ext.Start ";
		internal const string argIsEq = " arg=";
		internal const string CannotStartExt = "Cannot start ext ";
		internal const string withArgEq = " with arg=";
		internal const string ExtCallOK_ = "Ext call OK.";
		internal const string ExtData = "ExtData: ";
		internal const string Ext_Failure = "Ext failure: no process is running";
		internal const string ExtThreadWaitIsOK = "Ext thread wait is OK = ";
		internal const string ExecutionsTakes = "Execution takes ";
		internal const string ExitCodeIsEq = " ms, exit code = ";
		internal const string FailedToExecuteExternalProcess = "Failed to execute external process";
		internal const string FailedToQueryTheExitcodeOfTheLastProgram = "Failed to query the exitcode of the last program";
		internal const string CallNotExecutedAnotherProcessIsActive = "Call not executed, another process is active";
	}
}
