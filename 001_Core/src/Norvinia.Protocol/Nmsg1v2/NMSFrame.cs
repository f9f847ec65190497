/*
 * Turns a received byte stream into decoded messages and messages back into bytes. A frame is a
 * 0x02 marker, a two-byte content length, the content, and a two-byte CRC over the content;
 * NMSFrame.GetData writes that layout and NMSFrameUtil.CheckPacket reads it. The content is eight
 * routing bytes followed by command bytes, and NMSRequestID hands out even request IDs whose
 * replies use the next odd value.
 */
using System;
using System.Collections.Generic;
using Norvinia.Cryptography;
using Norvinia.Conversions;
using Norvinia.Diagnostics;

namespace Norvinia.Protocol.Nmsg1v2 {
  public static class NMSFrameUtil {
    // checks if the byte is a valid frame start marker
    private static bool isFrameBeginning(byte b) {
      return (b == 0x02);
    } /* isFrameBeginning */

    /// <summary>
    /// Collects every offset holding 0x02, including ones inside payloads or checksums, so each
    /// candidate must be verified.
    /// </summary>
    private static List <int> findAllMarkerPositions(List<byte> bytes) {
      bool markerFound = false;
      int nextStartPos = 0;
      List<int> positions = new List<int>();
      do
      {
        int foundAt = bytes.FindIndex(nextStartPos, isFrameBeginning);
        markerFound = (foundAt >= 0);
        if (markerFound)
        {
          positions.Add(foundAt);
          nextStartPos = foundAt + 1;
        }
      }
      while (markerFound) ;
      return positions;
    } /* findAllMarkerPositions */

    /// <summary>
    /// Parses as many complete frames as the buffer holds, appending them to l. With no marker at
    /// all the whole buffer is dropped; if markers exist but none yields a valid frame, the bytes
    /// are kept for a later call with more data.
    /// </summary>
    public static void HandleIncomingData(List<byte> buffer, List<NMSContent> l, string containerCallerDataId)
    {
      List<int> positions = findAllMarkerPositions(buffer);
      if (positions.Count > 0) {
        Trace.Debug("container " + containerCallerDataId + "; Found frame markers [" + buffer.Count.ToString() + "]: " + positions.Count.ToString() + " times.");
        foreach (int pos in positions) {
          if (CheckPacket(pos, buffer, l, containerCallerDataId))
          {
            Trace.Debug("container " + containerCallerDataId + "; Found valid packet, total still [" + buffer.Count.ToString());
            // CheckPacket removed bytes, so the stored positions are stale; the search restarts on
            // the shortened buffer instead of continuing the loop.
            HandleIncomingData(buffer, l, containerCallerDataId);
            return;
          }
        /* for each frame marker position */
        }
      }
      else {
        Trace.Debug("container " + containerCallerDataId + "; No frame markers found in [" + buffer.Count.ToString() + "], clearing " + buffer.Count.ToString() + " bytes...");
        buffer.Clear();
      }
    } /* HandleIncomingData */

