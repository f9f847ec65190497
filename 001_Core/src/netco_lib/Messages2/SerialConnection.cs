/*
 * Wraps a System.IO.Ports.SerialPort as a connection. The constructor and ApplyMediaSettings
 * configure the port from a key/value description through Apply. OpenImpl opens the port and
 * starts ThreadMain, a polling thread that fires RX_BYTES whenever bytes are waiting. CloseImpl
 * clears _threadRunning and waits on _connThreadDead, while the thread itself closes the port,
 * clears _readThread and signals the event. _threadRunning, _closing and _readThread are shared
 * between the caller's thread and the polling thread, so open, close and reopen must follow that
 * handshake.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App.Logging;
using App.Text;
using Conversions;
using Protocol;

namespace Messages2
{
    public class SerialConnection : ConnectionBase
    {
        public override string GetAddress()
        {
            return StringTable.GetString164();
        }

        /// <summary>
        /// Exposes the underlying port object itself, so anything a caller changes on it also
        /// affects this connection.
        /// </summary>
        public System.IO.Ports.SerialPort UniqueMci()
        {
            return _serialPort;
        }

        public const String mediaName = "serial";

        #region "PARAMS SETTINGS"
        /// <summary>
        /// Parameter key names, with short aliases kept beside the long forms.
        /// </summary>
        private const string SPort = "port";

        private const string SBaud = "baud";
        private const string SBitspeed1 = "speed";
        private const string SBitspeed2 = "bitrate";
        private const string SBitspeed3 = "rate";
        private const string SBitspeed4 = "bps";

        private const string SParity = "parity";

        private const string SData = "databits";
        private const string shortSData = "data";

        private const string SStop = "stopbits";
        private const string shortSStop = "stop";

        private const string SHand = "handshake";
        private const string shortSHand = "hs";

        private const string SRdTmo = "readtimeout";
        private const string shortSRdTmo = "rdtmo";

        private const string SWrTmo = "writetimeout";
        private const string shortSWrTmo = "wrtmo";

        private const string SDtrEnable = "dtr";
        private const string SCtsEnable = "cts";
        #endregion

        //properties

        private volatile bool _threadRunning = false;
        /// <summary>
        /// Non-null from the start of OpenImpl's thread until ThreadMain finishes. OpenImpl refuses
        /// to run while it is set.
        /// </summary>
        protected System.Threading.Thread _readThread = null;
        /// <summary>
        /// True only while CloseImpl waits for the thread. It keeps a second close from re-entering
        /// and makes OpenImpl refuse during that window.
        /// </summary>
        private volatile bool _closing = false;

        /// <summary>
        /// Serialises reads of BytesToRead between the polling thread and any other caller of
        /// IsReadable.
        /// </summary>
        private object _bytesToReadLock = new object();
        //memory
        private System.IO.Ports.SerialPort _serialPort = new System.IO.Ports.SerialPort();
        /// <summary>
        /// Reset when a thread is started and set by ThreadMain after it has closed the port.
        /// CloseImpl blocks on it to know the thread has ended.
        /// </summary>
        protected System.Threading.AutoResetEvent _connThreadDead = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Hidden so a connection can only be built from a description.
        /// </summary>
        private SerialConnection() { }
        /// <summary>
        /// Only configures the port; it stays closed until OpenImpl runs.
        /// </summary>
        public SerialConnection(Dictionary<string, string> desc )
        {
            Apply(desc);
        }

        /// <summary>
        /// Finalizer that closes the port if it is still open when the object is collected.
        /// </summary>
        ~SerialConnection()
        {
            if (_serialPort.IsOpen)
                _serialPort.Close();
        }

        /// <summary>
        /// Returns true only for the two handshake modes that include XOnXOff; every other mode,
        /// including None, gives false.
        /// </summary>
        public override bool IsWritable()
        {
            return (_serialPort.Handshake == System.IO.Ports.Handshake.RequestToSendXOnXOff
                    || _serialPort.Handshake == System.IO.Ports.Handshake.XOnXOff);
        }

        /// <summary>
        /// configure the serial port using data from the config fords
        /// </summary>
        private void Apply(Dictionary<string, string> desc)
        {
            // Scratch variables reused by each setting below. bDone records whether a textual
            // alias matched before the Enum.Parse fallback.
            string sParam = StringTable.GetString2();
            string sValue = StringTable.GetString2();
            bool bDone = false;

            //Name - set always
            string name = ConfigReader.GetValue(desc, StringTable.me());
            // The name is assigned only when it differs from the current one.
            if (_serialPort.PortName != name)
            {
                _serialPort.PortName = ConfigReader.GetValue(desc, StringTable.me());
            }

            //Baud - always
            sValue = ConfigReader.GetValue(desc, StringTable.tF(), StringTable.GetCachedText392()); 
            // Several baud keys are tried in turn, each returning the sentinel default when
            // absent. The first key whose value differs from the sentinel wins, and later keys are
            // not consulted.
            if (sValue == StringTable.GetCachedText392())
            {
                sValue = ConfigReader.GetValue(desc, StringTable.tf(), StringTable.GetCachedText392());
            }
            if (sValue == StringTable.GetCachedText392())
            {
                sValue = ConfigReader.GetValue(desc, StringTable.tG(), StringTable.GetCachedText392());
            }
            if (sValue == StringTable.GetCachedText392())
            {
                sValue = ConfigReader.GetValue(desc, StringTable.tg(), StringTable.GetCachedText392());
            }
            if (sValue == StringTable.GetCachedText392())
            {
                sValue = ConfigReader.GetValue(desc, StringTable.tH(), StringTable.GetCachedText392());
            }
            // A missing or empty value becomes the string that the 9600 branch matches, so an
            // absent baud setting yields 9600.
            if (sValue == StringTable.GetCachedText392() || sValue.Length == 0)
            {
                sValue = StringTable.GetString194();
            }
            // Textual aliases map to the standard rates. Each branch lists the spellings accepted
            // for that rate.
            if (sValue == StringTable.th() || sValue == StringTable.tI() || sValue == StringTable.ti())
            {
                _serialPort.BaudRate = 300;
            }
            else if (sValue == StringTable.tJ() || sValue == StringTable.tj() || sValue == StringTable.tK() || sValue == StringTable.tk())
            {
                _serialPort.BaudRate = 1200;
            }
            else if (sValue == StringTable.tL() || sValue == StringTable.tl() || sValue == StringTable.tM() || sValue == StringTable.tm())
            {
                _serialPort.BaudRate = 2400;
            }
            else if (sValue == StringTable.tN() || sValue == StringTable.tn() || sValue == StringTable.tO() || sValue == StringTable.to())
            {
                _serialPort.BaudRate = 4800;
            }
            else if (sValue == StringTable.tP() || sValue == StringTable.tp() || sValue == StringTable.tQ() || sValue == StringTable.GetString194())
            {
                _serialPort.BaudRate = 9600;
            }
            else if (sValue == StringTable.tq() || sValue == StringTable.tR() || sValue == StringTable.tr() || sValue == StringTable.tS())
            {
                _serialPort.BaudRate = 19200;
            }
            else if (sValue == StringTable.ts() || sValue == StringTable.tT() || sValue == StringTable.tt() || sValue == StringTable.GetString209())
            {
                _serialPort.BaudRate = 38400;
            }
            else if (sValue == StringTable.tU() || sValue == StringTable.tu() || sValue == StringTable.tV() || sValue == StringTable.tv() || sValue == StringTable.tW())
            {
                _serialPort.BaudRate = 57600;
            }
            else if (sValue == StringTable.tw() || sValue == StringTable.tX() || sValue == StringTable.tx() || sValue == StringTable.tY())
            {
                _serialPort.BaudRate = 115200;
            }
            else if (sValue == StringTable.ty() || sValue == StringTable.tZ() || sValue == StringTable.tz() || sValue == StringTable.UA())
            {
                _serialPort.BaudRate = 230400;
            }
            else if (sValue == StringTable.Ua() || sValue == StringTable.UB() || sValue == StringTable.Ub()
                || sValue == StringTable.UC() || sValue == StringTable.Uc() || sValue == StringTable.UD()
                || sValue == StringTable.Ud() || sValue == StringTable.UE() || sValue == StringTable.Ue())
            {
                _serialPort.BaudRate = 460800;
            }
            else if (sValue == StringTable.UF() || sValue == StringTable.Uf() || sValue == StringTable.UG()
                || sValue == StringTable.Ug() || sValue == StringTable.UH() || sValue == StringTable.Uh()
                || sValue == StringTable.UI() || sValue == StringTable.Ui() || sValue == StringTable.UJ())
            {
                _serialPort.BaudRate = 921600;
            }
            else
            {
                // Any other value is trimmed and parsed as an integer. If parsing fails, 9600 is
                // used, so a bad baud value never throws here.
                int baud;
                _serialPort.BaudRate = BinaryText.TryParseInt(sValue.Trim(), out baud) ? baud : 9600;
            }

            //Parity - always
            sValue = StringTable.GetString2(); 
            bDone = false;
            // If the parity key exists, its lowercased value is matched by prefix, since
            // IndexOf(x) == 0 means the value starts with x. A value that merely begins with one
            // of the three known strings is therefore accepted.
            if (ConfigReader.HasKey(desc, StringTable.Uj()))
            {
                //interpret the literal string value as one of three known values
                //add new parameters to the beginning of the "if" string
                sValue = ConfigReader.GetValue(desc, StringTable.Uj(), StringTable.GetString280()).ToLower();
                if (sValue.IndexOf(StringTable.GetString280()) == 0)
                {
                    _serialPort.Parity = System.IO.Ports.Parity.None;
                    bDone = true;
                }
                else if (sValue.IndexOf(StringTable.GetString284()) == 0)
                {
                    _serialPort.Parity = System.IO.Ports.Parity.Even;
                    bDone = true;
                }
                else if (sValue.IndexOf(StringTable.GetString286()) == 0)
                {
                    _serialPort.Parity = System.IO.Ports.Parity.Odd;
                    bDone = true;
                }
            }
            // Reached when the key is absent or no prefix matched. Enum.Parse is case-insensitive
            // and also accepts numeric text, but an unknown name throws ArgumentException and
            // stops Apply, leaving the later settings unchanged.
            if (!bDone)
            {
                _serialPort.Parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), ConfigReader.GetValue(desc, StringTable.Uj(), StringTable.UK()), true);
            }

            //Data bits set always
            sParam = StringTable.Uk(); 
            if (!ConfigReader.HasKey(desc, sParam))
            {
                sParam = StringTable.LE();
            }
            _serialPort.DataBits = int.Parse(ConfigReader.GetValue(desc, sParam, StringTable.GetString306()));

            //StopBits - always
            sParam = StringTable.UL();
            sValue = StringTable.GetString2(); 
            bDone = false;
            if (!ConfigReader.HasKey(desc, sParam))
            {
                sParam = StringTable.Ul();
            }
            // Each branch accepts two spellings. A match sets bDone so the Enum.Parse fallback is
            // skipped.
            if (ConfigReader.HasKey(desc, sParam)) //interpret the literal string value as one of four known values
            {
                //add new parameters to the beginning of the "if" string
                sValue = ConfigReader.GetValue(desc, sParam, StringTable.GetCachedText651()).ToLower();
                if (sValue == StringTable.GetCachedText392() || sValue == StringTable.lU())
                {
                    _serialPort.StopBits = System.IO.Ports.StopBits.One;
                    bDone = true;
                }
                else if (sValue == StringTable.GetCachedText651() || sValue == StringTable.UM())
                {
                    _serialPort.StopBits = System.IO.Ports.StopBits.One;
                    bDone = true;
                }
                else if (sValue == StringTable.Um() || sValue == StringTable.UN())
                {
                    _serialPort.StopBits = System.IO.Ports.StopBits.OnePointFive;
                    bDone = true;
                }
                else if (sValue == StringTable.LookupString1087() || sValue == StringTable.Un())
                {
                    _serialPort.StopBits = System.IO.Ports.StopBits.Two;
                    bDone = true;
                }
            }//if
            // Same fallback as for parity: a case-insensitive enum parse of the raw value or the
            // default, which throws on an unknown name.
            if (bDone == false)
            {
                _serialPort.StopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), ConfigReader.GetValue(desc, sParam, StringTable.UO()), true);
            }

            //Handshake - always
            sParam = StringTable.Uo() ; 
            if (!ConfigReader.HasKey(desc, sParam))
            {
                sParam = StringTable.UP();
            }
            _serialPort.Handshake = (System.IO.Ports.Handshake)Enum.Parse(typeof(System.IO.Ports.Handshake), ConfigReader.GetValue(desc, sParam, StringTable.UK()), true);
            //Read timeout always
            sParam = StringTable.Up(); 
            if (!ConfigReader.HasKey(desc, StringTable.Up()))
            {
                sParam = StringTable.UQ();
            }
            _serialPort.ReadTimeout = ConfigReader.GetValue(desc, sParam, -1);

            //Write timeout always
            sParam = StringTable.Uq(); 
            if (!ConfigReader.HasKey(desc, StringTable.Uq()))
            {
                sParam = StringTable.UR();
            }
            _serialPort.WriteTimeout = ConfigReader.GetValue(desc, sParam, -1);

            if (!_serialPort.IsOpen) // the lines are set when the port opens (a pty has no RTS/DTR to set while open)
            {
                //RtsEnable -always
                _serialPort.RtsEnable = ConfigReader.GetValue(desc, StringTable.Ur(), true);

                //DtrEnable  - always
                _serialPort.DtrEnable = ConfigReader.GetValue(desc, StringTable.US(), true);
            }
        }
        /// <summary>
        /// Reconfigures a live connection. Only a port-name change closes the port; other settings
        /// are applied to it in place through Apply.
        /// </summary>
        protected override void ApplyMediaSettings(String change, Dictionary<string, string> desc)
        {
            //именно здесь ОБРАБОТКА ИЗМЕНЕНИЯ у ПОРТА
            bool reconnectRequired = false;
            bool iswasConnected = _serialPort.IsOpen;

            // The change kind must equal, case-insensitively, the string GetAddress returns,
            // otherwise an IOException is thrown before anything is touched.
            if (string.Compare(change, StringTable.GetString164(), true) != 0)
            {
                //тут по идее надо облом с сообщением о несоответсвии процессора
                throw new System.IO.IOException(StringTable.Us());
            }
            //Name - set always
            if (ConfigReader.GetValue(desc, StringTable.me(), _serialPort.PortName) != _serialPort.PortName)
            {
                reconnectRequired = true;
                // Closed before Apply because SerialPort does not allow PortName to change while
                // open. Closing also stops the polling thread.
                CloseImpl();
            }
            Apply(desc);
            // Reopens only when the port was open on entry. A closed connection stays closed under
            // its new name.
            if (reconnectRequired)
            {
                if (iswasConnected)
                    OpenImpl();
            }
        }

        /// <summary>
        /// Builds an endpoint label from the port name by applying three substring replacements in
        /// order.
        /// </summary>
        public override String GetEndpoint()
        {
            return (_serialPort.PortName).Replace(StringTable.GetCachedText391(), StringTable.GetString191()).Replace(StringTable.GetString211(), StringTable.GetString191()).Replace(StringTable.GetString70(), StringTable.lK());
        }


        /// <summary>
        /// Applies the same replacements as GetEndpoint to the configured name, without needing a
        /// connection instance.
        /// </summary>
        public static string ReadPortName(Dictionary<string, string> desc)
        {
            return (ConfigReader.GetValue(desc, StringTable.me()))
                .Replace(StringTable.GetCachedText391(), StringTable.GetString191()).Replace(StringTable.GetString211(), StringTable.GetString191()).Replace(StringTable.GetString70(), StringTable.lK());
        }
        /// <summary>
        /// Preconditions are no live thread, no close in progress and a closed port. Each failure
        /// throws ApplicationException, and the already-open case is also logged.
        /// </summary>
        protected override void OpenImpl()
        {
            if (_readThread != null)
                throw new System.ApplicationException(StringTable.UT());
            if (_closing)
                throw new System.ApplicationException(StringTable.Ut());
            if(_serialPort.IsOpen)
            {
                //логика _что происходит, если надо подключить в то время, когда порт уже подключен
                Logger.LogErrorWithSource(GetTraceName(), StringTable.UU() + _serialPort.PortName.ToString());
                throw new System.ApplicationException(StringTable.Uu());

            }
            if (!_serialPort.IsOpen)
            {

                // Cleared so ReadImpl, which reads only while the count is zero, works again after
                // earlier errors.
                _exceptionCount = 0;
                try
                {
                    Logger.LogDebugWithSource(GetTraceName(), StringTable.UV() + GetEndpoint() + StringTable.Uv());
                    // Failures such as a port already in use are logged and rethrown to the
                    // caller, and no thread is started.
                    _serialPort.Open();
                }
                catch (System.Exception err)
                {
                    //perhaps COM1 is already open
                    _readThread = null;
                    Logger.LogErrorWithSource(GetTraceName(), StringTable.UW() + _serialPort.PortName.ToString() + StringTable.Uw() + err.Message);
                    throw err;//кидать тоже, раз уж мы пытались что то сделать
                }

                if (_serialPort.IsOpen)
                {
                    Logger.LogInfoAltWithSource(GetTraceName(), StringTable.UX() + _serialPort.PortName.ToString());
                    // The event is reset before Start so that a CloseImpl arriving at once waits
                    // for this thread rather than seeing an old signal.
                    _connThreadDead.Reset();
                    _readThread = new System.Threading.Thread(ThreadMain);
                    // Set before Start; otherwise the do-while loop could see false and exit on
                    // its first pass.
                    _threadRunning = true;
                    _readThread.Start();//создаёт новый второй поток, в котором основной метод этого класса - ThreadMain()
                    FireEvent(ConnectionEvent.CONNECTED);
                }

            }
        }

        /// <summary>
        /// Reports whether the port is open. An exception while checking is logged and reported,
        /// and the result is false.
        /// </summary>
        public override bool IsConnected()
        {

            bool open = false;

            try
            {
                open = _serialPort.IsOpen;
                Logger.LogDebug(StringTable.Ux() + open.ToString());
            }
            catch (System.Exception err)
            {
                Logger.LogErrorMessage(StringTable.UY() + err.Message);
                ReportException();
            }

            return open;

        }

        /// <summary>
        /// Polling loop run on the thread that OpenImpl starts. It continues until _threadRunning
        /// is cleared by CloseImpl or by a read error, then owns closing the port.
        /// </summary>
        private void ThreadMain()
        {
            _connThreadDead.Reset();
            Logger.SetTraceContext(GetEndpoint());
            Logger.LogDebugWithSource(GetTraceName(), StringTable.Uy() + GetUniqueId() + StringTable.Tx());

            System.Boolean bytes_available = false;
            System.Boolean _continue = true;
            do
            {
                bytes_available = false;
                // Without a registered handler the port is not polled and the loop only sleeps.
                if (HasEventHandler)
                {
                    if (_continue)
                    {
                        try
                        {
                            // An exception from this call or from IsReadable (for example once the
                            // port is gone) is recorded as EXCEPTION and ends the loop, since it
                            // cannot be thrown to a caller from this thread.
                            SimulateExceptions(StringTable.lp(), null, 0, 0);
                            bytes_available = IsReadable();
                        }
                        catch (System.Exception) //IOException 
                        {
                            Logger.LogErrorWithSource(GetTraceName(), StringTable.Uy() + GetUniqueId() + StringTable.UZ());
                            RecordException(ConnectionEvent.EXCEPTION, StringTable.GetString2());
                            //cant't throw on this thread. Exception will be lost. Simply notify UI
                            _continue = false;
                            _threadRunning = false;
                            bytes_available = false;
                        }

                        // Bytes stay counted until something reads them, so a handler that does
                        // not read gets RX_BYTES again on every pass without the 1 ms pause.
                        if (bytes_available == true)
                        {
                            FireEvent(ConnectionEvent.RX_BYTES);
                        }
                    }
                }
                // The loop pauses only when nothing was available and it is still meant to run,
                // which keeps an idle port from spinning the CPU.
                if (bytes_available == false && _threadRunning == true)
                {
                    System.Threading.Thread.Sleep(1); //THREAD LOOP RELEASE
                }

            }
            while (_threadRunning == true);

            // After the loop ends, the thread closes the port itself. A close failure is logged
            // and reported but does not stop the clean-up below.
            System.Threading.Thread.Sleep(5);
            Logger.LogDebugWithSource(GetTraceName(), StringTable.Uz() + GetUniqueId() + StringTable.uA());
            try
            {
                Logger.LogDebugWithSource(GetTraceName(), StringTable.ua() + GetEndpoint() + StringTable.Uv());
                _serialPort.Close();
            }
            catch (System.Exception)
            {
                Logger.LogErrorWithSource(GetTraceName(), StringTable.Uz() + GetUniqueId() + StringTable.uB());
                ReportException();
            }
            Logger.LogDebugWithSource(GetTraceName(), StringTable.Uz() + GetUniqueId() + StringTable.ub());
            // _readThread is cleared before the event is set, so once CloseImpl's wait returns,
            // OpenImpl's null check passes.
            _readThread = null;
            _connThreadDead.Set();

            Logger.LogDebugWithSource(GetTraceName(), StringTable.uC() + GetUniqueId());

        }

        /// <summary>
        /// Writes only when the port reports open; otherwise the call does nothing. A failure is
        /// recorded as TX_EXCEPTION when a handler exists, or rethrown as IOException when none
        /// does.
        /// </summary>
        protected override void WriteImpl(System.Byte[] output, int offset, int length)
        {
            if (IsConnected())
            {
                try
                {
                    SimulateExceptions(StringTable.lT(), output, offset, length);
                    _serialPort.Write(output, offset, length);
                }
                catch (System.Exception err)
                {
                    Logger.LogErrorWithSource(GetTraceName(), StringTable.uc() + GetUniqueId());
                    if (HasEventHandler)
                    {
                        RecordException(ConnectionEvent.TX_EXCEPTION, StringTable.uc() + err.Message);
                    }
                    else
                    {
                        throw new System.IO.IOException(StringTable.uD() + err.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 without touching the port while the exception count is non-zero. A read
        /// timeout is logged as a warning and also returns 0, and other exceptions propagate to the
        /// caller.
        /// </summary>
        protected override int ReadImpl(System.Byte[] input, int offset, int length)
        {
            int read_count = 0;
            if (GetExceptionCount() == 0)
            {

                try
                {
                    read_count = _serialPort.Read(input, offset, length);
                    // Called after the read with the actual count, so only the bytes received are
                    // passed on.
                    SimulateExceptions(StringTable.lr(), input, offset, read_count);
                }
                catch (System.TimeoutException)
                {
                    Logger.LogWarnWithSource(GetTraceName(), StringTable.ud() + GetUniqueId());
                }
            }
            return read_count;
        }
        /// <summary>
        /// Acts only when a polling thread exists and no close is already running. With no thread
        /// it does nothing, and DISCONNECTED is not fired.
        /// </summary>
        protected override void CloseImpl()
        {
            bool success = true;
            Logger.LogDebugWithSource(GetTraceName(), StringTable.uE() + GetUniqueId() + StringTable.ue());
            if (_readThread != null && !_closing)
            {
                _closing = true;
                if (_readThread != null)
                {
                    Logger.LogDebugWithSource(GetTraceName(), StringTable.uE() + GetUniqueId() + StringTable.uF());
                    _threadRunning = false;
                    // Waits up to 3333 ms for ThreadMain to close the port and signal. On timeout
                    // an error is logged, but _closing is still cleared and DISCONNECTED is still
                    // fired.
                    success = _connThreadDead.WaitOne(3333, false);
                    if (success == false)
                        Logger.LogErrorWithSource(GetTraceName(), StringTable.uf() + GetUniqueId() + StringTable.uG());
                }
                Logger.LogDebugWithSource(GetTraceName(), StringTable.uE() + GetUniqueId() + StringTable.ug() + success);
                _closing = false;
                FireEvent(ConnectionEvent.DISCONNECTED);
            }
        }

        /// <summary>
        /// Applies the given value to the port's read timeout.
        /// </summary>
        protected override void SetTimeoutImpl(int rdtmo)
        {
            _serialPort.ReadTimeout = rdtmo;
        }

        /// <summary>
        /// Applies the given value to the port's write timeout.
        /// </summary>
        protected override void SetReadTimeoutImpl(int wrtmo)
        {
            _serialPort.WriteTimeout = wrtmo;
        }

        /// <summary>
        /// Reports whether any bytes are waiting, without reading them. BytesToRead throws once the
        /// port is closed, which ThreadMain treats as a read error.
        /// </summary>
        public override bool IsReadable()
        {
            //!!!!!!это главный диспетчер чтения без тайм-аут, напрямую с порта
            bool result = false;

            lock (_bytesToReadLock)
            { //bytestoread was buggy 
                result = (_serialPort.BytesToRead > 0);
            }
            return result;
        }

        /// <summary>
        /// Appends the system's serial port names to the caller's list. Any exception is swallowed,
        /// so the list keeps whatever was added before the failure.
        /// </summary>
        public static void ListPortNames(ref List<String> list)
        {
            try
            {
                foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
                {
                    list.Add(s);
                }
            }
            catch (Exception )
            {
            }
        }

    }//classend
}//ns end
