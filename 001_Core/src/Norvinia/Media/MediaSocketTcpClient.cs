using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Norvinia.Configuration;
using Norvinia.Diagnostics;

namespace Norvinia.Media
{
  /// <summary>
  /// Media interface for a TCP client connection.
  /// A connection thread watches the socket and reports received data, disconnects and lost connections.
  /// </summary>
  public class MediaSocketTcpClient : Norvinia.Media.IMediaInterface
  {
    public static string cDefaultHost = df.gs.B();
    public static int cDefaultPort = 55555;
    protected bool cfgTextHandshake = false;

    protected string hostname = cDefaultHost;
    protected int iPortNr = cDefaultPort;
    protected TcpClient tcpclnt = new TcpClient();
    /// <summary>
    /// Die Read Datenabfragezeit im Arbeitsthread in Mikrosekunden
    /// </summary>
    protected int iPollTimeOutUs = 3000; // in us
    /// <summary>
    /// Wir wollen die Verbindung nicht ewig warten lassen brauchen disruptive Verbindungsaufbauzeitbeschränkung.
    /// </summary>
    protected int iConnectionTimeoutMs = 4000;

    /// <summary>
    /// to synchronize the data availability checks.
    /// </summary>
    private object vx = new object();

    protected volatile bool bPortOpen = false;
    protected volatile bool bConnectionLost = false;

    protected AutoResetEvent isConnThreadDead = new AutoResetEvent(false);
    protected object lo = new object();
    protected Thread thConnThread = null;
    protected volatile bool bDataAvailable = false;

    public MediaSocketTcpClient(Dictionary<string, string> flexSettings)
    {
      _ApplySettings(flexSettings);
    }


    /// <summary>
    /// Returns the media name.
    /// </summary>
    /// <returns></returns>
    public override string GetMediaName()
    {
      return df.gs.kL();
    }

    /// <summary>
    /// Returns the connection id built from host and port.
    /// </summary>
    /// <returns></returns>
    public override string GetUniqueConnectionId()
    {
      return (hostname + df.gs.aJ() + iPortNr.ToString()).Replace(df.gs.HK(), df.gs.br()).Replace(df.gs.Ca(), df.gs.br()).Replace(df.gs.aJ(), df.gs.js());
    }

    public override bool IsTextHandshakeSelected()
    {
      return cfgTextHandshake;
    }
    /// <summary>
    /// Opens the TCP connection to the configured host and port.\n
    /// Has to be called prior Read or Write
    /// </summary>
    /// <exception cref="System.Exception">
    /// Thrown: \n
    /// - when the connection attempt failed
    /// </exception>            
    protected override void OpenImpl()
    {
      string strRVCID = df.gs.B();
      if (RVCID.Length > 0)
      {
        strRVCID = df.gs.SW() + RVCID;
      }

      if (!bPortOpen)
      {
        string connectionHostData = hostname + df.gs.aJ() + iPortNr.ToString() + strRVCID;
        if (RVCID.Length == 0 && hostname.Length > 0)
        {
          try
          {
            bConnectionLost = false;
            tcpclnt = new TcpClient();
            if (!tcpclnt.ConnectAsync(hostname, iPortNr).Wait(iConnectionTimeoutMs))
            {
              thConnThread = null;
              Norvinia.Diagnostics.Trace.Warn(GetCID(), df.gs.Sw());
              throw new System.Exception(df.gs.SX() + connectionHostData);
            }
            if (_IsSocketAlive(tcpclnt.Client))
            {
              bPortOpen = true;
              Norvinia.Diagnostics.Trace.Info(GetCID(), df.gs.Sx());
            }
            else
            {
              Norvinia.Diagnostics.Trace.Warn(GetCID(), df.gs.SY() + connectionHostData + df.gs.Sy());
              throw new System.Exception(df.gs.SZ());
            }
          }
          catch (System.Exception e)
          {
            bPortOpen = false;
            thConnThread = null;
            tcpclnt.Close();
            Norvinia.Diagnostics.Trace.Warn(df.gs.Sz() + connectionHostData + df.gs.sA() + e.Message);
            throw new System.Exception(df.gs.sa() + connectionHostData + df.gs.sA() + e.Message);
          }
        }
        if (RVCID.Length > 0 || hostname.Length == 0) // received established connection: throw exception so IOP will fail connect for upstream
        {
          System.Threading.Thread.Sleep(1000);// sleep 1 sec. to give time for delivering exception to caller
          throw new System.ApplicationException(df.gs.sB() + RVCID + df.gs.sb());
        }
        if (IsOpen())
        {
          isConnThreadDead.Reset();
          thConnThread = new Thread(_AsyncLoop);
          thConnThread.Start();
        }
      }
    }

