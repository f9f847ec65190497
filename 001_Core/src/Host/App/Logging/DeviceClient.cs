using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using App.Text;
using Conversions;
using Messages;
using Messages2;
using Protocol;

namespace App.Logging
{
    public class DeviceClient
    {
        private DeviceConnection _netConnection;
        public string ProtocolString
        {
            get { return _protocolString; }
            set { _protocolString = value; }
        }

        private string _protocolString = StringTable.DefaultProtocol();
        private Address _from = (Address)(ushort)0;
        private Address _to = (Address)(ushort)0;
        private string _ackOKTime = StringTable.DefaultAckOkTime();

        public DeviceClient()
        {
        }

        public string ACK_OK_TIME
        {
            get
            {
                return _ackOKTime;
            }
        }

        public DeviceConnection NetConnection
        {
            get { return _netConnection; }

            set { _netConnection = value; }
        }

        public Address From
        {
            get
            {
                return _from;
            }
            set
            {
                _from = value;
            }
        }

        public Address To
        {
            get
            {
                return _to;
            }
            set
            {
                _to = value;
            }
        }

        public ResponseMessage ExecuteTextCommand(string aidCommands_str)
        {
            Transaction resp = null;
            Transaction3 req = new Transaction3();
            req.ParseFrame(aidCommands_str);
            resp = _netConnection.Send(req)[0];

            _netConnection.ForceMonResponse(resp);
            var response = (ResponseMessage)resp.OtherTransaction();
            return response;
        }

        public List<byte> ReadRegister(ushort cid, ushort type)
        {
            return ReadRegisterOptional(cid, type, false);
        }

        public List<byte> ReadNamedRegister(string objectIdStr, bool ignoreErrors)
        {
            string errMsg = StringTable.GetString2();

            return ReadNamedRegisterChecked(objectIdStr, ignoreErrors, true, out errMsg);
        }

        /// <summary>
        /// Reads the value of the object given by its textual object ID.
        /// </summary>
        public List<byte> ReadNamedRegisterChecked(string objectIdStr, bool ignoreErrors, bool printErrors, out string errMsg)
        {
            ushort cid;
            ushort type;

            NmsId.SplitGroupAndNumber(objectIdStr, out cid, out type);

            return ReadRegisterCore(cid, type, ignoreErrors, printErrors, out errMsg);
        }

        public List<byte> ReadRegisterOptional(ushort cid, ushort type, bool ignoreErrors)
        {
            string errMsg = StringTable.GetString2();

            return ReadRegisterCore(cid, type, ignoreErrors, true, out errMsg);
        }

