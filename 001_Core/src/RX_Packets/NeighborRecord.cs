/*
 * Holds one neighbour entry as a 5-byte payload element: two 16-bit values followed by a quality
 * byte. Serialize and the byte-array constructor use the same layout through ByteOrder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Logging;

namespace Messages
{
    public class NeighborRecord : PayloadElement
    {
        public const int DataSize = 5; //size for the serialized object
        private UInt16 _neighbor;
        private UInt16 _remote;
        private byte _quality;

        public override int Length
        {
            get { return DataSize; }
        }
        public NeighborRecord(UInt16 _neighbor, UInt16 _remote, byte _quality) //constructor
        {
            this._neighbor = _neighbor;
            this._remote = _remote;
            this._quality = _quality;
        }

        /// <summary>
        /// Reads five bytes starting at dataOffset; a buffer with fewer than five bytes from there
        /// throws.
        /// </summary>
        public NeighborRecord(byte[] _data, int dataOffset) //constructor for deserialization
        {
            // The BitConverter round trip yields the same two bytes at this offset, so the value
            // is ByteOrder's reading of those bytes. This matches the ByteOrder.ToBytes writes in
            // Serialize.
            _neighbor = ByteOrder.ToUInt16(BitConverter.GetBytes(BitConverter.ToUInt16(_data, dataOffset)));
            _remote = ByteOrder.ToUInt16(BitConverter.GetBytes(BitConverter.ToUInt16(_data, dataOffset + 2)));
            _quality = _data[dataOffset + 4];
        }

        public override String ToDisplayText
        {
            get { return "nei=" + _neighbor.ToString() + " rem=" + _remote.ToString() + " qua=" + _quality.ToString(); }
        }

        public override byte[] Serialize
        {
            get
            {
            // A new 5-byte array per call: neighbour at 0 to 1, remote at 2 to 3, quality at 4.
            byte[] _data = new byte[Length];
            ByteOrder.ToBytes(_neighbor).CopyTo(_data, 0);
            ByteOrder.ToBytes(_remote).CopyTo(_data, 2);
            _data[4] = _quality;
            return _data;
            }
        }


    }
}
