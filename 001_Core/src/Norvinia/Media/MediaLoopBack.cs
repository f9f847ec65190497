/*
 * In-memory loopback media that queues bytes handed to WriteToInput in incomingData and returns
 * them through ReadImpl one byte at a time, while WriteImpl appends to a separate outgoingData
 * list. OpenImpl sets the open flag and starts a background thread that raises CONNECTED, polls
 * every millisecond and raises RX_BYTES while incoming bytes wait and a handler is hooked, then
 * raises DISCONNECTED. CloseImpl clears the flag and blocks on isConnThreadDead until that thread
 * has finished. Each list has its own Mutex taken with timed waits, and a timed-out wait makes the
 * call return without touching the data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Norvinia.Conversions;
using Norvinia.Diagnostics;
using System.IO;
using Norvinia.Configuration;

namespace Norvinia.Media
{
//**************************************************
// class MediaLoopBack
//***************************************************
public class MediaLoopBack : IMediaInterface
{
    //constructor
    public MediaLoopBack(Dictionary<string, string> flexParamDictionary)
	{
        // play with connection params - get them from flexParamDictionary
        vcID = FlexSettings.GetWithDefaultValue(flexParamDictionary, df.gs.Ch(), df.gs.RC());
        // Missing keys fall back to the third argument; initString also becomes part of the unique
        // connection id.
        initString = FlexSettings.GetWithDefaultValue(flexParamDictionary, df.gs.Rc(), df.gs.B()); 
        exitString = FlexSettings.GetWithDefaultValue(flexParamDictionary, df.gs.RD(), df.gs.B()); 
        // A non-empty path here makes every WriteImpl call load hex text from that file into the
        // incoming queue.
        readInFile = FlexSettings.GetWithDefaultValue(flexParamDictionary, df.gs.Rd(), df.gs.B()); 
    }
    public override string GetMediaName() {
        return df.gs.kl();
    }
    public override string GetUniqueConnectionId()
    {
        // The id is a fixed prefix plus vcID, extended with a separator and initString only when
        // initString is non-empty.
        string sRes = df.gs.RE() + vcID;
        if(!String.IsNullOrEmpty(initString))
        {
            sRes += df.gs.js() + initString;
        }
        return sRes;
    }
    public override Boolean IsTextHandshakeSelected()
    {
        return false;   // not for LoopBack
    }
    //--------------------------------------------------
    // procedure OpenImpl
    //--------------------------------------------------
    protected override void OpenImpl()
    {
        if(!bMediaOpen)
        {
            var connectionId = df.gs.Re() + vcID;
            try
            {
                // The flag must be set before the thread starts, because ConnThread keeps looping
                // only while bMediaOpen is true.
                this.bMediaOpen = true;  //see we're open!
            }
            catch(Exception)
                {
                    this.bMediaOpen = false;
                    this.thConnThread = null;
                    Trace.Warn(df.gs.RF() + connectionId);
                    throw new Exception(df.gs.Rf() + connectionId);
                }
            //Start Connection Thread
            if(IsOpen())
            {
                // Clears any signal left by an earlier thread run, so CloseImpl waits for this new
                // thread.
                isConnThreadDead.Reset();
                this.thConnThread =new Thread(ConnThread);
                this.thConnThread.Start();
            }
        }
    }   // end of procedure OpenImpl
    //--------------------------------------------------
    // procedure ConnThread
    //--------------------------------------------------
    private void ConnThread()
    {
        isConnThreadDead.Reset();
        Trace.Debug(df.gs.Rg() + GetUniqueConnectionId() + df.gs.RH());
        MakeDelegateCall(eventCode.CONNECTED);
        do
        {
            // Without a hooked handler the flag stays false, so the loop sleeps instead of
            // spinning.
            if(IsEventHandlerHooked)
            {
                // RX_BYTES fires again on every pass while bytes remain queued, so handlers are
                // expected to drain the queue through reads.
                this.bDataAvailable = (incomingData.Count > 0);
                if(this.bDataAvailable)
                {
                    MakeDelegateCall(eventCode.RX_BYTES);
                }
            }
            else
                { this.bDataAvailable = false; }
            // Sleeps only when idle; with data pending the loop re-checks at once.
            if(!this.bDataAvailable)
                Thread.Sleep(1);
        } while(bMediaOpen);
        Trace.Debug(df.gs.Rg() + GetUniqueConnectionId() + df.gs.Rh());
        MakeDelegateCall(eventCode.DISCONNECTED);
        Trace.Debug(df.gs.Rg() + GetUniqueConnectionId() + df.gs.RI());
        // Signalled only after DISCONNECTED has been raised, so CloseImpl returns after handlers
        // have seen the disconnect.
        isConnThreadDead.Set();
        this.thConnThread=null;
    }   // end of procedure ConnThread
    //--------------------------------------------------
    // procedure IsOpen
    // Return if a connection is currently open.
    //--------------------------------------------------
    public override Boolean IsOpen()
    {
        return this.bMediaOpen;
    }   // end of procedure IsOpen
    //--------------------------------------------------
    // procedure WriteImpl
    //--------------------------------------------------
    protected override void WriteImpl(byte[] dataOut, int offset, int count)
    {
        // On a closed media the write is dropped without counting.
        if ( IsOpen())
        {
            this.diagBytesWritten += count;
            if(this.readInFile.Length > 0)
            {
                // The file is read as UTF-8 and converted from hex on every write, so the same
                // bytes are queued again for each write call.
                byte[] inputBytes = TypeConverter.GetBytesFromHexString(File.ReadAllText(this.readInFile, System.Text.Encoding.UTF8));
                WriteToInput(new List<byte>(inputBytes));
            }
            // After 3000 ms without the mutex the bytes are dropped and the caller gets no
            // indication.
            if(!outgoingDataMutex.WaitOne(3000, false))
            {
                return;
            }
            Trace.Bytes(df.gs.Ri() + count.ToString() + df.gs.RJ() + outgoingData.Count.ToString() + df.gs.bN());
            // Copies dataOut from offset for count bytes; for example, offset 2 and count 3 append
            // indexes 2, 3 and 4.
            for (int i = offset; i < offset + count; i++) outgoingData.Add(dataOut[i]);
            Trace.Bytes(df.gs.Rj() + count.ToString() + df.gs.RK() + outgoingData.Count.ToString() + df.gs.bN());
            outgoingDataMutex.ReleaseMutex();
        }
    }   // end of procedure WriteImpl
    //--------------------------------------------------
    // procedure WriteToInput
    // place bytes "dataOut" into the incomingData buffer
    //--------------------------------------------------
    public override int WriteToInput(List<byte> bytes)
    {
        int res = 0;
        // Returns 0 when the mutex is not obtained within 3000 ms, telling the caller nothing was
        // queued.
        if(!incomingDataMutex.WaitOne(3000, false))
        {
            return res;
        }
        Trace.Bytes(df.gs.Rk() + bytes.Count.ToString() + df.gs.RL() + incomingData.Count.ToString() + df.gs.bN());
        incomingData.AddRange(bytes);
        incomingDataMutex.ReleaseMutex();
        res = bytes.Count;
        return res;
    }   // end of procedure WriteToInput
    //--------------------------------------------------
    // procedure ReadImpl
    // return the next chunk of data from Media
    //--------------------------------------------------
    protected override int ReadImpl(byte[] dataIn, int offset, int count)
    {
        int count_out = 0;
        if(IsOpen())
        {
            if(!incomingDataMutex.WaitOne(2000, false))
            {
                return count_out; // timeout at incomingDataMutex
            }
            // An empty queue returns 0 at once without calling ReadByte.
            var lenIncoming = incomingData.Count;
            incomingDataMutex.ReleaseMutex();
            if(lenIncoming == 0)
            {
                return count_out;
            }
            // The loop stops once count bytes are copied, the queue is empty, or ReadByte returns
            // -1; for example, count 4 with 2 bytes queued copies 2 and returns 2.
            int rb = 0;
            do
            {
                rb = ReadByte();
                if(rb >= 0 && rb < 256)
                {
                    dataIn[offset + count_out++] = (byte)(rb);
                }
            } while((count_out < count) && (incomingData.Count > 0) && (rb >= 0));
        }
        return count_out;
    }   // end of procedure ReadImpl
    //--------------------------------------------------
    // procedure ReadByte
    //--------------------------------------------------
    protected int ReadByte()
    {
        int count = -1;
        // The lock serialises concurrent ReadByte callers before they compete for the mutex.
        lock(lo)
        {
            if(IsOpen())
            {
                // A short 100 ms wait; -1 tells ReadImpl that no byte was taken.
                if(!incomingDataMutex.WaitOne(100, false))
                {
                    return -1;  // timeout at incomingDataMutex
                }
                if(incomingData.Count == 0)
                {
                    incomingDataMutex.ReleaseMutex();
                    return -1;
                }
                // Taking from the front keeps bytes in the order WriteToInput queued them.
                count = incomingData[0];
                incomingData.RemoveAt(0);
                incomingDataMutex.ReleaseMutex();
            }
        }
        return count;
    }   // end of procedure ReadByte
    //--------------------------------------------------
    // procedure CloseImpl
    //--------------------------------------------------
    protected override void CloseImpl()
    {
        if(IsOpen())
        {
            Trace.Debug(df.gs.RN() + GetUniqueConnectionId() + df.gs.Rn());
            // The wait happens only when a thread was started, since otherwise nothing would set
            // isConnThreadDead and WaitOne would block indefinitely.
            var waitForThread = (this.thConnThread != null);
            // Clearing the flag is what ends ConnThread's loop.
            this.bMediaOpen = false;
            if(waitForThread)
            {
                isConnThreadDead.WaitOne();
            }
            Trace.Debug(df.gs.RN() + GetUniqueConnectionId() + df.gs.RO());
        }
    }   // end of procedure CloseImpl
    //--------------------------------------------------
    // procedure Apply
    //--------------------------------------------------
    protected override void ApplyMediaImpl(string mediaConnectionString, Dictionary<string, string> flexparamDictionary)
    {
    }   // end of procedure Apply
    //--------------------------------------------------
    // procedure IsDataToReadAvailable
    //--------------------------------------------------
    public override Boolean IsDataToReadAvailable()
    {
        // Always false; consumers learn of data through RX_BYTES events and ReadImpl instead.
        return false;
    }
    // private/protected variables:
    protected Boolean bMediaOpen = false;
    protected Thread thConnThread = null;
    protected Boolean bDataAvailable = false;
    protected int diagBytesWritten = 0;
    // flex:
    private string vcID = df.gs.RC();
    private string initString = df.gs.B();
    private string exitString = df.gs.B();
    protected int iPollTimeOutUs = 3000;
    // flex-like params:....
    protected AutoResetEvent isConnThreadDead = new AutoResetEvent(false);
    /// <summary>
    /// Lock object used only by ReadByte.
    /// </summary>
    protected Object lo = new Object();
    /// <summary>
    /// incomingData is accessed under incomingDataMutex and outgoingData under outgoingDataMutex.
    /// </summary>
    protected Mutex incomingDataMutex = new Mutex(false);
    protected List<Byte> incomingData = new List<Byte>();
    protected Mutex outgoingDataMutex = new Mutex(false);
    protected List<Byte> outgoingData = new List<Byte>();
    protected string readInFile = df.gs.B();
} // end of class MediaLoopBack
} // end of namespace
