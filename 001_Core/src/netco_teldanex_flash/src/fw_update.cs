using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using Norvinia.Device;
using Norvinia.Communication;
using Norvinia.Diagnostics;
using Norvinia.Conversions;
using Norvinia.Cryptography;

using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;
using Norvinia.Protocol.Nmsg1v2;
using Norvinia.Utility;
using Norvinia.Media;
using Norvinia.Data.TELDANEX;
using Norvinia.Data.Nms1;

namespace FwUpdate
{
    /// <summary>
    /// Holds one media link and one Device object for the life of an update, so the connection, the
    /// decrypted image and the negotiated block size persist between calls on the same instance.
    /// </summary>
    public class FwUpd
    {
        /// <summary>
        /// Connection URI; OpenMedia builds the media from it, SetBaudratefromDevice rewrites the
        /// baudRate value in a copy of it, and RebootDevice(false) connects with it directly.
        /// </summary>
        private string uri = null;
        /// <summary>
        /// When true, a device/file identity mismatch or an unreadable package ID only prints
        /// warnings instead of ending the update.
        /// </summary>
        private bool forced = false;
        /// <summary>
        /// Created lazily from uri on first use and kept afterwards; closing the link does not
        /// clear this field, so later opens reuse the same object.
        /// </summary>
        private IMediaInterface mediaInt;
        /// <summary>
        /// Baud rate applied before the bootloader sync; the constructor parses it with int.Parse,
        /// so a non-numeric string throws there, and DoRecoveryFlash replaces it with the rate the
        /// bootloader reports.
        /// </summary>
        private int mediaBoudrate;
        /// <summary>
        /// Prefix and suffix configuration parameters object.
        /// </summary>
        private PrefixSuffixParams PrefixSuffix;
        /// <summary>
        /// Single device object reused by every connection, read, write and mode switch;
        /// HandleNMSMethod changes its target address before each step.
        /// </summary>
        Device unit = new Device();
        //Block length in bytes, derived from the block size setting and the sizes supported by the device
        int SendBlockSize = 132;
        /// <summary>
        /// Block size setting: "A" keeps 132-byte blocks without asking the device,
        /// "[AutoBlockSize]" takes the device's last reported exponent, and any other value is
        /// parsed as an exponent by DoPffFlash.
        /// </summary>
        string BlockSize = "A";
        /// <summary>
        /// Decrypted firmware image read by IsFileOK, EraseFlash and WriteFirmware; DecryptFile
        /// puts a fresh stream here on every call.
        /// </summary>
        MemoryStream DecFile;
        
        /// <summary>
        /// Stores the settings only; no connection is opened here, and BlockSize is validated
        /// later, in DoPffFlash.
        /// </summary>
        public FwUpd(string connURI, bool frcd, string mediaBaudrate, PrefixSuffixParams prefixSuffix,string BlockSize)
        {
            uri = connURI;
            forced = frcd;
            this.mediaBoudrate = int.Parse(mediaBaudrate);
            this.PrefixSuffix = prefixSuffix;
            this.BlockSize = BlockSize;
        }



        /// <summary>
        /// Reads the value named by method from the current device address and reports whether it
        /// matches the expected response. The match is tested on the raw bytes decoded as Latin1,
        /// while rspResponse carries the same bytes as formatted by BytesToString for logging and
        /// progress display. Exceptions from the read reach the caller, which decides whether to
        /// retry.
        /// </summary>
        private bool TestTELDANEXResponse(string method, string response, out string errorResponse, out string rspResponse)
        {
            Norvinia.Diagnostics.Trace.Info("Test response method ->" + method);
            errorResponse = "";
            rspResponse = "";
            // Error text from the read lands in errorResponse; on a mismatch it is replaced below.
            List<byte> l = unit.ReadDataEx(method, false, false, out errorResponse);
            // Latin1 maps each byte to exactly one character, so the comparison string has one
            // character per byte read.
            string s = Encoding.Latin1.GetString(l.ToArray());
            string vysl = TypeConverter.BytesToString(l.ToArray());
            Norvinia.Diagnostics.Trace.Info("Response from data exchange -> " + vysl + "  for expected ->" + response + "<-");
            rspResponse = vysl;
            if (TELDANEXHandler.CheckMethodResponse(s, response))
                return true;
            errorResponse = "Wrong response ->" + s + "<- for data exchange -> " + response;
            return false;
        }

        /// <summary>
        /// Validation logic expression evaulation. Method evaluates condition in params. and writes
        /// result to output dictionary params.
        /// </summary>
        /// <param name="conditionstr">String condition</param>
        /// <param name="paramsDict">TELDANEX params values dictionary</param>
        /// <remarks>Conditions may be in the the following format: #Response0# != #After_Slave_upgrade#</remarks>
        /// <returns>Evaulation result.</returns>
        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLink", "IL2026", Justification = "System.Data is rooted via TrimmerRootAssembly; DataTable.Compute is always available at runtime")]
        public bool ParseLogic(string conditionstr, Dictionary<string, bool> paramsDict)
        {
            string tempcondition = " " + conditionstr + " ";
            tempcondition = tempcondition.Replace("&&", " AND ");
            tempcondition = tempcondition.Replace("||", " OR ");
            // The single-bar replacement must follow the double-bar one; done first, "||" would
            // turn into two OR keywords and the expression would not parse.
            tempcondition = tempcondition.Replace("|", " OR ");
            // DataTable expressions use = for equality and <> for inequality; "==" is handled
            // first, and "!=" holds only one equals sign, so that step leaves it alone.
            tempcondition = tempcondition.Replace("==", "=");
            tempcondition = tempcondition.Replace("!=", "<>");

           
            // Each #name# placeholder becomes the literal true or false; for example "#A# && #B#
            // != #C#" with A and B true and C false becomes " true  AND  true <> false ", which
            // evaluates to true. Placeholders with no entry in paramsDict are left in the text as
            // they are.
            foreach (var item in paramsDict)
            {
                var strReplace = item.Value == true ? "true" : "false";

                tempcondition = tempcondition.Replace("#" + item.Key + "#", strReplace);
            }

            System.Data.DataTable table = new System.Data.DataTable();
            // The expression is evaluated with an empty filter; any exception Compute raises
            // reaches the caller, since nothing here catches it.
            object evaluisani = table.Compute(tempcondition, "");

            // A non-boolean result, such as a number from an arithmetic expression, is reported as
            // false.
            if (evaluisani is bool)
            {
                bool varce = (bool)evaluisani;
                return varce;
            }

            return false;
        }

        /// <summary>
        /// Opens the media if needed and sets up the device connection over it; a failure in either
        /// step is logged and returned as EC_SERIAL_PORT_OPEN instead of being thrown.
        /// </summary>
        public ErrReason OpenNMSConnection()
        {
            try
            {
                if (!IsMediaOpen())
                    OpenMedia();
                unit.SetUpNMSConnection(mediaInt, true);
            }
            catch (Exception exc)
            {
                Norvinia.Diagnostics.Trace.Error(exc.Message);
                return ErrReason.EC_SERIAL_PORT_OPEN;
            }
            return ErrReason.EC_OK;
        }

        #region NMS method
        /// <summary>
        /// Retries OpenMedia every sleepTime ms until it succeeds or the window ends; waitsec is a
        /// millisecond count here, which is why ReopenNMSConnection multiplies its seconds by 1000
        /// before calling.
        /// </summary>
        private bool waitForDeviceOpen(int sleepTime, int waitsec)
        {
            DateTime timeA = DateTime.Now;

            TimeSpan timeout = TimeSpan.FromMilliseconds(waitsec);

            while (DateTime.Now - timeA < timeout)
            {
                try
                {
                    // Exceptions from opening are expected while the device restarts; they are
                    // only logged and the loop tries again after a sleep.
                    OpenMedia();
                    Norvinia.Diagnostics.Trace.Info("Device has been reopened");
                    return true;
                }
                catch (Exception e)
                {
                    Norvinia.Diagnostics.Trace.Info("Wait for reopen device -> " + e.Message);
                }

                Thread.Sleep(sleepTime);
            }
            Norvinia.Diagnostics.Trace.Error("Device has not been reopened");
            return false;
        }

