// Device stand-in (stubs/): the device's bootloader, the byte exchange of the installer's flash path.
//
//   "ATDNLD..." (text, in any mode)      -> the device enters its bootloader: ACK
//   in programming mode: "ATBLOCK?\r"    -> the supported block-size codes ("7,8", option --block-sizes) or "ERROR"
//                        "ATBLOCK=n\r"   -> "BLOCK OK" when n is supported (a block is then 2^(n-7) * 132 bytes), else "ERROR"
//   in the bootloader:   0x05, 0x48      -> ACK
//                        0x58 0x01 i c   -> erase sector i, c = 0xA7 - i (i = 0xFF, c = 0xA8: the end of erasing): ACK, else NAK
//                        0x43            -> start of the image: ACK
//                        0x50 data cs    -> a block (0x50 + data + cs = 0 modulo 256): ACK and its data kept, else NAK;
//                                           data ending in 55 AA 55 AA is the last block: the image is written to
//                                           the file of option --image and the device restarts its application.
// ACK is 0x06, NAK 0x15. Option --damage-block n flips a bit of the n-th block (from 1) as it arrives, as line noise would.
// Option --recovery 1: the device's application does not run. The device hangs and answers nothing until the wake
// bytes ('+') restart it; its bootloader is up 2.5 s after the last one and answers no NMS frame before the programming
// mode. A written image makes the application run again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public partial class Device
    {
        public const string DownloadCommand = "ATDNLD", BlockSizeQuery = "ATBLOCK?", BlockSizeCommand = "ATBLOCK=";
        public const byte AckByte = 0x06, NakByte = 0x15, BlockStart = 0x50;
        private static readonly byte[] EndMarker = { 0x55, 0xAA, 0x55, 0xAA };

        private bool _download;
        private bool _receiving;
        private int _blockSize = 132;
        private int _blocks;
        private readonly List<byte> _image = new List<byte>();
        private bool _recovery = Program.Options.ContainsKey("recovery");
        private DateTime _restarted = DateTime.MaxValue;

        partial void TakeBootloaderBytes(List<byte> input, ref int consumed)
        {
            string text = Encoding.ASCII.GetString(input.ToArray());
            if (_recovery && !BootloaderMode && DateTime.Now < _restarted)
            {
                if (input[0] == WakeByte)
                {
                    Console.WriteLine("recovery: restarting");
                    _restarted = DateTime.Now.AddMilliseconds(2500);
                }
                consumed = 1;
            }
            else if (_recovery && !BootloaderMode && input[0] == Stx)
            {
                int length = input.Count < 3 ? int.MaxValue : ((input[1] << 8) | input[2]) + 5;
                consumed = input.Count < length ? 0 : length;
            }
            else if (text.StartsWith(DownloadCommand, StringComparison.Ordinal) || (DownloadCommand.StartsWith(text, StringComparison.Ordinal) && !_download))
            {
                consumed = text.Length < DownloadCommand.Length ? 0 : TakeDownloadCommand(input);
            }
            else if (BootloaderMode && !_download && (text.StartsWith("ATBLOCK", StringComparison.Ordinal) || "ATBLOCK".StartsWith(text, StringComparison.Ordinal)))
            {
                int end = text.IndexOf('\r');
                consumed = end < 0 ? 0 : end + 1;
                if (end >= 0)
                {
                    AnswerBlockSize(text.Substring(0, end));
                }
            }
            else if (_download)
            {
                consumed = _receiving ? TakeBlock(input) : TakeCommand(input);
            }
        }

        private int TakeDownloadCommand(List<byte> input)
        {
            int used = DownloadCommand.Length;
            while (used < input.Count && input[used] >= 0x20 && input[used] < 0x7F)
            {
                used++;
            }
            while (used < input.Count && (input[used] == '\r' || input[used] == '\n'))
            {
                used++;
            }
            Console.WriteLine("bootloader download");
            BootloaderMode = _download = true;
            Send(new[] { AckByte });
            return used;
        }

        private void AnswerBlockSize(string command)
        {
            string[] supported = (Program.Options.ContainsKey("block-sizes") ? Program.Options["block-sizes"] : "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            if (command == BlockSizeQuery)
            {
                SendText(supported.Length > 0 ? string.Join(",", supported) : "ERROR");
            }
            else if (command.StartsWith(BlockSizeCommand, StringComparison.Ordinal) && supported.Contains(command.Substring(BlockSizeCommand.Length)))
            {
                _blockSize = (1 << (int.Parse(command.Substring(BlockSizeCommand.Length)) - 7)) * 132;
                SendText("BLOCK OK");
            }
            else
            {
                SendText("ERROR");
            }
        }

        private int TakeCommand(List<byte> input)
        {
            switch (input[0])
            {
                case 0x05:
                case 0x48:
                    Console.WriteLine("bootloader 0x" + input[0].ToString("X2"));
                    Send(new[] { AckByte });
                    return 1;
                case 0x58:
                    if (input.Count < 4)
                    {
                        return 0;
                    }
                    bool valid = input[1] == 0x01 && (input[2] == 0xFF ? input[3] == 0xA8 : input[3] == (byte)(0xA7 - input[2]));
                    Console.WriteLine("bootloader erase " + input[2] + (valid ? "" : " refused"));
                    Send(new[] { valid ? AckByte : NakByte });
                    return 4;
                case 0x43:
                    Console.WriteLine("bootloader start");
                    _image.Clear();
                    _blocks = 0;
                    _receiving = true;
                    Send(new[] { AckByte });
                    return 1;
                default:
                    return -1;
            }
        }

        private int TakeBlock(List<byte> input)
        {
            if (input[0] != BlockStart)
            {
                return -1;
            }
            int length = input.Count;
            bool last = length >= 6 && length < _blockSize + 2 && (length - 6) % 132 == 0 && input.Skip(length - 5).Take(4).SequenceEqual(EndMarker) && Sum(input, length) == 0;
            if (!last && length < _blockSize + 2)
            {
                return 0;
            }
            length = last ? length : _blockSize + 2;
            _blocks++;
            if (Program.Options.TryGetValue("damage-block", out string damaged) && int.Parse(damaged) == _blocks)
            {
                input[1] ^= 0x01;
            }
            if (Sum(input, length) != 0)
            {
                Console.WriteLine("bootloader block " + _blocks + " refused");
                Send(new[] { NakByte });
                return length;
            }
            _image.AddRange(input.GetRange(1, length - (last ? 6 : 2)));
            Send(new[] { AckByte });
            if (last)
            {
                Console.WriteLine("bootloader image " + _image.Count + " bytes");
                if (Program.Options.ContainsKey("image"))
                {
                    File.WriteAllBytes(Program.Options["image"], _image.ToArray());
                }
                BootloaderMode = _download = _receiving = _recovery = false;
                _blockSize = 132;
            }
            return length;
        }

        private static int Sum(List<byte> input, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += input[i];
            }
            return sum & 0xFF;
        }
    }
}
