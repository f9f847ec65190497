/*
 * Reads and writes device values over a network connection, with each value addressed by a level
 * and id pair, and switches the device into programming mode when needed. SetUpNMSConnection must
 * run before any read or write, because it creates networkConnection. It opens the media if
 * needed, drains pending input and connects. If CheckProgrammingMode then fails, it disconnects,
 * tries raw SetProgrammingMode writes, and reconnects on the same media. ReadDataEx and WriteData
 * post one request, wait for the connection, and retry fetching the response once after three
 * seconds. SetUpBootloaderConnection bypasses networkConnection and talks to the media directly.
 */
using df;
using System;
using System.Collections.Generic;
using Norvinia.Protocol;
using Norvinia.Protocol.Nmsg1v2;
using Norvinia.Conversions;
using Norvinia.Media;
using System.Text.RegularExpressions;
using Norvinia.Diagnostics;
using System.Threading.Tasks;
using System.Linq;

namespace Norvinia.Data.Nms1
{
    public class Device
    {

        /// <summary>
        /// Assigned only by SetUpNMSConnection, so reads and writes fail before setup.
        /// CheckProgrammingMode and CloseNMSConnectionEx check it for null.
        /// </summary>
        NetworkConnection networkConnection;
        /// <summary>
        /// Protocol name passed to ProtocolFactory.GetProtocol by the SetUpNMSConnection overloads
        /// that take no protocol argument.
        /// </summary>
        private string myProtocol = gs.Mq();

        /// <summary>
        /// Sender address of every request; nothing here assigns it, so it stays 0.
        /// </summary>
        NMSAddress dummyFrom = 0;
        /// <summary>
        /// Receiver address of every request; changed only through ToAddress and 0 until then.
        /// </summary>
        NMSAddress accessorAddress = 0;

        private string _lastStatus = gs.MR();

        public Device()
        {
        }

        /// <summary>
        /// Write-only; affects only requests built after the assignment.
        /// </summary>
        public NMSAddress ToAddress
        {
            set
            {
                this.accessorAddress = value;
            }
        }

        /// <summary>
        /// Passes throwException as false, so a device ERROR reply raises DataException (see
        /// ReadDataEx).
        /// </summary>
        public List<byte> ReadData(UInt16 level, UInt16 id)
        {
            return ReadData(level, id, false);
        }

        /// <summary>
        /// Fixes consoleWriteException to true and discards the status text from ReadDataEx.
        /// </summary>
        public List<byte> ReadData(string feature, bool throwException)
        {
            string status = string.Empty;

            return ReadDataEx(feature, throwException, true, out status);
        }

        /// <summary>
        /// The feature text goes through NMSValueID's string conversion, so text it cannot parse
        /// throws ArgumentException before any request is posted.
        /// </summary>
        public List<byte> ReadDataEx(string feature, bool throwException, bool consoleWriteException, out string exceptionText)
        {
            UInt16 fstlevel;
            UInt16 sndlevel;

            NMSValueID.ConvertNmsStringToId(feature, out fstlevel, out sndlevel);

            return ReadDataEx(fstlevel, sndlevel, throwException, consoleWriteException, out exceptionText);
        }

        /// <summary>
        /// Same path as the string overload, with console output for suppressed errors and the
        /// status discarded.
        /// </summary>
        public List<byte> ReadData(UInt16 level, UInt16 id, bool throwException)
        {
            string status = string.Empty;


            return ReadDataEx(level, id, throwException, true, out status);
        }

