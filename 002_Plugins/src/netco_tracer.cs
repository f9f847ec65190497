using System;
using System.Diagnostics;
using System.IO;

namespace App.Logging
{
	/// <summary>
	/// sample extended version of the tracefile
	/// which rotates at each 1 hour traceoutput.
	/// uses as filename:
	/// ICHlog_YYYYMMDD_HH.LOG
	/// StreamWritter is used for writting the data.
	/// </summary>
	public class FileTraceListener : TraceListener
	{
		private const string cDotLog = ".log";

		int _tracefileIndex = 0; //tracefile idx			

		int _lineCounter = 0; // var counting the written lines
		const int cMaxTraceIndex = 10;

		/// <summary>
		/// textwriter used for the trace output
		/// </summary>
		internal TextWriter writer;

		/// <summary>
		/// getter/setter of the textwriter
		/// </summary>
		public TextWriter Writer 
		{ 
			get
			{
				PrepareWriter();
				return writer;
			}
			set
			{
				writer = value;
			}
		}
		#region internal variables

		/// <summary>
		/// private fileName is set with null after call of clear
		/// to force a recreation
		/// </summary>
		private string _Filename_in = string.Empty;

		/// <summary>
		/// time stamp of last filename check 
		/// file name is created every hout dynamically
		/// </summary>
		private DateTime _lastFilenameCheck = DateTime.MinValue;

		/// <summary>
		/// opened filename w/o txt
		/// </summary>
		private string _FileName = string.Empty;


		/// <summary>
		/// append parameter - should we open in append mode?
		/// </summary>
		private bool _append = true;

		/// <summary>
		/// automatically flush outputs after this time interval.
		/// each output transfers catched data from memory through the datastream
		/// to the disk file.
		/// </summary>
		private int _autoFlushIntervalSec = 5;

		/// <summary>
		/// last flush timestamp
		/// </summary>
		private DateTime _lastFlushDt = DateTime.Now;

		/// <summary>
		/// zero idx tracefile name
		/// </summary>
		private string _zeroIndexFilename = Resource._Empty_;

		/// <summary>
		/// newly created filename w/ path but w/o extension
		/// </summary>
		private string _NewFilename = string.Empty;

		#endregion



		#region constructors

		/// <summary>
		/// default constructor 
		/// </summary>
		public FileTraceListener()
			: base()
		{

		}
		/// <summary>
		/// create an object with the specified name
		/// </summary>
		/// <param name="stream">stream handle</param>
		public FileTraceListener(Stream stream)
			: this(stream, string.Empty)
		{
		}

		/// <summary>
		/// create an object w/ the given textwriter handle
		/// </summary>
		/// <param name="writer">textwriter handle</param>
		public FileTraceListener(TextWriter writer)
			: this(writer, string.Empty)
		{
		}

		/// <summary>
		/// uses the default constructor with the given filename
		/// </summary>
		/// <param name="_Filename_in">filename to use</param>
		public FileTraceListener(string _Filename_in) 
			: this()
		{
			this._Filename_in = _Filename_in;
			this._lastFilenameCheck = DateTime.MinValue;
		}

		/// <summary>
		/// open a file with an optional indication if we should open
		/// in append mode
		/// </summary>
		/// <param name="_Filename_in">file to use</param>
		/// <param name="append">bool indicating weather file should be opened/created new (default) or append (true)</param>
		public FileTraceListener(string _Filename_in, bool append) 
			: this()
		{
			this._Filename_in = _Filename_in;
			this._append = append;
			this._lastFilenameCheck = DateTime.MinValue;

		}


		/// <summary>
		/// open a file with an option to open file in append mode and an option to to the
		/// automatic flushings of the internal buffer
		/// </summary>
		/// <param name="_Filename_in">filename to use</param>
		/// <param name="append">shall the file be opened with append option?</param>
		/// <param name="autoFlushIntervalSec">autoflush intervall in seconds (default = 5)</param>
		public FileTraceListener(string _Filename_in, bool append, int autoFlushIntervalSec) 
			: this()
		{
			this._Filename_in = _Filename_in;
			this._append = append;
			this._autoFlushIntervalSec = autoFlushIntervalSec;
			this._lastFilenameCheck = DateTime.MinValue;

		}


		/// <summary>
		/// reopens the tracefile with the  to be used  (in append mode)
		/// if file does not exist it will be created
		/// </summary>
		/// <param name="_Filename_in">filename to use</param>
		/// <param name="append">shall the file be opened with append option?</param>
		public void ConfigureFile(string _Filename_in, bool append)
		{
			this._Filename_in = _Filename_in;
			_append = append;
			_lastFilenameCheck = DateTime.MinValue;

		}


