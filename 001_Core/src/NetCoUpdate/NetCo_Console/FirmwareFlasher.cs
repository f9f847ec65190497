/*
 * Drives a device firmware update over a connection built from a connection string.
 * ExecuteSequence runs identification steps: register reads and writes, raw byte exchanges, waits
 * and connection releases. FlashFirmware, FlashFirmwareSafe and FlashImage each load and CRC-check
 * a firmware file into _dataStream, then run the same tail of PrepareUpgrade, EraseFlash and
 * WriteFirmwareBlocks, where each step waits for a single 0x06 acknowledge byte through
 * WaitForAck. The instance keeps state across calls: _media is created lazily once and reused,
 * _device holds the session and its target address, and _superpacketSize and _oem_flash_speed are
 * written by some methods and read by others. Failures come back as ErrorCode values with text in
 * an out parameter, while some helpers such as SetBaudRate and EvaluateExpression let exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using App.Text;
using App.Logging;
using Conversions;

namespace Protocol
{
    public partial class FirmwareFlasher
    {
        /// <summary>
        /// Block unit of the firmware image. VerifyFirmwareCrc requires the length minus the 2 CRC
        /// bytes to be a multiple of it, WriteFirmwareBlocks checks the last block against it, and
        /// negotiated frame sizes are power-of-two multiples of it.
        /// </summary>
        private const int DEFAULT_SEND_BLOCK_LEN = 132;
        private string _mediaConnectionString;
        private bool _forceFlashing;
        private ConnectionBase _media;
        /// <summary>
        /// Shared by every connect, read, write and disconnect call. The To address set in
        /// ProcessFirmwareCommand stays on it for later calls.
        /// </summary>
        private DeviceClient _device = new DeviceClient();
        /// <summary>
        /// Parsed from the constructor text, then replaced by the speed reported in FlashFirmware's
        /// handshake. PrepareUpgrade applies it through SetBaudRate only when the media address
        /// equals one table value.
        /// </summary>
        private int _oem_flash_speed;
        private AffixSet _psParams;
        /// <summary>
        /// Holds the loaded firmware image plus its trailing 2-byte CRC. LoadFirmwareFile fills it;
        /// VerifyFirmwareCrc, EraseFlash (length only) and WriteFirmwareBlocks read it; the flash
        /// methods close it when they finish.
        /// </summary>
        private MemoryStream _dataStream;
        /// <summary>
        /// Bytes per data frame in WriteFirmwareBlocks. Only FlashImage changes it, and the value
        /// persists, so a later FlashFirmware or FlashFirmwareSafe on the same instance writes with
        /// whatever size FlashImage last chose.
        /// </summary>
        private int _superpacketSize = DEFAULT_SEND_BLOCK_LEN; // Default
        /// <summary>
        /// FlashImage compares this against the same table value to skip block-size negotiation.
        /// The constructor overwrites it.
        /// </summary>
        private string _blockSizeMethod = StringTable.GetString0(); 

        /// <summary>
        /// Only stores settings; nothing is opened here. int.Parse throws FormatException or
        /// OverflowException when oem_flash_speed is not a valid integer, so construction fails on
        /// bad speed text.
        /// </summary>
        public FirmwareFlasher(string mediaConnectionString, bool forceFlashing, string oem_flash_speed, AffixSet psParams, string blockSizeMethod)
        {
            _mediaConnectionString = mediaConnectionString;
            _forceFlashing = forceFlashing;
            _oem_flash_speed = int.Parse(oem_flash_speed);
            _psParams = psParams;
            _blockSizeMethod = blockSizeMethod;
        }

        /// <summary>
        /// Reads a named register through _device, decodes the bytes as UTF-8 and tests the text
        /// against the expected pattern with ProductManifest2.MatchesAnyPattern. reqResp receives
        /// the decoded reply either way. rawResponse comes from the register read and is replaced
        /// with a mismatch message when the match fails. Exceptions from the read are not caught,
        /// which is what lets ProcessFirmwareCommand count them as failed attempts.
        /// </summary>
        private bool SendAndCompare(string command, string response, out string rawResponse, out string reqResp)
        {
            Logger.LogInfoAlt(StringTable.GetString1() + command);

            rawResponse = StringTable.GetString2();

            reqResp = StringTable.GetString2();
            string actualResponse = BinaryText.DecodeUtf8(_device.ReadNamedRegisterChecked(command, false, false, out rawResponse).ToArray());
            Logger.LogInfoAlt(StringTable.GetString3() + actualResponse + StringTable.GetString4() + response + StringTable.GetString5());
            reqResp = actualResponse;

            if (ProductManifest2.MatchesAnyPattern(actualResponse, response) == true)
            {
                return true;
            }
            else
            {
                rawResponse = StringTable.GetString6() + actualResponse + StringTable.GetString7() + response;
            }

            return false;
        }

        /// <summary>
        /// Compares the actual status of connected modules with the needed state described
        /// in the update info.
        /// </summary>
        /// <param name="condition">Expression containg module IDs and operators</param>
        /// <param name="modulesStatus">Dictionary with module IDs and their status</param>
        /// <returns>Returns true if the condition comparison is valid.</returns>
        public bool EvaluateExpression(string condition, Dictionary<string,bool> modulesStatus)
        {
            // Wrapping the condition in the GetString8 boundary at both ends lets a module ID at
            // the very start or end match the boundary-key-boundary pattern used in the loop
            // below.
            string strExpression = StringTable.GetString8() + condition + StringTable.GetString8();

            // Replace all operators with the version used by the DataTable compute method.
            strExpression = strExpression.Replace(StringTable.GetString9(), StringTable.GetString10());
            strExpression = strExpression.Replace(StringTable.GetString11(), StringTable.GetString12());
            strExpression = strExpression.Replace(StringTable.GetString13(), StringTable.GetString14());
            strExpression = strExpression.Replace(StringTable.GetString15(), StringTable.GetString16());
            strExpression = strExpression.Replace(StringTable.GetString17(), StringTable.GetString18());

            // Operators are rewritten before IDs are substituted, so an ID is replaced only where
            // it still stands between boundaries after that rewrite. The boundaries are written
            // back around each status, so the surrounding separators remain for the next key.
            foreach (var module in modulesStatus)
            {
                // true,false constants might be needed on certain expression types.
                string moduleStatus = (module.Value == true) ? StringTable.GetString20() : StringTable.GetString19();

                strExpression = strExpression.Replace(StringTable.GetString8() + module.Key + StringTable.GetString8(), StringTable.GetString8() + moduleStatus + StringTable.GetString8());
            }

            // Compute evaluates the rewritten text as a DataTable expression, with the GetString2
            // value as the filter. A non-boolean result counts as false, and an exception from
            // Compute is not caught here.
            DataTable dataTable = new DataTable();
            object result = dataTable.Compute(strExpression, StringTable.GetString2());

            return (result is bool) ? (bool)result : false;
        }

        public bool IsMediaConnected()
        {
            // No media created yet counts as not connected, so Connect will call OpenMedia.
            if (_media == null) return false;
            return _media.IsConnected();
        }
        public void ReleaseMedia(bool IsResetNeeded = false)
        {
            if (_media != null) _media.Disconnect();
        }

        /// <summary>
        /// Opens the media when needed and starts a device session. Any exception, whether from
        /// opening or from the session, is logged and mapped to EC_SERIAL_PORT_OPEN.
        /// </summary>
        public ErrorCode Connect()
        {
            try
            {
                if (!this.IsMediaConnected())
                {
                    OpenMedia();
                }

                _device.ConnectSession(_media, true);
                
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage(ex.Message);
                return ErrorCode.EC_SERIAL_PORT_OPEN;
            }

            return ErrorCode.EC_OK;
        }

        /// <summary>
        /// Calls OpenMedia until it stops throwing or maxDuration milliseconds have passed since
        /// entry, sleeping interval milliseconds after each failure. Example: interval 3000 and
        /// maxDuration 5000 allow at most two attempts, near 0 s and 3 s, because the loop test
        /// runs before each try.
        /// </summary>
        private bool TryOpenMedia(int interval, int maxDuration)
        {
            DateTime flashStart = DateTime.Now;
            TimeSpan duration = TimeSpan.FromMilliseconds(maxDuration);
            while ((DateTime.Now - flashStart) < duration)
            {
                try
                {
                    this.OpenMedia();

                    Logger.LogInfoAlt(StringTable.GetString21());
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogInfoAlt(StringTable.GetString22() + ex.Message);
                }
                Thread.Sleep(interval);
            }
            Logger.LogErrorMessage(StringTable.GetString23());
            return false;
        }

        /// <summary>
        /// Loops until a session is restored or maxDuration seconds have passed since entry.
        /// delay_s goes straight to Thread.Sleep, so it is taken in milliseconds. Each pass ends
        /// the device session, releases the media, waits, reopens the media with TryOpenMedia
        /// (given maxDuration * 1000 ms of its own) and starts a new session. Example from
        /// ProcessFirmwareCommand with 3000 and 5: the sleep before the loop and the one inside it
        /// already use more than 5 s, so a failing first pass is also the last.
        /// </summary>
        public ErrorCode ReconnectWithRetries(int delay_s, int maxDuration, out string errorDesc)
        {
            DateTime flashStart = DateTime.Now; //Start: Timestamp
            errorDesc = StringTable.GetString2();
            Thread.Sleep(delay_s);
            while (DateTime.Now.Subtract(flashStart).TotalSeconds < maxDuration) //If the recovery mode limit is not exceeded, retries.
            {
                // The device session is ended before the media is released, so the following
                // reopen starts from a closed link.
                this.Disconnect(); //try to close the port if it is open
                Logger.LogInfoAlt(StringTable.GetString24());

                this.ReleaseMedia(true);

                Thread.Sleep(delay_s);

                if (TryOpenMedia(delay_s, maxDuration * 1000))
                {
                    try
                    {
                        this._device.ConnectSession(this._media, true);
                        return ErrorCode.EC_OK;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogErrorMessage(StringTable.GetString25() + ex.Message);
                    }
                }
                Thread.Sleep(delay_s);
            }

            errorDesc = StringTable.GetString26();
            return ErrorCode.EC_SERIAL_PORT_OPEN;
        }

        /// <summary>
        /// Ends the session through DisconnectWithReset with the reset flag set and leaves _media
        /// assigned. Any exception is logged and returned as EC_END.
        /// </summary>
        public ErrorCode Disconnect()
        {
            try
            {
                this._device.DisconnectWithReset(true);
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage(StringTable.GetString27() + ex.Message);
                return ErrorCode.EC_END;
            }

            return ErrorCode.EC_OK;
        }

        /// <summary>
        /// Runs one identification step chosen by item.request.type: a register read compared
        /// against item.response, a register write, or a poll that waits for the device to come
        /// back after a forced reconnect. Any other type gives EC_INVALID_FW_FILE. The first two
        /// branches connect through Connect, and all three call Disconnect on their normal exits.
        /// Read exceptions that outlast the retries, and write exceptions, surface as
        /// EC_COMPATIBILITY.
        /// </summary>
        public ErrorCode ProcessFirmwareCommand(IdentificationStep item, out string error, string fw_file_mod_id)
        {
            error = StringTable.GetString2();

            int maxRetry = 3;
            int countRetry = 0;

            // When subunit differs from the GetString2 value, it is appended to a table prefix to
            // form the target address; otherwise a fixed table address is used. The address stays
            // on _device after this call.
            if (item.subunit != StringTable.GetString2())
            {
                _device.To = new Address(StringTable.GetString28() + item.subunit);
            }
            else
            {
                _device.To = new Address(StringTable.GetString29());
            }

            if (item.request.type == StringTable.GetString30())
            {
                string _error = StringTable.GetString2();


                ErrorCode open_result = this.Connect();
                if (open_result != ErrorCode.EC_OK)
                {
                    return open_result;
                }

                bool result = false;

                // Only exceptions count as failed attempts; a read that returns at all, match or
                // not, ends the loop at once. With maxRetry 3, the third exception disconnects and
                // returns EC_COMPATIBILITY with the exception text.
                while (countRetry < maxRetry)
                {
                    try
                    {
                        result = SendAndCompare(item.request.id, item.response, out error, out _error);
                        countRetry = maxRetry; // We got a response, set the counter to max so we get out safely
                    }
                    catch (Exception ex)
                    {
                        countRetry++;
                        if (countRetry >= maxRetry) // If we exceed the max retry count, then exit the method
                        {
                            error = ex.Message;

                            this.Disconnect();
                            return ErrorCode.EC_COMPATIBILITY;
                        }
                        else
                        {
                            Logger.LogInfoAlt(StringTable.GetString31() + countRetry.ToString());
                        }
                    }
                }

                this.Disconnect();
                if (result == false) // Communications works, but there is a response mismatch, return compatibility error
                {
                    return ErrorCode.EC_COMPATIBILITY;
                }
            }
            else if (item.request.type == StringTable.GetString32())
            {
                ErrorCode open_result = this.Connect();
                if (open_result != ErrorCode.EC_OK)
                {
                    return open_result;
                }

                try
                {
                    // The request data is encoded as UTF-8 and sent as hex text. A write exception
                    // disconnects and reports EC_COMPATIBILITY.
                    _device.WriteNamedRegister(item.request.id, BinaryText.Utf8ToHex(item.request.data), false);
                }
                catch (Exception ex)
                {
                    error = ex.Message;

                    this.Disconnect();
                    return ErrorCode.EC_COMPATIBILITY;
                }

                this.Disconnect();
            }
            else if (item.request.type == StringTable.GetString33())
            {
                bool result = false;
                Logger.LogInfoAlt(StringTable.GetString34());
                Console.WriteLine(StringTable.GetString35());

                string _error = StringTable.GetString2();

                int lastRetriesRemaining = -1;
                // maxFlashTimeS holds milliseconds: the default is 3000 and a parsed value is
                // multiplied by 1000. It serves both as the pause between failed polls and as the
                // delay handed to ReconnectWithRetries.
                int maxFlashTimeS = 3000;
                // Zero means no overall limit. The poll loop then never times out, and
                // ReconnectWithRetries gets 5 seconds instead.
                int maxRetryAfterS = 0;

                if (item.request.data != StringTable.GetString2())
                {
                    Dictionary<string, string> _reqData = MediaTypeParser.ParseParameters(item.request.data);
                    try
                    {
                        // A missing key or a non-numeric value throws inside the try and leaves
                        // the default in place. Example: a parsed 4 gives 4000 ms.
                        maxFlashTimeS = 1000 * int.Parse(_reqData[StringTable.GetString36()]);
                    }
                    catch (Exception) { }  // Do nothing, just use the default value

                    try
                    {
                        maxRetryAfterS = int.Parse(_reqData[StringTable.GetString37()]);
                    }
                    catch (Exception) { }  // Do nothing, just use the default value
                }
                Logger.LogInfoAlt(StringTable.GetString38() + maxRetryAfterS.ToString() + StringTable.GetString39() + maxFlashTimeS.ToString() + StringTable.GetString40());
                DateTime flashStart = DateTime.Now;

                // Reboot into recovery mode
                string restart_error;
                // First forced reconnect: it waits maxFlashTimeS ms before trying and gives up
                // after maxRetryAfterS seconds, or after 5 when no limit is set. On failure the
                // method returns without calling Disconnect.
                ErrorCode restart = ReconnectWithRetries(maxFlashTimeS, (maxRetryAfterS > 0) ? maxRetryAfterS : 5, out restart_error);
                if (restart != ErrorCode.EC_OK)
                {
                    Logger.LogErrorMessage(StringTable.GetString41() + restart_error);
                    error = StringTable.GetString42();
                    return restart;
                }

                // result only becomes true through a SendAndCompare that matches. Each iteration
                // starts _error from the GetString2 value, so after an exception the progress
                // print below is skipped.
                while (result == false)
                {
                    _error = StringTable.GetString2();

                    try
                    {
                        System.Threading.Thread.Sleep(100);
                        result = SendAndCompare(item.request.id, item.response, out error, out _error);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogInfoAlt(StringTable.GetString43() + ex.Message);
                        // Remaining budget for the reconnect is the limit minus whole seconds
                        // elapsed since flashStart; limit 60 with 22 s elapsed gives 38, and with
                        // no limit it stays 5. A negative value makes ReconnectWithRetries report
                        // failure right after its first 1 s sleep. A failed reconnect is only
                        // logged, so polling goes on.
                        int maxRetryAfterStartS = (maxRetryAfterS > 0) ? (maxRetryAfterS - (int)DateTime.Now.Subtract(flashStart).TotalSeconds) : 5;
                        Logger.LogInfoAlt(StringTable.GetString44() + maxRetryAfterStartS.ToString());

                        // Try to re-hard-reset the device and enter recovery mode
                        string restart_retry_error;
                        ErrorCode restart_retry = ReconnectWithRetries(1000, maxRetryAfterStartS, out restart_retry_error);
                        if (restart_retry != ErrorCode.EC_OK)
                        {
                            Logger.LogErrorMessage(StringTable.GetString41() + restart_retry_error);
                        }
                    }

                    if (result == false)
                    {
                        Logger.LogInfoAlt(StringTable.GetString45() + _error);

                        // Console output of number of retries remaining
                        if (_error != StringTable.GetString2())
                        {
                            // Convert.ToByte on a char takes its character code, so a reply
                            // starting with '3' yields 51. The line is printed only when that code
                            // differs from the last one shown; the start value of -1 makes the
                            // first value always print.
                            Byte currRetriesRemainig = Convert.ToByte(_error[0]);
                            if (currRetriesRemainig != lastRetriesRemaining)
                            {
                                lastRetriesRemaining = currRetriesRemainig;
                                Program.PrintLine(StringTable.GetString46() + fw_file_mod_id + StringTable.GetString47() + currRetriesRemainig.ToString() + StringTable.GetString48());
                            }
                        }
                    }

                    // Between failed polls the loop waits the full maxFlashTimeS ms, on top of the
                    // 100 ms sleep before every poll.
                    if (result == false) System.Threading.Thread.Sleep(maxFlashTimeS);

                    //Ending the try process after the specified time has expired
                    Logger.LogInfoAlt(StringTable.GetString49() + DateTime.Now.Subtract(flashStart).TotalSeconds.ToString());
                    // The deadline is checked once per iteration, after the pause, so the real
                    // stop can exceed maxRetryAfterS by up to one pause plus one poll. On timeout
                    // the session is ended and EC_WRITE_FW is returned.
                    if (maxRetryAfterS > 0)
                    {
                        if (DateTime.Now.Subtract(flashStart).TotalSeconds > maxRetryAfterS)
                        {
                            Logger.LogErrorMessage(StringTable.GetString50() + maxRetryAfterS.ToString());
                            error = StringTable.GetString51();
                            this.Disconnect();
                            return ErrorCode.EC_WRITE_FW;
                        }
                    }
                }

                this.Disconnect();

                Logger.LogInfoAlt(StringTable.GetString52());
            }
            else
            {
                error = StringTable.GetString53() + item.request.type;
                return ErrorCode.EC_INVALID_FW_FILE;
            }

            return ErrorCode.EC_OK;
        }
        
        /// <summary>
        /// Creates _media from _mediaConnectionString only the first time and reuses it afterwards.
        /// The trace limit is reapplied on every call, and Open runs only when not already
        /// connected. Exceptions from creation or Open reach the caller; Connect, TryOpenMedia and
        /// ExecuteSequence catch them.
        /// </summary>
        public void OpenMedia()
        {
            if (_media == null)
            {
                _media = MediaTypeParser.CreateConnection(_mediaConnectionString);
            }
            _media.maxTraceHLen = 5000;
            if (!_media.IsConnected())
            {
                _media.Open();
            }
        }

        /// <summary>
        /// Runs the steps in list order, picks the handler by item.protocol, and returns the last
        /// ErrorCode assigned. Wait and release steps do not assign it, so an earlier value carries
        /// through them. status is filled only for steps of the first protocol when
        /// allow_compat_shutoff is set, keyed by item.id; a repeated id makes Dictionary.Add throw.
        /// Other failures stop the sequence.
        /// </summary>
        public ErrorCode ExecuteSequence(List<IdentificationStep> items, string fw_file_mod_id, bool allow_compat_shutoff, out Dictionary<string, bool> status, out string error)
        {
            ErrorCode ret = ErrorCode.EC_OK;
            error = StringTable.GetString2();
            status = new Dictionary<string, bool>();

            foreach (var item in items)
            {
                IdentificationStep _item = item;
                if(_item.protocol == StringTable.GetString54()) {
                    ret = ProcessFirmwareCommand(_item, out error, fw_file_mod_id);
                    // With shutoff allowed, a compatibility mismatch is recorded as false and the
                    // sequence continues. Any other error falls through to the break below.
                    if(allow_compat_shutoff) {
                        if(ret == ErrorCode.EC_COMPATIBILITY) {
                            status.Add(_item.id, false);
                            continue;
                        }
                        else if(ret == ErrorCode.EC_OK) {
                            status.Add(_item.id, true);
                            continue;
                        }
                    }
                    //No shutoff allowed
                    if(ret == ErrorCode.EC_OK) {
                        continue;
                    }
                    else {
                        Logger.LogErrorMessage(error);
                        break;
                    }
                }
                else if (_item.protocol == StringTable.GetString55())
                {
                    try
                    {
                        if (!IsMediaConnected())
                        {
                            OpenMedia();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogErrorMessage(ex.Message);
                        return ErrorCode.EC_SERIAL_PORT_OPEN;
                    }

                    // Raw exchange: request.data is hex text turned into bytes and written. After
                    // 100 ms everything readable is collected and compared byte for byte with the
                    // hex item.response. Length and content must both match, so 3 expected bytes
                    // against 4 received fails even when the first 3 agree.
                    byte[] reqBytes = BinaryText.HexToBytes(_item.request.data);
                    _media.Write(reqBytes, 0, Buffer.ByteLength(reqBytes));
                    System.Threading.Thread.Sleep(100);

                    List<byte> actualRequest = new List<byte>();
                    while (_media.IsReadable())
                    {
                        List<byte> req = new List<byte>();
                        _media.Receive(req);
                        actualRequest.AddRange(req);
                    }

                    byte[] respByte = BinaryText.HexToBytes(_item.response);

                    bool requestIsOk = false;
                    if (actualRequest.Count == respByte.Length)
                    {
                        requestIsOk = true;
                        for (int i = 0; i < actualRequest.Count; i++)
                        {
                            if (actualRequest[i] != respByte[i])
                            {
                                requestIsOk = false;
                            }
                        }
                    }

                    if (requestIsOk == false)
                    {
                        error = StringTable.GetString56();
                        ret = ErrorCode.EC_COMPATIBILITY;
                        break;
                    }
                    else
                    {
                        Logger.LogInfoAlt(StringTable.GetString57());
                        ret = ErrorCode.EC_OK;
                    }
                }
                else if (_item.protocol == StringTable.GetString58())
                {
                    // request.data is a whole number of seconds. int.Parse throws on other text,
                    // and that exception is not caught here.
                    Logger.LogInfoAlt(StringTable.GetString59() + _item.request.data + StringTable.GetString60());
                    System.Threading.Thread.Sleep(int.Parse(_item.request.data) * 1000);
                }
                else if (_item.protocol == StringTable.GetString61())
                {
                    Logger.LogInfoAlt(StringTable.GetString62());
                    // Only closes the link; _media stays assigned, so a later step or OpenMedia
                    // can reopen it.
                    ReleaseMedia(false);  //Close connections
                }                
                else
                {
                    Logger.LogErrorMessage(StringTable.GetString63() + _item.protocol);
                    error = StringTable.GetString64() + _item.protocol;
                    ret = ErrorCode.EC_INVALID_FW_FILE;
                    break;
                }
            } //for

            return ret;
        }
        
        /// <summary>
        /// Sends the prefix or suffix from _psParams through _media.SendAndExpect and waits up to
        /// 5000 ms for the matching expected reply. When both the fragment and its expected reply
        /// are null or empty, nothing is sent and the result is true. _media must already exist,
        /// since this method does not create it.
        /// </summary>
        public bool ApplyAffix(AffixKind type)
        {
            bool ret = true;

            string fragment = type == AffixKind.PREFIX ? _psParams.Prefix : _psParams.Suffix;
            string expResp = type == AffixKind.PREFIX ? _psParams.PrefixRes : _psParams.SuffixRes;
            string fragmentType = type == AffixKind.PREFIX ? StringTable.GetString66() : StringTable.GetString65();

            if (!string.IsNullOrEmpty(fragment) || !string.IsNullOrEmpty(expResp))
            {
                if (!_media.SendAndExpect(fragmentType, StringTable.GetString67(), fragment, expResp, 5000))
                {
                    Logger.LogErrorMessage(StringTable.GetString68() + fragmentType + StringTable.GetString69() + _media.GetAddress() + StringTable.GetString70() + _media.GetEndpoint());
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Recovery flash. It first tries a normal session; if that works, the device needs no
        /// recovery and EC_RECOVERY_NOT_NEEDED is returned. Only when the session fails does it go
        /// on: handshake, load the file, check compatibility, verify the CRC, switch the baud rate,
        /// then run PrepareUpgrade, EraseFlash and WriteFirmwareBlocks.
        /// </summary>
        public ErrorCode FlashFirmware(string firmwareFile, out string error)
        {
            ErrorCode ret = ErrorCode.EC_OK;
            error = StringTable.GetString2();
            Console.WriteLine(StringTable.GetString71());

            if(!File.Exists(firmwareFile)) {
                error = firmwareFile + StringTable.GetString72();
                return ErrorCode.EC_FW_FILE_MISSING;
            }
            bool recoveryNeeded = false;

            //Establishing serial connection
            if(_media == null) {
                _media = MediaTypeParser.CreateConnection(_mediaConnectionString);
            }
            try
            {
                _device.ConnectSession(_media, true);
                Thread.Sleep(100);
            } catch(Exception) { 
                recoveryNeeded = true;
            }

            // The session is ended with the reset flag equal to recoveryNeeded, so the flag is
            // true only on the path that goes on to flash.
            _device.DisconnectWithReset(recoveryNeeded);
            Thread.Sleep(100);

            if (recoveryNeeded == false) {
                error = StringTable.GetString73();

                return ErrorCode.EC_RECOVERY_NOT_NEEDED;
            }
            
            string init_resp;
            int oem_flash_speed;
            // The handshake reports the identification reply and the flash speed. That speed
            // replaces the constructor value in _oem_flash_speed and is also passed straight to
            // SetBaudRate below.
            if(_device.TryHandshake(_media, true, out error, out init_resp, out oem_flash_speed) == false) {
                return ErrorCode.EC_SERIAL_PORT_OPEN;
            }

            _oem_flash_speed = oem_flash_speed;

            //Start checking the firmware file. After reading the file, check it and save the stream to dataSream
            Logger.LogInfoAlt(StringTable.GetString74());

            string module_type;
            ret = LoadFirmwareFile(firmwareFile, out module_type);
            if(ret != ErrorCode.EC_OK) {
                error = StringTable.GetString75() + firmwareFile;
                _dataStream.Close();

                return ret;
            }

            // The device reply must equal one table value, and the file's module type must be one
            // of the 35 table values listed. Otherwise the mismatch is logged and printed, and
            // flashing stops unless _forceFlashing is set.
            if ((init_resp != StringTable.GetString76()) || (
                module_type != StringTable.GetString77() &&
                module_type != StringTable.GetString78() &&
                module_type != StringTable.GetString79() &&
                module_type != StringTable.GetString80() &&
                module_type != StringTable.GetString81() &&
                module_type != StringTable.GetString82() &&
                module_type != StringTable.GetString83() &&
                module_type != StringTable.GetString84() &&
                module_type != StringTable.GetString85() &&
                module_type != StringTable.GetString86() &&
                module_type != StringTable.GetString87() &&
                module_type != StringTable.GetString88() &&
                module_type != StringTable.GetString89() &&
                module_type != StringTable.GetString90() &&
                module_type != StringTable.GetString91() &&
                module_type != StringTable.GetString92() &&
                module_type != StringTable.GetString93() &&
                module_type != StringTable.GetString94() &&
                module_type != StringTable.GetString95() &&
                module_type != StringTable.GetString96() &&
                module_type != StringTable.GetString97() &&
                module_type != StringTable.GetString98() &&
                module_type != StringTable.GetString99() &&
                module_type != StringTable.GetString100() &&
                module_type != StringTable.GetString101() &&
                module_type != StringTable.GetString102() &&
                module_type != StringTable.GetString103() &&
                module_type != StringTable.GetString104() &&
                module_type != StringTable.GetString105() &&
                module_type != StringTable.GetString106() &&
                module_type != StringTable.GetString107() &&
                module_type != StringTable.GetString108() &&
                module_type != StringTable.GetString109() &&
                module_type != StringTable.GetString110() &&
                module_type != StringTable.GetString111()))
            {
                Logger.LogGeneral(StringTable.GetString112() + init_resp + StringTable.GetString113() + module_type);
                Console.WriteLine(StringTable.GetString114());
                Console.WriteLine(StringTable.GetString115() + init_resp + StringTable.GetString113() + module_type);
                
                if (!_forceFlashing)
                {
                    _dataStream.Close();
                    error = StringTable.GetString114();
                    return ErrorCode.EC_COMPATIBILITY;
                }
            }
            // Runs after the compatibility check, so a forced flash still rejects a file whose CRC
            // fails.
            ret = VerifyFirmwareCrc();
            if (ret != ErrorCode.EC_OK)
            {
                error = StringTable.GetString116();
                _dataStream.Close();
                return ret;
            }

            Logger.LogInfoAlt(StringTable.GetString117());

            // Throws ArgumentException when the connection string does not match the baud pattern,
            // and nothing in this method catches it.
            this.SetBaudRate(oem_flash_speed);

            //Запись: Проверка целостности на стороне устройства перед выполнением обновления
            List<IdentificationStep> prepareItems = new List<IdentificationStep>();

            // IdentificationStep is a value type here: default() gives an instance whose fields
            // are then set. Its request type equals the table prefix that PrepareUpgrade checks
            // with StartsWith, so that whole text is what gets sent.
            IdentificationStep prepareItem = default(IdentificationStep);
                prepareItem.protocol = StringTable.GetString118();
                prepareItem.request = new CommandRequest()
                {
                    type = StringTable.GetString119()
                };
                prepareItem.response = StringTable.GetString120();

            prepareItems.Add(prepareItem);

            ret = PrepareUpgrade(prepareItems, out error);
            if (ret != ErrorCode.EC_OK)
            {
                _dataStream.Close();
                return ret;
            }

            //Erasing the old firmware. The current version also checks the success of the erase operation.
            if (this.EraseFlash() == false)
            {
                _dataStream.Close();
                error = StringTable.GetString121();
                return ErrorCode.EC_ERASEFLASH;
            }

            ret = WriteFirmwareBlocks(out error, StringTable.GetString2());

            _dataStream.Close();
            return ret;
        }
        
        /// <summary>
        /// Flash for a device that still answers normally. A session must open, the device ID text
        /// is read, and the finally block always ends the session with reset, whether or not the
        /// read failed. Unlike FlashFirmware there is no handshake and no SetBaudRate; the rest,
        /// from loading the file to writing blocks, matches FlashFirmware.
        /// </summary>
        public ErrorCode FlashFirmwareSafe(string firmwareFile, out string error)
        {
            ErrorCode ret = ErrorCode.EC_OK;
            error = StringTable.GetString2();
            Console.WriteLine(StringTable.GetString71());

            if (!File.Exists(firmwareFile))
            {
                error = firmwareFile + StringTable.GetString72();
                return ErrorCode.EC_FW_FILE_MISSING;
            }

            string init_resp = string.Empty;

            //Establishing serial connection
            if(_media == null) {
                _media = MediaTypeParser.CreateConnection(_mediaConnectionString);
            }
            try
            {
                _device.ConnectSession(_media, true);
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                error = ex.Message;

                return ErrorCode.EC_SERIAL_PORT_OPEN;
            }

            Logger.LogGeneral(StringTable.GetString122()); //Open module port

            if (_forceFlashing)
            {
                Console.WriteLine(StringTable.GetString123());
                Console.WriteLine(StringTable.GetString124());
                Console.WriteLine();
            }
            Console.WriteLine(StringTable.GetString125());   //---> Communicating with target module 

            //Проверяем ответ
            try
            {
                // If this read throws while _forceFlashing is set, init_resp stays string.Empty
                // and the compatibility test below decides on that.
                init_resp = _device.ReadDeviceIdText();
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.GetString126());
                Console.WriteLine();

                if (!_forceFlashing)
                {
                    error = ex.Message;
                    return ErrorCode.EC_COMPATIBILITY;
                }
            }
            finally
            {
                //В случае, если обновление будет прервано в результате ошибки, порт должен быть закрыт.
                _device.DisconnectWithReset(true);
            }

            //Начинаем проверку файла прошивки. После чтения файла, он проверяется и сохраняет поток в dataSream
            Logger.LogInfoAlt(StringTable.GetString74());

            string module_type;
            ret = LoadFirmwareFile(firmwareFile, out module_type);
            if (ret != ErrorCode.EC_OK)
            {
                error = StringTable.GetString75() + firmwareFile;
                _dataStream.Close();

                return ret;
            }

            bool init_resp_is_ok = false;
            // Compatible when the non-empty module type appears anywhere inside the device ID
            // text. Otherwise only the exact GetString76 reply is accepted, and then only with one
            // of four module types.
            if (!string.IsNullOrEmpty(module_type) && init_resp.IndexOf(module_type) >= 0)
            {
                init_resp_is_ok = true;
            }
            else if (init_resp == StringTable.GetString76())
            {
                if (module_type == StringTable.GetString76() ||
                    module_type == StringTable.GetString77() ||
                    module_type == StringTable.GetString78() ||
                    module_type == StringTable.GetString81()
                    )
                {
                    init_resp_is_ok = true;
                }
            }



            if (init_resp_is_ok == false)
            {
                Logger.LogGeneral(StringTable.GetString112() + init_resp + StringTable.GetString113() + module_type);
                Console.WriteLine(StringTable.GetString114());
                Console.WriteLine(StringTable.GetString115() + init_resp + StringTable.GetString113() + module_type);
                
                if (!_forceFlashing)
                {
                    _dataStream.Close();
                    error = StringTable.GetString114();
                    return ErrorCode.EC_COMPATIBILITY;
                }
            }
            ret = VerifyFirmwareCrc();
            if (ret != ErrorCode.EC_OK)
            {
                error = StringTable.GetString116();
                _dataStream.Close();
                return ret;
            }

            Logger.LogInfoAlt(StringTable.GetString117());

            //Запись: Проверка целостности на стороне устройства перед выполнением обновления
            List<IdentificationStep> prepareItems = new List<IdentificationStep>();

            IdentificationStep prepareItem = default(IdentificationStep);
                prepareItem.protocol = StringTable.GetString118();
                prepareItem.request = new CommandRequest()
                {
                    type = StringTable.GetString119()
                };
                prepareItem.response = StringTable.GetString120();

            prepareItems.Add(prepareItem);

            ret = PrepareUpgrade(prepareItems, out error);
            if (ret != ErrorCode.EC_OK)
            {
                _dataStream.Close();
                return ret;
            }

            //Erasing the old firmware. The current version also checks the success of the erase operation.
            if (this.EraseFlash() == false)
            {
                _dataStream.Close();
                error = StringTable.GetString121();
                return ErrorCode.EC_ERASEFLASH;
            }
            ret = WriteFirmwareBlocks(out error, StringTable.GetString2());

            _dataStream.Close();
            return ret;
        }

        /// <summary>
        /// Writes the command, waits 100 ms, then drains everything readable with 1 ms pauses
        /// between chunks and decodes it as ASCII. The reply is whatever arrived in that window.
        /// </summary>
        private string SendCommand(string command)
        {
            _media.Write(BinaryText.ToUtf8Bytes(command), 0, command.Length);
            Thread.Sleep(100);
            List<byte> actualRequest = new List<byte>();
            while (_media.IsReadable())
            {
                List<byte> req = new List<byte>();
                _media.Receive(req);
                actualRequest.AddRange(req);
                Thread.Sleep(1);
            }
            return BinaryText.DecodeAscii(actualRequest.ToArray());
        }
        
        /// <summary>
        /// Sends a command built from the code, formatted with a table format and wrapped in two
        /// table strings. Success means the reply contains a table marker anywhere. FlashImage
        /// passes the negotiated block-size code here.
        /// </summary>
        private bool SetBlockSize(int baud)
        {
            bool ret = false;

            string cmd = StringTable.GetString127() + baud.ToString(StringTable.GetString128()) + StringTable.GetString129();

            Logger.LogInfoAlt(StringTable.GetString130() + cmd);
            string r = SendCommand(cmd);
            Logger.LogInfoAlt(StringTable.GetString131() + r + StringTable.GetString5());

            if(r.IndexOf(StringTable.GetString132()) >= 0) {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Parses a comma-separated reply such as "7,8,9" into [7, 8, 9], logging and skipping
        /// entries that do not parse. When the reply contains the table marker the list stays
        /// empty, which FlashImage reads as the query not being supported.
        /// </summary>
        private List<int> GetSupportedBlockSizes()
        {
            Logger.LogInfoAlt(StringTable.GetString133());

            string commandResult = SendCommand(StringTable.GetString134());
            Logger.LogInfoAlt(StringTable.GetString135() + commandResult + StringTable.GetString5());

            List<int> validResults = new List<int>();
            if (commandResult.IndexOf(StringTable.GetString136()) == -1)
            {
                string[] candidateResults = commandResult.Split(',');
                for (int i = 0; i < candidateResults.Length; i++)
                {
                    int result;
                    if (Int32.TryParse(candidateResults[i], out result))
                    {
                        validResults.Add(result);
                    }
                    else
                    {
                        Logger.LogErrorMessage(StringTable.GetString137() + candidateResults[i]);
                    }
                }
            }

            return validResults;
        }

        /// <summary>
        /// Sends the same query as GetSupportedBlockSizes but keeps only the last comma-separated
        /// entry, so "7,8,9" gives 9. A marker in the reply or a parse failure yields 0.
        /// </summary>
        private int GetMaxBlockSize()
        {
            Logger.LogInfoAlt(StringTable.GetString138());

            string commandResult = SendCommand(StringTable.GetString134());
            Logger.LogInfoAlt(StringTable.GetString139() + commandResult + StringTable.GetString5());
            int maxSizeKB;
            if (commandResult.IndexOf(StringTable.GetString136()) == -1)
            {
                try
                {
                    string[] results = commandResult.Split(',');
                    maxSizeKB = Int32.Parse(results[results.Length-1]);
                }
                catch (Exception ex)
                {
                    Logger.LogInfoAlt(StringTable.GetString140() + ex.Message);
                    return 0;
                }   
            }
            else
            {
                Logger.LogInfoAlt(StringTable.GetString141());
                return 0;
            }

            return maxSizeKB;
        }

        /// <summary>
        /// Flashes over the current link using caller-supplied preparation steps. An empty
        /// initItems list returns EC_OK without touching the file or the device. After loading and
        /// CRC-checking the file it tries a handshake; on failure it sends wake bytes, waits 1 s
        /// and tries once more. It may then negotiate a block size, which sets _superpacketSize,
        /// before PrepareUpgrade, EraseFlash and WriteFirmwareBlocks.
        /// </summary>
        public ErrorCode FlashImage(string firmwareFile, List<IdentificationStep> initItems, out string error, string fw_file_mod_id)
        {
            ErrorCode ret = ErrorCode.EC_OK;
            error = StringTable.GetString2();

            if(initItems.Count == 0) {
                return ret;
            }

            if (!File.Exists(firmwareFile))
            {
                error = firmwareFile + StringTable.GetString72();
                return ErrorCode.EC_FW_FILE_MISSING;
            }

            //Start checking the firmware file. After reading the file, check it and save the stream to dataSream
            Logger.LogInfoAlt(StringTable.GetString74());
            
            string module_type;
            ret = LoadFirmwareFile(firmwareFile, out module_type);
            if (ret != ErrorCode.EC_OK)
            {
                error = StringTable.GetString75() + firmwareFile;
                return ret;
            }

            ret = VerifyFirmwareCrc();
            if (ret != ErrorCode.EC_OK)
            {
                error = StringTable.GetString116();
                _dataStream.Close();
                return ret;
            }

            Logger.LogInfoAlt(StringTable.GetString117());

            bool isOpen = _device.TrySendHandshake(_media);
            if (!isOpen)
            {
                _device.SendWakeBytes(_media, 300);
                Thread.Sleep(1000);
                isOpen = _device.TrySendHandshake(_media);
            }

            // The 2 s pause runs whether or not the handshake succeeded.
            Thread.Sleep(2000);
            if (!isOpen)
            {
                error = StringTable.GetString142() + _mediaConnectionString;
                _dataStream.Close();

                return ErrorCode.EC_SERIAL_PORT_OPEN;
            }

            // The GetString0 value, also the field default, means no negotiation and default
            // 132-byte frames. GetString143 means automatic choice. Any other value must parse as
            // an integer code, and int.Parse throws if it does not.
            if (!(_blockSizeMethod == StringTable.GetString0()))
            {
                List<int> supportedBlockSizesMCode = this.GetSupportedBlockSizes();
                if (supportedBlockSizesMCode.Count == 0)  // MCODE not supported by target device
                {
                    // If its set to auto, then don't error out, just use the default block size
                    if (_blockSizeMethod == StringTable.GetString143())
                    {
                        _superpacketSize = DEFAULT_SEND_BLOCK_LEN;
                    }
                    else if (int.Parse(_blockSizeMethod) == 7)
                    {
                        _superpacketSize = DEFAULT_SEND_BLOCK_LEN;  // This is the index for 8192, but MCODE not supported so return default
                    }
                    else
                    {
                        // Otherwise, we have no fallback, error out
                        error = StringTable.GetString144();
                        return ErrorCode.EC_BLOCK_SIZE_HANDLING;
                    }
                }
                else
                {
                    // Check to see what speeds were selected (supplied or auto select)
                    int supportedBlockSizeMCode;
                    if (_blockSizeMethod == StringTable.GetString143())  // auto
                    {
                        // Automatic choice takes the last entry of the list, in the order the
                        // device reported it.
                        supportedBlockSizeMCode = supportedBlockSizesMCode[supportedBlockSizesMCode.Count-1];
                    }
                    else if (supportedBlockSizesMCode.Contains(int.Parse(_blockSizeMethod))) // check if supplied block size is supported
                    {
                        supportedBlockSizeMCode = int.Parse(_blockSizeMethod);
                    }
                    else
                    {
                        error = StringTable.GetString145() + _blockSizeMethod + StringTable.GetString146();
                        return ErrorCode.EC_BLOCK_SIZE_HANDLING;  // MCODE parsed, unsupported block size selected
                    }

                    if (this.SetBlockSize(supportedBlockSizeMCode) == false)
                    {
                        error = StringTable.GetString147() + supportedBlockSizeMCode.ToString();
                        return ErrorCode.EC_BLOCK_SIZE_HANDLING;  // MCODE parsed, target device failed to configure to selected block size
                    }

                    // Each code step above 7 doubles the frame: code 7 gives 132 bytes, 8 gives
                    // 264 and 9 gives 528. For codes of 7 and above every size is a multiple of
                    // 132, which the last-block check in WriteFirmwareBlocks depends on.
                    _superpacketSize = (int)(Math.Pow(2, supportedBlockSizeMCode - 7) * DEFAULT_SEND_BLOCK_LEN);
                    Logger.LogInfoAlt(StringTable.GetString148() + _superpacketSize.ToString());
                }                
            }            
            else
            {
                _superpacketSize = DEFAULT_SEND_BLOCK_LEN;
            }

            ret = PrepareUpgrade(initItems, out error);
            if (ret != ErrorCode.EC_OK)
            {
                _dataStream.Close();
                return ret;
            }

            //Erasing the old firmware. The current version also checks the success of the erase operation.
            if (this.EraseFlash() == false)
            {
                _dataStream.Close();
                error = StringTable.GetString121();
                return ErrorCode.EC_ERASEFLASH;
            }

            ret = WriteFirmwareBlocks(out error, fw_file_mod_id);

            _dataStream.Close();

            return ret;
        }

        /// <summary>
        /// Loads the firmware file through HexFileLoader into a new MemoryStream in _dataStream and
        /// returns the module type the loader reports. The three options and the table key are set
        /// before Load. Any load exception is printed, logged and turned into EC_FILE_READ, with
        /// the new stream closed.
        /// </summary>
        private ErrorCode LoadFirmwareFile(string firmwareFile, out string type)
        {
            type = string.Empty;
            HexFileLoader check = new HexFileLoader();
            check.SetOption1(true);
            check.SetOption2(true);
            check.SetOption3(true);
            check.SetKey(BinaryText.HexToBytes(StringTable.GetString149()));

            try
            {
                _dataStream = new MemoryStream();
                check.Load(firmwareFile, ref _dataStream, true);

                type = check.GetModuleType();
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.GetString150() + ex.Message);
                Logger.LogErrorMessage(StringTable.GetString151() + ex.Message);
                _dataStream.Close();

                return ErrorCode.EC_FILE_READ;
            }

            return ErrorCode.EC_OK;
        }

        /// <summary>
        /// Requires a length of at least 2, made of 2 plus a whole number of 132-byte blocks: 266 =
        /// 2 + 2 × 132 passes, while 267 fails with EC_BLOCK_COUNT. The CRC16 of all bytes before
        /// the last two is compared with those two bytes read high byte first. The stream is left
        /// at its end, which is why WriteFirmwareBlocks rewinds it.
        /// </summary>
        private ErrorCode VerifyFirmwareCrc()
        {
            long dataStreamLength = _dataStream.Length;
            /* Check, whether dataSream length ok
             *      2: CRC
             *      132 - Размер блока для загрузки. 130: данные в соответствии с блоком
             */
            if (dataStreamLength < 2 || ((dataStreamLength - 2) % DEFAULT_SEND_BLOCK_LEN) != 0)
            {
                return ErrorCode.EC_BLOCK_COUNT;
            }

            //Read the CRC of the firmware and check it
            ushort code = Crc16.Compute(ref _dataStream, 0, dataStreamLength - 2);
            _dataStream.Position = dataStreamLength - 2;

            if (((ushort)(_dataStream.ReadByte() << 8 | _dataStream.ReadByte())) != code)
            {
                return ErrorCode.EC_FW_FILE_CRC;
            }

            return ErrorCode.EC_OK;
        }

        /// <summary>
        /// Replaces the part of the connection string matched by the table regex with the table
        /// prefix plus the new baud, and reinitialises _media with the result.
        /// _mediaConnectionString itself is not changed, so each call starts from the original
        /// string. No match throws ArgumentException.
        /// </summary>
        private void SetBaudRate(int baud)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(StringTable.GetString152());
            if (regex.Match(_mediaConnectionString).Success)
            {
                string newConn = regex.Replace(_mediaConnectionString, StringTable.GetString153() + baud.ToString());
                _media.Initialize(newConn);
            }
            else
            {
                throw new ArgumentException(StringTable.GetString154());
            }
        }

        /// <summary>
        /// Accepts a step only when it has the expected protocol and a request type starting with
        /// the table prefix. The whole request type is sent as text; after 3 s the reply is drained
        /// as UTF-8 and matched against item.response. After all steps, or straight away for an
        /// empty list, it pauses, may switch to _oem_flash_speed, then sends 0x05 and 0x48, each
        /// needing an ACK within 1000 ms.
        /// </summary>
        private ErrorCode PrepareUpgrade(List<IdentificationStep> items, out string error)
        {
            error = StringTable.GetString2();
            Logger.LogInfoAlt(StringTable.GetString155());
            foreach (var item in items)
            {
                IdentificationStep _item = item;
                Logger.LogInfoAlt(StringTable.GetString156());
                if (_item.protocol == StringTable.GetString118() && _item.request.type.StartsWith(StringTable.GetString119()))
                {
                    string baudRate = _item.request.type;

                    //A.8 Настройка скорости передачи данных устройства PF
                    Logger.LogInfoAlt(StringTable.GetString157() + baudRate);

                    this.SendText(baudRate);
                }
                else
                {
                    Logger.LogErrorMessage(StringTable.GetString158() + _item.protocol + StringTable.GetString159() + _item.request.type);
                    error = StringTable.GetString160() + _item.protocol + StringTable.GetString159() + _item.request.type;
                    return ErrorCode.EC_PREPARE_UPGRADE;
                }

                Logger.LogInfoAlt(StringTable.GetString161());

                string respBuf = string.Empty;

                // The drain loop below stops as soon as nothing is readable, so this fixed wait
                // gives the device time to answer first.
                System.Threading.Thread.Sleep(3000);

                while (_media.IsReadable())
                {
                    List<byte> resp = new List<byte>();
                    _media.Receive(resp);
                    respBuf += BinaryText.DecodeUtf8(resp.ToArray());

                }
                Logger.LogInfoAlt(StringTable.GetString162() + respBuf + StringTable.GetString7() + _item.response);

                if (ProductManifest2.MatchesAnyPattern(respBuf, _item.response) == false)
                {
                    Logger.LogErrorMessage(StringTable.GetString6() + respBuf + StringTable.GetString7() + _item.response);
                    error = StringTable.GetString6() + respBuf + StringTable.GetString7() + _item.response;
                    return ErrorCode.EC_PREPARE_UPGRADE_START_RESP;
                }
                else
                {
                    Logger.LogInfoAlt(StringTable.GetString163());
                }
            }
            System.Threading.Thread.Sleep(150); //delay for configuring the right speed on the SC side
            // The baud switch happens only for one table address. It uses the speed from
            // FlashFirmware's handshake, or the constructor value if no handshake ran.
            if (_media.GetAddress() == StringTable.GetString164())
            {
                Logger.LogInfoAlt(StringTable.GetString165());
                this.SetBaudRate(_oem_flash_speed);
                System.Threading.Thread.Sleep(150);
            }


            //A.9, Запись управляющего символа <ENQ> (0x05)
            Logger.LogInfoAlt(StringTable.GetString166());
            this.SendBytes(new byte[] { 0x05 }, 1);

            if (!WaitForAck(1000))
            {
                error = StringTable.GetString167();
                return ErrorCode.EC_PREPARE_UPGRADE_0x05_RESP;
            }


            //A.9, Запись управляющего символа (0x48)
            Logger.LogInfoAlt(StringTable.GetString168());
            this.SendBytes(new byte[] { 0x048 }, 1);

            if (!WaitForAck(1000))
            {
                error = StringTable.GetString169();
                return ErrorCode.EC_PREPARE_UPGRADE_0x48_RESP;
            }

            return ErrorCode.EC_OK;
        }

        /// <summary>
        /// Sends one 4-byte erase command per entry of eraseCommandsLenK until the summed entries
        /// reach the stream length or the table runs out, then a closing command. Each command
        /// needs an ACK within 3000 ms, or the erase fails. Example: a 50000-byte image uses the
        /// eight 4096 entries (32768 in total) plus the 32768 entry, reaching 65536 ≥ 50000, so
        /// indices 0 to 8 go out before the closing command.
        /// </summary>
        public bool EraseFlash()
        {
            UInt32[] eraseCommandsLenK = new UInt32[] { 4096, 4096, 4096, 4096, 4096, 4096, 4096, 4096, 32768, 65536, 65536, 65536, 65536, 65536, 65536, 65536 };
            byte[] eraseCommand = new byte[4];


            UInt32 eraseActual = 0;
            Logger.LogInfoAlt(StringTable.GetString170());
            int jj = 0;
            while ((jj < eraseCommandsLenK.Length) && (_dataStream.Length > eraseActual))
            {
                eraseCommand[0] = 0x058;
                eraseCommand[1] = 0x01;
                eraseCommand[2] = (byte)jj;
                // Bytes 2 and 3 of every indexed command sum to 167; index 3 gives 3 and 164. The
                // closing command's 0xFF and 0xA8 also sum to 167 modulo 256.
                eraseCommand[3] = (byte)(167 - jj);

                this.SendBytes(eraseCommand, 4);
                if (!WaitForAck(3000))
                {
                    return false;
                }

                eraseActual += eraseCommandsLenK[jj];
                jj++;
            }
            eraseCommand[0] = 0x058;
            eraseCommand[1] = 0x01;
            eraseCommand[2] = 0x0FF;
            eraseCommand[3] = 0x0A8;
            this.SendBytes(eraseCommand, 4);
            return WaitForAck(3000);
        }
        
        /// <summary>
        /// Starts a session on the existing _media when isNormalBoot is true, or through
        /// ConnectDefault from the connection string when it is false. It then writes one table
        /// register and disconnects with the reset flag equal to isNormalBoot. A failed session
        /// returns EC_SERIAL_PORT_OPEN; a failed register write is only logged and still ends in
        /// EC_OK.
        /// </summary>
        public ErrorCode ResetConnection(bool isNormalBoot)
        {
            try
            {
                if (isNormalBoot)
                {
                    this._device.ConnectSession(_media, isNormalBoot);
                }
                else
                {
                    _device.ConnectDefault(_mediaConnectionString);
                }
                Thread.Sleep(100);
            }
            catch (Exception)
            {
                return ErrorCode.EC_SERIAL_PORT_OPEN;
            }
            try
            {
                _device.WriteNamedRegister(StringTable.GetString171(), StringTable.GetString172(), false);
            }
            catch (Exception ex)
            {
                Logger.LogInfoAlt(StringTable.GetString173() + ex.Message);
            }
            _device.DisconnectWithReset(isNormalBoot);
            return ErrorCode.EC_OK;
        }

        /// <summary>
        /// Frames a block as 0x50, the data, and a checksum byte equal to the two's complement of
        /// the wrapping byte sum, so all frame bytes add to 0 modulo 256. Example: data 01 02 gives
        /// sum 0x53; 0x53 ^ 0xFF = 0xAC, plus 1 = 0xAD, and 0x53 + 0xAD = 0x100. buffer.Length must
        /// equal bytesToRead, as both callers here ensure.
        /// </summary>
        private bool WriteBlock(byte[] buffer, int bytesToRead)
        {
            byte[] toSend = new byte[bytesToRead + 2];
            toSend[0] = 0x50; 
            byte crcCalc = toSend[0];
            int ii = 1;
          
            foreach (byte c in buffer)
            {
                toSend[ii++] = c;
                crcCalc += c;
            }

            crcCalc ^= 0x0FF;
            crcCalc++;
            toSend[bytesToRead + 1] = crcCalc;

            this.SendBytes(toSend, bytesToRead + 2);

            return WaitForAck(3000);
        }

        /// <summary>
        /// Sends 'C' and needs an ACK, then rewinds _dataStream and writes full _superpacketSize
        /// frames while that many bytes remain, printing progress whenever the whole percent
        /// changes. The remainder minus the 2 CRC bytes, which are never sent, must be a multiple
        /// of 132. It goes out as one last frame with the 0x55 0xAA 0x55 0xAA marker appended.
        /// </summary>
        public ErrorCode WriteFirmwareBlocks(out string error, string fw_file_mod_id)
        {
            byte[] block_write_start = new byte[5];
            byte[] buffer = new byte[_superpacketSize];
            error = StringTable.GetString2();
            Logger.LogInfoAlt(StringTable.GetString174());

            //WRITEing the sequence's start
            block_write_start[0] = 0x43; // 'C'
            this.SendBytes(block_write_start, 1);

            if (!WaitForAck(3000))
            {
                error = StringTable.GetString175();
                return ErrorCode.EC_WRITE_SEQ_RESP;
            }

            _dataStream.Position = 0;

            long length = _dataStream.Length;
            long actual = 0;
            int rectButtonPercent = -1;
            // Example with length 398 (3 blocks plus CRC) and frame 264: one full frame leaves 134
            // bytes, 134 - 2 = 132 passes the check, and the last frame carries 132 data bytes
            // plus the 4 marker bytes. With frame 132 and the same file, three frames leave 2
            // bytes and the last frame holds only the marker.
            while (length - actual >= _superpacketSize)
            {
                // The percent is computed before the frame is sent, so it counts bytes already
                // written and the first line shows 0.
                int percent = (int)(100.0F * ((float)actual / (float)length));
                if (percent != rectButtonPercent)
                {
                    rectButtonPercent = percent;
                    Program.PrintLine(StringTable.GetString46() + fw_file_mod_id + StringTable.GetString176() + percent.ToString() + StringTable.GetString48());
                }

                _dataStream.Read(buffer, 0, _superpacketSize);
                actual += _superpacketSize;

                if (!this.WriteBlock(buffer, _superpacketSize))
                {
                    error = StringTable.GetString175();
                    return ErrorCode.EC_BLOCK_WRITE_RESP;
                }
            }

            // This always holds when the length passed VerifyFirmwareCrc and the frame size is a
            // multiple of 132.
            if ((length - actual - 2) % DEFAULT_SEND_BLOCK_LEN == 0)
            {
                //End of WRITEing. Writing the remaining data followed by the 0x055 0x0AA 0x055 0x0AA end marker
                Logger.LogInfoAlt(StringTable.GetString177());

                int dataToBEWRITEn = (int)(length - actual - 2);
                byte[] buffer2 = new byte[dataToBEWRITEn];
                if (dataToBEWRITEn > 0)
                {
                    _dataStream.Read(buffer2, 0, dataToBEWRITEn);
                }
                byte[] toSend = new byte[4];
                toSend[0] = 0x055;
                toSend[1] = 0x0AA;
                toSend[2] = 0x055;
                toSend[3] = 0x0AA;
                    buffer2 = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(buffer2, toSend));

                if (!this.WriteBlock(buffer2, dataToBEWRITEn + 4))
                {
                    error = StringTable.GetString178();
                    Logger.LogErrorMessage(StringTable.GetString179());
                    return ErrorCode.EC_END_RESP;
                }
            }
            else
            {
                error = StringTable.GetString180();
                Logger.LogErrorMessage(StringTable.GetString181() + (length - actual) + StringTable.GetString182());
                return ErrorCode.EC_BLOCK_COUNT;
            }

            return ErrorCode.EC_OK;
        }

        /// <summary>
        /// Polls _media one byte at a time until a 0x06 byte arrives or maxWaitMS has passed since
        /// entry, discarding any other bytes read. An exception ends the wait, is logged, and gives
        /// false.
        /// </summary>
        private bool WaitForAck(int maxWaitMS)
        {
            DateTime rxtimeout = DateTime.Now;
            bool respOk = false;
            byte[] arr = new byte[1];

            try
            {
                while (true)
                {
                    if (_media.IsReadable())
                    {
                        if (_media.Read(arr, 0, 1) == 1)
                        {
                            if (arr[0] == 6)
                            {
                                respOk = true;
                            }
                        }
                    }
                    else
                    {
                        // Sleeping only when nothing is readable keeps the loop from spinning
                        // while still draining a burst of bytes without delay.
                        System.Threading.Thread.Sleep(1);
                    }


                    if (respOk)
                    {
                        break;
                    }

                    DateTime endTimer = DateTime.Now;
                    TimeSpan elapsedTime = endTimer.Subtract(rxtimeout);

                    if (elapsedTime.TotalMilliseconds >= maxWaitMS)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage(StringTable.GetString183() + ex.Message);
            }

            return respOk;
        }

        /// <summary>
        /// Writes the first bytesToRead bytes of buffer to _media, which must already exist.
        /// </summary>
        private void SendBytes(byte[] buffer, int bytesToRead)
        {
            _media.Write(buffer, 0, bytesToRead);
        }

        /// <summary>
        /// Encodes the text as UTF-8 and writes every resulting byte, so the count follows the
        /// encoded length, not the character count.
        /// </summary>
        private void SendText(string command)
        {
            byte[] buffer = BinaryText.ToUtf8Bytes(command);
            this.SendBytes(buffer, buffer.Length);
        }
    }
}