    /// <summary>
    /// On success appends the decoded content and removes everything from the buffer start through
    /// the frame end, including any bytes before pos; on any failure the buffer is left untouched.
    /// </summary>
    public static bool CheckPacket(int pos, List<byte> buffer, List<NMSContent> l, string containerCallerDataId) {
      bool success = false;
      if (pos + 5 < buffer.Count) {
        UInt16 length = ByteConverter.FromNetData(buffer.GetRange(pos + 1, 2).ToArray());
        // Adds the marker, two length bytes and two CRC bytes. Example: length 10 gives a 15-byte
        // frame whose CRC sits at pos+13 and pos+14.
        Int32 packetLength = length + 5;
        // Lengths over 4096 or of 5 and below are rejected, and the whole frame must already be in
        // the buffer.
        if (length <= 4096 && length > 5 && (pos + packetLength <= buffer.Count) ) {
          UInt16 expectedChecksum = ByteConverter.FromNetData(buffer.GetRange(pos + packetLength - 2, 2).ToArray());
          // The CRC covers only the content bytes, not marker, length or the CRC itself.
          UInt16 computedChecksum = Hash.CountNMSCRC(buffer.GetRange(pos + 3, length).ToArray());
          Trace.Debug("container " + containerCallerDataId + "; Checking packet [length:" + length.ToString() + "] starting at " + pos.ToString() + " (total packet length " + packetLength.ToString() + " , got " + buffer.Count.ToString() + " bytes); checksums expected: " + expectedChecksum.ToString() + ", computed: " + computedChecksum.ToString());
          if (expectedChecksum == computedChecksum) {
            l.Add( new NMSContent(buffer.GetRange(pos + 3, length)));
            Int32 drainCnt = pos + packetLength;
            Trace.Debug("container " + containerCallerDataId + "; Draining " + drainCnt.ToString() + " bytes.");
            buffer.RemoveRange(0, drainCnt);
            success = true;
          }
          else
          {
            Trace.Warn("container " + containerCallerDataId + "; Received packet with invalid checksum [length:" + length.ToString() + "] starting at " + pos.ToString() + " (total packet length " + packetLength.ToString() + " , got " + buffer.Count.ToString() + " bytes); checksums expected: " + expectedChecksum.ToString() + ", computed: " + computedChecksum.ToString());
          }
        }
        else {
          Trace.Debug("container " + containerCallerDataId + "; No enough data in buffer [length:" + buffer.Count.ToString() + "] to take a message at " + pos.ToString() + " , got " + buffer.Count.ToString());
        }
      }
      else {
        Trace.Debug("container " + containerCallerDataId + "; No enough data [length:" + buffer.Count.ToString() + "] to take a message at " + pos.ToString() + " , got " + buffer.Count.ToString());
      }
      return success;
    } /* CheckPacket */

    public static string toString(NMSContent m) {
      string destStr = toString(m.RoutingData);
      string commandStr = m.Command.ToString();
      return destStr + " " + commandStr;
    } /* toString(NMSMessage) */

    /// <summary>
    /// Both addresses use station.subunit form and the request ID is four lowercase hex digits, so
    /// 42 gives "#002a".
    /// </summary>
    public static string toString(NMSRoutingData r) {
      return r.Source.ToSubUnitString() + "->" + r.Destination.ToSubUnitString () + " #" + r.RequestID.ToString("x4");
    } /* toString */
  } /* NMSFrameUtil */




  /// <summary>
  /// Packs a 12-bit station address in the low bits and a 4-bit subunit in the top four bits of one
  /// 16-bit value.
  /// </summary>
  public class NMSAddress {
    private UInt16 m_addr;

    private void setSubunit(byte subAddr) {
      // ORs the bits in, so the top four bits must already be clear; the string constructor masks
      // them first.
      m_addr |= (UInt16)((subAddr & 0x0F) << 12);
    }


    public UInt16 GetSubunit ( ){ return (UInt16)((m_addr & 0xF000) >> 12); }
    public ushort GetStationAddress() { return (UInt16)(m_addr & 0x0FFF); }

    public NMSAddress(UInt16 addr) { m_addr = addr; }

    /// <summary>
    /// Fixed names are replaced by numeric literals, a leading dot gets the default station
    /// prepended, and text is split at the first dot. If the parts parse as 5 and 3, the stored
    /// value is 0x3005; without a dot the parsed number is cast whole to 16 bits.
    /// </summary>
    public NMSAddress(string str) {
      UInt16 sub = 0;
      string ss = str.Trim().ToLower();
      if (ss == "osa") ss = "0x41153";
      else if (ss == "osas") ss = "0x41152";
      // "osam" and "osas" are replaced before "osa" because "osa" is a prefix of both.
      ss = ss.Replace("osam", "0x041151");
      ss = ss.Replace("osas", "0x041152");
      ss = ss.Replace("osa", "0x041153");
      int i = ss.IndexOf('.');
      if (i == 0)
      { //starts with dot
        ss = "0x041153" + ss;
        i = ss.IndexOf('.');
      }
      if (i >= 0) {
        m_addr = (UInt16)TypeConverter.FlexParseInt(ss.Substring(0, i));
        sub = (UInt16)TypeConverter.FlexParseInt(ss.Substring(i + 1));
        m_addr &= 0x0FFF;
        setSubunit((byte)sub);
      }
      else {
        m_addr = (ushort)TypeConverter.FlexParseInt(ss);
      }
    } /*NMSAddress constructor*/