    /// <summary>
    /// async thread for
    /// - check if channel is well connected still (idle mode until IOP has connected)
    /// - report a received RVCID if channel is RVC in
    /// </summary>
    private void _AsyncLoop()
    {
      bool bCIDEndReceivedReported = cidEndReceived;
      isConnThreadDead.Reset();

      Trace.SetCtx(GetUniqueConnectionId());
      Trace.Debug(GetCID(), df.gs.sC() + GetUniqueConnectionId() + df.gs.sc() + RVCID);
      MakeDelegateCall(eventCode.CONNECTED);

      do
      {
        bDataAvailable = false;
        if (IsEventHandlerHooked)  // base class member from IMediaInterface; its false until IOP assigns a handler OnMediaEvent
        {
          if (!ConnectionOutBound && cidEndReceived && !bCIDEndReceivedReported) // was RVC incoming from remote station
          {
            bCIDEndReceivedReported = true;
            MakeDelegateCall(eventCode.UPSTREAM_RVCID_RCVD); // tell readAndWriteThread loop
          }

          bDataAvailable = IsDataToReadAvailableCore(true);
          if (bDataAvailable)
          {
            MakeDelegateCall(eventCode.RX_BYTES); // tell readAndWriteThread loop
          }
        }//event handler hooked

        if (bDataAvailable == false) // wait a moment when no data arrived
        {
          System.Threading.Thread.Sleep(1);
        }

      }
      while (bPortOpen);

      Trace.Debug(GetCID(), df.gs.sC() + GetUniqueConnectionId() + df.gs.sD() + bConnectionLost.ToString().ToLower() + df.gs.f());
      if (bConnectionLost)
      {
        Trace.Warn(GetCID(), df.gs.sC() + GetUniqueConnectionId() + df.gs.sd());
      }

      if (!bConnectionLost)
      {
        MakeDelegateCall(eventCode.DISCONNECTED);  // front end has to close the object then
      }
      else
      {
        MakeDelegateCall(eventCode.CONNECTION_LOST);  // front end has to close the object then
      }

      Trace.Debug(df.gs.sC() + GetUniqueConnectionId() + df.gs.sE());
      Trace.Debug(GetCID(), df.gs.sC() + GetUniqueConnectionId() + df.gs.se());

      if (tcpclnt != null)
      {
        try
        {
          if (tcpclnt.GetStream() != null)
          {
            tcpclnt.GetStream().Close();
          }
        }
        catch (System.Exception)
        { }

        Trace.Debug(GetCID(), df.gs.sC() + GetUniqueConnectionId() + df.gs.sF());
        try
        {
          if (tcpclnt.Client != null)
          {
            tcpclnt.Client.Disconnect(true);
          }
        }
        catch (System.Exception)
        { }

        Trace.Debug(GetCID(), df.gs.sC() + GetUniqueConnectionId() + df.gs.sf());
        try
        {
          if (tcpclnt != null)
          {
            tcpclnt.Close();
          }
        }
        catch (System.Exception)
        { }
      }

      isConnThreadDead.Set();

      Trace.Debug(GetCID(), df.gs.sC() + GetUniqueConnectionId() + df.gs.sG());
      if (bConnectionLost)
      {
        Trace.Warn(GetCID(), df.gs.sC() + GetUniqueConnectionId() + df.gs.sg());
      }

      Interlocked.CompareExchange(ref thConnThread, null, Thread.CurrentThread);
    }

