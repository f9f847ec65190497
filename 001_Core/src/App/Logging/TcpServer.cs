/*
 * Accepts TCP connections on one IP address and port and hands each to a caller-supplied callback.
 * Start opens the listener and launches a background thread running ListenLoop. That loop polls
 * for pending connections and wraps each accepted socket in a SocketMedia tagged with the remote
 * address, port and text-protocol flag. HandleClient then passes it to the handler as a
 * ClientConnection. Stop clears the running flag, waits for that thread, then closes the listener.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using App.Text;
using Messages2;

namespace App.Logging
{ public class TcpServer
  {public delegate bool ConnectionEventHandler(TcpServer m,bool State,ClientConnection args);
  
    /// <summary>
    /// Guards Start and Stop: it is set only after the listener starts, so a second Start returns
    /// false until Stop clears it.
    /// </summary>
    protected bool _bPortOpen=false;
    private Thread _LThread=null;
    private ConnectionEventHandler _connEventHandler;
    
    protected bool _bContinueRunning;
    protected System.Net.Sockets.TcpListener _myList;
    protected string _protocol;
    protected string _hostname=StringTable.ML();
    protected int _portnumber=8181;
    private bool _permission;
    private bool _isTextProtocol;
    private object _lockObject=new object();
    
   public TcpServer(){}
  	public TcpServer(ConnectionEventHandler l)
  	{ SetEventHandler(l);
  	}
  	
    public void SetEventHandler(ConnectionEventHandler l)
    {_connEventHandler=l;}
  	
  	private void HandleListenerEvt(bool connected, ClientConnection argobj)
  	{if (_connEventHandler!=null) {_connEventHandler(this,connected,argobj);}
  	}
  	public void SetPermission(bool isO)
  	{_permission=isO;}

  	//binds an ip add and port
    public bool Start(string hostIPAdd,int port,string newprotocol, bool isTxtProtocol)
    {if (!_bPortOpen)
     {_hostname=hostIPAdd;
      _portnumber=port;
      _protocol=newprotocol;
      _isTextProtocol=isTxtProtocol;      
      System.Net.IPAddress addr;
      
      try 
      {addr=System.Net.IPAddress.Parse(_hostname);
       _myList=new System.Net.Sockets.TcpListener(addr,_portnumber);
       _myList.Start();
     }
     catch(Exception exp)
     {Logger.LogErrorMessage(StringTable.mC()+exp.ToString());
      return false;
     }
     _bContinueRunning=true;
     _bPortOpen=true;
     _LThread=new Thread(ListenLoop);
     _LThread.Start();

     return true;
    }
    return false;
   }
   public void ListenLoop()//poll for new connecionts
   {
    Logger.LogDebug(StringTable.mc()+_hostname+StringTable.mD()+_portnumber.ToString());  
    while (_bContinueRunning)
    {if (_myList.Pending())
     {Logger.LogDebug(StringTable.md()+_portnumber.ToString());  
      System.Net.Sockets.Socket S=_myList.AcceptSocket();
     
      // The text-protocol flag is stored as lowercase "true" or "false".
      SocketMedia tmpcm=new SocketMedia(new Dictionary<string, string>{ {StringTable.mE(),((System.Net.IPEndPoint)S.RemoteEndPoint).Address.ToString()
                                                        },{StringTable.me(),((System.Net.IPEndPoint)S.RemoteEndPoint).Port.ToString()
                                                        },{StringTable.mF(),_isTextProtocol.ToString().ToLower()}});      
      tmpcm.Attach(S);
      this.HandleClient(tmpcm);
     }
    System.Threading.Thread.Sleep(1);
   }     
   Logger.LogDebug(StringTable.mf()+_hostname+StringTable.mD()+_portnumber.ToString());  
  }
   /// Signals the application that there is a new connection.
   /// Its argobject usage is determined by the application implementer
   public void HandleClient(SocketMedia CM)
   { string newId=CM.GetEndpoint();
     Logger.LogDebug(StringTable.mG()+newId+StringTable.mg()+_protocol);
     //this is the event thrower
     ClientConnection argobj=new ClientConnection(CM,_protocol,newId);
     // The handler runs synchronously on the listener thread, so a slow handler delays accepting
     // later connections, and its bool result is ignored.
     HandleListenerEvt(true,argobj);
     Logger.LogInfoAlt(StringTable.mH()+CM.UniqueMci().RemoteEndPoint?.ToString()+StringTable.mh()+newId);
   }

   public void Stop()
   {if (_bPortOpen)
    {Logger.LogGeneral(StringTable.mI());   
     _bContinueRunning=false;
     Logger.LogGeneral(StringTable.mi());
     // Joining before stopping the listener keeps ListenLoop from calling Pending on a stopped
     // TcpListener.
     _LThread.Join();
     Logger.LogGeneral(StringTable.mJ());
     _myList.Stop();
     _bPortOpen=false;
    }
   }  
 }
}