    public string ToSubUnitString() {
      return GetStationAddress().ToString() + "." + GetSubunit().ToString();
    } /*toString*/

    /// <summary>
    /// A zero subunit is omitted, so 0x0005 prints "5" while ToSubUnitString prints "5.0".
    /// </summary>
    public override string ToString() {
      if (GetSubunit() == 0) {
        return GetStationAddress().ToString();
      }
      else {
        return ToSubUnitString();
      }
    } /*toString*/

    public bool Equals(NMSAddress cmp) {
      if (cmp.m_addr == this.m_addr) {
        return true;
      }
      return false;
    }

    public static implicit operator NMSAddress (ushort src) {
      return new NMSAddress(src);
    }

    public static implicit operator ushort(NMSAddress src) {
      return src.m_addr;
    }

    public static implicit operator NMSAddress (string src) {
      return new NMSAddress(src);
    }
  } /*NMSAddress*/
	/// <summary>
	/// Request IDs are always even, from 2 to 65534, and GetResponse turns one into the odd ID its
	/// reply carries.
	/// </summary>
	public class NMSRequestID {
	  private UInt16 m_requestID;

    static Random rnd = new Random((int)DateTime.Now.Millisecond);
    UInt16 nextVal            = 2;
    
    private object syncObj = new object();

    public NMSRequestID(bool doRandomize) {
      m_requestID++;
      if (doRandomize) { Randomize(); }
    } /* NMSRequestID constructor (Random) */

    public UInt16 Randomize()
    {
      lock (syncObj)
      {
        nextVal = getRandom();
      }
      return IncrementAndGet();
    } /* Randomize */

    /// <summary>
    /// rnd.Next() % 65533 lies in 0..65532, and subtracting num % 2 keeps it even, so the result is
    /// at most 65532.
    /// </summary>
    private UInt16 getRandom()
    {
      int num;
      lock (rnd) { num = rnd.Next() % 65533; }
      num -= num % 2;
      return (UInt16)num;
    }

    public UInt16 IncrementAndGet() {
      return getInc();
    } /* IncrementAndGet */

    public static UInt16 GetResponse(UInt16 req)
    { //expects an even number
      return (UInt16)(req + 1);
    }

    /// <summary>
    /// Tracing the wrap: 65532 becomes 65534; the next call sees 65534 &gt;= 65533, resets to 0 and
    /// returns 2.
    /// </summary>
    private UInt16 getInc()
    {
      UInt16 x = 0;
      lock (syncObj)
      {
        if (nextVal >= 65533)
          nextVal = 0;
        nextVal += 2;
        x = nextVal;
      }
      return x;
    }
  } /*NMSRequestID*/
	/// <summary>
	/// Holds the eight routing bytes in wire order: controller byte, request ID, destination,
	/// source (two bytes each), then a priority byte that defaults to 250.
	/// </summary>
	public class NMSRoutingData {

    byte m_remoteCtlr;
		NMSAddress m_destAddr;
		NMSAddress m_srcAddr;
		UInt16 m_reqID;
    byte m_pri = 250;

    public ushort RequestID { get { return m_reqID; } set { m_reqID = value; } }
    public NMSAddress Destination { get { return m_destAddr; } }
    public NMSAddress Source { get { return m_srcAddr; } }
    public void ForceSrcAddress(NMSAddress s) { m_srcAddr = s; }
    public void ForceDestAddress(NMSAddress s) { m_destAddr = s; }

    public NMSRoutingData(NMSAddress src, NMSAddress dest)
    {
      m_destAddr = dest;
      m_srcAddr = src;
      m_reqID = 2;
    }