    /// <summary>
    /// This doesn't deliver a return code. The connection thread will detect a lost
    /// connection and trigger then the error condition detection and reporting accordingly.
    /// </summary>
    /// <param name="ec"></param>
    /// <param name="s"></param>
    protected void _issueConnectionLostError(IMediaInterface.eventCode ec, string s)
    {
      if (!bPortOpen && bConnectionLost)
      {
        return;
      }

      bPortOpen = false; // signal connThread to leave and to shutdown
      bConnectionLost = true;

      Trace.Error(GetCID(), df.gs.sH() + s + df.gs.E() + GetUniqueMediaConnectionId() + df.gs.sh());
      if (ec != IMediaInterface.eventCode.CONNECTED)
      {
        ReportException(ec, s);
      }
    }

    /// <summary>
    /// Returns whether the port is open.
    /// </summary>
    /// <returns></returns>
    public override bool IsOpen()
    {
      return bPortOpen;
    }

    /// <summary>
    /// Writes the specified number of bytes to the port.
    /// </summary>
    /// <param name="buffer">Buffer to write from.</param>
    /// <param name="offset">Offset in the buffer.</param>
    /// <param name="count">Number of bytes to write.</param>
    protected override void WriteImpl(byte[] buffer, int offset, int count)
    {
      if (IsOpen())
      {
        try
        {
          if (!_IsSocketAlive(tcpclnt.Client))
          {
            _issueConnectionLostError(IMediaInterface.eventCode.TX_EXCEPTION, df.gs.sj());
            return;
          }
          NetworkStream wStream = tcpclnt.GetStream();
          checkThrowSimulatedException(df.gs.Kc(), buffer, offset, count); // write
          wStream.Write(buffer, offset, count);
        }
        catch (System.Exception ex)
        {
          _issueConnectionLostError(IMediaInterface.eventCode.TX_EXCEPTION, df.gs.sI() + ex.Message);
        }
      }
    }

    /// <summary>
    /// Reads a specified number of bytes from the port. \n
    /// - When the port is not open -> 0 read bytes returned\n
    /// - Read Exceptions are not propagated but recognized to generate a connection lost condition. Then 0 read bytes returned
    /// </summary>
    /// <param name="buffer">Buffer to read into.</param>
    /// <param name="offset">Offset in buffer.</param>
    /// <param name="count">Number of bytes to read.</param>
    /// <returns>Actual number of bytes read.</returns>
    protected override int ReadImpl(byte[] buffer, int offset, int count)
    {
      int bytesRead = 0;
      if (!IsOpen())
      {
        return 0;
      }
      try
      {
        if (!_IsSocketAlive(tcpclnt.Client))
        {
          _issueConnectionLostError(IMediaInterface.eventCode.RX_EXCEPTION, df.gs.sj());
          return 0;
        }

        int availableInBytes = tcpclnt.Client.Available;
        if (availableInBytes > 1)
        {
          bytesRead = availableInBytes;
          if (bytesRead > count)
          {
            bytesRead = count; // fill the callers buffer as up as he wishes.
          }

          byte[] tempBuffer = new byte[bytesRead];
          tcpclnt.Client.Receive(tempBuffer, bytesRead, SocketFlags.None);

          for (int i = 0; i < bytesRead; i++)
          {
            buffer[offset + i] = tempBuffer[i];
          }

          checkThrowSimulatedException(df.gs.KB(), buffer, offset, bytesRead);// simulation read fifo echo

          Trace.Bytes(GetCID(), df.gs.si() + GetUniqueConnectionId() + df.gs.sJ() + bytesRead.ToString() + df.gs.bN());
          CheckRVCIDBytesReceive(tempBuffer);
          totalBytesRead += bytesRead;
          return bytesRead;
        }
        else // in this case: read byte by byte with poll timeout
        {
          int iByte = 0;
          while (bytesRead < count && iByte >= 0)
          {
            iByte = ReadByte();
            if (iByte >= 0)
            {
              totalBytesRead++;
              buffer[offset + bytesRead++] = (byte)iByte;

              byte[] b = { (byte)iByte };
              checkThrowSimulatedException(df.gs.KB(), buffer, offset, bytesRead); // read fifo

              CheckRVCIDBytesReceive(b);  // ignore the decode result
            }

            if (iByte == -2)//no connection anymore; connection lost event has to be raised
            {
              _issueConnectionLostError(IMediaInterface.eventCode.RX_EXCEPTION, df.gs.sj());
              bytesRead = 0;
            }
          }
        }
      }
      catch (System.Exception ex)
      {
        _issueConnectionLostError(IMediaInterface.eventCode.RX_EXCEPTION, df.gs.sK() + ex.Message);
        bytesRead = 0;
      }
      return bytesRead;
    }



