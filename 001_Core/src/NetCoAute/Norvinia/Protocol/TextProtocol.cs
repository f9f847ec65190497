using System;
using System.Collections.Generic;
using System.Text;
using Norvinia.Diagnostics;
using Norvinia.DateAndTime;
using Norvinia.Protocol.Transaction;
using System.IO;
using Norvinia.Conversions;

namespace Norvinia.Protocol
{
    /// <summary>
    /// Protocol common for XmlProtocol and SimpleTextProtocol (TELDANEX) protocol classes.
    /// </summary>
    public class TextProtocol : Norvinia.Protocol.IProtocol
    {
        /// <summary>
        /// Matcher to check if signature of text protocol is found on the input
        /// </summary>
        WordMatcher tProtocolSignCheck;

        /// <summary>
        /// matcher for single command terminator.
        /// </summary>
        TwinWordMatcher tSimpleTextCommandMatcher = new TwinWordMatcher(df.gs.qm());

        /// <summary>
        /// matcher True Start of send back text
        /// </summary>
        TwinWordMatcher tSimpleTextResponseStartMatcher = new TwinWordMatcher(df.gs.qN());

        /// <summary>
        /// matcher to find end of TELDANEX bulk of data when encoded
        /// </summary>
        TwinWordMatcher tTeldanexCodedEndMatcher = new TwinWordMatcher(df.gs.qn());

        /// <summary>
        /// command receiving states
        /// </summary>
        private enum DBG_Statuses { DBG_WAITING_COMMAND_TERMINATOR, DBG_SIMPLE_TEXT_COMMAND, };

        /// <summary>
        /// state machine - waiting for command body - wait for TELDANEX mask
        /// </summary>
        private DBG_Statuses _dbg_Status = DBG_Statuses.DBG_WAITING_COMMAND_TERMINATOR;

        /// <summary>
        /// number of bytes seen on the input
        /// </summary>
        private int _meanderCount;

        /// <summary>
        /// if protocol is active (properly established)
        /// </summary>
        bool tIsActive = false;

        /// <summary>
        /// Timer waiting for completition of PostMan string send.
        /// </summary>
        DateAndTime.Timer tTimerSPFFHXCollectingDone;

        /// <summary>
        /// collected TELDANEX coded response text
        /// </summary>
        System.IO.TextWriter tTeldanexCodedResponseBuffer;

        /// <summary>
        /// length of the collected buffer before first fragment send
        /// </summary>
        int tTeldanexCodedResponseLen = 0;

        /// <summary>
        /// Track the current Send transaction message
        /// </summary>
        TransactionItem tbrCurrTrnItem;

        /// <summary>
        /// accumulated text of the command being received
        /// </summary>
        private StringBuilder tCommandBuffer = new StringBuilder(1536);

        /// <summary>
        /// decoder keeping partial multi-byte characters between received fragments
        /// </summary>
        private System.Text.Decoder tCommandDecoder = Encoding.UTF8.GetDecoder();

        /// <summary>
        /// decodes command bytes, keeping an incomplete trailing character unless flushing
        /// </summary>
        private string _DecodeCommandBytes(byte[] bytes, int len, bool flush)
        {
            char[] chars = new char[this.tCommandDecoder.GetCharCount(bytes, 0, len, flush)];
            int written = this.tCommandDecoder.GetChars(bytes, 0, len, chars, 0, flush);
            return new string(chars, 0, written);
        }

        public StringBuilder _DbgCommandBuffer = new StringBuilder(4096);

        /// <summary>
        /// gets the protocol name
        /// </summary>
        public override string Name
        {
            get
            {
                return (df.gs.gP());
            }
        }

        /// <summary>
        /// Creates the protocol with its signature matcher and response collecting timer.
        /// </summary>
        public TextProtocol(Dictionary<string, string> cfgDictionary)
        {
            // set matcher
            tProtocolSignCheck = new WordMatcher(df.gs.qO());

            // set for processing timeouts
            tTimerSPFFHXCollectingDone = new Timer(690);
            tTimerSPFFHXCollectingDone.Elapsed += new ElapsedEventHandler(tmrTimer_Elapsed);
        }

        /// <summary>
        /// define if active protocol is Text Based
        /// </summary>
        /// <returns></returns>
        public override bool IsTextProtocol()
        {
            return (true);
        }

        /// <summary>
        /// Sends the collected coded responses, preceded by a header with their length.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Trace.WriteLine(df.gs.qo());

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

