using System;
using App.Text;

namespace App.Logging
{ using System.IO;
  using System.Diagnostics;
  using System.Threading;

  /// <summary>
  ///A useful class that abstracts the platform creation of a new process and is notified via events.
  /// </summary>
  public partial class ProcessRunner
  {
    private DateTime _startTime;
    private DateTime _stopTime;
    private Process _userProcess;
    public delegate void ProcessOutputHandler(bool PayloadAvailable, string strFromProcess);
    private ProcessOutputHandler _processOutputHandler;
    private ProcessOutputHandler _processStderrOutputHandler;
    private bool _extProcessRunning;
    private string _sysCmdCumulatingResponse;
    private bool _sysCmdExecuting;
    public int ProcessId
    {   get {return _processId;}
    }
    private int _processId=-1;
    
    public ProcessRunner()
    { ResetState();
    }
    protected void ResetState()
    {  _extProcessRunning=false;
       _stopTime=DateTime.Now;
       _startTime=_stopTime;
       _sysCmdCumulatingResponse=StringTable.GetString2();
       _sysCmdExecuting=false;
       _processId=-1;
    }
    public void SetOutputHandler(ProcessOutputHandler eh)
    {  _processOutputHandler=eh;
    }
    public void SetErrorHandler(ProcessOutputHandler eh)
    {  _processStderrOutputHandler=eh;
    }
    public string RunCommand(string cmd,string args,string workingDir)
    {
       ProcessStartInfo procInfo=new ProcessStartInfo(StringTable.mj(),StringTable.mK()
       +cmd+StringTable.GetString8()+args)
       {WorkingDirectory=workingDir,CreateNoWindow=true,UseShellExecute=false,RedirectStandardError=true,RedirectStandardOutput=true};
       Process p=Process.Start(procInfo);
       _processId=p.Id;
       var errRead=p.StandardError.ReadToEndAsync();
       string output=p.StandardOutput.ReadToEnd();
       string err=errRead.Result;
       if(!String.IsNullOrEmpty(err))
       {Logger.LogErrorMessage(err);            
       }
       p.WaitForExit();
       int exit=p.ExitCode; 
       _processId=-1;
       p.Close();
       return output;  
    }   
       
