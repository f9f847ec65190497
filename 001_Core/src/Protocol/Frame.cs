/*
 * Wraps a packet in the wire envelope: a start byte, the packet length, the packet bytes and a
 * checksum over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Protocol
{
    public class Frame
    {
        protected Messages2.Packet _content;

        public const byte StartOfText = 0x02; //starts sent message

        public Messages2.Packet GetContent()
        {
            return _content;
        }

        public void SetContent(Messages2.Packet content)
        {
            _content = content;
        }

        public Frame (Messages2.Packet content)
        {
            _content = content;
        }


        /// <summary>
        /// The length counts only the packet bytes and is taken before the checksum is appended.
        /// Example: a 20-byte packet yields the start byte, length 20, the 20 bytes, then the
        /// checksum. Lengths over 65535 wrap in the ushort cast.
        /// </summary>
        public virtual void Serialize(List<Byte> data)
        {
            data.Clear();

            _content.Serialize(data);

            ushort length = (ushort)(data.Count);

            data.AddRange(App.Logging.ByteOrder.Convert(App.Logging.Checksum.Compute(data.ToArray())));

            data.Insert(0, StartOfText);
            data.InsertRange(1, App.Logging.ByteOrder.Convert(length));

        }
    }
}
