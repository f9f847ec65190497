using System;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Protocol;
using Conversions;
using App.Logging;
using App.Text;

namespace Messages2
{ /// TCP media for socket comms, as outbound client or as an accepted inbound connection.
  public class SocketMedia:Protocol.ConnectionBase
  { public const string mediaName="sockettcp";
    protected bool cfgTextHandshake=false;
    ///default outbound host
    public static string cDefaultHost=StringTable.GetString2();
    public static int cDefaultPort=55555;
    protected string hostname=cDefaultHost;
    protected int iPortNr=cDefaultPort;
    protected volatile bool bPortOpen=false;
    protected volatile bool bConnectionLost=false;
    protected Thread thConnThread=null;
    protected volatile bool bDataAvailable=false;
    protected Socket clientSocket=null;
    /// <summary>
    /// connection to host:port
    /// </summary>
    protected TcpClient TcpConnection=new TcpClient();             
    protected int iPollTimeOutUs=3000;
    protected int iConnectionTimeoutMs=4000;
    
    private object _bytesToReadLock=new object();
    protected AutoResetEvent isConnThreadDead=new AutoResetEvent(false);
    
    protected object LockObject=new object();
    
    /// <summary>
    /// constructor for use by a connection manager. it is half constructed . 
    /// use Attach(Socket) when a connection object is available
    /// </summary>
    /// <param name="minfo">MediaInfo</param>
    public SocketMedia(Dictionary<string ,string> minfo)
    { configure(minfo);
    }

    private static void configure(Dictionary<string ,string> cfg,ref string host,ref int port)
    { string extra=StringTable.GetString2();
      configure(cfg,ref host,ref port,ref extra);
    }

    private static void configure(Dictionary<string ,string> cfg,ref string host,ref int port,ref string extra)
    { host=ConfigReader.GetValue(cfg,StringTable.mE(),cDefaultHost);
      string portStr=StringTable.GetString2();
      string[] parts=host.Split(':');
      if (parts.Length==2)
      { portStr=parts[1];
        host=parts[0];
      }
      else
      { portStr=ConfigReader.GetValue(cfg,StringTable.me(),cDefaultPort.ToString());
      }
      extra=ConfigReader.GetValue(cfg,StringTable.MR(),StringTable.GetString2());
      if (portStr.ToLower()==StringTable.uH() || portStr.ToLower()==StringTable.uh() || portStr.ToLower()==StringTable.uI())
      { portStr=cDefaultPort.ToString();
      }
      port=ConfigReader.GetWithDefaultValue(portStr,(ushort)cDefaultPort);
    }

    private void configure(Dictionary<string ,string> cfg)
    { string extra=StringTable.GetString2();
      configure(cfg,ref hostname,ref iPortNr,ref extra);
      cfgTextHandshake=ConfigReader.GetValue(cfg,StringTable.mF(),false);
    }
    
    ///This is done by the listener.
    ///<summary>
    ///Establish a inbound tcp socket connection by assigning the available connected socket object 
    /// begins the listener  thread.
    ///</summary>
    ///<param name="s">Socket type object that is alreay or will be connected on TX RX invocation</param>
    public bool Attach(Socket s)
    { if (!IsConnected())
      { clientSocket=s;
        TcpConnection.Client=clientSocket;                
        bPortOpen=true;
        bConnectionLost=false;
        ConnectionOutBound=false;//false=inbound
        cidBytesRead=0;
        cidStartReceived=false;
        cidWordMatchStart=new Protocol.ByteSequenceMatcher(StringTable.ui());
        cidWordMatchEnd=new Protocol.ByteSequenceMatcher(StringTable.uJ());
        isConnThreadDead.Reset();
        thConnThread=new Thread(ThreadListenerMethod);
        thConnThread.Start();
        return true;
      }
      else return false;
    }
    ///for some applications wanting to get access to the socket for specialised monitoring purposess
    ///<summary>
    ///Lets you interigate the object while connected
    ///</summary>
    ///<returns>The low level Socket object actually in use </returns>
    public Socket UniqueMci()
    { return clientSocket;
    }
    
    public override string GetAddress()
    { return StringTable.MW();
    }
    
    ///<summary>
    /// Connection name built from host and port
    ///</summary>
    public override string GetEndpoint()
    { return (hostname+StringTable.GetString70()+iPortNr.ToString()).Replace(StringTable.GetCachedText391(),StringTable.GetString191()).Replace(StringTable.GetString211(),StringTable.GetString191()).Replace(StringTable.GetString70(),StringTable.lK());
    }
    ///<summary>
    ///Get the name you can use to reference this wrapper type
    ///</summary>
    ///<returns>id name</returns>
    public static string BuildUniqueId(Dictionary<string ,string> t)
    { string z=StringTable.GetString2();int zi=0;configure(t,ref z,ref zi);
      return (z+StringTable.GetString70()+zi.ToString()).Replace(StringTable.GetCachedText391(),StringTable.GetString191()).Replace(StringTable.GetString211(),StringTable.GetString191()).Replace(StringTable.GetString70(),StringTable.lK());
    }
    

