#if WITH_SERIAL_MEDIA_INTERFACE

#if WINDOWS || LINUX
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

using Norvinia.Diagnostics;
using Norvinia.Configuration;

namespace Norvinia.Media
{
    public class MediaSerial : IMediaInterface
    {
        //Threading:
        protected Thread _readThread = null;
        protected AutoResetEvent _connThreadDead = new AutoResetEvent(false);
        private volatile bool _shouldRun = false;   //indication whether readThead sholul runs
        private volatile bool _closeInProcess = false;
        private object syncLock = new object();

        private SerialPort serPort = new SerialPort();

        override public string GetMediaName()
        {
            return MediaType.MediaSerialName;
        }

        public MediaSerial(Dictionary<String, String> settings)
        {
            applyMedia(settings);
        }

        ~MediaSerial()
        {
            if (serPort.IsOpen) serPort.Close();
        }

        override public bool IsTextHandshakeSelected()
        {
            return (serPort.Handshake == Handshake.XOnXOff || serPort.Handshake == Handshake.RequestToSendXOnXOff);
        }

        private void applyMedia(Dictionary<String, String> settings)
        {
            string param, value;
            bool bNumUsed = false;

            string aliasCOMx = FlexSettings.GetRequiredKey(settings, SerialPortEnum.KeyPortName);
            if (serPort.PortName != aliasCOMx) {
                serPort.PortName = FlexSettings.GetRequiredKey(settings, SerialPortEnum.KeyPortName);
            }

            value = FlexSettings.GetWithDefaultValue(settings, SerialPortEnum.KeyBaudRate, SerialPortEnum.DefaultValue);
            if (value == SerialPortEnum.DefaultValue)
            {
                value = FlexSettings.GetWithDefaultValue(settings, SettingsKeys.Speed, SerialPortEnum.DefaultValue);
            }
            if (value == SerialPortEnum.DefaultValue)
            {
                value = FlexSettings.GetWithDefaultValue(settings, SettingsKeys.CommPortSpeed, SerialPortEnum.DefaultValue);
            }
            if (value == SerialPortEnum.DefaultValue)
            {
                value = FlexSettings.GetWithDefaultValue(settings, SettingsKeys.ComPortSpeed, SerialPortEnum.DefaultValue);
            }
            if (value == SerialPortEnum.DefaultValue)
            {
                value = FlexSettings.GetWithDefaultValue(settings, SettingsKeys.BaudRate, SerialPortEnum.DefaultValue);
            }
            if (value == SerialPortEnum.DefaultValue || value.Length == 0)
            {
                value = SerialPortEnum.BaudRateDefault;
            }

            if (value == SerialPortEnum.BaudRate_300 || value == SerialPortEnum.BaudRate_300_b || value == SerialPortEnum.BaudRate_300_bps)
            {
                serPort.BaudRate = 300;
            }
            else if (value == SerialPortEnum.BaudRate_1200 || value == SerialPortEnum.BaudRate_1200_b || value == SerialPortEnum.BaudRate_1200_bps
                || value == SerialPortEnum.BaudRate_1200_Alt)
            {
                serPort.BaudRate = 1200;
            }
            else if (value == SerialPortEnum.BaudRate_2400 || value == SerialPortEnum.BaudRate_2400_b || value == SerialPortEnum.BaudRate_2400_bps
                || value == SerialPortEnum.BaudRate_2400_Alt)
            {
                serPort.BaudRate = 2400;
            }
            else if (value == SerialPortEnum.BaudRate_4800 || value == SerialPortEnum.BaudRate_4800_b || value == SerialPortEnum.BaudRate_4800_bps
                || value == SerialPortEnum.BaudRate_4800_Alt)
            {
                serPort.BaudRate = 4800;
            }
            else if (value == SerialPortEnum.BaudRate_9600 || value == SerialPortEnum.BaudRate_9600_b || value == SerialPortEnum.BaudRate_9600_bps
                || value == SerialPortEnum.BaudRateDefault)
            {
                serPort.BaudRate = 9600;
            }
            else if (value == SerialPortEnum.BaudRate_19200 || value == SerialPortEnum.BaudRate_19200_b || value == SerialPortEnum.BaudRate_19200_bps
                || value == SerialPortEnum.BaudRate_19200_Alt)
            {
                serPort.BaudRate = 19200;
            }
            else if (value == SerialPortEnum.BaudRate_38400 || value == SerialPortEnum.BaudRate_38400_b || value == SerialPortEnum.BaudRate_38400_bps
                || value == SerialPortEnum.BaudRate_38400_Alt)
            {
                serPort.BaudRate = 38400;
            }
            else if (value == SerialPortEnum.BaudRate_57600 || value == SerialPortEnum.BaudRate_57600_b || value == SerialPortEnum.BaudRate_57600_bps
                || value == SerialPortEnum.BaudRate_57600_Alt || value == SerialPortEnum.BaudRate_57600_Alt2)
            {
                serPort.BaudRate = 57600;
            }
            else if (value == SerialPortEnum.BaudRate_115200 || value == SerialPortEnum.BaudRate_115200_b || value == SerialPortEnum.BaudRate_115200_bps
                || value == SerialPortEnum.BaudRate_115200_Alt)
            {
                serPort.BaudRate = 115200;
            }
            else if (value == SerialPortEnum.BaudRate_230400 || value == SerialPortEnum.BaudRate_230400_b || value == SerialPortEnum.BaudRate_230400_bps
                || value == SerialPortEnum.BaudRate_230400_Alt)
            {
                serPort.BaudRate = 230400;
            }
            else if (value == SerialPortEnum.BaudRate_460800 || value == SerialPortEnum.BaudRate_460800_b || value == SerialPortEnum.BaudRate_460800_bps
                || value == SerialPortEnum.BaudRate_460800_Alt || value == SerialPortEnum.BaudRate_460800_Alt2 || value == SerialPortEnum.BaudRate_460800_Alt3
                || value == SerialPortEnum.BaudRate_460800_Alt4 || value == SerialPortEnum.BaudRate_460800_Alt5 || value == SerialPortEnum.BaudRate_460800_Alt6)
            {
                serPort.BaudRate = 460800;
            }
            else if (value == SerialPortEnum.BaudRate_921600 || value == SerialPortEnum.BaudRate_921600_b || value == SerialPortEnum.BaudRate_921600_bps
                || value == SerialPortEnum.BaudRate_921600_Alt || value == SerialPortEnum.BaudRate_921600_Alt2 || value == SerialPortEnum.BaudRate_921600_Alt3
                || value == SerialPortEnum.BaudRate_921600_Alt4 || value == SerialPortEnum.BaudRate_921600_Alt5 || value == SerialPortEnum.BaudRate_Max)
            {
                serPort.BaudRate = 921600;
            }
            else
            {
                int parsedBaud;
                serPort.BaudRate = int.TryParse(value, out parsedBaud) ? parsedBaud : 9600;
            }

            param = SerialPortEnum.KeyParity;
            value = "";
            bNumUsed = false;
            if (FlexSettings.IsDictionaryKeyDefined(settings, param))
            {
                value = FlexSettings.GetWithDefaultValue(settings, param, SerialPortEnum.ParityNone).ToLower();
                if (value.IndexOf(SerialPortEnum.ParityNone) == 0) { serPort.Parity = Parity.None; bNumUsed = true; }
                else if (value.IndexOf(SerialPortEnum.ParityEven) == 0) { serPort.Parity = Parity.Even; bNumUsed = true; }
                else if (value.IndexOf(SerialPortEnum.ParityOdd) == 0) { serPort.Parity = Parity.Odd; bNumUsed = true; }
            }
            if (!bNumUsed)
            {
                serPort.Parity = (Parity)Enum.Parse(typeof(Parity), FlexSettings.GetWithDefaultValue(settings, param, SerialPortEnum.ParityDefault), true);
            }

            param = SerialPortEnum.KeyDataBits;
            if (!FlexSettings.IsDictionaryKeyDefined(settings, param))
            {
                param = SettingsKeys.ByteSize;
            }
            serPort.DataBits = int.Parse(FlexSettings.GetWithDefaultValue(settings, param, "8"));

            param = SerialPortEnum.KeyStopBits;
            value = "";
            bNumUsed = false;
            if (!FlexSettings.IsDictionaryKeyDefined(settings, param))
            {
                param = SettingsKeys.StopBits;
            }
            if (FlexSettings.IsDictionaryKeyDefined(settings, param))
            {
                value = FlexSettings.GetWithDefaultValue(settings, param, StopBits.One.ToString()).ToLower();
                if ((value == SerialPortEnum.DefaultValue) || (value == SerialPortEnum.StopBits_0_Num))
                {
                    serPort.StopBits = StopBits.One; bNumUsed = true;
                }
                else if ((value == StopBits.One.ToString()) || (value == SerialPortEnum.StopBits_1_Num))
                {
                    serPort.StopBits = StopBits.One; bNumUsed = true;
                }
                else if ((value == SerialPortEnum.StopBits_1_5) || (value == SerialPortEnum.StopBits_1_5_Num))
                {
                    serPort.StopBits = StopBits.OnePointFive; bNumUsed = true;
                }
                else if ((value == SerialPortEnum.StopBits_2) || (value == SerialPortEnum.StopBits_2_Num))
                {
                    serPort.StopBits = StopBits.Two; bNumUsed = true;
                }
            }
            if (!bNumUsed)
            {
                serPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), FlexSettings.GetWithDefaultValue(settings, param, SettingsKeys.StopBitsDefault), true);
            }