    protected int ReadByte()
    {
      int iByte = -1;
      if (!IsOpen())
      {
        return iByte;
      }

      if (_IsSocketAlive(tcpclnt.Client))
      {
        if (tcpclnt.Client.Poll(iPollTimeOutUs, SelectMode.SelectError))// error state on the socket: connection is lost
        {
          return -2;
        }
        if (!tcpclnt.Client.Connected)
        {
          return -2;
        }

        if (tcpclnt.Client.Poll(iPollTimeOutUs, SelectMode.SelectRead))
        {
          byte[] tempBuffer = new byte[1];
          iByte = tcpclnt.Client.Receive(tempBuffer, 1, SocketFlags.None);
          if (iByte == 1)
          {
            iByte = tempBuffer[0];
          }
          else
          {
            iByte = -1;
          }
        }
      }
      return iByte;
    }

    /// <summary>
    /// close the connection
    /// </summary>
    protected override void CloseImpl()
    {
      if (IsOpen())
      {
        Trace.Debug(GetCID(), df.gs.sk() + GetUniqueConnectionId() + df.gs.Rn());
        bool bWasConnectionEstablished = (thConnThread != null);
        bPortOpen = false;

        if (bWasConnectionEstablished)
        {
          isConnThreadDead.WaitOne();
        }

        Trace.Debug(GetCID(), df.gs.sk() + GetUniqueConnectionId() + df.gs.RO());
      }
    }

    private bool _IsSocketAlive(Socket s)
    {
      if ((tcpclnt == null) || (tcpclnt.Client == null))
      {
        return false; // socket is closed
      }

      const int MIN_SOCKET_ALIVE_CHECK_PERIOD_US = 3000;

      bool bPartOneSocketDeadCheck = tcpclnt.Client.Poll(MIN_SOCKET_ALIVE_CHECK_PERIOD_US, SelectMode.SelectRead);
      bool bPartTwoSocketDeadCheck = (tcpclnt.Client.Available == 0);
      if (bPartOneSocketDeadCheck && bPartTwoSocketDeadCheck)
      {
        return false; // socket is half closed
      }
      return true; // socket is still alive
    }


    /// <summary>
    /// Reads host and port from the settings.
    /// </summary>
    /// <param name="pFlexSettings"></param>
    /// <param name="pHostname"></param>
    /// <param name="pPortNr"></param>
    private static void _getTcpClientStartupValues(Dictionary<string, string> pFlexSettings, ref string pHostname, ref int pPortNr)
    {
      string strNetworkProtocol = df.gs.B();
      _getTcpClientStartupValues(pFlexSettings, ref pHostname, ref pPortNr, ref strNetworkProtocol);
    }

