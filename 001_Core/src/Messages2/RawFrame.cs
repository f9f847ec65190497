/*
 * Keeps a frame byte for byte, tries to parse the packet inside it and records whether that
 * worked.
 */
using System;
using System.Collections.Generic;

namespace Messages2
{
    public class RawFrame : Protocol.Frame
    {
        List<Byte> fullFrame = new List<Byte>();
        bool _valid = true;
        public bool GetContent()
        {
           return _valid;
        }
        public RawFrame(Byte[] frame) : base(null)
        {
          fullFrame.AddRange(frame);
          
            try
            {
                // Skips the 3 leading and 2 trailing envelope bytes. A frame shorter than 5 bytes,
                // or a packet that fails to parse, leaves _content null and marks the frame
                // invalid.
                _content = new Packet(fullFrame.GetRange(3, fullFrame.Count-5));
            }
            catch(Exception)
            {
                _valid = false;
            }
        }
        public override void Serialize(List<Byte> data)
        {
            data.AddRange(fullFrame);
        }
    }

}
