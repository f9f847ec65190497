// Device stand-in (stubs/): the device side of the NMS1v2 protocol and of the text handshake.
//
// NMS1v2 frame: STX(0x02) LEN(2) PAYLOAD(LEN) CRC(2), numbers high byte first, CRC-16/CCITT
// (polynomial 0x1021, seed 0xFFFF) over the payload. Payload: routing(8) = flags, request id(2),
// destination(2), source(2), time to live; then the command:
//   GETVAL 0x3A id(2) | SETVAL 0x45 len(1) id(2) data | VALUE 0x4D len(1) id(2) data
//   ACK 0x22 command ackType(0x01 = OK) | ERROR 0x2B command code(2)
// A request is acknowledged with its own request id and routing; its VALUE or ERROR carries the
// request id + 1 and the addresses swapped. A register id is group << 12 | number ("1.772").
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DeviceStandIn
{
    public partial class Device
    {
        public const byte Stx = 0x02;
        public const byte Ack = 0x22, Error = 0x2B, GetVal = 0x3A, SetVal = 0x45, Value = 0x4D;
        public const ushort ErrorUnsupportedId = 4, ErrorProtocol = 5;

        // The device's command texts: the wake command starts the programming mode (the bootloader);
        // a command the device does not know, the wake command in programming mode included, gets UnknownReply.
        public const string WakeCommand = "ATPROG", WakeReply = "PROG OK", UnknownReply = "UNKNOWN COMMAND";
        public const byte WakeByte = (byte)'+';

        public readonly Dictionary<ushort, byte[]> Registers;
        public bool BootloaderMode;
        private readonly List<byte> _input = new List<byte>();
        private Action<byte[]> _send;

        public Device(Dictionary<ushort, byte[]> registers)
        {
            Registers = registers;
        }

        /// <summary>
        /// Register file: one "group.number = value" a line, '#' starts a comment; a value is text
        /// (its UTF-8 bytes) or, after "hex:", hex bytes.
        /// </summary>
        public static Dictionary<ushort, byte[]> LoadRegisters(string path)
        {
            Dictionary<ushort, byte[]> registers = new Dictionary<ushort, byte[]>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("#") || equals < 0)
                {
                    continue;
                }
                string value = line.Substring(equals + 1).Trim();
                registers[ParseId(line.Substring(0, equals).Trim())] = value.StartsWith("hex:") ? Convert.FromHexString(value.Substring(4).Replace(" ", "")) : Encoding.UTF8.GetBytes(value);
            }
            return registers;
        }

        public static ushort ParseId(string id)
        {
            string[] parts = id.Split('.');
            return (ushort)((ushort.Parse(parts[0]) << 12) | ushort.Parse(parts[1]));
        }

        public static ushort Crc16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte value in data)
            {
                crc ^= (ushort)(value << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Takes bytes from the line; the answers go out through send
        /// </summary>
        public void Receive(byte[] data, int count, Action<byte[]> send)
        {
            lock (this)
            {
                _send = send;
                for (int i = 0; i < count; i++)
                {
                    _input.Add(data[i]);
                }
                while (_input.Count > 0)
                {
                    // The bytes go to the bootloader exchange first (Bootloader.cs implements TakeBootloaderBytes and
                    // looks at BootloaderMode): it sets consumed to the number of bytes it took, to 0 while it waits
                    // for more, and leaves -1 when the bytes are no bootloader command.
                    int consumed = -1;
                    TakeBootloaderBytes(_input, ref consumed);
                    if (consumed == 0)
                    {
                        return;
                    }
                    if (consumed > 0)
                    {
                        _input.RemoveRange(0, consumed);
                        continue;
                    }
                    int used = _input[0] == Stx ? TakeFrame() : _input[0] == WakeByte ? 1 : TakeLine();
                    if (used == 0)
                    {
                        return;
                    }
                    _input.RemoveRange(0, used);
                }
            }
        }

        partial void TakeBootloaderBytes(List<byte> input, ref int consumed);

        public void Send(byte[] data)
        {
            _send(data);
        }

        public void SendText(string text)
        {
            Console.WriteLine("reply " + text);
            Send(Encoding.ASCII.GetBytes(text + "\r\n"));
        }

        private int TakeLine()
        {
            int end = _input.FindIndex(b => b == '\r' || b == '\n');
            int stx = _input.IndexOf(Stx);
            if (end < 0 || (stx >= 0 && stx < end))
            {
                return stx > 0 ? stx : (_input.Count > 256 ? _input.Count : 0);
            }
            string line = Encoding.ASCII.GetString(_input.GetRange(0, end).ToArray()).Trim();
            if (line == WakeCommand && !BootloaderMode)
            {
                BootloaderMode = true;
                SendText(WakeReply);
            }
            else if (line.Length > 0)
            {
                SendText(UnknownReply);
            }
            return end + 1;
        }

        private int TakeFrame()
        {
            if (_input.Count < 3)
            {
                return 0;
            }
            int length = (_input[1] << 8) | _input[2];
            if (length < 9 || length > 4096)
            {
                return 1;
            }
            if (_input.Count < length + 5)
            {
                return 0;
            }
            byte[] payload = _input.GetRange(3, length).ToArray();
            if (((_input[length + 3] << 8) | _input[length + 4]) != Crc16(payload))
            {
                Console.WriteLine("bad checksum");
                Reply(payload, 1, Error, payload[8], (byte)(ErrorProtocol >> 8), (byte)ErrorProtocol);
                return length + 5;
            }
            byte command = payload[8];
            if (command == Ack || command == Value || command == Error)
            {
                return length + 5;
            }
            int idAt = command == SetVal ? 10 : 9;
            if ((command != GetVal && command != SetVal) || payload.Length < idAt + 2)
            {
                Reply(payload, 1, Error, command, (byte)(ErrorProtocol >> 8), (byte)ErrorProtocol);
                return length + 5;
            }
            ushort id = (ushort)((payload[idAt] << 8) | payload[idAt + 1]);
            Console.WriteLine((command == GetVal ? "GET " : "SET ") + (id >> 12) + "." + (id & 0xFFF));
            Reply(payload, 0, Ack, command, 0x01);
            if (!Registers.ContainsKey(id))
            {
                Reply(payload, 1, Error, command, (byte)(ErrorUnsupportedId >> 8), (byte)ErrorUnsupportedId);
                return length + 5;
            }
            if (command == SetVal)
            {
                Registers[id] = payload[12..Math.Max(12, Math.Min(payload.Length, 10 + payload[9]))];
            }
            List<byte> value = new List<byte> { Value, (byte)(Registers[id].Length + 2), (byte)(id >> 8), (byte)id };
            value.AddRange(Registers[id]);
            Reply(payload, 1, value.ToArray());
            return length + 5;
        }

        /// <summary>
        /// Sends a frame answering the request payload: an ACK (idStep 0) keeps the request's routing,
        /// a reply (idStep 1) carries the next request id and the swapped addresses
        /// </summary>
        private void Reply(byte[] request, int idStep, params byte[] command)
        {
            ushort requestId = (ushort)(((request[1] << 8) | request[2]) + idStep);
            List<byte> payload = new List<byte> { request[0], (byte)(requestId >> 8), (byte)requestId };
            if (idStep == 0)
            {
                payload.AddRange(request[3..7]);
            }
            else
            {
                payload.AddRange(new byte[] { request[5], request[6], request[3], request[4] });
            }
            payload.Add(request[7]);
            payload.AddRange(command);
            ushort crc = Crc16(payload.ToArray());
            List<byte> frame = new List<byte> { Stx, (byte)(payload.Count >> 8), (byte)payload.Count };
            frame.AddRange(payload);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            Send(frame.ToArray());
        }
    }
}