            param = SerialPortEnum.KeyHandshake;
            if (!FlexSettings.IsDictionaryKeyDefined(settings, param))
            {
                param = SettingsKeys.HandshakeMode;
            }
            serPort.Handshake = (Handshake)Enum.Parse(typeof(Handshake), FlexSettings.GetWithDefaultValue(settings, param, SerialPortEnum.ParityDefault), true);

            param = SerialPortEnum.KeyReadTimeout;
            if (!FlexSettings.IsDictionaryKeyDefined(settings, SerialPortEnum.KeyReadTimeout))
            {
                param = FlexSettings.KeyReadTimeout;
            }
            serPort.ReadTimeout = FlexSettings.GetIntWithDefaultValue(settings, param, -1);

            param = SerialPortEnum.KeyWriteTimeout;
            if (!FlexSettings.IsDictionaryKeyDefined(settings, SerialPortEnum.KeyWriteTimeout))
            {
                param = FlexSettings.KeyWriteTimeout;
            }
            serPort.WriteTimeout = FlexSettings.GetIntWithDefaultValue(settings, param, -1);

            serPort.RtsEnable = FlexSettings.GetBoolWithDefaultValue(settings, SerialPortEnum.KeyRts, true);
            serPort.DtrEnable = FlexSettings.GetBoolWithDefaultValue(settings, SerialPortEnum.KeyDtr, true);
        }

        override protected void ApplyMediaImpl(string mediaName, Dictionary<String, String> settings)
        {
            bool bReconnectAfterClose = false;
            bool bCloseOpenThisRunning = serPort.IsOpen;

            if (String.Compare(mediaName, MediaType.MediaSerialName, true) != 0) throw new IOException(SerialPortEnum.WrongMediaNameInApplyMedia);
            
            string newPortNameAlias = FlexSettings.GetWithDefaultValue(settings, SerialPortEnum.KeyPortName, serPort.PortName);
            if (newPortNameAlias != serPort.PortName)
            {
                bReconnectAfterClose = true;
                CloseImpl();
            }
            applyMedia(settings);
            if ( bReconnectAfterClose && bCloseOpenThisRunning ) 
            {
                OpenImpl();
            }
        }

        override public string GetUniqueConnectionId()
        {
            return (serPort.PortName).Replace(FlashingDecl.COM, FlashingDecl.EmptyText).Replace(FlashingDecl.comma, FlashingDecl.EmptyText).Replace(FlashingDecl.BackSlash, FlashingDecl.forwardSlash);
        }

        override protected void OpenImpl()
        {
            if (_readThread != null)
                throw new ApplicationException(SerialPortEnum.ThreadIsInProcessError);
            if (_closeInProcess)
                throw new ApplicationException(SerialPortEnum.ThreadIsCloseInProcessError);
            if (serPort.IsOpen)
            {
                Trace.Error(GetCID(), SerialPortEnum.PortAlreadyOpened + ((System.Object)(serPort.PortName)).ToString());
                throw new ApplicationException(SerialPortEnum.PortAlreadyOpenedApplicationError);
            }
            if (!serPort.IsOpen)
            {
                _exceptionCount = 0;
                try
                {
                    Trace.Debug(GetCID(), SerialPortEnum.TryingToOpenPort + GetUniqueConnectionId() + SerialPortEnum.trailingInSkobe);
                    serPort.Open();
                }
                catch (Exception ex)
                {
                    _readThread = null;
                    Trace.Error(GetCID(), SerialPortEnum.FailedToOpen + ((System.Object)(serPort.PortName)).ToString() + SerialPortEnum.Dvotochje  + ex.Message);
                    throw ex;
                }

                if (serPort.IsOpen)
                {
                    Trace.Info(GetCID(), SerialPortEnum.SerialPortOpenedSuccessfully + ((System.Object)(serPort.PortName)).ToString());
                    _connThreadDead.Reset();
                    _readThread = new Thread(readThreadProc);
                    _shouldRun = true;
                    _readThread.Start();
                    MakeDelegateCall(eventCode.CONNECTED);
                }
            }
        }

        override public bool IsOpen()
        {
            bool bSratus = false;
            try
            {
                bSratus = serPort.IsOpen;
                Trace.Debug(SerialPortEnum.CallOfIsOpenMethod + bSratus.ToString());
            }
            catch (Exception ex)
            {
                Trace.Error(SerialPortEnum.CallOfIsOpenMethodException + ex.Message);
                ReportException();
            }
            return bSratus;
        }

        private void readThreadProc()
        {
            string CID = GetCID();
            string mediaID = GetUniqueConnectionId();
            _connThreadDead.Reset();
            Trace.SetCtx(mediaID);
            Trace.Debug(CID, SerialPortEnum.EnterThreadProc + mediaID + SerialPortEnum.shouldrunrtrue);

            bool dataToRead = false;
            bool readExec = true;
            do
            {
                dataToRead = false;
                if (IsEventHandlerHooked)
                {
                    if (readExec)
                    {
                        try
                        {
                            checkThrowSimulatedException(SerialPortEnum.exceptionAtReadThreadProc, null, 0, 0);
                            dataToRead = IsDataToReadAvailable();
                        }
                        catch (Exception)
                        {
                            Trace.Error(CID, SerialPortEnum.EnterThreadProc + mediaID + SerialPortEnum.Exited);
                            ReportException(eventCode.EXCEPTION, FlashingDecl.EmptyText);
                            readExec = false;
                            _shouldRun = false;
                            dataToRead = false;
                        }
                        if (dataToRead)
                        {
                            MakeDelegateCall(eventCode.RX_BYTES);
                        }
                    }
                }
                if (!dataToRead && _shouldRun)
                {
                    Thread.Sleep(1); // Don't choke
                }
            }
            while (_shouldRun);

            Thread.Sleep(5);

            Trace.Debug(CID, SerialPortEnum.LastFlushBeforeDisconnect + mediaID + SerialPortEnum.SkippingFlush);

            // Disconnect
            try
            {
                Trace.Debug(CID, SerialPortEnum.disconnectThreadExec + mediaID + SerialPortEnum.portCloseExec + serPort.PortName + SerialPortEnum.AreOpenReadSkobe + serPort.IsOpen.ToString());
                serPort.Close();
                Trace.Debug(CID, SerialPortEnum.disconnectThreadExec + mediaID + SerialPortEnum.DisconnectSuccessful);
            }
            catch (Exception)
            {
                Trace.Error(CID, SerialPortEnum.LastFlushBeforeDisconnect + mediaID + SerialPortEnum.Fail);
                ReportException();
            }
            Trace.Debug(CID, SerialPortEnum.LastFlushBeforeDisconnect + mediaID + SerialPortEnum.ReadThreadProcClear);

            _readThread = null;

            _connThreadDead.Set(); // Indicate that we're done
            Trace.Debug(CID, SerialPortEnum.ReadThreadProcThreadExited + mediaID);
        }

        override protected void WriteImpl(byte[] bytes, int offset, int count)
        {
            if (IsOpen())
            {
                try
                {
                    checkThrowSimulatedException(SerialPortEnum.trueWrite, bytes, offset, count);
                    serPort.Write(bytes, offset, count);
                }
                catch (Exception ex)
                {
                    Trace.Error(GetCID(), SerialPortEnum.WriteThreadProcThreadExit + GetUniqueMediaConnectionId());
                    if (IsEventHandlerHooked)
                    {
                        ReportException(eventCode.TX_EXCEPTION, SerialPortEnum.WriteThreadProcThreadExit + ex.Message);
                    }
                    else
                    {
                        throw new IOException(SerialPortEnum.WriteThreadProcException + ex.Message);
                    }
                }
            }
        }

        override protected int ReadImpl(byte[] buffer, int offset, int count)
        {
            int nRead = 0;
            if (GetExceptionCount() == 0)
            {
                try
                {
                    nRead = serPort.Read(buffer, offset, count);
                    checkThrowSimulatedException(SerialPortEnum.trueRead, buffer, offset, nRead);
                }
                catch (TimeoutException)
                {
                    Trace.Warn(GetCID(), SerialPortEnum.ReadthreadProc + GetUniqueMediaConnectionId());
                }
            }
            return nRead;
        }

        override protected void CloseImpl()
        {
            bool bSuccess = true;
            Trace.Debug(GetCID(), SerialPortEnum.CloseImpl + GetUniqueMediaConnectionId() + SerialPortEnum.TryingToClose);

            if ((_readThread != null) && !_closeInProcess)
            {
                _closeInProcess = true;
                /*
                 * Stop the read/write thread
                 */
                if (_readThread != null)
                {
                    Trace.Debug(GetCID(), SerialPortEnum.CloseImpl + GetUniqueMediaConnectionId() + SerialPortEnum.ThreadIsAlive);

                    // Signal thread to end...
                    _shouldRun = false;
                    /*
                     * Wait for thread to stop within the timeout.
                     */
                    bSuccess = _connThreadDead.WaitOne(3333, false);
                    if (!bSuccess)
                    {
                        Trace.Error(GetCID(), SerialPortEnum.ReadThreadProcClose + GetUniqueMediaConnectionId() + SerialPortEnum.NotTerminatedNice);
                    }
                }

                Trace.Debug(GetCID(), SerialPortEnum.CloseImpl + GetUniqueMediaConnectionId() + SerialPortEnum.ThreadClosedFlagSet + bSuccess.ToString());
                _closeInProcess = false;

                MakeDelegateCall(eventCode.DISCONNECTED);
            }
        }

        override public bool IsDataToReadAvailable()
        {
            bool retVal = false;
            lock (syncLock)
            {
                retVal = serPort.BytesToRead > 0;
            }
            return retVal;
        }
    }
}
#endif
#endif