        /// <summary>
        /// Returns the parameter bytes of the first VALUE command in the response. For the first
        /// ERROR command, throwException false sets exceptionText and raises DataException.
        /// Otherwise it prints the error when consoleWriteException is true, or keeps it in
        /// exceptionText, and then returns an empty list. A missing or invalid response always
        /// throws.
        /// </summary>
        public List<byte> ReadDataEx(UInt16 level, UInt16 id, bool throwException, bool consoleWriteException, out string exceptionText)
        {
            string status = string.Empty;
            exceptionText = string.Empty;


            List<byte> data = new List<byte>();

            // The NMSValueID constructor masks level to 4 bits and id to 12 bits, so out-of-range
            // arguments are truncated silently instead of rejected.
            NMSRequest req = new NMSGetValueRequest(this.dummyFrom, this.accessorAddress, new NMSValueID(level, id));
            this.networkConnection.PostJob(req);

            // Blocks until the posted job has been processed by the connection.
            this.networkConnection.WaitAllDone(false);

            // Pause between job completion and reading the response.
            System.Threading.Thread.Sleep(100);

            NMSResponse response = (NMSResponse)req.GetResponse();

            // One retry after 3 seconds, so a call waits at most about 3.1 s beyond WaitAllDone
            // before giving up.
            if (response == null)
            {
                Trace.WriteLine(gs.Mr());
                System.Threading.Thread.Sleep(3000);

                response = (NMSResponse)req.GetResponse();
            }

            if (response != null && response.Valid)
            {
                // Only the first VALUE or ERROR element is used; both branches leave the loop, and
                // other command types are skipped.
                foreach (var element in response.Responses)
                {
                    if (element.Command.Type == NMSCommand.commandType.VALUE)
                    {
                        data.AddRange(((NMSCommandValue)element.Command).ParameterData);
                        break;
                    }
                    else if (element.Command.Type == NMSCommand.commandType.ERROR)
                    {
                        string endstatus = gs.MS() +
                                              level.ToString() + gs.Dn() + id.ToString() + gs.Ms() +
                                              ((NMSCommandError)element.Command).ErrorCode.ToString();

                        // exceptionText is set before the throw so a caller catching DataException
                        // can still read it.
                        if (throwException == false)
                        {
                            exceptionText = endstatus;
                            throw new System.Data.DataException(endstatus);
                        }
                        else
                        {
                            if (consoleWriteException)
                            {
                                Console.WriteLine(endstatus);
                                break;
                            }
                            else
                            {
                                // Because the loop breaks right after this branch, at most one
                                // message is appended, so the gs.DQ() separator is never actually
                                // added.
                                if (status.Length > 0)
                                {
                                    status += gs.DQ();
                                }
                                status += endstatus;
                            }
                        }
                        break;
                    }
                }
            }
            else
            {
                // Invalid response: status is the response's OptErrorText when non-empty,
                // otherwise a fixed text; a null response gets a different fixed text.
                if (response != null)
                {
                    if (response.OptErrorText.Length > 0)
                        status = response.OptErrorText;
                    else
                        status = gs.MT();
                }
                else
                {
                    status = gs.Mt();
                }

                exceptionText = status;

                // it is necessary to restart socket
                if (status.IndexOf(gs.jo()) >= 0)
                {
                    // CheckProgrammingMode rethrows this IOException rather than treating it as
                    // "not in programming mode".
                    throw new System.IO.IOException(status);
                }
                else if (status.ToLower().IndexOf(gs.s()) >= 0)
                {
                    // The status is lowercased before the search, so matching is case-insensitive
                    // only if gs.s() is itself lowercase.
                    throw new TimeoutException(status);
                }
                else
                {
                    throw new System.Exception(status);
                }
            }

            // Reached on success or on a suppressed error; exceptionText is non-empty only when
            // consoleWriteException was false.
            exceptionText = status;

            return data;
        }