    public int RunHidden(string cwddir,string cmd,string args)
    { int exitCode=0;
      Process userProcess=new Process();
      ProcessStartInfo ps=new ProcessStartInfo();
      ps.WindowStyle=System.Diagnostics.ProcessWindowStyle.Hidden;
      ps.FileName=cmd;
      ps.WorkingDirectory=cwddir;
      ps.Arguments=args;
      userProcess.StartInfo=ps;
      Logger.LogInfoAlt(StringTable.mk()+cmd);
      _startTime=System.DateTime.Now;
      userProcess.Start();
      _processId=userProcess.Id;
      if (!userProcess.HasExited) { userProcess.WaitForExit();}
      if (!userProcess.HasExited) {Logger.LogWarn(StringTable.mL());}
      if (userProcess.HasExited)
      { try{exitCode=userProcess.ExitCode;}catch(Exception){Logger.LogWarn(StringTable.ml());}
        _processId=-1;
      }
      _stopTime=System.DateTime.Now;
      Logger.LogInfoAlt(StringTable.mM()+_stopTime.Subtract(_startTime).TotalMilliseconds.ToString(StringTable.mm())+StringTable.mN()+exitCode.ToString());
      return userProcess.ExitCode;
    }
    /// <summary>
    /// Runs a command hidden through the command shell and waits for it.
    /// </summary>
    /// <param name="commandstr">Command to be executed</param>
    /// <returns>System exit code</returns>
    public int RunCommandCode(string commandstr)
    { return RunExecutable(commandstr,false);
    }
    public int RunExecutable(string commandstr,bool useShellExecute)
    { int exitCode=0;
      Process userProcess=new Process();
      ProcessStartInfo ps=new ProcessStartInfo();
      if (!useShellExecute) 
      { ps.WindowStyle=System.Diagnostics.ProcessWindowStyle.Hidden;
        ps.FileName=StringTable.mj();
        ps.Arguments=StringTable.mn()+commandstr;
      }
      else 
      { ps.UseShellExecute=true;
        ps.FileName=commandstr;
      }
      userProcess.StartInfo=ps;
      Logger.LogInfoAlt(StringTable.mk()+commandstr);
      _startTime=System.DateTime.Now;
      userProcess.Start();
      _processId=userProcess.Id;
      Thread.Sleep(100);
      if (useShellExecute) {return 0;}
      if (!userProcess.HasExited) { userProcess.WaitForExit(20000);}
      if (!userProcess.HasExited) {Logger.LogWarn(StringTable.mL());}
      if (userProcess.HasExited)
      { try{exitCode=userProcess.ExitCode;}catch(Exception){Logger.LogWarn(StringTable.ml());}
        _processId=-1;
      }
      _stopTime=System.DateTime.Now;
      Logger.LogInfoAlt(StringTable.mM()+_stopTime.Subtract(_startTime).TotalMilliseconds.ToString(StringTable.mm())+StringTable.mN()+exitCode.ToString());
      return exitCode;          
    }
    /// This is used for builtin commands where the output is captured.
    protected void OnOutputData(object sendingProcess, 
    System.Diagnostics.DataReceivedEventArgs outLine)
    {
      if (_processOutputHandler==null)
      {_sysCmdCumulatingResponse+=outLine.Data+StringTable.GetCachedText484();
      }
      else
      {_processOutputHandler(true,outLine.Data);
      }
    }
    protected void OnSysCmdExited(object sendingProcess,
    EventArgs oe)
    { _sysCmdExecuting=false;
      Logger.LogInfoAlt(StringTable.mO());
      if (_processOutputHandler!=null) _processOutputHandler(false,StringTable.GetString2());
    }
    public string CaptureCommand(string commandstr)
    { return CaptureCommandOutput(commandstr,false);
    }
    /// Run a builtin command and capture the output, can be more than one line.
    public string CaptureCommandOutput(string commandstr, bool useShellExecute)
    {  Process userProcess=new Process();
       ProcessStartInfo ps=new ProcessStartInfo();
       ps.WindowStyle=System.Diagnostics.ProcessWindowStyle.Hidden;
       ps.FileName=StringTable.mj();
       ps.Arguments=StringTable.mn()+commandstr;
       ps.RedirectStandardOutput=!useShellExecute;ps.CreateNoWindow=true;
       ps.UseShellExecute=useShellExecute;
       ps.StandardOutputEncoding=useShellExecute?null:System.Text.Encoding.ASCII;
       userProcess.StartInfo=ps;
       userProcess.EnableRaisingEvents=true;
       userProcess.Exited+= new EventHandler(OnSysCmdExited); 
       userProcess.OutputDataReceived+=new DataReceivedEventHandler(OnOutputData);
       _sysCmdExecuting=false;
       Logger.LogInfoAlt(StringTable.mo()+commandstr);
       _startTime=System.DateTime.Now;
       _sysCmdCumulatingResponse=StringTable.GetString2();
       bool outIt=false;
       try  
       { userProcess.Start();
         _processId=userProcess.Id;
         outIt=true;
         _sysCmdExecuting=true;
       }
       catch(System.Exception exp)
       { Logger.LogErrorMessage(StringTable.mP()+commandstr);
         Logger.LogErrorMessage(exp.ToString());
         _processId=-1;
       }
       if (outIt)
       { if (!useShellExecute) userProcess.BeginOutputReadLine();
         if (userProcess.WaitForExit(10000)) { userProcess.WaitForExit(); }
         else if (!useShellExecute) { userProcess.CancelOutputRead(); }
         _processId=-1;
       }
       _stopTime=System.DateTime.Now;
       Logger.LogInfoAlt(StringTable.mp()+_stopTime.Subtract(_startTime).TotalMilliseconds.ToString(StringTable.mm())+StringTable.GetString40());
       return _sysCmdCumulatingResponse;
    }
    
