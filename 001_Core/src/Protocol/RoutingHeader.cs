/*
 * Holds the 8-byte routing header of a packet: flags, request id, destination and source addresses
 * and time to live, in that order on the wire. It can be built from addresses, copied from another
 * header or parsed from bytes, and AppendTo writes the same layout back. Single flag bits are set
 * by name through the string-to-bit table in GetFlagBit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Protocol
{
    public class RoutingHeader
    {
        /// <summary>
        /// Zero unless set, since the address constructors do not assign it.
        /// </summary>
        Byte _flags;

        /// <summary>
        /// Matches AppendTo: 1 flag byte + 2 id + 2 destination + 2 source + 1 ttl = 8.
        /// </summary>
        public const int Lenght = 8;
        /// <summary>
        /// As bit masks, RF_WAIT is bit 0, RF_MULTICAST bit 4 and RF_REQRES bit 5.
        /// </summary>
        public enum RoutingFlags
        {
            RF_WAIT = 1,
            RF_MULTICAST = 0x10,
            RF_REQRES = 0x20,
        }
        public byte GetFlags()
        {
            return _flags;
        }
        public void SetFlags(Byte flags)
        {
            _flags = flags;
        }
        Address _daddr;
        Address _saddr;
        /// <summary>
        /// 0xFA (250) for headers built from addresses; the byte constructor reads this value from
        /// the data instead.
        /// </summary>
        Byte _ttl = 0xFA;//byte 1 time to live

        ushort _reqId = 0; //2 bytes request id

        public Address GetDestAddress()
        {
            return _daddr;
        }
        public Address GetSourceAddress()
        {
            return _saddr;
        }
        public ushort GetRequestId()
        {
            return _reqId;
        }
        public void SetRequestId(ushort requestId)
        {
            _reqId = requestId;
        }
        public byte GetTimeToLive()
        {
            return _ttl;
        }
        public void SetTimeToLive(Byte ttl)
        {
            _ttl = ttl;
        }
        public void SetSourceAddress(Address address)
        {
            _saddr = address;
        }

        public void SetDestAddress(Address address)
        {
            _daddr = address;

        }

        /// <summary>
        /// Uses request id 2 unless SetRequestId or the three-argument constructor supplies
        /// another.
        /// </summary>
        public RoutingHeader(Address source, Address dest)
        {
            _daddr = dest;
            _saddr = source;
            _reqId = 2;
        }
        /// <summary>
        /// Copies all five fields into a separate header, so later changes to one header's fields
        /// do not touch the other's.
        /// </summary>
        public RoutingHeader(RoutingHeader other)
        {
            _flags = other._flags;
            _reqId = other._reqId;
            _daddr = other._daddr;
            _saddr = other._saddr ;
            _ttl = other._ttl;
        }
        /// <summary>
        /// Exchanges source and destination in place; request id, flags and ttl stay as they are.
        /// </summary>
        public void SwapAddresses()
        {
            Address t = _daddr;
            _daddr = _saddr;
            _saddr = t;
        }

        /// <summary>
        /// Lets the caller choose the request id; flags stay 0.
        /// </summary>
        public RoutingHeader(Address source, Address dest, ushort requestId)
        {
            _daddr = dest;
            _saddr = source;
            _reqId = requestId;
        }


        /// <summary>
        /// Reads the layout written by AppendTo; needs at least 8 bytes, and extra bytes are
        /// ignored. The two-byte fields go through ByteOrder.Convert in both directions, so reading
        /// and writing agree on byte order.
        /// </summary>
        public RoutingHeader (List<Byte> data)
        {
            _flags = data[0];
            _reqId = App.Logging.ByteOrder.Convert(data.GetRange(1, 2).ToArray());
            _daddr = (Address)App.Logging.ByteOrder.Convert(data.GetRange(3, 2).ToArray());
            _saddr = (Address)App.Logging.ByteOrder.Convert(data.GetRange(5, 2).ToArray());

            _ttl = data[7];
        }

        /// <summary>
        /// Appends rather than replaces, so Packet.Serialize can follow it with the command bytes.
        /// </summary>
        public void AppendTo(List<Byte> data)
        {
            data.Add(_flags);
            data.AddRange(App.Logging.ByteOrder.Convert(_reqId));
            data.AddRange(App.Logging.ByteOrder.Convert((ushort)_daddr));
            data.AddRange(App.Logging.ByteOrder.Convert((ushort)_saddr));
            data.Add(_ttl);
        }

        /// <summary>
        /// Returns the same byte as GetFlags; WriteFlags likewise matches SetFlags.
        /// </summary>
        public Byte ReadFlags()
        {
            return _flags;
        }
        public void WriteFlags(Byte flags)
        {
            _flags = flags;
        }

        /// <summary>
        /// Maps a flag name, trimmed and lowercased, to a bit number 0..7. The first eight cases
        /// name bits 0 to 7 in order, and the later cases are aliases for bits 0, 5 and 4. Each
        /// case compares the looked-up string after the hash matches. Any unknown name or hash
        /// collision returns 0, so it acts on bit 0.
        /// </summary>
        private int GetFlagBit(string name)
        {
            int bit = 0;

            string key = name.Trim().ToLower();
            switch (Conversions.FnvHash.Fnv1aHash(key))
            {
                case 890022063:
                    if (key == App.Text.StringTable.GetCachedText392())
                    {
                        bit = 0;
                    }
                    break;
                case 873244444:
                    if (key == App.Text.StringTable.GetCachedText651())
                    {
                        bit = 1;
                    }
                    break;
                case 923577301:
                    if (key == App.Text.StringTable.LookupString1087())
                    {
                        bit = 2;
                    }
                    break;
                case 906799682:
                    if (key == App.Text.StringTable.LookupString1088())
                    {
                        bit = 3;
                    }
                    break;
                case 822911587:
                    if (key == App.Text.StringTable.LookupString1089())
                    {
                        bit = 4;
                    }
                    break;
                case 806133968:
                    if (key == App.Text.StringTable.LookupString1090())
                    {
                        bit = 5;
                    }
                    break;
                case 856466825:
                    if (key == App.Text.StringTable.LookupString1091())
                    {
                        bit = 6;
                    }
                    break;
                case 839689206:
                    if (key == App.Text.StringTable.GetString304())
                    {
                        bit = 7;
                    }
                    break;
                case 600304936:
                    if (key == App.Text.StringTable.LookupString1098())
                    {
                        bit = 0;
                    }
                    break;
                case 1146230589:
                    if (key == App.Text.StringTable.LookupString1101())
                    {
                        bit = 0;
                    }
                    break;
                case 3400518026:
                    if (key == App.Text.StringTable.LookupString1099())
                    {
                        bit = 0;
                    }
                    break;
                case 2514962474:
                    if (key == App.Text.StringTable.LookupString1100())
                    {
                        bit = 0;
                    }
                    break;
                case 1478006829:
                    if (key == App.Text.StringTable.LookupString1093())
                    {
                        bit = 5;
                    }
                    break;
                case 1194739065:
                    if (key == App.Text.StringTable.LookupString1095())
                    {
                        bit = 5;
                    }
                    break;
                case 1025285009:
                    if (key == App.Text.StringTable.LookupString1092())
                    {
                        bit = 5;
                    }
                    break;
                case 2665122402:
                    if (key == App.Text.StringTable.LookupString1094())
                    {
                        bit = 5;
                    }
                    break;
                case 269537153:
                    if (key == App.Text.StringTable.LookupString1011())
                    {
                        bit = 4;
                    }
                    break;
                case 1714300801:
                    if (key == App.Text.StringTable.LookupString1097())
                    {
                        bit = 4;
                    }
                    break;
                case 3219225114:
                    if (key == App.Text.StringTable.LookupString1096())
                    {
                        bit = 4;
                    }
                    break;
            }
            return bit;
        }

        /// <summary>
        /// Sets or clears one bit and returns the whole flag byte; a null or empty name changes
        /// nothing. Example: flags 0x01 with a name mapping to bit 5 and value true gives 0x21;
        /// false for the same name then gives 0x01 again.
        /// </summary>
        public Byte SetFlag(string name, bool value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return _flags;
            }
            int bit = GetFlagBit(name);
            if (value)
            {
                _flags |= (Byte)(1 << bit);
            }
            else
            {
                _flags &= (Byte)~(1 << bit);
            }

            return _flags;
        }

    }
}