            List<byte> TELDANEXHexBuffer = new List<byte>();

            // build all send back into inmemory help array. We know the length of the response.
            System.IO.TextWriter localStringOut = new System.IO.StringWriter();
            int slHeadEstimateStart = encoding.GetBytes(tTeldanexCodedResponseBuffer.ToString()).Length;
            localStringOut.Write(df.gs.qP());
            localStringOut.Write(df.gs.qp());
            localStringOut.Write(df.gs.qQ());
            localStringOut.Write(df.gs.qq());
            localStringOut.Write(df.gs.qR());
            localStringOut.Write(df.gs.qr() + slHeadEstimateStart.ToString() + df.gs.DP());
            localStringOut.Write(df.gs.DP());

            TELDANEXHexBuffer.AddRange(encoding.GetBytes(localStringOut.ToString()));
            TELDANEXHexBuffer.AddRange(encoding.GetBytes(tTeldanexCodedResponseBuffer.ToString()));

            tTeldanexCodedResponseLen = 0;

            // stop timer
            tTimerSPFFHXCollectingDone.Enabled = false;

            tTeldanexCodedResponseBuffer.Flush();
            tTeldanexCodedResponseBuffer.Close();

            localStringOut.Flush();

            tbrCurrTrnItem.CallSendFunction(tbrCurrTrnItem.GetRefObject(), TELDANEXHexBuffer);
        }

        /// <summary>
        /// Perform the SSM packed transaction request
        /// Executes the transaction.
        /// </summary>
        /// <param name="requestedDeviceInfo">Device for which to execute transaction. Is only a info item.</param>
        /// <param name="trnItem">SSM transaction item with its attributes</param>
        /// <returns>null - does not return the reply transaction tot he queue, because it is sent dircetly to the caller client</returns>
        public override Norvinia.Protocol.Transaction.TransactionItem ExecuteTransactionItem(int requestedDeviceInfo, Norvinia.Protocol.Transaction.TransactionItem trnItem)
        {
            Trace.WriteLine(df.gs.qS());

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

            // mask the body message in TELDANEX SEND wrapping
            List<byte> TELDANEXSendBufferWrapped = new List<byte>();
            Trace.WriteLine(df.gs.qs() + trnItem.GetOriginalTextTransaction().ToString());
            byte[] bareTransactionText = encoding.GetBytes(trnItem.GetOriginalTextTransaction().ToString());

            if (this.tIsActive)
            {
                Trace.WriteLine(df.gs.qT());
                // TeldanexCoded result wrapping to generate
                tTimerSPFFHXCollectingDone.Enabled = false;      // stop PostMan timeout

                if (tTeldanexCodedResponseLen == 0)                 // buffer was not yet created
                {
                    this.tTeldanexCodedResponseBuffer = new System.IO.StringWriter();
                }

                // make an envelope
                this.tTeldanexCodedResponseBuffer.Write(df.gs.qm().ToUpper());
                tTeldanexCodedResponseLen += df.gs.qm().Length;

                this.tTeldanexCodedResponseBuffer.Write(trnItem.GetOriginalTextTransaction().ToString());
                tTeldanexCodedResponseLen += trnItem.GetOriginalTextTransaction().ToString().Length;

                this.tTeldanexCodedResponseBuffer.Write(df.gs.qN().ToUpper());
                tTeldanexCodedResponseLen += df.gs.qN().Length;

                this.tTeldanexCodedResponseBuffer.Write(df.gs.DP());
                tTeldanexCodedResponseLen += 2;

                tTimerSPFFHXCollectingDone.Interval = 690;
                tTimerSPFFHXCollectingDone.Enabled = true;              // reset timer

                this.tbrCurrTrnItem = trnItem;
            }
            else
            {
                Trace.WriteLine(df.gs.qt());

                // wrap it and send right away
                TELDANEXSendBufferWrapped.AddRange(encoding.GetBytes(df.gs.qm()));
                TELDANEXSendBufferWrapped.AddRange(bareTransactionText);
                TELDANEXSendBufferWrapped.AddRange(encoding.GetBytes(df.gs.qN()));

                trnItem.CallSendFunction(trnItem.GetRefObject(), TELDANEXSendBufferWrapped);
            }

            return (null);
        }