    /// <summary>
    ///  Exec a command, and a space followed by space separated parameters. If it has leading and trailing double quotes it should not be split up
    /// If no leading double quote. then just look for first and last spaces. DOes not parse stdout or std err.
    /// </summary>
    /// <param name="execVspaceParams">String comtaining a full executable command plust subsequent params seperated by spaces</param>
    /// <returns>True exec created!, False, exec creation failure</returns>
    public bool RunCommandLine(string execVspaceParams)
    { bool wasQuotedString=false;//if quoted, the entire string is the run command
      string prgmArg=StringTable.GetString2();
      string exec=StringTable.GetString2();
      execVspaceParams=execVspaceParams.Trim();
      if (execVspaceParams.StartsWith(StringTable.GetCachedText500()))
      { int mI=execVspaceParams.IndexOf(StringTable.GetCachedText500(),1);
        if (mI>=1)
        { wasQuotedString=true;
          exec=execVspaceParams.Substring(1,mI-1);
          prgmArg=execVspaceParams.Substring(mI+1);
        }
      }
      if (!wasQuotedString)
      { string[] parts=execVspaceParams.Split(' ');
        exec=parts[0];
        for(int f=1;f<parts.Length;f++)
        { if (f>1) {prgmArg+=StringTable.GetString8();}
          prgmArg+=parts[f];
        }
      }
      return StartProcess(exec,prgmArg);
    }
    /// Run the command with parameters in the background without shell, async, fire and forget

    public bool StartProcess(string command,string cmdargs)
    {  return StartUserProcess(command,cmdargs,StringTable.GetString2(),true);    
    }

    /// Run the command with parameters in the background without shell, async, fire and forget
    /// Optionally can pass the new process creation a good working directory
    public bool StartUserProcess(string command,string cmdargs,string workingDir,bool isQuiet)
    {  if (_extProcessRunning) 
       { Logger.LogWarnSecondary(StringTable.mQ());
         return false;
       }
       _stopTime=System.DateTime.Now;
       _startTime=_stopTime;
       _userProcess=new Process();
       _userProcess.StartInfo.RedirectStandardOutput=true;
       _userProcess.StartInfo.RedirectStandardError=true;
       _userProcess.StartInfo.RedirectStandardInput=true;
       _userProcess.StartInfo.FileName =command;
       _userProcess.StartInfo.UseShellExecute = false;
       _userProcess.StartInfo.Arguments = cmdargs;
       _userProcess.StartInfo.CreateNoWindow = isQuiet; //true == silence dos window
       _userProcess.StartInfo.WorkingDirectory=workingDir;        
       Logger.LogInfoAlt(StringTable.mq()+command+StringTable.mR()+cmdargs);  
       bool outIt=false; 
       _extProcessRunning=true;
       try { _userProcess.Start(); 
             _processId=_userProcess.Id;
             _userProcess.OutputDataReceived+=new DataReceivedEventHandler(OnUserOutputData); 
             _userProcess.BeginOutputReadLine();
             _userProcess.ErrorDataReceived+=new System.Diagnostics.DataReceivedEventHandler(OnUserErrorData);
             _userProcess.BeginErrorReadLine();
             _userProcess.Exited+= new EventHandler(OnUserProcessExited); 
             _userProcess.EnableRaisingEvents = true;
             outIt=true;
            }
       catch(Exception exp)
       { Logger.LogErrorMessage(StringTable.mr()+command+StringTable.mS()+cmdargs );
         Logger.LogErrorMessage(exp.ToString());
         _processId=-1;
         _extProcessRunning=false;
         outIt=false;
       }
       if (outIt)
       { _stopTime=System.DateTime.Now;
         _startTime=_stopTime;// for a new start
         Logger.LogInfoAlt(StringTable.ms());
       }
    return outIt;
   }
   