    /// <summary>
    /// The two NMSAddress references are shared with orig, not cloned; ForceSrcAddress and
    /// ForceDestAddress replace references rather than mutating them.
    /// </summary>
    public NMSRoutingData(NMSRoutingData orig)
    {
        m_remoteCtlr = orig.m_remoteCtlr;
        m_reqID = orig.m_reqID;
        m_destAddr = orig.m_destAddr;
        m_srcAddr = orig.m_srcAddr;
        m_pri = orig.m_pri;
    } /* copy constructor */

    public void Reverse() {
      NMSAddress tmp = m_destAddr;
      m_destAddr = m_srcAddr;
      m_srcAddr = tmp;
    } /* Reverse */


		public NMSRoutingData(List <byte> src) {
			m_remoteCtlr = src [0];
			m_reqID = ByteConverter.FromNetData (src.GetRange (1, 2).ToArray ());
			m_destAddr = (NMSAddress) ByteConverter.FromNetData (src.GetRange (3, 2).ToArray ());
			m_srcAddr = (NMSAddress) ByteConverter.FromNetData (src.GetRange (5, 2).ToArray ());
      m_pri = src[7];
		}

    public void GetData(List <byte> dest)
    {
			dest.Add(m_remoteCtlr);
			dest.AddRange(ByteConverter.ToNetData(m_reqID));
			dest.AddRange(ByteConverter.ToNetData(m_destAddr));
			dest.AddRange(ByteConverter.ToNetData(m_srcAddr));
      dest.Add (m_pri);
		}
	}

  public class NMSFrame
  {
    protected NMSContent _content;

    public NMSContent Content { get { return _content; } }

    public NMSFrame  (NMSContent c) {
      _content    = c;
    }

		/// <summary>
		/// Writes the content, records its length, appends the CRC over those bytes, then inserts
		/// marker and length at the front. The length must be taken before the CRC is added, or it
		/// would count those two bytes.
		/// </summary>
		public virtual void GetData(List <byte> dest) {
			dest.Clear();
			_content.GetData(dest);
			UInt16 pLength = (UInt16) dest.Count;
			dest.AddRange(ByteConverter.ToNetData(Hash.CountNMSCRC(dest.ToArray())));
      dest.Insert(0, 0x02);
      dest.InsertRange(1, ByteConverter.ToNetData(pLength));
		}
  }
  public class NMSContent : IProtocolFrame
  {
    private NMSRoutingData m_routingData;
    private NMSCommand m_command;
    private int m_arrayIdx = -1; 
    private int m_protoOpt = 0;

    public NMSRoutingData RoutingData { get { return m_routingData; } }
    public NMSCommand Command { get { return m_command; } }
    public int ArrIdx { get { return m_arrayIdx; } set { m_arrayIdx = value; } }
    public int ProtoOpt { set { m_protoOpt = value; } }
    private int m_protoOptPar;
    public int ProtoOptPar { set { m_protoOptPar = value; } }

    /// <summary>
    /// Setting From or To replaces the address inside the shared NMSRoutingData, so every holder of
    /// that object sees the change.
    /// </summary>
    public NMSAddress From { get { return m_routingData.Source; } set { m_routingData.ForceSrcAddress(value); } }
    public NMSAddress To { get { return m_routingData.Destination; } set { m_routingData.ForceDestAddress(value); } }

		public NMSContent(NMSRoutingData r, NMSCommand c) {
      _Init();
			m_routingData = r;
			m_command = c;
		}
	
	public NMSContent(List <byte> m) {
      _Init();
			m_routingData = new NMSRoutingData(m.GetRange(0, 8));
			m_command = NMSCommandFactory.BuildNMSCommand(m.GetRange(8, (m.Count - 8)));
		}

    protected void _Init() { m_arrayIdx = -1; }

		/// <summary>
		/// Appends without clearing; NMSFrame.GetData clears dest beforehand.
		/// </summary>
		public void GetData(List <byte> dest) {
      m_routingData.GetData(dest);
			m_command.GetData(dest);
		}
  }
}
