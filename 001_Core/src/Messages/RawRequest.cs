/*
 * Wraps a byte frame that is already built as a request. The bytes are kept untouched for sending,
 * and a packet is parsed from them where possible for display; no route or command of its own is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Messages
{
    public class RawRequest : Request
    {
        public RawRequest(Byte[] frame)
        {
            _trFrame = new Messages2.RawFrame(frame);
        }

        public RawRequest(ref Protocol.Transaction transaction, Byte[] frame)
        {
            CopyFrom(ref transaction);
            _trFrame = new Messages2.RawFrame(frame);
        }

        public RawRequest(ref Protocol.DataItemList items, Byte[] frame)
        {
            AddDataItems(ref items);
            _trFrame = new Messages2.RawFrame(frame);
        }

        public override string ToString2()
        {
            string text = string.Empty;
            // If the frame parsed into a packet, it is formatted like any other request. Otherwise
            // the raw bytes are shown as dash-separated hex after a label, e.g. 02-00-0A.
            if (((Messages2.RawFrame)_trFrame).GetContent())
            {
                text = Protocol.FrameParser.FormatMessage(_trFrame.GetContent());
            }
            else
            {
                List<Byte> data = new List<Byte>();
                _trFrame.Serialize(data);
                text = App.Text.StringTable.LookupString2252() + BitConverter.ToString(data.ToArray());
            }
            return text;
        }
    }
}