    /// <summary>
    /// If this media supports a text handshake when clients request invoking  a new session.
    /// </summary>
    /// <returns>True, text handshake provided. False, assume client is binary connection</returns>
    public override bool IsWritable()
    {   return cfgTextHandshake;
    }    
    
    
    ///<summary>
    ///invoked from the connection manager, or at startup for outbound connectors
    ///</summary>
    protected override void OpenImpl()
    { string connectionName=StringTable.GetString2();
      if (RVCID.Length>0) connectionName=StringTable.uj()+RVCID;
      if (!bPortOpen)
      { string outcname=hostname+StringTable.GetString70()+iPortNr.ToString()+connectionName;
      
        if (RVCID.Length==0 && hostname.Length>0 )
        {  try 
           {  bConnectionLost=false;
              TcpConnection=new TcpClient();
              if(!TcpConnection.ConnectAsync(hostname,iPortNr).Wait(iConnectionTimeoutMs))
              {  thConnThread=null;
                 Logger.LogWarnWithSource(GetTraceName(),StringTable.uK());
                 
                 throw new Exception(StringTable.uk()+outcname);
              }
              if (ConnectionAlive(TcpConnection.Client))
              {  bPortOpen=true;
                 Logger.LogInfoAltWithSource(GetTraceName(),StringTable.uL());
              }
              else
              {
                Logger.LogWarnWithSource(GetTraceName(),StringTable.ul()+outcname+StringTable.uM());

                throw new Exception(StringTable.um());             
              }              
           }               
          catch(Exception exp)
          { bPortOpen=false;
            thConnThread=null;
            try { TcpConnection.Close(); } catch(Exception){}
            Logger.LogWarn(StringTable.uN()+outcname+StringTable.un()+exp.Message);
            throw new Exception(StringTable.uO()+outcname+StringTable.un()+exp.Message);
          }
        }
        if (RVCID.Length>0 || hostname.Length==0 )
        { //THIS IS INBOUND 
          Thread.Sleep(1000);
          throw new ApplicationException(StringTable.uo()+RVCID+StringTable.uP());
        }
        if (IsConnected())
        { isConnThreadDead.Reset();
          thConnThread=new Thread(ThreadListenerMethod);
          thConnThread.Start();
        }
      }
    }
    /// <summary>
    /// Sets the poll timeout used for reads
    /// </summary>
    /// <param name="microsecondsPollSpeed">poll timeout in microseconds</param>
    protected override void SetTimeoutImpl(int microsecondsPollSpeed)
    { iPollTimeOutUs=microsecondsPollSpeed;
    }

    /// <summary>
    /// Not supported by this media.
    /// </summary>
    /// <param name="microsecWritePollSpeed">undefined</param>
    protected override void SetReadTimeoutImpl(int microsecWritePollSpeed)
    { throw new System.InvalidOperationException(StringTable.Tw());
    }
    