		/// <summary>
		/// builds a new filename by replacing some formatters with date and time information
		/// formatting values are:
		///   <list>
		///		 <item>#month#	- replaced by the two number format of gmt month information</item>
		///		 <item>#mon#	- replaced by the three letter format of gmt month informationt</item>
		///		 <item>#day#	- replaced by the two number format of gmt day information</item>
		///		 <item>#hour#	- replaced by the two number format of gmt hour information</item>
		///		 <item>#min#	- replaced by the two number format of gmt minute information</item>
		///		 <item>#ss#	- replaced by the two number format of gmt second information</item>
		///		 <item>#year#	- replaced by the four number format of gmt year information</item>
		///		 <item>#yy#	- replaced by the two number format of gmt year information</item>
		///		 <item>#monO#	- replaced by the two number format of cet month information</item>
		///		 <item>#dayO#	- replaced by the two number format of cet day information</item>
		///		 <item>#hourO#	- replaced by the two number format of cet hour information</item>
		///		 <item>#minO#	- replaced by the two number format of cet minute information</item>
		///		 <item>#ssO#	- replaced by the two number format of cet second information</item>
		///		 <item>#yearO#	- replaced by the four number format of cet year information</item>
		///		 <item>#yyO#	- replaced by the two number format of cet year information</item>
		///		 <item>#fileidx#	- replaced by the current file index number (as int number)</item>
		///	</list>
		///		if the the logfile (_filename_in) contains a #fileidx# a zero idx file will be specified as first
		///		logfile.
		///		Otherwise the logfile name will be extended with ".#fileidx#" conventions until a max number of 10 files are opened		
		/// </summary>
		/// <param name="d">datetime to use</param>
		/// <param name="fileIdx">file idx to use</param>
		/// <returns>newly created filename</returns>
		protected string BuildFilename(System.DateTime d, int fileIdx)
		{
			
			//variables 
			string retval;
			
			
			retval = _Filename_in;
			// replace gmt filename formatting
			retval = retval.Replace(Resource.__month__, d.ToString(Resource._MM));
			retval = retval.Replace(Resource.__mon__, d.ToString(Resource._MMM));
			retval = retval.Replace(Resource.__day__, d.ToString(Resource._dd));
			retval = retval.Replace(Resource.__hour__, d.ToString(Resource._HH));
			retval = retval.Replace(Resource.__min__, d.ToString(Resource._mm));
			retval = retval.Replace(Resource.__ss__, d.ToString(Resource._ss));
			retval = retval.Replace(Resource.__year__, d.ToString(Resource._yyyy));
			retval = retval.Replace(Resource.__yy__, d.ToString(Resource._yy));
			retval = retval.Replace(Resource._monO__, d.ToLocalTime().ToString(Resource._MM));
			retval = retval.Replace(Resource._dayO__, d.ToLocalTime().ToString(Resource._dd));
			retval = retval.Replace(Resource._hourO__, d.ToLocalTime().ToString(Resource._HH));
			retval = retval.Replace(Resource._minO__, d.ToLocalTime().ToString(Resource._mm));
			retval = retval.Replace(Resource._ssO__, d.ToLocalTime().ToString(Resource._ss));
			retval = retval.Replace(Resource._yearO__, d.ToLocalTime().ToString(Resource._yyyy));
			retval = retval.Replace(Resource._yyO__, d.ToLocalTime().ToString(Resource._yy));

			// setup file indexing
			if (retval.IndexOf(Resource.__fileidx__) >= 0)
			{
				// use file indexing
				retval = retval.Replace(Resource.__fileidx__, fileIdx.ToString());
			}
			else
			{
				if ((retval.IndexOf(Resource._fileidx__) > 0) && (fileIdx > 0))
				{
					retval = retval.Replace(Resource._fileidx__, Resource._Dot_ + fileIdx.ToString() + Resource._fileidx__);  // fortlaufende dateinamen
				}
			}
			
			return retval;
		}

		#endregion