   protected void OnUserOutputData(object sendingProcess, DataReceivedEventArgs outLine)
   { if (!String.IsNullOrEmpty(outLine.Data))
     { string ts=outLine.Data;ts=ts.Trim();
       if (ts.Length>0) {Logger.LogInfoAlt(StringTable.mT()+outLine.Data);}
       if (_processOutputHandler !=null) { _processOutputHandler(true,ts); } 
     }
   }
   protected void OnUserErrorData(object sendingProcess, DataReceivedEventArgs outLine)
   { if (!String.IsNullOrEmpty(outLine.Data))
     { string ts=outLine.Data;ts=ts.Trim();
       if (ts.Length>0) {Logger.LogInfoAlt(StringTable.mt()+outLine.Data);}
       if (_processStderrOutputHandler !=null) { _processStderrOutputHandler(true,ts); } 
     }
   }

   /// Send a string to the existing instance child process.
   public bool WriteInput(string str)
   {  if ( !IsProcessRunning() ) return false;
      _userProcess.StandardInput.Write(str);
      return true;
   } 
   /// Send a string to the existing instance child process with a line end
   public bool WriteInputLine(string str)
   {  if ( !IsProcessRunning() ) return false;
      _userProcess.StandardInput.WriteLine(str);
      return true;
   } 

   /// you can use this asynchronously to interact with a launched app.
   public StreamWriter GetInputWriter()
   { if (!IsProcessRunning()) return null;
     return _userProcess.StandardInput;
   } 
    

   /// <summary>
   /// Detect if any alien process - sys cmd or a exec is a process
   /// </summary>
   /// <returns>true, if an external process is still active</returns>
   public bool IsProcessRunning()
   { return (_extProcessRunning || _sysCmdExecuting) ;
   } 
   /// <summary>
   /// Kills the owned process if one is running.
   /// </summary>
   public void KillProcess()
   { if (_extProcessRunning  || _sysCmdExecuting)
     {  try
        { _userProcess.Kill();
        }
        catch(Exception){}
     }
   }  
   /// <summary>
   /// A wait function that blocks. It provides a convenient way to 
   /// wait for a process to finish. false, if timeout reached or no process
   /// was running, true otherwise.
   /// </summary>
    public bool WaitForCompletion(double timeoutMs)
    { bool result=true;
      Thread.Sleep(10);//let thread start deal see if exited ahead of time, or running for hang.
      if (!IsProcessRunning())
      { Logger.LogWarn(StringTable.mU());
        return false;
      } 
      DateTime st=System.DateTime.Now;
      while (IsProcessRunning()) 
      { Thread.Sleep(1); 
        if (System.DateTime.Now.Subtract(st).TotalMilliseconds>timeoutMs) 
        { result=false;
          break;
        }
      }
      Logger.LogInfoAlt(StringTable.mu()+result.ToString());
      return result;
    }       
   /// <summary>
   /// The total run time of the process from start to finish, or so far 
   /// should it still be operating.
   /// </summary>
   /// <returns>Time since start, but, stopped at process end.</returns>
   public TimeSpan GetElapsed()
   { if ((_extProcessRunning  || _sysCmdExecuting) && _stopTime.Subtract(_startTime).TotalMilliseconds < 2)
     { return System.DateTime.Now.Subtract(_startTime);
     }
     return _stopTime.Subtract(_startTime);
   }
   protected void OnUserProcessExited(object sendingProcess, EventArgs oe)
   { try { _userProcess.WaitForExit(); }
     catch(Exception){}
     _extProcessRunning=false;
     _stopTime=System.DateTime.Now;
     Logger.LogInfoAlt(StringTable.mV()+GetElapsed().TotalMilliseconds.ToString(StringTable.mm())+StringTable.GetString40());
     if (_processOutputHandler !=null) { _processOutputHandler(false,StringTable.GetString2()); } 
     try { _userProcess.Close(); }
     catch(Exception){}
     _processId=-1;
   }
  } 
}
