/*
 * Static helpers that open a file, read or write its whole contents as bytes or text, and close it
 * in a finally block, plus an app-relative path resolver and a chunked file copy. The read
 * overloads without the flag pass false, so by default files are opened with no sharing.
 */
using Conversions;


namespace App.Logging
{ 
  using System.IO;

  /// <summary>
  /// The file class is a simple file handler for reading and writing binaries
  /// and text files.
  /// </summary>
  public static partial class FileUtil
  {
    public static byte[] ReadBytes(string fname)
    { return ReadBytes(fname,false);
    }

    /// <summary>
    /// Reads one byte at a time into a list until BinaryReader throws EndOfStreamException, which
    /// serves as the end-of-file signal, so an empty file yields an empty array. With isAppend true
    /// the file is opened with FileShare.Read, so others may read it meanwhile.
    /// </summary>
    public static byte[] ReadBytes(string fname, bool isAppend)
    { System.Collections.Generic.List<byte>olist=new System.Collections.Generic.List<byte>();
      BinaryReader br=null;
      FileShare fs=FileShare.None;
      if (isAppend) fs=FileShare.Read;
      try
      { br=new BinaryReader(File.Open(fname, FileMode.Open,FileAccess.Read,fs));
        while (true)
        { byte btmp=br.ReadByte();olist.Add(btmp);
        }
      }
      catch(System.IO.EndOfStreamException )
      {/* do nothing - its our way of detecting eof*/}
      finally{if (br!=null) {br.Close();}}
      return olist.ToArray();
    }

    public static string ReadText(string fname, System.Text.Encoding enc)
    { return ReadText(fname, enc,false);
    }

    /// <summary>
    /// Exceptions from opening or reading propagate to the caller after the reader is closed.
    /// </summary>
    public static string ReadText(string fname, System.Text.Encoding enc, bool isAppend)
    {  string str;
       StreamReader sr=null;
       FileShare fs=FileShare.None;
       if (isAppend) fs=FileShare.Read;
       try
       {  sr=new StreamReader(File.Open(fname,FileMode.Open,FileAccess.Read,fs),enc);
          str=sr.ReadToEnd();
       }
       finally
       {  if (sr!=null) {sr.Close();}
       }       
       return str;
    }

    /// <summary>
    /// FileMode.Create replaces any existing file, so its previous contents are lost.
    /// </summary>
    public static void WriteBytes(byte[] bbuf, string fname)
    { BinaryWriter bw=null;
      try
      { bw=new BinaryWriter(File.Open(fname,FileMode.Create));
        bw.Write(bbuf);
      }
      finally
      {if (bw!=null) {bw.Close();}
      }
    }

    public static void WriteText(string obuf,string fname,System.Text.Encoding enc)
    { StreamWriter sw=null;
      try
      { sw=new StreamWriter(File.Open(fname,FileMode.Create),enc);
        sw.Write(obuf);
      }
      finally
      {if (sw!=null) {sw.Close();}
      }
    }
    
    /// <summary>
    /// Path.Combine returns basefname unchanged when it is already an absolute path.
    /// </summary>
    public static string ResolveAppPath(string basefname)
    { return Path.Combine(EnvironmentInfo.GetAssemblyDirectory(),basefname);
    }
  
    public static bool CopyFile(string infname, string outfname)
    { if (!File.Exists(infname)) return false;
      using (FileStream fs=new FileStream(infname, FileMode.Open, FileAccess.Read))
      using (BinaryWriter bw=new BinaryWriter(File.Open(outfname, FileMode.Create)))
      {
      int bufsize=10*1024;
      byte[] buf=new byte[bufsize];int cbytes=0; 
      do
      { cbytes=fs.Read(buf,0,bufsize);
        if(cbytes<=0){break;}
        bw.Write(buf,0,cbytes);
      }while (cbytes>=bufsize);
      fs.Close();bw.Close();
      }
      return true;
    }  
  }
}