        /// <summary>
        /// Tears down and rebuilds the device connection until setup succeeds or waitsec seconds
        /// have passed since entry, returning EC_SERIAL_PORT_OPEN with a message on timeout. The
        /// elapsed time is checked only at the top of each round, and each round can itself wait up
        /// to waitsec seconds for the media, so a call can last longer than waitsec.
        /// </summary>
        public ErrReason ReopenNMSConnection(int sleepTime, int waitsec, out string errorResponse)
        {
            DateTime timeA = DateTime.Now;
            errorResponse = "";
            // The first round starts only after sleepTime ms.
            Thread.Sleep(sleepTime);

            while (DateTime.Now.Subtract(timeA).TotalSeconds < waitsec)
            {

               
                // Connection and media are both closed first, so setup below always runs on a link
                // that waitForDeviceOpen has just reopened.
                CloseNMSConnection();
                Norvinia.Diagnostics.Trace.Info("Try to reopen connection again");
                CloseMedia(true); // close media but without PFFx suffix
                Thread.Sleep(sleepTime);
                if (this.waitForDeviceOpen(sleepTime, waitsec * 1000))
                {
                    try
                    {
                        unit.SetUpNMSConnection(mediaInt, true);
                        return ErrReason.EC_OK;
                   }
                    catch (Exception err)
                    {
                        Norvinia.Diagnostics.Trace.Error("Error in reopening connection -> " + err.Message);
                    }
                }
                Thread.Sleep(sleepTime);
            }
            errorResponse = "After waitting reopen always fail";
            return ErrReason.EC_SERIAL_PORT_OPEN;
        }

        /// <summary>
        /// Closes NMS connection...
        /// </summary>
        /// <returns>Connection error</returns>
        public ErrReason CloseNMSConnection()
        {
            // Close failures are logged and returned as EC_END rather than thrown, so error paths
            // can call this without their own try block.
            try
            {
                unit.CloseNMSConnectionEx(true);
            }
            catch (Exception err)
            {
                Norvinia.Diagnostics.Trace.Error("CloseUnitConnection i exception:" + err.Message);
                return ErrReason.EC_END;
            }

            return ErrReason.EC_OK;
        }

        /// <summary>
        /// NMS
        /// </summary>
        /// <param name="method">Teldanex Method</param>
        /// <param name="errorResponse">return message in a case of error</param>
        /// <returns>Return Error</returns>
        public ErrReason HandleNMSMethod(Method method, out string errorResponse, string logValue)
        {
            // Runs one package step over the device connection, chosen by method.request.type: a
            // read compared with method.response, a write, or a poll that waits until a read
            // matches. A mismatch or a failed read or write yields EC_COMPATIBILITY, which the
            // public HandlePffMethods can record as a false result instead of stopping; logValue
            // only labels progress messages.
            ErrReason errRsn = ErrReason.EC_OK; // defaultn je uspech
            errorResponse = "";


            int MAX_RECONNECT = 3; // pocet moznosti opeteovneho pripojeni k producktu
            int reconnectAttempt = 0;
            // A non-empty subunit selects address "SA" followed by it, for example subunit "2"
            // gives "SA2"; otherwise the step targets "SLU".
            if (method.subunit != "")
            {
                this.unit.ToAddress = new NMSAddress("SA" + method.subunit);
            }
            else
            {
                this.unit.ToAddress = new NMSAddress("SLU");
            }


            // Each read step opens its own connection and closes it before returning.
            if (method.request.type == "NMSReadFlash")
            {
                string vysl = "";
                errRsn = this.OpenNMSConnection();
                if (errRsn != ErrReason.EC_OK)
                    return errRsn;

                bool comparationResult = false;
                // Up to three read attempts; only exceptions count as attempts, and setting the
                // counter to the maximum ends the loop after the first completed read, matching or
                // not. The third exception closes the connection and returns EC_COMPATIBILITY with
                // its message.
                while (reconnectAttempt < MAX_RECONNECT)
                {
                    try
                    {
                        comparationResult = this.TestTELDANEXResponse(method.request.id, method.response, out errorResponse, out vysl);
                        reconnectAttempt = MAX_RECONNECT;
                    }
                    catch (Exception exp)
                    {
                        reconnectAttempt++;
                        if (reconnectAttempt >= MAX_RECONNECT)
                        {
                            errorResponse = exp.Message;
                            CloseNMSConnection();
                            return ErrReason.EC_COMPATIBILITY;
                        }
                        else
                            Norvinia.Diagnostics.Trace.Info("Try reopen connection -> " + reconnectAttempt.ToString());
                    }

                }

                CloseNMSConnection();

                // A completed read that does not match is reported with the same code as repeated
                // read failures.
                if (comparationResult == false)
                    return ErrReason.EC_COMPATIBILITY;


            }
            else if (method.request.type == "NMSWriteFlash")
            {
                errRsn = this.OpenNMSConnection();
                if (errRsn != ErrReason.EC_OK)
                    return errRsn;
                try
                {
                    // The request data is sent as the hex form of its UTF-8 bytes; a failed write
                    // closes the connection and returns EC_COMPATIBILITY with the exception
                    // message.
                    unit.WriteData(method.request.id, TypeConverter.StringUTF8ToHexString(method.request.data), false);
                    reconnectAttempt = MAX_RECONNECT;
                }
                catch (Exception exp)
                {
                    errorResponse = exp.Message;
                    CloseNMSConnection();
                    return ErrReason.EC_COMPATIBILITY;
                }
                CloseNMSConnection();
            }
            else if (method.request.type == "NMSWaitForPoller")
            {
                // Poll step: first reconnects to the device, then rereads the value until it
                // matches method.response, printing progress taken from each non-matching answer.
                bool comparationResult = false;
                Norvinia.Diagnostics.Trace.Info("Enter NMSWaitForPoller");
                Console.WriteLine("Waitining for finish POLLER log");
                string vysl = "";
                int OldProgerss = -1;
                //method.request.data contains interval and timeout
                int interval = 3000;
                // Interval and Timeout are given in seconds in the request data; a missing or
                // non-numeric entry keeps its default of 3000 ms or 0, and a timeout of 0 or less
                // means there is no deadline.
                int timeout = 0;

                if (method.request.data != "")
                {
                    Dictionary<string, string> ParamsDict = Norvinia.Media.MediaFactory.getParameters(method.request.data);
                    try
                    {
                        interval = 1000 * int.Parse(ParamsDict["Interval"]);
                    } catch (Exception )
                    {

                    }
                    try
                    {
                        timeout = int.Parse(ParamsDict["Timeout"]);
                    } catch (Exception )
                    {

                    }
                }
                Norvinia.Diagnostics.Trace.Info("Logon data Timeout ->" + timeout.ToString() + "   Interval ->" + interval.ToString() + " ms");


                // Start time for the deadline; the reconnect phase below already counts against
                // it.
                DateTime Casvypnuti = DateTime.Now;

                

                string errresp;

                ErrReason ret;
                do
                {
                    // With a positive timeout a single reconnect call with a window of timeout
                    // seconds is made; without one, calls with a window of interval/1000 + 5
                    // seconds repeat until one succeeds, about 8 seconds each with the default
                    // interval.
                    ret = this.ReopenNMSConnection(interval, timeout > 0 ? timeout : interval / 1000 + 5, out errresp);
                } while (ret != ErrReason.EC_OK && timeout <= 0);
                if (ret != ErrReason.EC_OK)
                {
                    
                    Norvinia.Diagnostics.Trace.Error("Process was stopped  ->" + errresp);
                    errorResponse = "After waitting reopen always fail";
                    return ret;
                }



                // Without a deadline this loop ends only when a read matches.
                while (!comparationResult)
                {
                    vysl = "";

                    try
                    {
                        Thread.Sleep(100);
                        comparationResult = this.TestTELDANEXResponse(method.request.id, method.response, out errorResponse, out vysl);
                    }catch(Exception e)
                    {
                        Norvinia.Diagnostics.Trace.Info("Expected exception logging test wait - > " + e.Message);
                        int TimeOutrest = 5;
                        if (timeout > 0)
                        {
                            // After a failed read the reconnect window is what remains of the
                            // deadline, for example 20 seconds when 40 of a 60-second timeout have
                            // passed; without a deadline it is 5 seconds. A failed reconnect is
                            // only logged and polling continues.
                            TimeOutrest = (int)(timeout - (int)DateTime.Now.Subtract(Casvypnuti).TotalSeconds);

                        }

                        Norvinia.Diagnostics.Trace.Info("Try reopen connection for seconds->" + TimeOutrest.ToString());
                        
                        ret = this.ReopenNMSConnection(1000, TimeOutrest, out errresp);
                        if (ret != ErrReason.EC_OK)
                        {
                            Norvinia.Diagnostics.Trace.Error("Process was stopped  ->" + errresp);
                        }

                    }

                    if (!comparationResult)
                    {
                        Norvinia.Diagnostics.Trace.Info("Logging data responese -> " + vysl);
                        if (vysl != "")
                        {
                            // The progress figure is the character code of the first character of
                            // the formatted answer, and a message is printed only when that figure
                            // changes.
                            byte NewProgress = Convert.ToByte(vysl[0]); // toto obsahuje cislo 7 a progress

                            if (NewProgress != OldProgerss)
                            {
                                OldProgerss = NewProgress;
                                MainApp.PrintMsg("Logging data for " + logValue + " : " + NewProgress.ToString() + " %");
                            }
                        }
                    }

                    
                    if (!comparationResult)
                        Thread.Sleep(interval);
                    Norvinia.Diagnostics.Trace.Info("Cekuju se v cyklu uz -> " + DateTime.Now.Subtract(Casvypnuti).TotalSeconds.ToString());

                    if (timeout > 0)
                    {
                        if (DateTime.Now.Subtract(Casvypnuti).TotalSeconds > timeout)
                        {
                            Norvinia.Diagnostics.Trace.Error("Timeout was expired ->" + timeout.ToString());
                            errorResponse = "Waiting for PLLER, time over";
                            CloseNMSConnection();
                            return ErrReason.EC_WRITE_FW;
                        }
                    }
                    

                }

                CloseNMSConnection();

                Norvinia.Diagnostics.Trace.Info("Reconection and POLLER end successfull");
            }
            else
            {
                // An unknown step type is reported as an invalid firmware file.
                errorResponse = "Method type unknown " + method.request.type;
                return ErrReason.EC_INVALID_FW_FILE;

            }

            return ErrReason.EC_OK; ;
        }
        #endregion


