using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Norvinia.Configuration;

namespace Norvinia.Diagnostics
{
  /// <summary>
  /// Trace listener that writes to log files which roll over with date, hour and a sequence number.
  /// </summary> 
  public class TextWriterTraceListener : System.Diagnostics.TraceListener, IContextAwareTraceListener
  {
    #region Members

    private int iSequencNr = 0;
    private int iCallCounter = 0;
    private string sCurrentTraceFilePathFilename = df.gs.B(); // this is the last file name composed without sequence number
    internal System.IO.TextWriter writer = default(System.IO.TextWriter);
    #endregion

    #region members
    /// <summary>
    /// this is actualy LastCheckTime
    /// </summary>
    private DateTime _var_intern_datelastcheckedname = DateTime.MinValue;
    /// <summary>
    /// the file that is opened
    /// </summary>
    private string _var_intern_bufferfilepathname = string.Empty;
    /// <summary>
    /// append to an existing file, or not
    /// </summary>
    private bool _var_intern_append = true;
    /// <summary>
    /// flush interval in seconds
    /// </summary>
    private int _var_intern_maxfilesize = 5;
    /// <summary>
    /// time of the last flush
    /// </summary>
    private DateTime _var_intern_datelastfullcheckexistingname = DateTime.Now;
    /// <summary>
    /// The file name pattern of the tracefile
    /// </summary>
    private string _var_intern_namesensitiveTracingFileListeningTargetIdentifier = string.Empty;
    private string lastContext = string.Empty;
    #endregion
    #region c'tor
    /// <summary>
    /// Initializes a new instance of the <see cref="TextWriterTraceListener"/> class.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="p_append">if set to <c>true</c> [p_append].</param>
    public TextWriterTraceListener(string fileName, bool p_append)
    {
      this._var_intern_namesensitiveTracingFileListeningTargetIdentifier = fileName;
      this._var_intern_append = p_append;
      this._var_intern_datelastcheckedname = DateTime.MinValue;

    }

    #endregion

    #region methods
    /// <summary>
    /// Returns the file name by replacing the date and time patterns of the file name pattern with the given time.
    /// </summary>
    /// <param name="dt">The Datetime object inserted for the pattern arguments.</param>
    /// <param name="sequenceNumer">The sequence number inserted for the pattern argument.</param>
    /// <returns>the FilePathFileName </returns>
    protected string getCurrentFilename(DateTime dt, int sequenceNumer)
    {
      string filename = this._var_intern_namesensitiveTracingFileListeningTargetIdentifier;
      filename = filename.Replace(df.gs.sM(), dt.ToString(df.gs.sm()));
      filename = filename.Replace(df.gs.sN(), dt.ToString(df.gs.LL()));
      filename = filename.Replace(df.gs.sn(), dt.ToString(df.gs.LL()));
      filename = filename.Replace(df.gs.sO(), dt.ToString(df.gs.so()));
      filename = filename.Replace(df.gs.sP(), dt.ToString(df.gs.so()));
      filename = filename.Replace(df.gs.sp(), dt.ToString(df.gs.sQ()));
      filename = filename.Replace(df.gs.sq(), dt.ToString(df.gs.sQ()));
      filename = filename.Replace(df.gs.sR(), dt.ToString(df.gs.so()));
      filename = filename.Replace(df.gs.sr(), dt.ToString(df.gs.sS()));
      filename = filename.Replace(df.gs.ss(), dt.ToString(df.gs.sS()));
      filename = filename.Replace(df.gs.sT(), dt.ToString(df.gs.st()));
      filename = filename.Replace(df.gs.sU(), dt.ToString(df.gs.su()));
      filename = filename.Replace(df.gs.sV(), dt.ToString(df.gs.sv()));
      filename = filename.Replace(df.gs.sW(), dt.ToString(df.gs.sv()));
      filename = filename.Replace(df.gs.sW(), dt.ToString(df.gs.sv()));
      filename = filename.Replace(df.gs.sw(), dt.ToString(df.gs.sv()));
      filename = filename.Replace(df.gs.sX(), dt.ToString(df.gs.sx()));
      filename = filename.Replace(df.gs.sY(), dt.ToString(df.gs.sx()));
      filename = filename.Replace(df.gs.sy(), dt.ToString(df.gs.sx()));
      filename = filename.Replace(df.gs.sZ(), dt.ToString(df.gs.sz()));
      filename = filename.Replace(df.gs.TA(), dt.ToString(df.gs.sz()));

      if (filename.IndexOf(df.gs.Ta()) >= 0)
      {
        filename = filename.Replace(df.gs.Ta(), sequenceNumer.ToString());
      }
      else if (filename.IndexOf(df.gs.TB()) > 0 && sequenceNumer > 0)
      {
        filename = filename.Replace(df.gs.TB(), df.gs.js() + sequenceNumer.ToString() + df.gs.TB());
      }

      return filename;
    }