    private void ThreadListenerMethod()
    { bool bEndSent=cidEndReceived;//don't retrigger
      isConnThreadDead.Reset();
      Logger.SetTraceContext(GetEndpoint());
      Logger.LogDebugWithSource(GetTraceName(),StringTable.up()+GetEndpoint()+StringTable.uQ()+RVCID);
      FireEvent(ConnectionEvent.CONNECTED);
      do 
      { bDataAvailable=false;
        if (HasEventHandler)
        { if (!ConnectionOutBound)
          { if (cidEndReceived && !bEndSent) //bEndSent informs this if when event is raised
            { bEndSent=true;
              FireEvent(ConnectionEvent.UPSTREAM_RVCID_RCVD);
            }
          }
          bDataAvailable=CheckDataAvailable(true);  
          if (bDataAvailable)
            FireEvent(ConnectionEvent.RX_BYTES);
        }
        if(!bDataAvailable) //cpu can idle as this thread has nothing to do
        { Thread.Sleep(1);
        }
      } while (bPortOpen);
         
      Logger.LogDebugWithSource(GetTraceName(),StringTable.up()+this.GetEndpoint()+StringTable.uq()+bConnectionLost.ToString().ToLower()+StringTable.GetString11());
      if (bConnectionLost)
      { Logger.LogWarnWithSource(GetTraceName(),StringTable.up()+GetEndpoint()+StringTable.uR());
      }
      if (!bConnectionLost)
      { FireEvent(ConnectionEvent.DISCONNECTED);
      }
      else
      { FireEvent(ConnectionEvent.CONNECTION_LOST);
      }      
      Logger.LogDebug(StringTable.up()+this.GetEndpoint()+StringTable.ur());
      Logger.LogDebugWithSource(GetTraceName(),StringTable.up()+GetEndpoint()+StringTable.uS());
      if (TcpConnection!=null)
      { try
        { if (TcpConnection.GetStream()!=null)
          {
            TcpConnection.GetStream().Close();    
          }    
        }
        catch (Exception){}
        Logger.LogDebugWithSource(GetTraceName(),StringTable.up()+GetEndpoint()+StringTable.us());
        try
        { if (TcpConnection.Client!=null)
          {
            TcpConnection.Client.Disconnect(true);//allow individual reconnects
          }
        }
        catch(Exception){}
        Logger.LogDebugWithSource(GetTraceName(),StringTable.up()+GetEndpoint()+StringTable.uT());
        
        try
        { if (TcpConnection!=null)
          { TcpConnection.Close();//disconnect all              
          }             
        }
        catch(Exception){} 
      
      }
      isConnThreadDead.Set();//for close waiting
      Logger.LogDebugWithSource(GetTraceName(),StringTable.up()+GetEndpoint()+StringTable.ut());
      if (bConnectionLost)
      {  Logger.LogWarnWithSource(GetTraceName(),StringTable.up()+GetEndpoint()+StringTable.uU());
      }
      Interlocked.CompareExchange(ref thConnThread,null,Thread.CurrentThread);
    }

    protected void RecordException(ConnectionEvent rs,string dbgNote)
    { if (!bPortOpen && bConnectionLost)
      { return;
      }
      bPortOpen=false;//tells tcp_tx rx connection is no longer operating
      bConnectionLost=true;
      Logger.LogErrorWithSource(GetTraceName(),StringTable.uu()+dbgNote+StringTable.GetString8()+base.GetUniqueId()+StringTable.uV());
      if (rs!=ConnectionEvent.NONE){ base.RecordException(rs,dbgNote);}
      
    }
    ///<summary>
    ///Query  if ths port wrapper is valid
    ///</summary>
    ///<returns>true - good to go</returns>
    public override bool IsConnected()
    { return bPortOpen;
    }
    
    ///<summary>
    ///TX Bytes
    ///</summary>
    ///<param name="buf">Buffer of data</param>
    ///<param name="offset">Index of start byte in buffer</param>
    ///<param name="len">Byte count</param>
    protected override void WriteImpl(Byte[] buf,Int32 offset,Int32 len)
    {  if (!IsConnected()) return;
       try
       {  if (!ConnectionAlive(TcpConnection.Client))
          {  RecordException(ConnectionEvent.TX_EXCEPTION,StringTable.uv()+StringTable.um());
             return;
          }
          NetworkStream ns=TcpConnection.GetStream();
          SimulateExceptions(StringTable.lT(),buf,offset,len);
          ns.Write(buf,offset,len);                
       }
       catch(Exception exp)
       {  RecordException(ConnectionEvent.TX_EXCEPTION,StringTable.uv()+exp.Message);  
       }
    }
    ///<summary>
    ///Yield bytes as they arrive.  CM encapsulates this at a higher level
    ///</summary>
    ///<param name="buf">Where bytes are to be placed</param>
    ///<param name="offset">index where placement starts</param>
    ///<param name="len">Maximum capacity of the buffer</param>
    ///<returns>Number of bytes yielded</returns>
    protected override int ReadImpl(Byte[] buf,Int32 offset,Int32 len)
    {   
        int bytesIn=0;
        if (!IsConnected()) return 0;//can occur if we lose a connection at a low level
        try
        {  if (!ConnectionAlive(TcpConnection.Client))
           {  RecordException(ConnectionEvent.RX_EXCEPTION,StringTable.uX());
              return 0;
           }
           int tcpc=TcpConnection.Client.Available;
           if (tcpc>1)
           {  bytesIn=tcpc;if (bytesIn>len)bytesIn=len;
              Byte[] obuf=new Byte[bytesIn];
              TcpConnection.Client.Receive(obuf,bytesIn,SocketFlags.None);
              for(int f=0;f<bytesIn;f++)
              { buf[offset+f]=obuf[f];
              }              
              SimulateExceptions(StringTable.lr(),buf,offset,bytesIn);
              Logger.LogBytesWithSource(GetTraceName(),StringTable.uW()+GetEndpoint()+StringTable.uw()+bytesIn.ToString()+StringTable.GetString182());
              ProcessCidBytes(obuf);
              totalBytesRead+=bytesIn;
              return bytesIn;
           }
           int ch=0;        
           while (bytesIn<len && ch>=0)
           { ch=GetUniqueId();
             if (ch>=0)
             { buf[offset+bytesIn++]=(byte)ch;
               Byte[] obuf2=new Byte[1];obuf2[0]=(byte)ch;
               SimulateExceptions(StringTable.lr(),buf,offset,bytesIn);
               ProcessCidBytes(obuf2);
               totalBytesRead++;
             }
             if (ch==-2)
             { RecordException(ConnectionEvent.RX_EXCEPTION,StringTable.uX());
               bytesIn=0;
             }
           }
        }
        catch(Exception exp)
        { RecordException(ConnectionEvent.RX_EXCEPTION,StringTable.ux()+exp.Message);  
          bytesIn=0;
        }
        return bytesIn;
    }
    /// <summary>
    /// Raw rx byte call
    /// </summary>
    /// <returns>byte read, -1 nothing available, -2 connection error</returns>
    protected  int GetUniqueId()
    { int result=-1;
      if (!IsConnected()){return result;}//spelt out for clarity
      if (ConnectionAlive(TcpConnection.Client))
      { if (TcpConnection.Client.Poll(iPollTimeOutUs,SelectMode.SelectError))
        { return -2;
        }
        if (!TcpConnection.Client.Connected) 
        { return -2;
        }
        if (TcpConnection.Client.Poll(iPollTimeOutUs,SelectMode.SelectRead))
        { Byte[] obuf1=new Byte[1];
          result= TcpConnection.Client.Receive(obuf1,1,SocketFlags.None);
          if (result==1){result=obuf1[0];}
          else{result=-1;}
        }
      }
      return result;
    } 
     