        /// <summary>
        /// Posts a set-value request and waits the same way as ReadDataEx. A missing or invalid
        /// response always throws TimeoutException, whatever throwException is. For an ERROR
        /// element, false raises DataException and true prints the error and stops. Other elements
        /// are only traced.
        /// </summary>
        public void WriteData(UInt16 level, UInt16 id, byte[] data, bool throwException)
        {

            NMSRequest req = new NMSSetValueRequest(this.dummyFrom, this.accessorAddress, new NMSValueID(level, id), data);
            this.networkConnection.PostJob(req);

            // Traces the outgoing frame after posting and before waiting.
            Trace.Info(gs.MU() + NMSFrameUtil.toString(req.GetContent()));

            this.networkConnection.WaitAllDone(false);

            System.Threading.Thread.Sleep(100);

            NMSResponse response = (NMSResponse)req.GetResponse();

            if (response == null)
            {
                Trace.Warn(gs.Mr());
                System.Threading.Thread.Sleep(3000);

                response = (NMSResponse)req.GetResponse();
            }

            // Unlike ReadDataEx, OptErrorText is not inspected, and the exception type is always
            // TimeoutException.
            if (response == null || response.Valid == false)
            {
                throw new TimeoutException(gs.Mu());
            }

            foreach (var element in response.Responses)
            {
                if (element.Command.Type == NMSCommand.commandType.ERROR)
                {
                    if (throwException == false)
                    {
                        throw new System.Data.DataException(gs.MS() +
                                          level.ToString() + gs.Dn() + id.ToString() + gs.Ms() + ((NMSCommandError)element.Command).ErrorCode.ToString());
                    }
                    else
                    {

                        Console.WriteLine(gs.MS() +
                                          level.ToString() + gs.Dn() + id.ToString() + gs.Ms() + ((NMSCommandError)element.Command).ErrorCode.ToString());
                        break;
                    }
                }
                else
                {
                    Trace.Info(gs.MV() + NMSFrameUtil.toString(element));
                }
            }
        }

        /// <summary>
        /// value is hex text converted to bytes; feature parsing matches ReadDataEx and throws
        /// ArgumentException on bad text.
        /// </summary>
        public void WriteData(string feature, string value, bool throwException)
        {

            UInt16 fstlevel;
            UInt16 sndlevel;
            NMSValueID.ConvertNmsStringToId(feature, out fstlevel, out sndlevel);

            WriteData(fstlevel, sndlevel, TypeConverter.GetBytesFromHexString(value), throwException);
        }

        /// <summary>
        /// Uses myProtocol instead of the "NMS1V2" default of the two-argument overload.
        /// </summary>
        public void SetUpNMSConnection(string connectionString)
        {
            this.SetUpNMSConnection(connectionString, myProtocol);
        }

        /// <summary>
        /// Calls media_in.Open until one call succeeds, epochs calls have failed, or the timeout is
        /// reached. With (3500, 950, 3), attempts start near 0, 950 and 1900 ms, with no wait after
        /// the third failure. Time is checked only at the top of the loop, so a slow Open can
        /// overrun the timeout. Zero epochs or timeout makes no attempt and returns false with an
        /// empty message.
        /// </summary>
        public Tuple<bool, string> TryOpenMediaSync(IMediaInterface media_in, int timeout_in_ms, int sleep_time_in_ms, int epochs)
        {
            DateTime Start = DateTime.Now;
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeout_in_ms);
            string sLastMediaOpenError = string.Empty;
            int iEpoch = 0;
            while (DateTime.Now - Start < timeout && iEpoch < epochs)
            {
                try
                {
                    iEpoch++;
                    Trace.Debug(gs.Mv() + iEpoch.ToString() + gs.MW() + media_in.GetMediaName());
                    media_in.Open();
                    return new Tuple<bool, string>(true, gs.B());
                }
                catch (Exception e)
                {
                    Trace.Debug(gs.Mw() + e.Message);
                    sLastMediaOpenError = e.Message;
                }

                //wait if we have another attempt
                if (iEpoch < epochs)
                {
                    // Blocks the calling thread synchronously for the delay.
                    Task.Delay(sleep_time_in_ms).Wait();
                    Trace.Debug(gs.MX() + media_in.GetMediaName());
                }

            }

            return new Tuple<bool, string>(false, sLastMediaOpenError);
        }

        /// <summary>
        /// returnMediaState is passed as false, so on failure the media created here is closed.
        /// </summary>
        public void SetUpNMSConnection(string connectionString, string protocolName = "NMS1V2")
        {
            IMediaInterface media = MediaFactory.GetMedia(connectionString);
            IProtocol localNMSProtocol = ProtocolFactory.GetProtocol(protocolName);
            SetUpNMSConnection(media, localNMSProtocol, false);
        }