        /// <summary>
        /// This method manages accumulation of the text protocol data before ruling back to parent class
        /// </summary>
        private void _ProcessTextProtocol(byte[] destbuff, int fragstart, int len, TwinWordMatcher tw)
        {
            Trace.WriteLine(df.gs.qU());

            this.tCommandBuffer.Append(_DecodeCommandBytes(destbuff, len, true));
            this.tCommandBuffer.Length -= tw.GetLength();  // Strip post-end terminator tags

            Trace.WriteLine(df.gs.qu() + this.tCommandBuffer.Length.ToString() + df.gs.FP() + this.tCommandBuffer.ToString());

            string cmdText = this.tCommandBuffer.ToString();

            if (tIsActive)
            { 
                // decode
                cmdText = global::Conversions.UriEscaper.UnescapeUriData(cmdText);
                Trace.WriteLine(df.gs.qV() + cmdText.Length.ToString() + df.gs.FP() + cmdText);
            }

            this.tCommandBuffer.Length = 0;

            this.MarkUpStreamEventSeen();
            Norvinia.Protocol.Transaction.TransactionItem trnItem = new Norvinia.Protocol.Transaction.TransactionItem();
            Norvinia.Protocol.Transaction.TextTransactionItem textTRN = new Norvinia.Protocol.Transaction.TextTransactionItem(cmdText);
            trnItem.SetOriginalTextTransaction(textTRN);

            MakeCallBack(IProtocol.cbType.RECEIVE_TRN_ITEM, trnItem);
        }

        /// <summary>
        /// Scans the received bytes for text commands and hands over each completed command.
        /// A command may span several received fragments.
        /// </summary>
        public override void ProcessDataBuffer()
        {
            int copyLen = 0;
            byte ch = 0;

            Trace.WriteLine(df.gs.qv() + this._receivedDataBuffer.Count.ToString() + df.gs.G());

            int i = this._receivedDataBuffer.Count;
            byte[] destination = new byte[i];

            for (int count = 0; count < i; count++)
            {
                DBG_Statuses Dbg_NextStatus = this._dbg_Status;

                this._meanderCount++;
                ch = _receivedDataBuffer[count];

                switch (_dbg_Status)
                {
                    // Wait for command to start
                    case DBG_Statuses.DBG_WAITING_COMMAND_TERMINATOR:
                        // Determine if TELDANEX protocol still in message
                        if (!tIsActive && tProtocolSignCheck.CheckNextByte(ch) && _meanderCount == tProtocolSignCheck.GetLength())
                        {
                            Trace.WriteLine(df.gs.qW());
                            this.tIsActive = true;
                        }

                        // Determine if a simple command is in place
                        if (tSimpleTextCommandMatcher.CheckNextByte(ch))
                        {
                            Trace.WriteLine(df.gs.qw());
                            Trace.WriteLine(df.gs.qX());
                            Dbg_NextStatus = DBG_Statuses.DBG_SIMPLE_TEXT_COMMAND;
                        }
                        break;

                    // in the middle of the message
                    case DBG_Statuses.DBG_SIMPLE_TEXT_COMMAND:
                        bool breakSearch = false;

                        // copy in to buffer
                        destination[copyLen++] = ch;

                        // Look for End of TELDANEX coded content first - because TELDANEX might be in SIMPLE_TEXT!!
                        if (this.tIsActive && this.tTeldanexCodedEndMatcher.CheckNextByte(ch))
                        {
                            Trace.WriteLine(df.gs.qx());
                            _ProcessTextProtocol(destination, 0, copyLen, this.tTeldanexCodedEndMatcher);
                            breakSearch = true;
                        }

                        // Look for SIMPLE_TEXT match and TELDANEX match
                        if (this.tSimpleTextResponseStartMatcher.CheckNextByte(ch))
                        {
                            Trace.WriteLine(df.gs.qY());
                            _ProcessTextProtocol(destination, 0, copyLen, this.tSimpleTextResponseStartMatcher);
                            breakSearch = true;
                        }

                        // Break the look after found
                        if (breakSearch)
                        {
                            this._dbg_Status = DBG_Statuses.DBG_WAITING_COMMAND_TERMINATOR;
                            Dbg_NextStatus = DBG_Statuses.DBG_WAITING_COMMAND_TERMINATOR;
                            copyLen = 0;
                        }

                        break;
                }

                this._dbg_Status = Dbg_NextStatus;
            }

            if (copyLen > 0 && this._dbg_Status == DBG_Statuses.DBG_SIMPLE_TEXT_COMMAND)
            {
                this.tCommandBuffer.Append(_DecodeCommandBytes(destination, copyLen, false));
            }

            this._receivedDataBuffer.Clear();
        }
    }
}