        /// <summary>
        /// Reads the value of the object given by its group and number.
        /// </summary>
        /// <param name="cid">Group of object</param>
        /// <param name="type">Number of object</param>
        public List<byte> ReadRegisterCore(ushort cid, ushort type, bool ignoreErrors, bool printErrors, out string errMsg)
        {
            string errStr = StringTable.GetString2();
            errMsg = StringTable.GetString2();

            List<byte> retValue = new List<byte>();

            Request reqObj = new GetRequest(_from, _to, new NmsId(cid, type));
            _netConnection.Send(reqObj);

            _netConnection.ForceMonResponse(false);

            // Give some time to give the reader a chance to reply
            Thread.Sleep(100);

            Response resp = (Response)reqObj.GetResponse();
            if (resp == null)
            {
                Logger.LogGeneral(StringTable.MissedResponseRetry());
                Thread.Sleep(3000);
                resp = (Response)reqObj.GetResponse();
            }

            if ((resp != null) && ((ResponseMessage)resp).OtherTransaction())
            {
                foreach (Packet ao in resp.GetResponses())
                {
                    if (ao.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.VALUE)
                    {
                        retValue.AddRange(((ValueMessage)ao.GetCommand()).Data());
                        break;
                    }
                    else if (ao.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR)
                    {
                        string detail = StringTable.ObjectErrorPrefix() + cid.ToString() + StringTable.GetCachedText540() + type.ToString() + StringTable.ResponseError() + ((ErrorMessage)ao.GetCommand()).ErrorCode().ToString();

                        if (!ignoreErrors)
                        {
                            errMsg = detail;
                            throw new DataException(detail);
                        }
                        else
                        {
                            if (printErrors)
                            {
                                Console.WriteLine(detail);
                                break;
                            }
                            if (errStr.Length > 0)
                            {
                                errStr += StringTable.GetCachedText459();
                            }
                            errStr += detail;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (resp != null)
                {
                    errStr = resp.OptErrorText.Length > 0 ? resp.OptErrorText : StringTable.GetValueFailMsg();
                }
                else
                {
                    errStr = StringTable.MissedResponse();
                }

                errMsg = errStr;
                if (errStr.IndexOf(StringTable.MasterId()) >= 0) throw new IOException((errStr));
                if (errStr.ToLower().IndexOf(StringTable.GetString37()) >= 0) throw new TimeoutException((errStr));
                throw new Exception(errStr);
            }

            errMsg = errStr;
            return retValue;
        }

        /// <summary>
        /// Sets the value of the object given by its group and number.
        /// </summary>
        public void WriteRegister(ushort cid, ushort type, byte[] value, bool debug)
        {
            Request reqObj = new SetRequest(_from, _to, new NmsId(cid, type), value);
            _netConnection.Send(reqObj);

            // Dump out the request message to terminals
            Logger.LogInfoAlt(StringTable.SetRequestLabel() + FrameParser.FormatMessage(reqObj.GetResponses()));

            _netConnection.ForceMonResponse(false);

            Thread.Sleep(100);

            Response resp = (Response)reqObj.GetResponse();
            if (resp == null)
            {
                Logger.LogWarn(StringTable.MissedResponseRetry());
                Thread.Sleep(3000);        // wait more for slow responses
                resp = (Response)reqObj.GetResponse();
            }

            if ((resp == null) || (!((ResponseMessage)resp).OtherTransaction()))
            {
                throw new TimeoutException(StringTable.SetValueFailMsg());
            }

            foreach (Packet ao in resp.GetResponses())
            {
                if (ao.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR)
                {
                    if (!debug)
                    {
                        throw new DataException(StringTable.ObjectErrorPrefix() + cid.ToString() + StringTable.GetCachedText540() + type.ToString() + StringTable.ResponseError() + ((ErrorMessage)ao.GetCommand()).ErrorCode().ToString());
                    }
                    else
                    {
                        Console.WriteLine(StringTable.ObjectErrorPrefix() + cid.ToString() + StringTable.GetCachedText540() + type.ToString() + StringTable.ResponseError() + ((ErrorMessage)ao.GetCommand()).ErrorCode().ToString());
                        return;            // skip rest of display
                    }
                }
                Logger.LogInfoAlt(StringTable.SetResponseLabel() + FrameParser.FormatMessage(ao));
            }
        }

        public void WriteNamedRegister(string objectIdStr, string value, bool debug)
        {
            ushort cid;
            ushort type;

            NmsId.SplitGroupAndNumber(objectIdStr, out cid, out type);

            WriteRegister(cid, type, BinaryText.HexToBytes(value), debug);
        }

        public void ConnectDefault(string portStr)
        {
            Connect(portStr, _protocolString);
        }

        public Tuple<bool, string> TryOpenWithRetries(ConnectionBase justNet, int waitOneAttempt, int nextTryDelay, int maxAttempts)
        {
            var start = DateTime.Now;
            var waitNextSpan = TimeSpan.FromMilliseconds(waitOneAttempt);
            var escape = StringTable.GetString2();
            var count = 0;
            while ((DateTime.Now - start < waitNextSpan) && count < maxAttempts)
            {
                try
                {
                    {
                        count++;
                        Logger.LogDebug(StringTable.TryCounter() + count + StringTable.OpenConnection() + justNet.GetAddress());
                        justNet.Open();
                        return new Tuple<bool, string>(true, StringTable.GetString2());
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogDebug(StringTable.ExceptionPrefix() + ex.Message);
                    escape = ex.Message;
                }
                if (count < maxAttempts)
                {
                    Task.Delay(nextTryDelay).Wait();
                    Logger.LogDebug(StringTable.ConnRetry() + justNet.GetAddress());
                }
            }
            return new Tuple<bool, string>(false, escape);
        }

        public void Connect(string portStr, string protocolStr)
        {
            ConnectionBase net = MediaTypeParser.CreateConnection(portStr);
            ProtocolBase protocol = ProtocolParser.CreateProtocolInstance(protocolStr);
            ConnectTransport(net, protocol, false);
        }

        public void ConnectSession(ConnectionBase net, bool keepSession)
        {
            ProtocolBase protocol = ProtocolParser.CreateProtocolInstance(_protocolString);
            ConnectTransport(net, protocol, keepSession);
        }

        public void ConnectTransport(ConnectionBase net, ProtocolBase protocol, bool keepSession)
        { 
            Logger.LogInfoAlt(StringTable.ConnectKeepSession() + keepSession.ToString());
            if (!net.IsConnected())
            {
                Tuple<bool, string> ret = TryOpenWithRetries(net, 3500/*ms*/, 950/*ms*/, 3);
                if (!ret.Item1)
                {
                    throw new Exception(ret.Item2);
                }
            }
            uartFlush(net);
            _netConnection = new DeviceConnection(net, protocol);
            if (!_netConnection.Start())
            {
                if (!keepSession)
                {
                    net.Disconnect();
                }
                throw new Exception(StringTable.NoAssociationPort() + net.GetConnectionString());
            }
            bool found = IsDeviceResponding();
            if (!found)
            {
                if (keepSession)
                {
                    _netConnection.Stop(null, false);
                }
                DisconnectWithReset(keepSession);
                Thread.Sleep(500);
                found = TrySendHandshake(net);
                if (!found)
                {
                    SendWakeBytes(net, 300);    // flush leftovers and wait a bit more
                    Thread.Sleep(1000);
                    found = TrySendHandshake(net);
                }
                if (!found)
                {
                    if (!keepSession)
                    {
                        net.Disconnect();
                    }
                    throw new TimeoutException(StringTable.NoResponsePort() + net.GetConnectionString());
                }

                // If found, then set up the connection once more
                if (found)
                {
                    _netConnection = new DeviceConnection(net, protocol);
                    _netConnection.Start();
                }
            }
        }

        public bool TryReconnect(ConnectionBase net)
        {
            if (!net.IsConnected())
            {
                throw new Exception(StringTable.InvalidPort());
            }
            uartFlush(net);
            bool found = TrySendHandshake(net);
            if (!found)
            {
                SendWakeBytes(net, 300);    // flush leftovers and wait a bit more
                Thread.Sleep(1000);
                found = TrySendHandshake(net);
            }
            if (found)
            {
                ProtocolBase protocol = ProtocolParser.CreateProtocolInstance(_protocolString);
                _netConnection = new DeviceConnection(net, protocol);
                _netConnection.Start();
                found = IsDeviceResponding();
                if (!found)
                {
                    _netConnection.Close();
                }
            }
            return found;
        }

        public bool TryDetectDevice(string portName, out string errMsg, out string readerModel, out int baudrate)
        {
            ConnectionBase net = MediaTypeParser.CreateConnection(portName);
            return TryHandshake(net, false, out errMsg, out readerModel, out baudrate);
        }

        /// <summary>
        /// Checks whether a reader answers on the given connection.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool TryHandshake(ConnectionBase net, bool keep_port_open, out string emsg, out string readerModel, out int baudrate)
        {
            emsg = StringTable.GetString2();
            readerModel = StringTable.GetString2();
            baudrate = 38400;
            string timeoutCmd = resetSpeed(net.GetConnectionString(), baudrate);
            net.Initialize(timeoutCmd);

            if (!TrySendHandshake(net))
            {
                baudrate = 115200;
                timeoutCmd = resetSpeed(net.GetConnectionString(), baudrate);
                net.Initialize(timeoutCmd);
                if (!TrySendHandshake(net))
                {
                    emsg = StringTable.NoHandshakeResponse();
                    if (keep_port_open == false) net.Disconnect();
                    return false;
                }
            }

            byte[] buff = BinaryText.HexToBytes(StringTable.ReadReaderSetting());

            if (!net.IsConnected())
            {
                net.Open();
            }
            uartFlush(net);
            net.Write(buff, 0, buff.Length);

            DateTime st0 = DateTime.Now;
            int data_size = 0;
            bool islegal = false;
            byte[] rd = new byte[255];
            int offset = 0;

            do
            {
                if (net.IsReadable())
                {
                    int numRead = net.Read(rd, offset, rd.Length - offset);
                    data_size += numRead;
                    offset += numRead;
                    if (data_size >= 34)
                    {
                        string s = BinaryText.FormatBytesJoined(rd, 16, StringTable.GetString211(), true);
                        if (s == StringTable.ReaderInfoSuccessString())
                        {
                            int data_len = rd[28] - 2;
                            if (data_size == (33 + data_len))
                            {
                                readerModel = BinaryText.DecodeAsciiRange(rd, 31, data_len);
                                islegal = true;
                            }
                        }
                        else if (s.StartsWith(StringTable.ReaderErrorPrefix()))
                        {
                            emsg = StringTable.GetString73();
                            if (keep_port_open == false) net.Disconnect();
                            return false;
                        }
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }

                if (islegal)
                {
                    break;
                }
            } while ((DateTime.Now - st0).TotalMilliseconds < 4000);

            if(keep_port_open == false) net.Disconnect();

            return islegal;
        }

        /// <summary>
        /// Replaces the baudrate in a protocol string
        /// </summary>
        /// <param name="str">The string holding the old protocol</param>
        /// <param name="baudrate">The new baudrate in int type</param>
        /// <returns></returns>
        private string resetSpeed(string str, int baudrate)
        {
            Regex rgx = new Regex(StringTable.GetString152());
            if (rgx.Match(str).Success)
            {
                string replace = rgx.Replace(str, StringTable.GetString153() + baudrate.ToString());
                return replace;
            }

            throw new ArgumentException(StringTable.InvalidProtocolString());

        }

        public void Disconnect()
        {
            DisconnectWithReset(false);
        }

        /// <summary>
        /// Closes the connection to the reader.
        /// </summary>
        public void DisconnectWithReset(bool force_close)
        {
            if (_netConnection != null)
            {
                Logger.LogInfoAlt(StringTable.ForceCloseLabel() + force_close.ToString());
                if (force_close)
                {
                    _netConnection.Stop(null, false);
                    Logger.LogDebug(StringTable.ForceCloseRepeater());
                }
                _netConnection.Close();
            }
        }

        /// <summary>
        /// Checks whether the reader is connected and responding by reading a known object.
        /// </summary>
        /// <returns>true if the reader is connected and active, false if not</returns>
        public bool IsDeviceResponding()
        {
            bool status = false;
            if (_netConnection != null)
            {
                try
                {
                    if ((this.ReadNamedRegister(StringTable.MasterObjectId(), false)).Count > 0)
                    {
                        status = true;
                    }
                }
                catch (IOException ex)
                {
                    throw new Exception(ex.Message);
                }
                catch (Exception)
                {
                    status = false;
                }
            }

            return status;
        }

        private void uartFlush(ConnectionBase net)
        {
            Thread.Sleep(10);
            // Clear left over on the serial port
            try
            {
                while (net.IsReadable())
                {
                    List<byte> tmp = new List<byte>();
                    net.Receive(tmp);
                    Logger.LogGeneral(StringTable.MsgFound() + tmp.Count.ToString() + StringTable.UartFlush());
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage(StringTable.FlushError() + ex.Message);
            }
        }

        public bool TrySendHandshake(ConnectionBase net)
        {
            if (net == null) return false;
            if (!net.IsConnected())
            {
                net.Open();
            }
            byte[] buff = BinaryText.ToUtf8Bytes(StringTable.WakeCommand());
            net.Write(buff, 0, StringTable.WakeCommand().Length);

            DateTime dt0 = DateTime.Now;
            int numRead;
            bool islegal = false;

            string result = StringTable.GetString2();
            byte[] tmp = new byte[255];

            try
            {
                do
                {
                    if (net.IsReadable())
                    {
                        numRead = net.Read(tmp, 0, tmp.Length);
                        if (numRead > 0)
                        {
                            string str = BinaryText.DecodeAsciiRange(tmp, 0, numRead);
                            result += str;
                            Logger.LogGeneral(StringTable.RxLabel() + str);
                            if (result.IndexOf(StringTable.WakeReply()) >= 0 || result.IndexOf(StringTable.UnrecognizedReply()) >= 0)
                            {
                                islegal = true;   // means found reader..
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                    if (islegal) break;
                }
                while ((DateTime.Now - dt0).TotalMilliseconds < 3000);
                Logger.LogGeneral(StringTable.ElapsedLabel() + (DateTime.Now - dt0).TotalMilliseconds.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage(StringTable.WakeError() + ex.Message);
            }
            return islegal;
        }

        public void SendWakeBytes(ConnectionBase net, int interval)
        {
            if (!net.IsConnected())
            {
                net.Open();
            }
            for (int i = 0; i < 3; ++i)
            {
                byte[] buff = new byte[] { 43 };
                net.Write(buff, 0, 1);
                Thread.Sleep(interval);
            }
        }

        public List<byte> ReadVersionBytes()
        {
            return ReadRegister(9, 671);
        }

        public string ReadVersionText()
        {
            return BinaryText.DecodeUtf8(ReadRegister(9, 671).ToArray());
        }

        public string ReadDeviceIdText()
        {
            try
            {
                return BinaryText.DecodeUtf8(ReadNamedRegister(StringTable.DeviceIdObjectId(), false).ToArray());
            }
            catch (Exception)
            {
                return ReadVersionText();
            }
        }

        public string ReadStatusText()
        {
            return BinaryText.DecodeUtf8(ReadRegister(1, 650).ToArray());
        }

        public List<byte> ReadStatusBytes()
        {
            return ReadRegister(1, 650);
        }

        public string GetFirmwareName()
        {
            return StringTable.PowerStatusText();
        }

        public string GetModelName()
        {
            return StringTable.LookupString1021();
        }

        public Dictionary<string, List<byte>> ReadAllValues()
        {
            Dictionary<string, List<byte>> hashMapObj = new Dictionary<string, List<byte>>();
            Request reqObj = new GetAllRequest(_from, _to);
            _netConnection.Send(reqObj);
            _netConnection.ForceMonResponse(false);
            Thread.Sleep(100);
            Response resp = (Response)reqObj.GetResponse();
            if (resp == null)
            {
                Logger.LogWarn(StringTable.MissedResponseRetry());
                Thread.Sleep(3000);        // wait more for slow responses
                resp = (Response)reqObj.GetResponse();
            }
            if (resp == null)
            {
                throw new TimeoutException(StringTable.MissedResponse());
            }
            foreach (Packet ao in resp.GetResponses())
            {
                if (ao.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.VALUE)
                {
                    ValueMessage value = (ValueMessage)ao.GetCommand();
                    string key = value.Id().FormatId();
                    List<byte> data = new List<byte>(value.Data());
                    hashMapObj.Add(key, data);
                }
            }

            return hashMapObj;
        }
    }
}