        /// <summary>
        /// Builds the protocol from myProtocol and keeps the caller's media.
        /// </summary>
        public void SetUpNMSConnection(IMediaInterface media, bool returnMediaState)
        {
            IProtocol localNMSProtocol = ProtocolFactory.GetProtocol(this.myProtocol);
            this.SetUpNMSConnection(media, localNMSProtocol, returnMediaState);

        }

        /// <summary>
        /// Once connected, the device must answer the programming-mode check, or it is switched
        /// into programming mode. This means disconnecting, waiting 500 ms, and writing to the raw
        /// media, with a second attempt after sending three 0x2B bytes. A new connection is then
        /// opened. Both failure paths close the media only when returnMediaState is false.
        /// </summary>
        public void SetUpNMSConnection(IMediaInterface media, IProtocol localNMSProtocol, bool returnMediaState)
        {
            Trace.Info(gs.Mx() + returnMediaState.ToString());
            bool isProgrammingMode;

            if (!media.IsOpen())
            {
                // attempt to open comport with multiple epochs and sleep time
                var openAttempt = this.TryOpenMediaSync(media, 3500, 950, 3);
                // The thrown message is the last error raised by media.Open.
                if (!openAttempt.Item1)
                {
                    throw new Exception(openAttempt.Item2);
                }
            }

            //if there is anything on comport - clean it
            this.PurgeMediaIfWantsToTalk(media);

            // Replaces any connection left from an earlier setup call without disconnecting it
            // here.
            networkConnection = new NetworkConnection(media, localNMSProtocol);

            if (networkConnection.Connect() == false)
            {

                if (returnMediaState == false)
                {
                    media.Close();
                }
                throw new Exception(gs.MY() + media.GetConnectionString());
            }
            else
            {

                // An IOException from the read surfaces as a plain Exception and aborts setup.
                isProgrammingMode = this.CheckProgrammingMode();
                if (isProgrammingMode == false)
                {
                    // With returnMediaState true, the media is detached before disconnecting, and
                    // CloseNMSConnectionEx detaches it again.
                    if (returnMediaState)
                        networkConnection.SwitchMediaInterfaceTo(null, false);

                    this.CloseNMSConnectionEx(returnMediaState);

                    System.Threading.Thread.Sleep(500);

                    isProgrammingMode = this.SetProgrammingMode(media);
                    if (isProgrammingMode == false)
                    {
                        // Fallback: three 0x2B bytes 300 ms apart, then a 1 s pause before the
                        // second SetProgrammingMode attempt.
                        this.ActivateSLCommands(media, 300);
                        System.Threading.Thread.Sleep(1000);

                        isProgrammingMode = this.SetProgrammingMode(media);
                        if (isProgrammingMode == false)
                        {
                            if (returnMediaState == false)
                            {
                                media.Close();
                            }
                            throw new TimeoutException(gs.My() + media.GetConnectionString());
                        }
                    }

                    // Always true here, since both failure paths threw; reconnects with the same
                    // media and protocol.
                    if (isProgrammingMode)
                    {
                        networkConnection = new NetworkConnection(media, localNMSProtocol);
                        networkConnection.Connect();
                    }
                }
            }
        }