    //<summary>
    //Close down the connection
    //</summary>
    protected override void CloseImpl()
    { //shutdown our thread first, we are owned.
      if (IsConnected())
      { Logger.LogDebugWithSource(GetTraceName(),StringTable.uY()+this.GetEndpoint()+StringTable.tE());
        bool ittest=(thConnThread!=null);
        bPortOpen=false; 
        if (ittest)
        { isConnThreadDead.WaitOne();
        }       
        Logger.LogDebugWithSource(GetTraceName(),StringTable.uY()+GetEndpoint()+StringTable.te());
      }
    }
    
    ///Validates if the connection is still open..
    private bool ConnectionAlive(Socket s)
    { if (TcpConnection==null) {return false;}
      if (TcpConnection.Client==null) {return false;}
      bool oopsState=(TcpConnection.Client.Poll(3000, SelectMode.SelectRead));
      bool oopsState2=(TcpConnection.Client.Available==0);
      if ((oopsState && oopsState2))
      { 
        return false;
      }
      return true;
    }
    /// <summary>
    /// Set the modified paraameters and apply them
    /// </summary>
    /// <param name="newMediaName">Media name to be applied</param>
    /// <param name="cfg">Configuration to be applied</param>
    protected override void ApplyMediaSettings(string newMediaName,Dictionary<string ,string> cfg)
    { bool ischanged=false;bool isConnected=IsConnected();
      if (String.Compare(newMediaName,StringTable.MW(),true ) !=0 )
      { 
        throw new Exception(StringTable.uy());
      }
      string tmphost=cDefaultHost;int tmpport=cDefaultPort;
      configure(cfg,ref tmphost,ref tmpport);
      string oldserver=hostname+StringTable.GetString70()+iPortNr.ToString();
      if (!(tmphost+StringTable.GetString70()+tmpport.ToString()).Equals(oldserver))
      { //server is a cfg unit not a runtime. so reset server
        ischanged=true;
        CloseImpl();
      }
      configure(cfg);      
      if (ischanged)
      { if (isConnected)
        {OpenImpl();
        }
      }
    }

    public override bool IsReadable()
    { return CheckDataAvailable(false);
    }
    
    /// <summary>
    /// Query if there is data available and optionally give the media wrapper
    /// an extra opportunity to trace it self
    /// </summary>
    /// <param name="rwrapTrace">Give media wrpper code a chance to trace </param>
    /// <returns>true data available, false, empty this time</returns>
    protected bool CheckDataAvailable(bool rwrapTrace)
    { if (!IsConnected())
      { return false;//spelt out for clarity
      }
      bool result=false;
      lock(_bytesToReadLock)
      { try
        { if (rwrapTrace)
            SimulateExceptions(StringTable.lp(),null,0,0);
            result=(TcpConnection!=null && TcpConnection.Client!=null && TcpConnection.Client.Available > 0);
        }
        catch(Exception exp)
        { result=false;
          RecordException(ConnectionEvent.RX_EXCEPTION,StringTable.uZ()+exp.Message);
      }
        return result;
     }
   }
  }
}
