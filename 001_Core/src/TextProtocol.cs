using System.Collections.Generic;
using System.Text;

namespace Protocol
{
    /// <summary>
    /// Text protocol (server side): every received line is a text transaction, handed to the connection;
    /// a transaction sent through it goes out as its text line.
    /// </summary>
    public class TextProtocol : ProtocolBase
    {
        private StringBuilder _commandBuffer = new StringBuilder();
        private Decoder _utf8Decoder = Encoding.UTF8.GetDecoder();

        public TextProtocol(Dictionary<string, string> settings)
        {
        }

        public override string GetProtocolName()
        {
            return App.Text.StringTable.LookupString894();
        }

        public override bool IsMultiFrameSupported()
        {
            return true;
        }

        public override void ProcessReceivedBuffer()
        {
            byte[] received = _receivedDataBuffer.ToArray();
            char[] decoded = new char[_utf8Decoder.GetCharCount(received, 0, received.Length)];
            _utf8Decoder.GetChars(received, 0, received.Length, decoded, 0);
            _commandBuffer.Append(decoded);
            _receivedDataBuffer.Clear();
            string text = _commandBuffer.ToString();
            int end;
            while ((end = text.IndexOf('\n')) >= 0)
            {
                string line = text.Substring(0, end).Trim();
                text = text.Substring(end + 1);
                if (line.Length > 0)
                {
                    InvokeProcessingHandler(IO_Event.RECEIVE_TRN_ITEM, new Transaction3(line));
                }
            }
            _commandBuffer.Clear().Append(text);
            IO_Done();
        }

        public override Transaction BeginTransaction(int tid, Transaction workitem)
        {
            Transaction3 text = workitem.RelatedTextItem();
            if (text != null)
            {
                List<byte> data = new List<byte>(Encoding.UTF8.GetBytes(text.SerializeFrame(false) + '\n'));
                Transaction.SendDataHandler send = workitem.GetSendDataHandler() ?? _defaultSendFunc;
                if (send != null)
                {
                    send(workitem, data);
                }
            }
            workitem.DoneOK = true;
            return null;
        }
    }
}