        /// <summary>
        /// Enters programming mode on the raw media at 38400 baud, then at 115200. baudrate ends as
        /// the last rate tried. It then sends an identification command and parses the reply for up
        /// to 4 s. It returns true only for a reply whose header matches and whose length is
        /// exactly as announced, and it closes the media at the end unless keepOpen is true.
        /// </summary>
        public bool SetUpBootloaderConnection(IMediaInterface media, bool keepOpen, out string status, out string deviceName, out int baudrate)
        {
            status = string.Empty;
            deviceName = string.Empty;

            string connectionstring;
            baudrate = 38400;

            // Throws ArgumentException when the connection string has no baud-rate part that the
            // pattern matches.
            connectionstring = this.ModifyBaudrateInConnectionString(media.GetConnectionString(), baudrate);

            media.ApplyMedia(connectionstring);

            if (!this.SetProgrammingMode(media))
            {
                baudrate = 115200;
                connectionstring = this.ModifyBaudrateInConnectionString(media.GetConnectionString(), baudrate);
                media.ApplyMedia(connectionstring);

                if (!this.SetProgrammingMode(media))
                {
                    status = gs.Mz();
                    if (keepOpen == false)
                    {
                        media.Close();
                    }
                    return false;
                }
            }

            // send explicit identification command
            byte[] writedata = TypeConverter.GetBytesFromHexString(gs.mA());

            if (!media.IsOpen()) { media.Open(); }
            // Drains leftover bytes so the reply is parsed from offset 0 of the buffer.
            this.PurgeMediaIfWantsToTalk(media);

            media.Write(writedata, 0, writedata.Length);

            DateTime starttime = System.DateTime.Now;
            int bytesread = 0;

            bool identified = false;

            // response - first answer packed should have 34 bytes
            byte[] buffer = new byte[255];
            int pos = 0;

            do
            {
                if (media.IsDataToReadAvailable())
                {
                    // Reads append at pos, and bytesread stays equal to pos as the running total.
                    bytesread += media.Read(buffer, pos, buffer.Length - pos);
                    pos = bytesread;

                    // The reply is examined only once at least 34 bytes are in; its first 16
                    // bytes, rendered as hex text, are compared with gs.ma().
                    if (bytesread >= 34)
                    {
                        string res = TypeConverter.BytesToSpacedHexStringByLenEx(buffer, 16, gs.Ca(), true);
                        if (res == gs.ma())
                        {
                            // Example: buffer[28] = 12 gives templen 10, so the reply must be
                            // exactly 43 bytes and the name is bytes 31 to 40.
                            int templen = buffer[28] - 2; //odecitam 2 protoze chci ASCII textovou hlaseni

                            // If more bytes arrive than this length, equality never holds again
                            // and the loop runs to the 4 s timeout.
                            if (bytesread == (33 + templen))
                            {
                                deviceName = TypeConverter.BytesToStringASC(buffer, 31, templen);
                                identified = true;
                            }
                        }
                        else if (res.StartsWith(gs.mB()))
                        {
                            // A header starting with gs.mB() ends the exchange at once with status
                            // gs.ak().
                            status = gs.ak();
                            if (keepOpen == false)
                            {
                                media.Close();
                            }
                            return false;
                            // ill formed packet
                        }
                    }
                }
                else
                {
                    // Polls every millisecond while no data is available.
                    System.Threading.Thread.Sleep(1);
                }

                if (identified)
                    break;

                // end of while cycle - after 4 seconds
            } while (System.DateTime.Now.Subtract(starttime).TotalMilliseconds < 4000);

            // Reached after identification or after the 4 s timeout; status stays empty on
            // timeout.
            if (keepOpen == false)
            {
                media.Close();
            }



            return identified;
        }

        /// <summary>
        /// Regex.Replace substitutes every match of gs.BY() with gs.By() followed by the rate; text
        /// with no match throws ArgumentException.
        /// </summary>
        private string ModifyBaudrateInConnectionString(string connstring, int baudrate)
        {
            Regex regex = new Regex(gs.BY());
            if (regex.Match(connstring).Success)
            {
                string mes;
                mes = regex.Replace(connstring, gs.By() + baudrate.ToString());
                return mes;
            }
            else
            {
                throw new ArgumentException(gs.mb());
            }
        }

        /// <summary>
        /// Does nothing without a connection; after Disconnect the field still holds the old
        /// connection object.
        /// </summary>
        public void CloseNMSConnectionEx(bool returnMediaState)
        {
            if (networkConnection != null)
            {
                Trace.Info(gs.mC() + returnMediaState.ToString());
                if (returnMediaState)
                {
                    networkConnection.SwitchMediaInterfaceTo(null, false);
                    Trace.Debug(gs.mc());
                }

                networkConnection.Disconnect();
            }

        }

        /// <summary>
        /// True only when reading feature gs.mD() returns at least one byte. A device ERROR becomes
        /// DataException and then false, and an IOException is rethrown as a plain Exception. Any
        /// other failure gives false.
        /// </summary>
        public bool CheckProgrammingMode()
        {
            bool retVal = false;
            if (networkConnection != null)
            {
                try
                {
                    List<byte> productId = this.ReadData(gs.mD(), false);
                    if (productId.Count > 0)
                    {
                        retVal = true;
                    }
                }
                catch (System.IO.IOException e)
                {
                    throw new Exception(e.Message);
                }
                catch (System.Exception) { retVal = false; }
            }
            return retVal;
        }

