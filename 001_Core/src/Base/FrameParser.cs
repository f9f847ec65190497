/*
 * Cuts packets out of a receive buffer in which each frame is an STX byte (0x02), a two-byte
 * payload length, the payload and a two-byte checksum of the payload. ParseFrames lists STX
 * candidates and hands each to TryParseFrame. It rescans after every success because the caller's
 * buffer is trimmed in place, and bytes of an incomplete frame stay in it for the next call. The
 * other methods render packets and routing headers as text.
 */
namespace Protocol {
	using App.Logging;
	using App.Text;
	using Messages2;
	using System;
	using System.Collections.Generic;


	public static class FrameParser
	{
		/// <summary>
		/// Framing overhead: STX (1) + length (2) + checksum (2).
		/// </summary>
		private const int MCL				= 5;
		private const int MAX_PAYLOAD_LEN	= 4096;


		private static bool IsStx(byte value) {
			return (value == 0x02 /* STX */);
		}

		/// <summary>
		/// Returns every 0x02 index in ascending order by restarting FindIndex one past each hit;
		/// payload bytes equal to 0x02 show up too, so each candidate must be validated.
		/// </summary>
		private static List<int> FindStxPositions(List<byte> dataFrame) {
			bool bFound = false;
			int  iStart = 0;
			List<int> iRes = new List<int>();
			do {
				int ind = dataFrame.FindIndex( iStart, IsStx );
				if(( bFound = (ind >= 0) )) {
					iRes.Add( ind );
					iStart = ind + 1;
				}
			} while( bFound );

			return iRes;
		}



		public static void ParseFrames(List<byte> dataBuffer, List<Packet> outList, string sPrefix) {
			List<int> iRes = FindStxPositions( dataBuffer );

			if(iRes.Count > 0) {
				Logger.LogDebug( StringTable.LookupString1057() + sPrefix + StringTable.LookupString1058() + dataBuffer.Count.ToString() + StringTable.LookupString1059() + iRes.Count.ToString() + StringTable.LookupString1060() );

				// A failing candidate is skipped; if none succeeds the buffer is kept whole so a
				// later call with more bytes can complete the frame.
				foreach(int iSTX in iRes) {
					if(TryParseFrame( iSTX, dataBuffer, outList, sPrefix )) {
						Logger.LogDebug( StringTable.LookupString1057() + sPrefix + StringTable.LookupString1061() + dataBuffer.Count.ToString() );
						// The removal made the STX indices stale, so scanning restarts on the
						// shortened buffer, recursing once per decoded frame.
						ParseFrames( dataBuffer, outList, sPrefix );
						return;
					}
				}
			}
			else {
				Logger.LogDebug( StringTable.LookupString1057() + sPrefix + StringTable.LookupString1062() + dataBuffer.Count.ToString() + StringTable.LookupString1063() + dataBuffer.Count.ToString() + StringTable.GetString182() );
				// No byte can start a frame, so all are dropped.
				dataBuffer.Clear();
			}
		}




		public static bool TryParseFrame(int iSTX, List<byte> dataBuffer, List<Packet> outList, string sPrefix) {
			bool bRes = false;

			// 1 - STX
			// 2 - Length
			// N - Payload
			// 2 - Checksum

			if(iSTX + MCL < dataBuffer.Count) {

				ushort iPayloadLength = ByteConverter.ToUInt16( dataBuffer.GetRange( iSTX + 1, 2 ).ToArray() );
				int    iFrameLength   = iPayloadLength + MCL;

				// Payload must be 6 to 4096 bytes and the whole frame must be buffered; e.g. STX
				// at 0 with length 10 gives a 15-byte frame, payload at 3..12 and checksum at
				// 13..14.
				if(iPayloadLength <= MAX_PAYLOAD_LEN && iPayloadLength > 5 && iSTX + iFrameLength <= dataBuffer.Count) { 
					ushort iFrameChecksum = ByteConverter.ToUInt16( dataBuffer.GetRange( iSTX + iFrameLength - 2, 2 ).ToArray() );
					ushort iCalculatedCheck = Checksum.Compute( dataBuffer.GetRange( iSTX + 3, iPayloadLength ).ToArray() );

					Logger.LogDebug( StringTable.LookupString1064() + sPrefix + StringTable.LookupString1065() + iPayloadLength.ToString() + StringTable.LookupString1066() + iSTX.ToString() + StringTable.LookupString1067() + iFrameLength.ToString() + StringTable.LookupString1068() + dataBuffer.Count.ToString() + StringTable.LookupString1069() + iFrameChecksum.ToString() + StringTable.LookupString1070() + iCalculatedCheck.ToString() );

					if(iFrameChecksum == iCalculatedCheck) {
						outList.Add( new Packet( dataBuffer.GetRange( iSTX + 3, iPayloadLength ) ) );

						int iResetRemoveRange = iSTX + iFrameLength;
						Logger.LogDebug( StringTable.LookupString1064() + sPrefix + StringTable.LookupString1071() + iResetRemoveRange.ToString() + StringTable.GetString11() );

						// Removing from 0 rather than from iSTX also discards any bytes before
						// this frame.
						dataBuffer.RemoveRange( 0, iResetRemoveRange );
						bRes = true;
					}
					else
						Logger.LogWarn( StringTable.LookupString1072() + sPrefix + StringTable.LookupString1073() + iPayloadLength.ToString() + StringTable.LookupString1066() + iSTX.ToString() + StringTable.LookupString1067() + iFrameLength.ToString() + StringTable.LookupString1068() + dataBuffer.Count.ToString() + StringTable.LookupString1069() + iFrameChecksum.ToString() + StringTable.LookupString1070() + iCalculatedCheck.ToString() );
				}
				else {
					Logger.LogDebug( StringTable.LookupString1064() + sPrefix + StringTable.LookupString1074() + dataBuffer.Count.ToString() + StringTable.LookupString1075() + iSTX.ToString() + StringTable.LookupString1068() + dataBuffer.Count.ToString() );
				}
			}
			else {
				Logger.LogDebug( StringTable.LookupString1064() + sPrefix + StringTable.LookupString1076() + dataBuffer.Count.ToString() + StringTable.LookupString1075() + iSTX.ToString() + StringTable.LookupString1068() + dataBuffer.Count.ToString() );
			}

			return bRes;
		}



		public static void PrintMessage(Packet data) {
			Console.WriteLine( FormatMessage(data) );
		}

		public static string FormatMessage(Packet data) {
			string s = FormatRequest( data.GetRouting() );
			string v = data.GetCommand().ToString();
			return s + StringTable.GetString8() + v;
		}



		public static void PrintPacket(Command data) {
			Console.Write( data.ToString() );
		}

		public static void PrintRequest(RoutingHeader data) {
			Console.Write( FormatRequest(data) );
		}

		/// <summary>
		/// Gives source and destination in dotted form followed by the request ID formatted with a
		/// table-supplied format string.
		/// </summary>
		public static string FormatRequest(RoutingHeader data) {
			return data.GetSourceAddress().ToDottedString() + StringTable.LookupString1077() + data.GetDestAddress().ToDottedString() + StringTable.LookupString1078() + data.GetRequestId().ToString( StringTable.LookupString850() );
		}
	}
}