    /// <summary>
    /// Writes the text to the current log file.
    /// </summary>
    /// <param name="p_text">The p_text.</param>
    public override void Write(string p_text)
    {
      bool success = this.openWriterIfPossible();
      if (success)
      {
        try
        {
          if (base.NeedIndent)
          {
            this.WriteIndent();
          }
          this.writer.Write(p_text);
        }
        catch (System.Exception)
        { }
        CheckAutoFlush();
      }
    }

    /// <summary>
    /// Writes the text and a line end to the current log file.
    /// </summary>
    /// <param name="p_text">The p_text.</param>
    public override void WriteLine(string p_text)
    {
      Write(p_text + Environment.NewLine);
    }

    /// <summary>
    /// Write in context aware manner...
    /// </summary>
    /// <param name="le"></param>
    public void WriteLineLE(LogEntry le)
    {
      bool success = this.openWriterIfPossible();
      if (success)
      {
        try
        {
          if (base.NeedIndent)
          {
            this.WriteIndent();
          }
          this.writer.WriteLine(df.gs.Dm() + le.ctx + df.gs.Tc() + le.message);
          base.NeedIndent = true;
        }
        catch (System.Exception)
        { }
        CheckAutoFlush();
      }
    }

    protected void CheckAutoFlush()
    {
      if ((int)DateTime.Now.Subtract(_var_intern_datelastfullcheckexistingname).TotalSeconds > _var_intern_maxfilesize) // force to flush every few seconds
      {
        this.Flush();
      }
    }
    /// <summary>
    /// Closes the writer.
    /// </summary>
    public override void Close()
    {
      try
      {
        if (writer != null)
        {
          this.writer.Close();
        }
      }
      catch (System.Exception)
      { }
      this.writer = null;
    }
    /// <summary>
    /// Flushes the writer.
    /// </summary>
    public override void Flush()
    {
      try
      {
        if (this.openWriterIfPossible())
        {
          this._var_intern_datelastfullcheckexistingname = DateTime.Now;
          this.writer.Flush();
        }
      }
      catch (System.Exception)
      { }
    }