        #region MEDIA connection

        /// <summary>
        /// Opens serial port or ethernet connection
        /// </summary>
        public void OpenMedia()
        {
            // The media object is created from uri only once and reused afterwards. Exceptions
            // from creating or opening it are not caught here; OpenNMSConnection and
            // waitForDeviceOpen rely on them to detect failure.
            if (this.mediaInt == null)
            {
                this.mediaInt = MediaFactory.GetMedia(this.uri);
            }

            // The trace length limit is set on every call, so it also applies to a reused object.
            this.mediaInt.maxTraceHLen = 5000;

            if (!this.mediaInt.IsOpen())
            {
                // Otevirame port
                
                this.mediaInt.Open();
            }
        }

        /// <summary>
        /// This function returns true if media (serial port or ethernet) is opened.
        /// </summary>
        /// <returns>True if media is open.</returns>
        public bool IsMediaOpen()
        {
            if (this.mediaInt == null)
                return false;
            else return this.mediaInt.IsOpen();
        }

        /// <summary>
        /// Closes serial port or media connection
        /// </summary>
        public void CloseMedia(bool detachPrefixSuffix = false)
        {
            // Only closes the link; the object stays in mediaInt, so OpenMedia can reopen the same
            // instance later.
            if (mediaInt != null) mediaInt.Close();
        }
        #endregion MEDIA connector


        #region Method handler for Norvinia FlashPff format