    /// <summary>
    /// Reads host, port and network protocol from the settings.
    /// </summary>
    /// <param name="pFlexSettings"></param>
    /// <param name="pHostname"></param>
    /// <param name="pPortNr"></param>
    /// <param name="pNetworkProtocol"></param>
    private static void _getTcpClientStartupValues(Dictionary<string, string> pFlexSettings, ref string pHostname, ref int pPortNr, ref string pNetworkProtocol)
    {
      // parameter checking done by GetMediaInterface (factory port method)
      pHostname = FlexSettings.GetWithDefaultValue(pFlexSettings, df.gs.Ss(), cDefaultHost);
      string strPort = df.gs.B();
      string[] strServerNames = pHostname.Split([':']);
      if (strServerNames.Length == 2)//IPAdr:port
      {
        strPort = strServerNames[1];
        pHostname = strServerNames[0];
      }
      else
      {
        strPort = FlexSettings.GetWithDefaultValue(pFlexSettings, df.gs.Ro(), cDefaultPort.ToString());
      }

      pNetworkProtocol = FlexSettings.GetWithDefaultValue(pFlexSettings, df.gs.kE(), df.gs.B());

      // evaluate taken values and range checking
      if (strPort.ToLower() == df.gs.ST() || strPort.ToLower() == df.gs.St() || strPort.ToLower() == df.gs.SU())
      {
        strPort = cDefaultPort.ToString();
      }
      pPortNr = FlexSettings.GetWithDefaultValue(strPort, (ushort)cDefaultPort);
    }

    /// <summary>
    /// Applies host, port and the optional text handshake setting.
    /// </summary>
    /// <param name="pFlexSettings"></param>
    private void _ApplySettings(Dictionary<string, string> pFlexSettings)
    {
      string strNetworkProtocol = df.gs.B();
      _getTcpClientStartupValues(pFlexSettings, ref hostname, ref iPortNr, ref strNetworkProtocol);
      cfgTextHandshake = FlexSettings.GetBoolWithDefaultValue(pFlexSettings, df.gs.Su(), false);
    }

    /// <summary>
    /// overrides base class method to check whether data are available on the socket.
    /// </summary>
    /// <returns></returns>
    public override bool IsDataToReadAvailable()
    {
      return IsDataToReadAvailableCore(false);
    }
    /// <summary>
    /// is the default access function for public clients; Nonpublic ones can specify bSuppressException = true
    /// </summary>
    /// <param name="bSuppressExceptions">Sometimes exceptions are thrown for this media - for instance for an simulated exception. this is not wished in every context.</param>
    /// <returns></returns>
    protected bool IsDataToReadAvailableCore(bool bSuppressExceptions)
    {
      if (!IsOpen())
      {
        return false;
      }
      bool bResult = false;

      lock (vx)
      {
        try
        {
          if (bSuppressExceptions)
          {
            checkThrowSimulatedException(df.gs.jZ(), null, 0, 0);
          }
          bResult = (tcpclnt != null) && (tcpclnt.Client != null) && (tcpclnt.Client.Available > 0);
          return bResult;
        }
        catch (System.Exception ex)
        {
          bResult = false;
          _issueConnectionLostError(IMediaInterface.eventCode.RX_EXCEPTION, df.gs.sl() + ex.Message);
        }
      }
      return bResult;
    }

    /// <summary>
    /// Apply Communication Parameters. Handling the port status transparently.
    /// </summary>
    /// <param name="pMediaName"></param>
    /// <param name="pFlexSettings"></param>
    protected override void ApplyMediaImpl(string pMediaName, Dictionary<string, string> pFlexSettings)
    {
      bool bNewHostOrPort = false;
      bool bWasOpened = this.IsOpen();

      if (string.Compare(pMediaName, df.gs.kL(), true) != 0)
      {
        throw new System.Exception(df.gs.sL());
      }

      string defaultHostnameFromMediaInterface = cDefaultHost;
      int defaultPortNrFromMediaInterface = cDefaultPort;
      _getTcpClientStartupValues(pFlexSettings, ref defaultHostnameFromMediaInterface, ref defaultPortNrFromMediaInterface);
      string currentTargetConnection = hostname + df.gs.aJ() + iPortNr.ToString();
      if ((defaultHostnameFromMediaInterface + df.gs.aJ() + defaultPortNrFromMediaInterface.ToString()).Equals(currentTargetConnection) == false)
      {
        bNewHostOrPort = true;
        CloseImpl();
      }

      _ApplySettings(pFlexSettings);

      if (bNewHostOrPort)
      {
        if (bWasOpened)
        {
          OpenImpl();
        }
      }
    }
  }
}