    internal string buildLogFileCurrentTimeAndSequencenrToFilepath(DateTime _date, int _sequenceNumber)
    {
      return System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), OSExpert.AutoReplacePathCharsToRunningOS(this.getCurrentFilename(_date, _sequenceNumber)));
    }

    /// <summary>
    /// Initialize the log writable (FilePathFilename) for the current hour
    /// </summary>
    /// <returns></returns>
    internal bool openWriterIfPossible()
    {
      bool bWriterOpenSuccess = true;
      System.DateTime currentTime;
      System.DateTime ctmp = System.DateTime.Now;
      currentTime = ctmp.ToUniversalTime();
      if (currentTime.Hour != this._var_intern_datelastcheckedname.Hour || currentTime.Day != this._var_intern_datelastcheckedname.Day || currentTime.Month != this._var_intern_datelastcheckedname.Month
        || currentTime.Subtract(_var_intern_datelastcheckedname).TotalHours > 1) // first call is always true
      {
        this._var_intern_datelastcheckedname = currentTime;
        string simplePathPattern = this.buildLogFileCurrentTimeAndSequencenrToFilepath(currentTime, 0);
        if (simplePathPattern != this.sCurrentTraceFilePathFilename)// reset sequence when the file name changed
        {
          this.iSequencNr = 0;
          this.sCurrentTraceFilePathFilename = simplePathPattern;
        }
        string Filepathname = this.buildLogFileCurrentTimeAndSequencenrToFilepath(currentTime, this.iSequencNr);

        if (this.iCallCounter == 0) // this check on existing files only on first call
        {
          // take the first unused file
          bool bFound = false;
          do
          {
            bFound = System.IO.File.Exists(Filepathname);
            if (bFound && this.iSequencNr < 10)
            {
              Filepathname = this.buildLogFileCurrentTimeAndSequencenrToFilepath(currentTime, ++this.iSequencNr);
            }
          } while (bFound && this.iSequencNr < 10);
        }

        // if another file is used, close the open one.
        if (Filepathname != this._var_intern_bufferfilepathname)
        {
          if (this.writer != null)
          {
            this.writer.Close();
            this.writer = null;
          }
          this._var_intern_bufferfilepathname = Filepathname;
        }
      }

      this.iCallCounter++;

      if (this.writer != null)
      {
        return bWriterOpenSuccess; // stream still open
      }

      // Stream not open then:
      bWriterOpenSuccess = false;

      if (this._var_intern_bufferfilepathname == null)
      {
        return bWriterOpenSuccess;
      }

      for (int attempts = 0; attempts < 2; attempts++)
      {
        try
        {
          this.writer = new StreamWriter(this._var_intern_bufferfilepathname, this._var_intern_append);
          bWriterOpenSuccess = true;
        }
        catch (IOException)
        {
          this._var_intern_bufferfilepathname = this.buildLogFileCurrentTimeAndSequencenrToFilepath(currentTime, ++this.iSequencNr);
          continue;
        }
        catch (UnauthorizedAccessException) { }
        catch (System.Exception) { }

        break;
      }

      if (!bWriterOpenSuccess)
      {
        _var_intern_bufferfilepathname = null;
      }

      return bWriterOpenSuccess;
    }
    #endregion
  }// end class TextWriterTraceListener

  /// <summary>
  /// Implements the host specific trace context handling.
  /// </summary>
  /// <remarks>
  /// This implementation uses a <see cref="ThreadLocal{T}"/> object to manage the
  /// thread-local <see cref="TraceCtx"/>.
  /// </remarks>
  public static class TraceContext
  {
    /// <summary>
    /// Trace Ctx Object
    /// </summary>
    public static ThreadLocal<string> TraceCtx = new ThreadLocal<string>();
  } // end class TraceContext

  /// <summary>
  /// A log message with its trace context.
  /// </summary>
  public class LogEntry
  {
    public string ctx;
    public string message;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="v1">the context can be set freely: it holds additional info</param>
    /// <param name="v2">A log entry is a message with additional (free to use) context</param>
    public LogEntry(string v1, string v2)
    {
      this.ctx = v1; this.message = v2;
    }
  } // end LogEntry

  /// <summary>
  /// Implements a <see cref="System.Diagnostics.TraceListener"/> that emits
  /// to the console.
  /// </summary>
  public class TraceListenerConsole: System.Diagnostics.TraceListener, IContextAwareTraceListener
  {
    /// <summary>
    /// c'tor
    /// </summary>
    public TraceListenerConsole()
    {
    }
    /// <summary>
    /// Write strings without line end
    /// </summary>
    /// <param name="message"></param>
    public override void Write(string message)
    {
      System.Console.Write(message);
    } // end Write procedure

    /// <summary>
    /// Write strings with line end
    /// </summary>
    /// <param name="message"></param>
    public override void WriteLine(string message)
    {
      System.Console.WriteLine(message);
    }

    /// <summary>
    /// Writes the log entry with its context as one line.
    /// </summary>
    /// <param name="le"></param>
    public void WriteLineLE(LogEntry le)
    {
      System.Console.WriteLine((String.IsNullOrEmpty(le.ctx) ? df.gs.TD() : df.gs.Dm() + le.ctx + df.gs.Tc()) + le.message);
    } // end write line le function

    public override void Close()
    {
    }// end close

    public override void Flush()
    {
    } // end flush

    /// <summary>
    /// Avoid indent of single Write statements, holding whole lines up to the final EOL.
    /// </summary>
    protected override void WriteIndent()
    {
    }
  } // end class TraceListenerConsole : Norvinia.Diagnostics.TraceListener 

  /// <summary>
  /// Trace listener whose output is not supported in this build.
  /// </summary>
  public class TraceListenerMemoryBuffer: System.Diagnostics.TraceListener
  {

    /// <summary>
    /// Write strings without a context tokens and the EOL
    /// </summary>
    /// <param name="message"></param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override void Write(string message)
    {
      throw new System.NotSupportedException("Linked away");
    } // end Write procedure

    /// <summary>
    /// Write strings with the EOL
    /// </summary>
    /// <param name="message"></param>
    public override void WriteLine(string message)
    {
      Write(message);
    }
  } // end class TraceListenerMemoryBuffer : Norvinia.Diagnostics.TraceListener 

  public class DepratecatedTraceCompatibilityAdapter
  {
    public DepratecatedTraceCompatibilityAdapter()
    {

    } // end empty constructor
  }// end class
}