        /// <summary>
        /// Waits 10 ms, then reads and logs available data chunk by chunk, 10 ms apart, until none
        /// remains; read errors are logged, not thrown.
        /// </summary>
        private void PurgeMediaIfWantsToTalk(IMediaInterface media)
        {
            // sleep a little or else it gets dropped
            System.Threading.Thread.Sleep(10);
            try
            {
                while (media.IsDataToReadAvailable())
                {
                    var list = new List<byte>();
                    media.ReadList(list);
                    Trace.WriteLine(gs.md() + list.Count.ToString() + gs.mE());
                    System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception e)
            {
                Trace.Error(gs.me() + e.Message);
            }
        }
        /// <summary>
        /// Writes gs.mF() and collects ASCII replies for up to 3 s until gs.mG() or gs.mg()
        /// appears. The search runs on the joined text, so a marker split across two reads is still
        /// found. Null media returns false, and exceptions while reading are logged and end the
        /// wait with the current result.
        /// </summary>
        public bool SetProgrammingMode(IMediaInterface media)
        {
            if (media == null) { return false; }
            if (!media.IsOpen()) { media.Open(); }

            media.Write(TypeConverter.StrToByteArray(gs.mF()), 0, gs.mF().Length);


            DateTime starttime = System.DateTime.Now;
            int bytesread;
            bool foundStart = false;
            string stringRead = string.Empty;
            byte[] buffer = new byte[255];

            try
            {
                do
                {
                    if (media.IsDataToReadAvailable())
                    {
                        bytesread = media.Read(buffer, 0, buffer.Length);
                        if (bytesread > 0)
                        {
                            string readString = TypeConverter.BytesToStringASC(buffer, 0, bytesread);
                            stringRead += readString;
                            Trace.WriteLine(gs.mf() + readString);
                            if (stringRead.IndexOf(gs.mG()) >= 0 || stringRead.IndexOf(gs.mg()) >= 0)
                            {
                                foundStart = true;
                            }
                        }
                    }
                    else
                    {
                        // The 100 ms poll can add up to that much delay before a reply is seen.
                        System.Threading.Thread.Sleep(100);
                    }

                    if (foundStart)
                        break;

                } while (System.DateTime.Now.Subtract(starttime).TotalMilliseconds < 3000);

                Trace.WriteLine(gs.mH() + System.DateTime.Now.Subtract(starttime).TotalMilliseconds.ToString());
            }
            catch (Exception e)
            {
                Trace.Error(gs.mh() + e.Message);
            }

            return foundStart;
        }

        /// <summary>
        /// Writes byte 0x2B three times, pausing after each write, including the last; opens the
        /// media first if needed.
        /// </summary>
        public void ActivateSLCommands(IMediaInterface media, int sleepBetweenCharsMiliseconds)
        {
            if (!media.IsOpen()) { media.Open(); }

            for (int i = 0; i < 3; ++i)
            {
                byte[] buffer = new byte[] { 0x2B };
                media.Write(buffer, 0, 1);

                System.Threading.Thread.Sleep(sleepBetweenCharsMiliseconds);
            }
        }
        /// <summary>
        /// Reads level 9, id 671 (packed 0x929F) with throwException false, so a device error
        /// raises DataException.
        /// </summary>
        public string GetLogicBoardName()
        {
            return TypeConverter.BytesToString(this.ReadData(9, 671).ToArray());
        }

        /// <summary>
        /// Any failure reading gs.mI() falls back to GetLogicBoardName, which can itself throw.
        /// </summary>
        public string GetFirmwarePackageID()
        {
            try
            {
                var bts = this.ReadData(gs.mI(), false);
                return TypeConverter.BytesToString(bts.ToArray());
            }
            catch (System.Exception)
            {
                return GetLogicBoardName();
            }
        }

    }
}
