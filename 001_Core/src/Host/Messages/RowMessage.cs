using System;
using App.Logging;
using App.Text;

namespace Messages
{
    /// <summary>
    /// Get, Set and Insert commands require an Index
    /// </summary>
    /// <seealso cref="App.Logging.ValueBase" />
    public class RowMessage : ValueBase
    {
        private byte _id;
        protected TableRow _row;
        private ushort _index;

        public byte ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public ushort Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public RowMessage(byte id, TableRow row) :
            base(ValueBase.DataType.NONE, null, StringTable.GetString2())
        {
            _id = id;
            _index = row.GetIndex();
            _row = row;
        }

        public override string GetText()
        {
            return StringTable.ItemIdLabel() + _id.ToString() + StringTable.IndexLabel() + _index.ToString();
        }

        public override void SetText(string str)
        {
            throw new NotSupportedException();
        }

        public override byte[] GetBytes()
        {
            byte[] payload = _row.GetItemBytes();

            byte[] tmp = new byte[3 + payload.Length];

            tmp[0] = _id;
            ByteOrder.UInt16ToBytes(_index).CopyTo(tmp, 1);
            payload.CopyTo(tmp, 3);

            return tmp;
        }
    }

    /// <summary>
    /// Add commands do not require an index
    /// </summary>
    /// <seealso cref="Messages.RowMessage" />
    public class CompactRowMessage : RowMessage
    {
        public CompactRowMessage(byte messageType, TableRow row) :
            base(messageType, row)
        {
        }

        public override byte[] GetBytes()
        {
            byte[] payload = _row.GetItemBytes();

            byte[] tmp = new byte[1 + payload.Length];
            tmp[0] = this.ID;
            payload.CopyTo(tmp, 1);
            return tmp;
        }
    }


    public class SingleByteMessage : ValueBase
    {
        private byte _id;

        public SingleByteMessage(byte messageType) :
            base(ValueBase.DataType.NONE, null, StringTable.GetString2())
        {
            _id = messageType;
        }

        public override string GetText()
        {
            return StringTable.ResetIdLabel() + _id.ToString();
        }

        public override void SetText(string str)
        {
            throw new NotSupportedException();
        }

        public override byte[] GetBytes()
        {
            return new byte[] { _id };
        }
    }

    public class IndexedMessage : ValueBase
    {
        private byte _id;
        private ushort _index;

        public byte ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public ushort Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public IndexedMessage(byte id, ushort index) :
            base(ValueBase.DataType.NONE, null, StringTable.GetString2())
        {
            _id = id;
            _index = index;
        }

        public override void SetText(string str)
        {
            throw new NotSupportedException();
        }

        public IndexedMessage(byte[] content) :
            base(ValueBase.DataType.NONE, null, StringTable.GetString2())
        {
            _id = content[0];
            _index = ByteOrder.BytesToUInt16(BitConverter.GetBytes(BitConverter.ToUInt16(content, 1)));
        }

        public override string GetText()
        {
            return StringTable.ItemIdLabel() + _id.ToString() + StringTable.IndexLabel() + _index.ToString();
        }

        public override byte[] GetBytes()
        {
            byte[] content = new byte[3];
            content[0] = _id;
            ByteOrder.UInt16ToBytes(_index).CopyTo(content, 1);
            return content;
        }
    }
}