        /// <summary>
        /// Odebrani methodu v pff souboru musi vystupovat finalni stavy v dicktionary, proto je take vystup
        /// out v dicktionary.
        /// </summary>
        /// <param name="methods">Pozadovane metody ke zpracovani</param>
        /// <param name="connectionLog">Pozadovane prikazu k odeslani</param>
        /// <param name="supressLog">Supress all TELDANEX log comming</param>
        /// <param name="paramsDict">Dicktionary vystup naplnene nazvy paramateru a boolean hodnotami prvyslednych hodnot</param>
        /// <param name="errResponse">Vystup</param>
        /// <returns>Navratovy kod</returns>
        public ErrReason HandlePffMethods(List<Method> methods, string connectionLog, bool supressLog, out Dictionary<string, bool> paramsDict, out string errResponse)
        {
            // Runs package steps in order. The return value is the code of the last step that set
            // one; sleep and reconnect steps leave it unchanged. With supressLog, each
            // device-connection step stores true for EC_OK or false for EC_COMPATIBILITY in
            // paramsDict under its id and the run goes on, while any other code ends the run.
            // connectionLog is handed to HandleNMSMethod as its progress label.
            ErrReason ret = ErrReason.EC_OK; // defaultn je uspech
            errResponse = "";
            // A fresh dictionary per call; two device-connection steps with the same id make Add
            // throw ArgumentException in supressLog mode.
            paramsDict = new Dictionary<string, bool>();

            foreach (var meth in methods)
            {
                Method m = meth;

                if (m.protocol == Const.NMSidentification)
                {

                    ret = HandleNMSMethod(m, out errResponse, connectionLog);

                    if (supressLog)
                    {
                        if (ret == ErrReason.EC_COMPATIBILITY)
                        {
                            paramsDict.Add(m.id, false);
                        }//porovnani nema uspech, z pravidla se jedna o verifikaci pro produkt, ktery se neaktualizuje
                        else if (ret == ErrReason.EC_OK)
                        {
                            paramsDict.Add(m.id, true);
                        }//porovnani ma uspech
                        else
                        {
                            Norvinia.Diagnostics.Trace.Error(errResponse);
                            break; //jine chyby jsou povazovany za slozitejsi komunikaci a ukoncuji prubeh
                        }

                    }
                    else
                    {
                        // Without supressLog, any non-OK result, a mismatch included, ends the
                        // run.
                        if (ret != ErrReason.EC_OK)
                        {
                            //ERROR
                            Norvinia.Diagnostics.Trace.Error(errResponse);
                            break;
                        }
                    }
                }
                else if (m.protocol == Const.HTTPidentification)
                {
                    // Raw byte step: request data and expected response are hex strings, and the
                    // whole answer collected after a 100 ms pause must equal the expected bytes in
                    // length and content. A media that cannot be opened returns
                    // EC_SERIAL_PORT_OPEN at once.
                    try
                    {
                        if (!IsMediaOpen())
                            OpenMedia();
                    }
                    catch (Exception exc)
                    {
                        Norvinia.Diagnostics.Trace.Error(exc.Message);
                        return ErrReason.EC_SERIAL_PORT_OPEN;
                    }
                    //Log tohoto prikazu neukladame ve final configurate
                    byte[] buf = TypeConverter.GetBytesFromHexString(m.request.data);

                    mediaInt.Write(buf, 0, System.Buffer.ByteLength(buf));

                    Thread.Sleep(100);

                    List<byte> l = new List<byte>();
                    // Only data already pending at each check is gathered; reading stops at the
                    // first check that finds none.
                    while (mediaInt.IsDataToReadAvailable())
                    {
                        List<byte> rxList = new List<byte>();
                        mediaInt.ReadList(rxList);
                        l.AddRange(rxList);
                    }
                    byte[] rcvhexu = TypeConverter.GetBytesFromHexString(m.response);
                    //ted musim nacist vysledek....

                    bool comparation = false;
                    // Different lengths count as a mismatch without comparing bytes, so a 1-byte
                    // answer never matches a 2-byte expected response.
                    if (l.Count == rcvhexu.Length)
                    {
                        comparation = true;
                        for (int i = 0; i < l.Count; i++)
                        {
                            if (l[i] != rcvhexu[i])
                                comparation = false;
                        }
                    }


                    if (!comparation)
                    {
                        errResponse = "Maybe invalud firmware pacakage, wrong response to SCL read versus SCL write";
                        ret = ErrReason.EC_COMPATIBILITY;
                        break;
                    }
                    else
                    {
                        Norvinia.Diagnostics.Trace.Info("Result of HTTP command is OK");
                        ret = ErrReason.EC_OK;
                    }
                }
                else if (m.protocol == Const.SLEEPidentification)
                {
                    // naprosty zázrak v TELDANEX souborech
                    Norvinia.Diagnostics.Trace.Info("Sleeping for " + m.request.data + " sec");
                    // Request data is a whole number of seconds, e.g. "2" sleeps 2000 ms;
                    // int.Parse throws on anything else and the exception leaves this method.
                    Thread.Sleep(int.Parse(m.request.data) * 1000);
                }
                else if (m.protocol == Const.RECONNECTidentification)
                {
                    Norvinia.Diagnostics.Trace.Info("Reset connection, ");
                    // Only the media is closed; the next device-connection or raw byte step
                    // reopens it.
                    this.CloseMedia();
                }
                else
                {
                    Norvinia.Diagnostics.Trace.Error("TELDANEX neznama komunikacni metoda " + m.protocol);
                    errResponse = "TELDANEX nema zap. a asi vse info je fatisfuk " + m.protocol;
                    ret = ErrReason.EC_INVALID_FW_FILE;
                    break;
                }
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Method for suffix handling, attaching suffix to device.
        /// </summary>
        /// <param name="suffix">Suffix or prefix enum.</param>
        /// <returns>Suffix handle result, true on success, false otherwise.</returns>
        public bool HandlePrefixSuffix(SuffixPrefix suffix)
        {
            // Sends the configured prefix or suffix exchange through the media. When neither the
            // command nor its expected answer is set for the chosen side, nothing is sent and the
            // result is true; a false return from the media's handler is logged and gives false.
            bool ret = true;

            string xfix, PrefixsufixRes;

            if (suffix == SuffixPrefix.PREFIX)
            {
                xfix = PrefixSuffix.Prefix;
                PrefixsufixRes = PrefixSuffix.PrefixRes;

                if (!string.IsNullOrEmpty(xfix) || !string.IsNullOrEmpty(PrefixsufixRes))
                {
                    if (!this.mediaInt.PrefixSuffixHandler(SuffixPrefix.PREFIX.ToString(), "SL", xfix, PrefixsufixRes, 5000))//connection
                    {
                        Norvinia.Diagnostics.Trace.Error("Prefix command error: " + SuffixPrefix.PREFIX.ToString() + "->" + this.mediaInt.GetMediaName() + "_" + this.mediaInt.GetUniqueConnectionId());
                        ret = false;
                    }
                }
            }
            else
            {
                // Any SuffixPrefix value other than PREFIX takes this suffix branch.
                xfix = PrefixSuffix.Suffix;
                PrefixsufixRes = PrefixSuffix.SuffixRes;
                if (!string.IsNullOrEmpty(xfix) || !string.IsNullOrEmpty(PrefixsufixRes))
                {
                    if (!this.mediaInt.PrefixSuffixHandler(SuffixPrefix.SUFFIX.ToString(), "SL", xfix, PrefixsufixRes, 5000))//connection
                    {
                        Norvinia.Diagnostics.Trace.Error("Prefix command error: " + SuffixPrefix.SUFFIX.ToString() + "->" + this.mediaInt.GetMediaName() + "_" + this.mediaInt.GetUniqueConnectionId());
                        ret = false;
                    }
                }
            }
            return ret;
        }

        #region Recovery upgrade method


        /// <summary>
        /// Recovery path for a device whose normal connection fails: if the normal setup succeeds,
        /// the method returns EC_RECOVERY_NOT_NEEDED without touching the package. Only a failing
        /// setup leads on to the bootloader connection, the identity check, the file check and the
        /// erase and write steps.
        /// </summary>
        public ErrReason DoRecoveryFlash(string fname, out string errResponse)
        {
            ErrReason ret = ErrReason.EC_OK;
            errResponse = "";

            Console.WriteLine("Starting firmware update process");

            if (!File.Exists(fname))
            {
                errResponse = fname + " subor nebol najdeny";
                return ErrReason.EC_FW_FILE_MISSING;
            }

            //Connection parameters
            bool NMSConnectionError = false;

            if (this.mediaInt == null)
            {
                this.mediaInt = MediaFactory.GetMedia(this.uri);
            }

            try
            {
                unit.SetUpNMSConnection(mediaInt, true);
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {
                NMSConnectionError = true;
            }

            // The close runs whether or not the probe succeeded and is passed the probe's error
            // flag.
            unit.CloseNMSConnectionEx(NMSConnectionError);
            System.Threading.Thread.Sleep(100);

            if (!NMSConnectionError)
            {
                errResponse = "Product is not in a state where it is requred to send Recovery TELDANEX file " +
                  "- At first sent it prservation mode TELDANEX";
                return ErrReason.EC_RECOVERY_NOT_NEEDED;
            }

            //Open connection and init
            if (!unit.SetUpBootloaderConnection(mediaInt, true, out errResponse, out string DeviceName, out int MediaBaudRate))
            {
                return ErrReason.EC_SERIAL_PORT_OPEN;
            }

            // The rate reported by the bootloader replaces the configured one and is applied
            // before the sync sequence.
            this.mediaBoudrate = MediaBaudRate;

            
            //Sending enter state main to boot, the bootloader
            
            Norvinia.Diagnostics.Trace.Info("Sending 0x05 byte value ");

            string FileName;

            // DecFile must be filled here before IsFileOK, EraseFlash and WriteFirmware run below.
            ret = this.DecryptFile(fname, out FileName);

            if (ret != ErrReason.EC_OK)
            {
                errResponse = "Can't open firmware update file " + fname;
                this.DecFile.Close();
                return ret;
            }

            // Only a device reporting "SLU" together with a file id from this list passes; any
            // other pair prints warnings and, unless forced, returns EC_COMPATIBILITY. For example
            // "SLU" with file "MR400-BO" passes, while the same file on a device reporting another
            // name does not.
            if (!(DeviceName == "SLU" &&
                   (FileName == "PST06-BO" ||
                    FileName == "PST07-BO" ||
                    FileName == "PST08-BO" ||
                    FileName == "PST09-BO" ||
                    FileName == "PST16-BO" ||
                    FileName == "PST17-BO" ||
                    FileName == "PST18-BO" ||
                    FileName == "PST19-BO" ||
                    FileName == "PST1A-BO" ||
                    FileName == "PST34-BO" ||
                    FileName == "PST35-BO" ||
                    FileName == "PST36-BO" ||
                    FileName == "PST37-BO" ||
                    FileName == "PST3A-BO" ||
                    FileName == "PST4A-BO" ||
                    FileName == "PST4B-BO" ||
                    FileName == "PST4C-BO" ||
                    FileName == "PST4D-BO" ||
                    FileName == "MR230-BO" ||
                    FileName == "MR231-BO" ||
                    FileName == "MR400-BO" ||
                    FileName == "MR401-BO" ||
                    FileName == "MR410-BO" ||
                    FileName == "MR411-BO" ||
                    FileName == "MR420-BO" ||
                    FileName == "MR421-BO" ||
                    FileName == "MR470-BO" ||
                    FileName == "MR471-BO")))
            {
                Norvinia.Diagnostics.Trace.WriteLine("Device boot name -> " + DeviceName + " and is not equal to file content -> " + FileName);
                Console.WriteLine("!!!Warning Device boot name and product ID file content is different!!!");
                Console.WriteLine("Boot device name" + DeviceName + " and is not equal to file content -> " + FileName);
                if (!forced)
                {
                    this.DecFile.Close();
                    errResponse = "!!!Warning Device boot name and product ID file content is different!!!";
                    return ErrReason.EC_COMPATIBILITY;
                }

            }

            ret = this.IsFileOK();

            if (ret != ErrReason.EC_OK)
            {
                errResponse = "Incorrect block size and CRC16 value on end of file";
                this.DecFile.Close();
                return ret;
            }

            Norvinia.Diagnostics.Trace.Info("Sending 0x05 sync byte two times ");

            // The rate is applied to the media before the single baud-rate setup step is sent; the
            // two-argument call below resolves to the private HandlePffMethods overload.
            this.SetBaudratefromDevice(MediaBaudRate);
            List<Method> rmethods = new List<Method>();
            Method rmethod = new Method();
            rmethod.protocol = Constants.BaudrateSetup;
            rmethod.request = new MethodRequest();
            rmethod.request.type = Constants.Download;
            rmethod.response = Constants.AcknowlegeByte;
            rmethods.Add(rmethod);

            ret = this.HandlePffMethods(rmethods, out errResponse);
            if (ret != ErrReason.EC_OK)
            {
                this.DecFile.Close();
                return ret;
            }

            // Now we are in bootloader, we need to erase fw area
            //

            if (!this.EraseFlash())
            {
                this.DecFile.Close();
                errResponse = "Error during erasing flash";
                return ErrReason.EC_ERASEFLASH;
            }


            //Now we write new FW to flash

            ret = this.WriteFirmware(out errResponse, "");

            // The decrypted image is closed whether writing succeeded or not.
            this.DecFile.Close();

            return ret;
        }

        #endregion Recovery upgrade method

        #region Upgrade method

        /// <summary>
        /// Starts Norvinia teldanex upgrade method.
        /// Downloads SPL command from product, compare value, and start upgrade. Before this, product
        /// must be prepared (TELDANEX "...By_command" value).
        /// </summary>
        /// <param name="fname">Name of firmware upgrade file.</param>
        /// <returns>Upgrade result</returns>
        public ErrReason DoFlashBinFile(string fname, out string errResponse)
        {

            // Normal update path: reads the firmware package ID over the device connection,
            // compares it with the id stored in the package, then runs the bootloader sequence at
            // the configured baud rate.
            ErrReason ret = ErrReason.EC_OK;
            errResponse = "";

            Console.WriteLine("Starting firmware update process");

            if (!File.Exists(fname))
            {
                errResponse = fname + " subor nebol najdeny";
                return ErrReason.EC_FW_FILE_MISSING;
            }

            string SLvalue = String.Empty;

            if (this.mediaInt == null)
            {
                this.mediaInt = MediaFactory.GetMedia(this.uri);
            }


            try
            {
                // A connection failure here ends the update before the package is opened.
                this.unit.SetUpNMSConnection(mediaInt, true);
                System.Threading.Thread.Sleep(1000);
            }
            catch (Exception err)
            {
                errResponse = err.Message;
                return ErrReason.EC_SERIAL_PORT_OPEN;
            }

            // Reading firmware package ID


            Norvinia.Diagnostics.Trace.WriteLine("Reading FirmwarePackageID (0xA8 0x00)");

            if (forced)
            {
                Console.WriteLine("Reading FirmwarePackageID (0xA8 0x00)");
                Console.WriteLine("Working in forced mode, so device_ID is NOT necessary");
                Console.WriteLine();
            }

            Console.WriteLine("Reading Firmware package ID...");
            

            try
            {
                // In forced mode a failed read leaves SLvalue empty, which matches no file id
                // below, so the mismatch warning is printed and the update continues.
                SLvalue = unit.GetFirmwarePackageID();


            }
            catch (Exception exp)
            {
                Console.WriteLine("Can't get firmware package ID...maybe older device version...OR PROBLEM WITH THIS DEVICE VERSION");
                Console.WriteLine();

                if (!forced)
                {
                    errResponse = exp.Message;
                    return ErrReason.EC_COMPATIBILITY;
                }
            }
            finally
            {
                // The connection is closed before decrypting, whether or not the read succeeded.
                this.unit.CloseNMSConnectionEx(true);
            }

            Norvinia.Diagnostics.Trace.Info("Sending 0x05 byte value ");

            string firmwareId;

            ret = this.DecryptFile(fname, out firmwareId);

            if (ret != ErrReason.EC_OK)
            {
                errResponse = "Can't open firmware update file " + fname;
                this.DecFile.Close();
                return ret;
            }

            bool id_compare_result = false;

            // The device value matches when it contains the file id anywhere, for example a device
            // value "AB-C1-D" matches file id "C1"; an empty file id never matches this way.
            if (!(string.IsNullOrEmpty(firmwareId)) && (SLvalue.IndexOf(firmwareId) >= 0))
            {
                id_compare_result = true;
            }
            else if (SLvalue == "SLU")
            {
                // A device answering exactly "SLU" also accepts these four file ids.
                if (firmwareId == "SLU" ||
                    firmwareId == "PST06-BO" ||
                    firmwareId == "MR230-BO" ||
                    firmwareId == "MR400-BO")
                {
                    id_compare_result = true;
                }

            }

            if (!id_compare_result)
            {
                Norvinia.Diagnostics.Trace.WriteLine("Device boot name -> " + SLvalue + " and is not equal to file content -> " + firmwareId);
                Console.WriteLine("!!!Warning Device boot name and product ID file content is different!!!");
                Console.WriteLine("Boot device name" + SLvalue + " and is not equal to file content -> " + firmwareId);
                if (!forced)
                {
                    this.DecFile.Close();
                    errResponse = "!!!Warning Device boot name and product ID file content is different!!!";
                    return ErrReason.EC_COMPATIBILITY;
                }

            }

            ret = this.IsFileOK();

            if (ret != ErrReason.EC_OK)
            {
                errResponse = "Incorrect block size and CRC16 value on end of file";
                this.DecFile.Close();
                return ret;
            }


            Norvinia.Diagnostics.Trace.Info("Sending 0x05 sync byte two times ");

            // Unlike the recovery path, the rate here is the constructor setting;
            // SetBaudratefromDevice throws ArgumentException if uri has no baudRate= entry, and
            // nothing here catches it.
            this.SetBaudratefromDevice(this.mediaBoudrate);
            List<Method> rmethods = new List<Method>();
            Method rmethod = new Method();
            rmethod.protocol = Constants.BaudrateSetup;
            rmethod.request = new MethodRequest();
            rmethod.request.type = Constants.Download;
            rmethod.response = Constants.AcknowlegeByte;
            rmethods.Add(rmethod);

            ret = this.HandlePffMethods(rmethods, out errResponse);
            if (ret != ErrReason.EC_OK)
            {
                this.DecFile.Close();
                return ret;
            }

            // Now we are in bootloader, we need to erase fw area
            //

            if (!this.EraseFlash())
            {
                this.DecFile.Close();
                errResponse = "Error during erasing flash";
                return ErrReason.EC_ERASEFLASH;
            }


            //Now we write new FW to flash

            ret = this.WriteFirmware(out errResponse,"");

            this.DecFile.Close();

            return ret;
        }

        /// <summary>
        /// Sends a text command over the media and collects the answer.
        /// </summary>
        /// <param name="command">Command text</param>
        /// <returns>Received answer as ASCII string</returns>
        private string SendCommand(string command)
        {
            // Writes command.Length bytes of the converted text, waits 100 ms, then gathers data
            // for as long as the media keeps reporting more, pausing 1 ms between reads. The bytes
            // come back as ASCII text, empty if nothing arrived.
            this.mediaInt.Write(TypeConverter.StrToByteArray(command), 0, command.Length);
            Thread.Sleep(100);
            List<byte> received = new List<byte>();
            while (this.mediaInt.IsDataToReadAvailable())
            {
                List<byte> rxList = new List<byte>();
                this.mediaInt.ReadList(rxList);
                received.AddRange(rxList);
                Thread.Sleep(1);
            }
            return TypeConverter.BytesToStringASC(received.ToArray());
        }

        /// <summary>
        /// Sets the block size exponent in the device.
        /// </summary>
        /// <param name="blockSizeExp">Block size exponent</param>
        /// <returns>True if the device confirmed the block size.</returns>
        private bool SetBlockSize(int blockSizeExp)
        {
            bool ret = false;
            // The exponent is written in plain decimal between the two markers, e.g. 9 gives
            // "[SetBlockSizeCommand]9[SetBlockSizeCommandEnd]"; the device confirms when its
            // answer contains the ack marker anywhere.
            string cmd = "[SetBlockSizeCommand]" + blockSizeExp.ToString("D") + "[SetBlockSizeCommandEnd]";
            Norvinia.Diagnostics.Trace.Info("Setting block size -> " + cmd);
            string answer = this.SendCommand(cmd);
            Norvinia.Diagnostics.Trace.Info("Block size response ->" + answer + "<-");
            if (answer.IndexOf("[BlockSizeAck]") >= 0)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Reads block size exponents supported by the device.
        /// </summary>
        /// <returns>List of supported block size exponents, empty if the device doesn't report them.</returns>
        private List<int> GetSupportedBlockSizes()
        {
            Norvinia.Diagnostics.Trace.Info("Reading supported block sizes");
            // The answer is read as comma-separated exponents, for example "7,8,9" gives [7, 8,
            // 9]; items that are not whole numbers are logged and skipped. An answer containing
            // the error marker gives an empty list, and so does an empty answer, whose single
            // empty item fails to parse.
            string answer = this.SendCommand("[QueryBlockSizesCommand]");
            Norvinia.Diagnostics.Trace.Info("Supported block sizes response ->" + answer + "<-");
            List<int> sizes = new List<int>();
            if (answer.IndexOf("[QueryBlockSizesError]") == -1)
            {
                string[] items = answer.Split(',', StringSplitOptions.None);
                for (int i = 0; i < items.Length; i++)
                {
                    int size;
                    if (int.TryParse(items[i], out size))
                    {
                        sizes.Add(size);
                    }
                    else
                    {
                        Norvinia.Diagnostics.Trace.Error("Invalid block size value -> " + items[i]);
                    }
                }
            }
            return sizes;
        }

        /// <summary>
        /// Upgrade from TELDANEX package. Product is switched to programming mode, block size is negotiated
        /// and the methods of the package are handled before erasing and writing flash.
        /// </summary>
        /// <param name="fname">Name of firmware upgrade file.</param>
        /// <param name="methods">Methods to switch product to bootloader</param>
        /// <param name="errResponse">Error description</param>
        /// <param name="msg">Text shown in progress messages</param>
        /// <returns>Upgrade result</returns>
        public ErrReason DoPffFlash(string fname, List<Method> methods, out string errResponse, string msg)
        {
            // Package-driven update on a device already reachable through the media: switches it
            // to programming mode, settles the block size, runs the package's bootloader steps,
            // then erases and writes. An empty method list returns EC_OK at once, before the file
            // is even checked.
            ErrReason ret = ErrReason.EC_OK;
            errResponse = "";

            if (methods.Count == 0)
                return ret;

            if (!File.Exists(fname))
            {
                errResponse = fname + " subor nebol najdeny";
                return ErrReason.EC_FW_FILE_MISSING;
            }

            Norvinia.Diagnostics.Trace.Info("Sending 0x05 byte value ");

            string firmwareId;

            ret = this.DecryptFile(fname, out firmwareId);

            if (ret != ErrReason.EC_OK)
            {
                errResponse = "Can't open firmware update file " + fname;
                return ret;
            }

            ret = this.IsFileOK();

            if (ret != ErrReason.EC_OK)
            {
                errResponse = "Incorrect block size and CRC16 value on end of file";
                this.DecFile.Close();
                return ret;
            }

            Norvinia.Diagnostics.Trace.Info("Sending 0x05 sync byte two times ");

            // If the first attempt fails, activation commands are sent with a 300 argument and one
            // more attempt follows a second later.
            bool programmingMode = unit.SetProgrammingMode(mediaInt);
            if (!programmingMode)
            {
                unit.ActivateSLCommands(mediaInt, 300);
                Thread.Sleep(1000);
                programmingMode = unit.SetProgrammingMode(mediaInt);
            }
            // A fixed 2 second pause follows whatever the outcome.
            Thread.Sleep(2000);

            if (!programmingMode)
            {
                errResponse = "Can't set programming mode on " + this.uri;
                this.DecFile.Close();
                return ErrReason.EC_SERIAL_PORT_OPEN;
            }

            // Block size: "A" uses 132 bytes without asking the device. Otherwise the device is
            // queried; if it reports nothing, only "[AutoBlockSize]" or exponent 7 fall back to
            // 132 and any other setting fails with EC_BLOCK_SIZE_HANDLING. A setting that is none
            // of these and not a number makes int.Parse throw FormatException.
            if (this.BlockSize == "A")
            {
                SendBlockSize = 132;
            }
            else
            {
                List<int> sizes = this.GetSupportedBlockSizes();
                if (sizes.Count == 0)
                {
                    if (this.BlockSize == "[AutoBlockSize]")
                    {
                        SendBlockSize = 132;
                    }
                    else if (int.Parse(this.BlockSize) == 7)
                    {
                        SendBlockSize = 132;
                    }
                    else
                    {
                        errResponse = "Device doesn't report supported block sizes";
                        return ErrReason.EC_BLOCK_SIZE_HANDLING;
                    }
                }
                else
                {
                    int blockSizeExp;
                    if (this.BlockSize == "[AutoBlockSize]")
                    {
                        // Automatic mode takes the last exponent in the device's list, for example
                        // 9 from [7, 8, 9].
                        blockSizeExp = sizes[sizes.Count - 1];
                    }
                    else if (sizes.Contains(int.Parse(this.BlockSize)))
                    {
                        blockSizeExp = int.Parse(this.BlockSize);
                    }
                    else
                    {
                        errResponse = "Block size " + this.BlockSize + " isn't supported by device";
                        return ErrReason.EC_BLOCK_SIZE_HANDLING;
                    }

                    // The device must confirm the chosen exponent before SendBlockSize changes.
                    if (!this.SetBlockSize(blockSizeExp))
                    {
                        errResponse = "Device doesn't confirm block size " + blockSizeExp.ToString();
                        return ErrReason.EC_BLOCK_SIZE_HANDLING;
                    }

                    // Each step of the exponent doubles the 132-byte base: 7 gives 132, 8 gives
                    // 264, 9 gives 528, and 6 gives 66.
                    SendBlockSize = (int)(Math.Pow(2, blockSizeExp - 7) * 132);
                    Norvinia.Diagnostics.Trace.Info("Block size set to " + SendBlockSize.ToString());
                }
            }

            // Every step in methods must be a baud-rate setup download step, or the private
            // overload returns EC_PREPARE_UPGRADE.
            ret = this.HandlePffMethods(methods, out errResponse);
            if (ret != ErrReason.EC_OK)
            {
                this.DecFile.Close();
                return ret;
            }

            if (!this.EraseFlash())
            {
                this.DecFile.Close();
                errResponse = "Error during erasing flash";
                return ErrReason.EC_ERASEFLASH;
            }

            // msg becomes the label in WriteFirmware's progress messages.
            ret = this.WriteFirmware(out errResponse, msg);

            this.DecFile.Close();

            return ret;
        }


        /// <summary>
        /// Tests file null-terminated content and loads file id from file string.
        /// </summary>
        /// <param name="fullFilePath">File path.</param>
        /// <param name="fileID">File id in file</param>
        /// <returns>File test result</returns>
        private ErrReason DecryptFile(string fullFilePath, out string fileID)
        {
            fileID = string.Empty;

            // Decrypts and decompresses the package into a new MemoryStream in DecFile and returns
            // the file id the protector extracted; any exception gives EC_FILE_READ with DecFile
            // closed.
            Protector prot = new Protector();

            // These flags tell the protector to expect a file id and compressed data in the
            // package.
            prot.UseFileId = true;
            prot.IsDataCompressed = true;
            prot.PassiveFileId = true;
            prot.KeyBytes = TypeConverter.GetBytesFromHexString("<FIRMWARE_KEY_HEX>");

           

            try
            {
                // A fresh stream per call, passed by ref, so Decryption can fill it or put another
                // stream in its place.
                this.DecFile = new MemoryStream();
                prot.Decryption(fullFilePath, ref this.DecFile, true);
                fileID = prot.FileId;
            }
            catch (Exception exp)
            {
                //File can't be opened
                Console.WriteLine("Incorrect file content -> " + exp.Message);
                Norvinia.Diagnostics.Trace.Error("File can't decrypted or uncompressed -> handled wiht trim null term." + exp.Message);
                this.DecFile.Close();
                return ErrReason.EC_FILE_READ;
            }

            return ErrReason.EC_OK;
        }

        /// <summary>
        /// Tests file lenght and block CRC16 checksum.
        /// </summary>
        /// <returns>File block check result</returns>
        private ErrReason IsFileOK()
        {
            long fileLen = DecFile.Length;
            // The image must be whole 132-byte blocks plus a 2-byte CRC16: 1322 bytes passes as 10
            // blocks plus the CRC, while 1323 bytes, or anything under 2 bytes, gives
            // EC_BLOCK_COUNT. Exactly 2 bytes passes the length test with zero blocks.
            if ((fileLen < 2) || ((fileLen - 2) % 132 != 0))
                return ErrReason.EC_BLOCK_COUNT;
            //Zjisteni CRC16
            ushort CRC16val = Norvinia.Cryptography.Hash.CountCRCWithTable(ref this.DecFile, 0, fileLen - 2);
            // The CRC is computed over every byte except the last two, which hold the stored value
            // high byte first; bytes 0x12 0x34 read as 0x1234.
            this.DecFile.Position = fileLen - 2;
            int readValue = (this.DecFile.ReadByte() << 8) | (this.DecFile.ReadByte());

            if (readValue != CRC16val)
                return ErrReason.EC_FW_FILE_CRC;
            // The stream is left at its end here; WriteFirmware rewinds it before sending.
            return ErrReason.EC_OK;
        }

        /// <summary>
        /// Main link between linux serial driver and media interface - media interface. Serial port
        /// driver has one issue. assigning canonical flags, (CBAUD and all baud rate consts) return protocol error.
        /// Works correctly for baud rates B9600-B38400 but with higher error occurs.
        /// A fix has been found in http://lxr.free-electrons.com/source/drivers/tty/serial/samsung.c#L509
        /// where code shows how authors fixed this:
        /// "Set baud rate here..." That's all :-(
        /// Method sets given baud rate in the connection URI and applies it to the media.
        /// </summary>
        /// <param name="baudRate">Baud rate to set.</param>
        private void SetBaudratefromDevice(int baudRate)
        {
            // Replaces the baudRate value in a copy of uri and passes that string to the media's
            // ApplyMedia, leaving uri itself unchanged; for example "...baudRate=9600..." with
            // 115200 becomes "...baudRate=115200...". A uri without baudRate= followed by 1 to 6
            // digits throws ArgumentException.
            Regex regex = new Regex(@"baudRate=\d{1,6}");
            if (regex.Match(this.uri).Success)
            {
                string connURINewBaudrate = regex.Replace(this.uri, "baudRate=" + baudRate);
                this.mediaInt.ApplyMedia(connURINewBaudrate);
            }
            else //should not happen
                throw new ArgumentException("This method is for serial driver only. Not eligible to a spectre or ethernet device!");
        }

        /// <summary>
        /// Handles methods located in teldanex upgrade file.
        /// Set product to upgrade mode.
        /// Sequence: Serial port opens
        ///             * setup bootloader
        ///             * switch from main to boot
        ///             * handle teldanex method list (see. Const.cs)
        /// Serial DOESN'T closed here.
        /// </summary>
        /// <param name="methods">List of methods to perform</param>
        /// <param name="errResponse">Error description</param>
        /// <returns>Upgrade prepare result</returns>
        private ErrReason HandlePffMethods(List<Method> methods, out string errResponse)
        {
            // Bootloader entry: sends each method's request type as text, waits 3 s and checks the
            // gathered answer against its response, then sends the 0x05 and 0x48 bytes, each of
            // which must be acknowledged with 0x06 within 1 s. Each failure returns its own code
            // and the media stays open.
            errResponse = "";
            Norvinia.Diagnostics.Trace.Info("-> Handling upgrade methods");
            foreach (var meth in methods)
            {
                Method m = meth;
                Norvinia.Diagnostics.Trace.Info("Handling upgrade method");
                //For handling available see. Constatns.
                if ((m.protocol == Constants.BaudrateSetup) && (m.request.type.StartsWith(Constants.Download)))
                {
                    //Swicthing to BOOT
                    string dwnl = m.request.type;
                    Norvinia.Diagnostics.Trace.Info("Sending baudRate -> " + dwnl);
                    this.SendPort(dwnl);
                }
                else
                {
                    Norvinia.Diagnostics.Trace.Error("Neplatna metoda pro prechod do bootloaderu " + m.protocol + " a " + m.request.type);
                    errResponse = "Method in content doesnt support " + m.protocol + " a " + m.request.type;
                    return ErrReason.EC_PREPARE_UPGRADE;
                }
                Norvinia.Diagnostics.Trace.Info("Read response in buffer after writing");

                string vysl = String.Empty;
                // The fixed 3 second wait is all the time the answer gets; only data pending
                // afterwards is read.
                Thread.Sleep(3000);

                while (this.mediaInt.IsDataToReadAvailable())
                {
                    List<byte> l = new List<byte>();
                    this.mediaInt.ReadList(l);
                    vysl = vysl + TypeConverter.BytesToString(l.ToArray());
                }
                Norvinia.Diagnostics.Trace.Info("Prijata odpoved pri prechodu do bootloaderu->" + vysl + "<- for data exchange -> " + m.response);
                if (!TELDANEXHandler.CheckMethodResponse(vysl, m.response))
                {
                    Norvinia.Diagnostics.Trace.Error("Wrong response ->" + vysl + "<- for data exchange -> " + m.response);
                    errResponse = "Wrong response ->" + vysl + "<- for data exchange -> " + m.response;
                    return ErrReason.EC_PREPARE_UPGRADE_START_RESP;
                }
                else
                    Norvinia.Diagnostics.Trace.Info("Switching to baudRate switch OK");
            }

            Thread.Sleep(150);

            // USB media gets the configured rate reapplied after the switch, plus another 150 ms
            // pause, before the sync byte.
            if (this.mediaInt.GetMediaName() == "USBMedia")
            {
                //At first set max upgrade baud rate
                Norvinia.Diagnostics.Trace.Info("Set max upgrade baud rate for media usb");
                this.SetBaudratefromDevice(this.mediaBoudrate);
                Thread.Sleep(150);
            }

            //Send start ident sequence
            Norvinia.Diagnostics.Trace.Info("Sending 0x05 byte");
            // The sync bytes are sent even when the method list was empty.
            this.SendPort(new byte[] { 0x05 }, 1);

            if (!this.WaitForAck(1000))
            {
                errResponse = "Product do not confirm 0x05 byte";
                return ErrReason.EC_PREPARE_UPGRADE_0x05_RESP;
            }

            Norvinia.Diagnostics.Trace.Info("Sending 0x48 byte");
            this.SendPort(new byte[] { 0x48 }, 1);
            if (!this.WaitForAck(1000))
            {
                errResponse = "Product do not confirm 0x48 byte";
                return ErrReason.EC_PREPARE_UPGRADE_0x48_RESP;
            }



            return ErrReason.EC_OK;
        }

        /// <summary>
        /// Fast erases already selected flash content. Operation has been tested on every product
        /// under step by step commands and time is already the optimal interval.
        /// </summary>
        /// <returns>True if erasing sequence has been sucesfully done on predefined sectors. Flase otherwise.</returns>
        public bool EraseFlash()
        {
            // Sector sizes in erase order: eight of 4096 bytes, one of 32768 and seven of 65536,
            // 524288 bytes in all.
            uint[] erasing_defs = { 4096, 4096, 4096, 4096, 4096, 4096, 4096, 4096, 32768, 65536, 65536, 65536, 65536, 65536, 65536, 65536 };
            byte[] cmd = new byte[4];
            uint erased = 0;
            Norvinia.Diagnostics.Trace.Info("Sending SLG commands to erase flash");
            // Sectors are erased in order until the running total reaches the image length, each
            // command needing an acknowledgement within 3 s. For a 40000-byte image the totals
            // before each command are 0, 4096, ..., 28672, 32768, so sectors 0 to 8 are erased and
            // the loop stops at 65536.
            for (int i = 0; (i < erasing_defs.Length) && (erased < this.DecFile.Length); erased += erasing_defs[i], i++)
            {
                cmd[0] = 0x58;
                cmd[1] = 0x01;
                cmd[2] = (byte)i;
                // Byte 3 is 0xA7 minus the sector index, e.g. 0xA7 for sector 0 and 0x9F for
                // sector 8, so bytes 2 and 3 always sum to 0xA7.
                cmd[3] = (byte)(0xA7 - i);
                SendPort(cmd, 4);
                if (!this.WaitForAck(3000))
                    return false;
            }

            // A final command with 0xFF in place of the sector index follows, and its
            // acknowledgement decides the result.
            cmd[0] = 0x58;
            cmd[1] = 0x01;
            cmd[2] = 0xFF;
            cmd[3] = 0xA8;
            SendPort(cmd, 4);
            return WaitForAck(3000);
        }

        /// <summary>
        /// Reboot device before final exit. It should not be necessary to reboot device via NMS after bootloader has been left.
        /// </summary>
        /// <returns>Reboot command send result</returns>
        public ErrReason RebootDevice(bool closeMedia)
        {
            // closeMedia true sets up the connection on the existing media object, false sets it
            // up from the uri string; the same flag is passed to the close at the end.
            try
            {
                if (closeMedia)
                    this.unit.SetUpNMSConnection(mediaInt, closeMedia);
                else
                    this.unit.SetUpNMSConnection(uri);
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {
                return ErrReason.EC_SERIAL_PORT_OPEN;
            }
            try
            {
                // The device may reset before answering, so an exception from this write is only
                // logged and the method still returns EC_OK.
                this.unit.WriteData("RPX", "01", false);
            }
            catch (Exception exc)
            {
                Norvinia.Diagnostics.Trace.Info("Exception wehile writing data -> written as expected (because of reset)" + exc.Message);
            }

            this.unit.CloseNMSConnectionEx(closeMedia);
            return ErrReason.EC_OK;
        }

        /// <summary>
        /// Sends block using 0x50 command from boot interface of device.
        /// </summary>
        /// <param name="packet">Full firmware upgrade block with CS.</param>
        /// <param name="packet_length">No. of bytes to send</param>
        /// <returns>True when ACK (0x06) is received. False otherwise.</returns>
        private bool SendBlock(byte[] packet, int packet_length)
        {
            // Frame: 0x50, the packet bytes, then a checksum that makes all frame bytes sum to
            // zero modulo 256. Every byte of packet is copied, so packet.Length must equal
            // packet_length for the frame size and checksum position to agree.
            byte[] outpacket = new byte[packet_length + 2];
            outpacket[0] = 0x50;
            byte CS = outpacket[0];
            int i = 1;
            foreach (byte b in packet)
            {
                outpacket[i] = b;
                i++;
                CS += b;
            }
            // XOR with 0xFF then adding 1 negates the byte sum: for packet {0x01, 0x02} the sum
            // with 0x50 is 0x53, the checksum is 0xAD, and 0x53 + 0xAD wraps to 0x00.
            CS ^= 0xFF;
            CS++;
            outpacket[packet_length + 1] = CS;
            SendPort(outpacket, packet_length + 2);
            return WaitForAck(3000);
        }

        /// <summary>
        /// Do firmware upgrade process. Note, thus method do NOT do prepare operations:
        /// setup baudrate of UpgradeInterface and send sync order.
        /// </summary>
        /// <returns>Whole output file upgrade result</returns>
        public ErrReason WriteFirmware(out string errResponse, string msg)
        {
            // Sends the 0x43 command, then the image in SendBlockSize blocks, each of which must
            // be acknowledged, and finishes with an end block. DecFile and SendBlockSize must
            // already be set and the bootloader already entered.
            byte[] inpacket = new byte[5];
            byte[] buffer = new byte[SendBlockSize];
            errResponse = "";
            Norvinia.Diagnostics.Trace.Info("Sending 0x43 command");
            inpacket[0] = 0x43;
            SendPort(inpacket, 1); //send command to enter sequence reception mode
                                   //ACK must be received from the bootloader

            if (!WaitForAck(3000))
            {
                errResponse = "Product do not confirm 0x43 byte";
                return ErrReason.EC_WRITE_SEQ_RESP;
            }

            // Rewinds because IsFileOK leaves the stream at its end.
            this.DecFile.Position = 0;

            long totalLength = this.DecFile.Length;
            long blocks = 0;
            int ShowProgress = -1;
            // Full blocks go out while at least SendBlockSize bytes remain, the trailing CRC bytes
            // included in that count.
            while (((totalLength - blocks) >= SendBlockSize))
            {

                // Percentage of bytes sent so far, printed only when the whole number changes; 264
                // of 1322 bytes shows 19 %.
                int Progress = (int)(100.0 * ((float)blocks / (float)totalLength));
                if (Progress != ShowProgress)
                {
                    ShowProgress = Progress;
                    MainApp.PrintMsg("Logging data for " + msg + " -> " + Progress.ToString() + " %");
                }

                // The loop condition ensures a full block is still in the stream.
                this.DecFile.Read(buffer, 0, SendBlockSize);
                blocks += SendBlockSize;
                if (!SendBlock(buffer, SendBlockSize))
                {
                    errResponse = "Product do not confirm 0x43 byte";
                    return ErrReason.EC_BLOCK_WRITE_RESP;
                }
            }

            // What is left after the full blocks, minus the 2 CRC bytes, must be a multiple of
            // 132. With 132-byte blocks and a 1322-byte image ten blocks go out and nothing
            // remains besides the CRC; with 528-byte blocks two go out and 264 bytes remain.
            if (((totalLength - blocks - 2) % 132) == 0)
            {
                Norvinia.Diagnostics.Trace.Info("Sending zero block followed by CRC-16 and ensure end marker");

                // The end block holds the remaining bytes before the two CRC bytes, which are not
                // sent, followed by the four marker bytes; with nothing remaining it is just the
                // four markers.
                int remainbytes = (int)(totalLength - blocks - 2);

                byte[] data = new byte[remainbytes];
                if (remainbytes > 0)
                    this.DecFile.Read(data, 0, remainbytes);

                var toAdd = new byte[] { 0x55, 0xaa, 0x55, 0xaa };

                data = (data.Concat(toAdd)).ToArray();

                // A missing acknowledgement for the end block returns EC_END_RESP.
                if (!SendBlock(data, remainbytes + 4))
                {
                    errResponse = "End packet has not been confirmed";
                    Norvinia.Diagnostics.Trace.Error("End packet has not been confirmed");
                    return ErrReason.EC_END_RESP;
                }
            }
            else
            {
                errResponse = "Length remaining bytes to send isn't correct";
                Norvinia.Diagnostics.Trace.Error("File cut off on length =" + (totalLength - blocks).ToString() + "!=0 when should be 2");
                return ErrReason.EC_BLOCK_COUNT;
            }
            return ErrReason.EC_OK;
        }

        /// <summary>
        /// Special timed test for receiving ack(6) character from upgrade interface.
        /// </summary>
        /// <param name="timeFromStart">when to return FALSE if no ack (6) has been received yet</param>
        /// <returns>True when ACK has been received.</returns>
        private bool WaitForAck(int timeFromStart)
        {
            // Polls the media until a 0x06 byte arrives or timeFromStart ms have passed since
            // entry; other bytes read meanwhile are consumed and dropped. Bytes are read one at a
            // time, the loop sleeps 1 ms only when nothing is pending, and an exception while
            // reading is logged and ends the wait with false.
            DateTime timeX = DateTime.Now;
            bool ACK = false;
            byte[] byteRead = new byte[1];
            try
            {
                do
                {
                    if (this.mediaInt.IsDataToReadAvailable())
                    {
                        if (this.mediaInt.Read(byteRead, 0, byteRead.Length) == 1)
                        {
                            if (byteRead[0] == 0x06)
                            {
                                ACK = true;
                            }
                        }
                    }
                    else
                        System.Threading.Thread.Sleep(1);

                    if (ACK == true)
                        break;
                    DateTime timeA = DateTime.Now;
                    TimeSpan timeReceiveCheckPeriod = timeA.Subtract(timeX);

                    // The deadline is checked after each read, so a byte read just before the
                    // limit is still accepted.
                    if (timeReceiveCheckPeriod.TotalMilliseconds >= timeFromStart)
                    {
                        break;
                    }

                }
                while (true);
            }
            catch (Exception exc)
            {
                Norvinia.Diagnostics.Trace.Error("WaitForAck neco spatne: " + exc.Message);
            }
            return ACK;
        }

        /// <summary>
        /// Low level byte sending procedure... because I did not find
        /// any working "send byte" procedure in .NET
        /// </summary>
        /// <param name="p">Bytes to send</param>
        /// <param name="nBytes">How many of them</param>
        private void SendPort(byte[] p, int nBytes)
        {
            // Writes the first nBytes of p without waiting for an answer; callers follow it with
            // WaitForAck or their own reads.
            this.mediaInt.Write(p, 0, nBytes);
        }

        /// <summary>
        /// Sends some text string to serial port.
        /// </summary>
        /// <param name="s">String to send</param>
        private void SendPort(string s)
        {
            // The text is converted with StrToByteArray and every resulting byte is sent.
            byte[] buffer = TypeConverter.StrToByteArray(s);
            SendPort(buffer, buffer.Length);
        }
        #endregion
    }
}
