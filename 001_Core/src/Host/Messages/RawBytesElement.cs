using System;
using System.Collections.Generic;
using System.Text;
using App.Logging;
using App.Text;

namespace Messages
{
    public class RawBytesElement : PayloadElement
    {
        protected List<byte> _byteList = new List<byte>();

        public RawBytesElement(byte[] memorymap, int offset)
        {
            for (int n = offset; n < memorymap.Length; n++)
            {
                _byteList.Add(memorymap[n]);
            }
        }

        public override int Length
        {
            get
            {
                return _byteList.Count;
            }
        }

        public override string ToDisplayText
        {
            get
            {
                return StringTable.RawFieldsLabel() + BitConverter.ToString(_byteList.ToArray());
            }
        }

        public override byte[] Serialize
        {
            get
            {
                return _byteList.ToArray();
            }
        }
    }

    public class ByteSequenceElement : RawBytesElement
    {
        public ByteSequenceElement(byte[] memorymap, int offset) : base(memorymap, offset) { }

        public override string ToDisplayText
        {
            get
            {
                string s = StringTable.ByteListLabel();
                foreach (byte b in _byteList)
                {
                    s += StringTable.GetString8() + b;
                }
                return s;
            }
        }
    }


    public class MacFlagElement : PayloadElement
    {
        private ushort _rmac;
        private byte _flag;

        public MacFlagElement(ushort reserveMultiAccess, byte flag)
        {
            _rmac = reserveMultiAccess;
            _flag = flag;
        }

        public MacFlagElement(byte[] buff, int offset)
        {
            _rmac = ByteOrder.BytesToUInt16(BitConverter.GetBytes(BitConverter.ToUInt16(buff, offset)));
            _flag = buff[offset + 2];
        }

        public override int Length
        {
            get
            {
                return 3;
            }
        }

        public override string ToDisplayText
        {
            get
            {
                return StringTable.MacLabel() + (_rmac.ToString()) + StringTable.FlagLabel() + ((_flag == 1) ? StringTable.EnabledText() : StringTable.DisabledText());
            }
        }

        public override byte[] Serialize
        {
            get
            {
                byte[] memorymap = new byte[Length];
                ByteOrder.UInt16ToBytes(_rmac).CopyTo(memorymap, 0);
                memorymap[2] = _flag;

                return memorymap;
            }
        }
    }


    public class ModulationElement : PayloadElement
    {
        private byte _modulation;
        private byte _channelWidth;

        public ModulationElement(byte m, byte c)
        {
            _modulation = m;
            _channelWidth = c;
        }

        public ModulationElement(byte[] buff, int offset)
        {
            _modulation = buff[offset];
            _channelWidth = buff[offset + 1];
        }

        public override int Length
        {
            get
            {
                return 2;
            }
        }

        public override string ToDisplayText
        {
            get
            {
                return StringTable.ModulationLabel() + _modulation.ToString() + StringTable.ChannelWidthLabel() + _channelWidth.ToString();
            }
        }

        public override byte[] Serialize
        {
            get
            {
                return new byte[] { _modulation, _channelWidth };
            }
        }
    }

    public class NetworkAddressElement : PayloadElement
    {
        private uint _ipAddr;
        private byte _cidr;
        private byte _mode;
        private uint _gateway;
        private char[] _dev = new char[8];

        public NetworkAddressElement(byte[] buff, int offset)
        {
            _ipAddr = ByteOrder.BytesToUInt32(BitConverter.GetBytes(BitConverter.ToUInt32(buff, offset)));
            _cidr = buff[offset + 4];
            _mode = buff[offset + 5];
            if (_mode == 1)
            {
                _gateway = ByteOrder.BytesToUInt32(BitConverter.GetBytes(BitConverter.ToUInt32(buff, offset + 6)));
            }
            else
            {
                Array.Copy(buff, offset + 6, _dev, 0, 8);
            }
        }

        public NetworkAddressElement(uint ip, byte cidr, uint gw)
        {
            _ipAddr = ip;
            _cidr = cidr;
            _gateway = gw;
            _mode = 1;
        }

        private NetworkAddressElement(uint ip, byte cidr, byte[] devFace)
        {
            _ipAddr = ip;
            _cidr = cidr;
            Array.Copy(devFace, _dev, _dev.Length);
            _mode = 0;
        }

        public override int Length
        {
            get
            {
                return 14;
            }
        }

        public override string ToDisplayText
        {
            get
            {
                string str = StringTable.IpLabel() + (_ipAddr.ToString()) + StringTable.CidrLabel() + (_cidr.ToString()) + StringTable.ModeLabel() + (_mode.ToString());
                string mode = (_mode == 1) ? StringTable.GatewayLabel() + (_gateway.ToString()) : StringTable.DeviceLabel() + new string(_dev);
                return str + mode;
            }
        }

        public override byte[] Serialize
        {
            get
            {
                byte[] memorymap = new byte[Length];
                ByteOrder.UInt32ToBytes(_ipAddr).CopyTo(memorymap, 0);
                memorymap[4] = _cidr;
                memorymap[5] = _mode;
                if (_mode == 1)
                {
                    ByteOrder.UInt32ToBytes(_gateway).CopyTo(memorymap, 6);
                }
                else
                {
                    for (int n = 0; n < _dev.Length; n++)
                    {
                        memorymap[6 + n] = (byte)_dev[n];
                    }
                }

                return memorymap;
            }
        }
    }

    public class DeviceNameElement : PayloadElement
    {
        private uint _ipAddr;
        private byte _cidr;
        private string _device;

        public DeviceNameElement(uint i, byte c, string d)
        {
            _ipAddr = i;
            _cidr = c;
            _device = d;
        }

        public DeviceNameElement(byte[] buff, int offset)
        {
            _ipAddr = ByteOrder.BytesToUInt32(BitConverter.GetBytes(BitConverter.ToUInt32(buff, offset)));
            _cidr = buff[offset + 4];
            _device = Encoding.ASCII.GetString(buff, offset + 5, buff.Length - offset - 5);
        }

        public override int Length
        {
            get
            {
                return 5 + _device.Length;
            }
        }

        public override string ToDisplayText
        {
            get
            {
                return StringTable.DeviceIpLabel() + (_ipAddr.ToString()) + StringTable.CidrLabel() + (_cidr.ToString()) + StringTable.DeviceNameLabel() + _device;
            }
        }

        public override byte[] Serialize
        {
            get
            {
                byte[] memorymap = new byte[Length];
                ByteOrder.UInt32ToBytes(_ipAddr).CopyTo(memorymap, 0);
                memorymap[4] = _cidr;
                Encoding.ASCII.GetBytes(_device).CopyTo(memorymap, 5);
                return memorymap;
            }
        }
    }
}