		/// <summary>
		/// Create a TextWriterTraceListener for the specified stream
		/// </summary>
		/// <param name="stream">stream handle</param>
		/// <param name="name">name of given log file</param>
		public FileTraceListener(Stream stream, string name)
			: base(name)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(Resource.stream);
			}
			writer = new StreamWriter(stream);
		}


		/// <summary>
		/// Create a TextWriterTraceListener w/ the specified writer
		/// </summary>
		/// <param name="writer">textwriter to use</param>
		/// <param name="name">name of given log file</param>
		public FileTraceListener(TextWriter writer, string name)
			: base(name)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(Resource.writer);
			}
			this.writer = writer;
		}

		/// <summary>
		/// Create a TextWriterTraceListener
		/// </summary>
		/// <param name="fileName">filename to create</param>
		/// <param name="name">file attrib - new filename</param>
		public FileTraceListener(string fileName, string name)
			: base(name)
		{
			this._FileName = fileName;
		}


		#region overridden functions


		/// <summary>
		/// Write the string
		/// </summary>
		/// <param name="message">message to write</param>
		public override void Write(string message)
		{
			if (PrepareWriter())
			{
				try
				{
					if (NeedIndent) WriteIndent();
					writer.Write(message);
				}
				catch (Exception)
				{
				}
				// autoflush
				FlushIfDue();
			}
		}

		/// <summary>
		/// Write a new line
		/// </summary>
		/// <param name="message">message to write</param>
		public override void WriteLine(string message)
		{
			if (PrepareWriter())
			{
				try
				{
					if (NeedIndent) WriteIndent();
					writer.WriteLine(message);
					NeedIndent = true;
				}
				catch (Exception)
				{
				}
				// autoflush
				FlushIfDue();

			}
		}

		/// <summary>
		/// calls a flush if auto flush interval has been reached
		/// </summary>
		protected void FlushIfDue()
		{
			// autoflush
			if(((int)DateTime.Now.Subtract(_lastFlushDt).TotalSeconds) > _autoFlushIntervalSec)
			{
				Flush();
			}
		}

		/// <summary>
		/// close current tracefile.
		/// a new file will be created the next time
		/// PrepareWriter is called
		/// </summary>
		public override void Close()
		{
			try
			{
				if (writer != null) writer.Close();
			}
			catch (Exception)
			{
			}
			writer = null;
		}

		/// <summary>
		/// Flush the stream
		/// </summary>
		public override void Flush()
		{
			try
			{
				if (PrepareWriter())
				{
					_lastFlushDt = DateTime.Now;
					writer.Flush();
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion

		/// <summary>
		/// file creation
		/// </summary>
		/// <param name="mygmt">used time</param>
		/// <param name="checkID">file idx to set - 0 for standard filename</param>
		internal string GetTraceFilePath(DateTime mygmt, int checkID)
		{
			return Path.Combine(Directory.GetCurrentDirectory(), PlatformInfo.NormalizeSeparators(BuildFilename(mygmt, checkID)));
		}
		/// <summary>
		/// Checks the curent filename and creates a new trace FileName every hour
		/// check if we need to build a new trace file name
		/// </summary>
		/// <returns>true on success</returns>
		internal bool PrepareWriter()
		{
			// local variables {
			bool retval = true;
			DateTime now = DateTime.Now;
			DateTime gmt = now.ToUniversalTime();
			// } local variables

			if ((gmt.Hour != _lastFilenameCheck.Hour)
				|| (gmt.Day != _lastFilenameCheck.Day)
				|| (gmt.Month != _lastFilenameCheck.Month)
				|| (gmt.Subtract(_lastFilenameCheck).TotalHours > 1))
			{
				_lastFilenameCheck = gmt;
				string testFile = GetTraceFilePath(gmt,0);
				if (testFile != _zeroIndexFilename)
				{
					// reset idx logic
					_tracefileIndex = 0;
					_zeroIndexFilename = testFile;
				}
				
				string NewFilename = GetTraceFilePath(gmt, _tracefileIndex);
				
				if (_lineCounter == 0)
				{
					bool fileIdxDone = false;
					// first line is written check if we need to skip some
					// files
					do
					{
						fileIdxDone = File.Exists(NewFilename);
						if (fileIdxDone && (_tracefileIndex < cMaxTraceIndex))
						{
							NewFilename = GetTraceFilePath(gmt, ++_tracefileIndex);
						}
					} while (fileIdxDone && (_tracefileIndex < cMaxTraceIndex));
				}
				
				if (!string.IsNullOrEmpty(_Filename_in) && NewFilename != _FileName)
				{
					// close old file 
					if (writer != null)
					{
						writer.Close();
						writer = null;
					}
					_FileName = NewFilename;
				}
			}

			_lineCounter++;

			// if filestream is already set, we are done
			if (writer != null)
				return retval;

			retval = false;
			// if no filename is set, we are done
			if (_FileName == null)
				return retval;

			// open new filestream
			for (int tries = 0; tries < 2; ++tries)
			{
				try
				{

					// open new file for append/write
					writer = new StreamWriter(_FileName, _append);
					retval = true;
				}
				catch (IOException)
				{
					// check for FILE IN USE error
					_FileName = GetTraceFilePath(gmt, ++_tracefileIndex);
					continue;
				}
				catch (UnauthorizedAccessException)
				{
				}
				catch (Exception)
				{
				}
				break;
			}
			// Shut Off Output
			if (!retval)
				_FileName = null;

			return retval;


		}

	}
}
