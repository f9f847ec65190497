using System.Collections.Generic;
using System.Linq;
using App.Logging;
using Messages;
using Messages2;
using Protocol;
using Xunit;

namespace PatchR.Tests
{
    public class MessagesTests
    {
        private static List<byte> FrameOf(Request request)
        {
            List<byte> data = new List<byte>();
            request.SingleItemIndex().Serialize(data);
            return data;
        }

        [Fact]
        public void A_GET_request_is_serialised_into_an_NMS_frame()
        {
            Request request = new GetRequest(new Address(5), new Address(0x123, 2), new NmsId(1, 772));
            request.SetRequestId(0x1234);

            byte[] frame = FrameOf(request).ToArray();

            // STX, payload length, routing (flags, request id, destination, source, time to live), GETVAL id, CRC-16 of the payload
            byte[] payload = { 0x00, 0x12, 0x34, 0x21, 0x23, 0x00, 0x05, 0xFA, 0x3A, 0x13, 0x04 };
            ushort crc = Crc16.Compute(payload);
            byte[] expected = new byte[] { 0x02, 0x00, (byte)payload.Length }.Concat(payload).Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
            Assert.Equal(expected, frame);
        }

        [Fact]
        public void A_SET_request_with_an_array_command_carries_the_command_before_its_data()
        {
            List<byte> data = new List<byte>();
            new SetValueRequest(new NmsId(1, 772), ProtocolHelper.ArrayCommand.AddNewItem, new byte[] { 0x4E }).Serialize(data);

            Assert.Equal(new byte[] { 4, 0x13, 0x04, 2, 0x4E }, data.Skip(1).ToArray());
        }

        [Theory]
        [InlineData("192.168.1.12/24 ab", ValueBase.DataType.IP_ADDR_ARRAY)]
        [InlineData("10,-10", ValueBase.DataType.RSSI_RECORD_TYPE_2)]
        [InlineData("Route cost A: 100, B: 200, hops: 3", ValueBase.DataType.PRROUTE_ARRAY)]
        public void A_value_is_parsed_back_from_the_text_it_is_shown_as(string text, ValueBase.DataType type)
        {
            byte[] buf = ValueBase.ParseValue(text, type);

            Assert.Equal(text, ValueBase.FormatValue(buf, type).TrimEnd('\0'));
        }

        [Fact]
        public void An_exact_copy_of_a_text_transaction_keeps_its_devices_and_operation()
        {
            Transaction3 source = new Transaction3();
            source.Content.SetOperation("get");
            source.Content.SetOperation("set");
            source.Content.SetFromDevice("5");
            source.Content.SetToDevice("7");

            Transaction3 copy = new Transaction3(source, true);

            Assert.Equal(new[] { "set", "5", "7" }, new[] { copy.Content.GetOperation(), copy.Content.GetFromDevice(), copy.Content.GetToDevice() });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A_VALUE_frame_is_parsed_back_and_a_wrong_checksum_is_rejected(bool corrupt)
        {
            Packet sent = new Packet(new RoutingHeader(new Address(0x123, 2), new Address(5), 0x1235), new ValueMessage(new NmsId(1, 772), new byte[] { 0x4E, 0x58 }));
            List<byte> frame = new List<byte>();
            new Frame(sent).Serialize(frame);
            if (corrupt)
            {
                frame[frame.Count - 1] ^= 0xFF;
            }
            List<byte> buffer = new List<byte> { 0x55, 0x02 };
            buffer.AddRange(frame);

            List<Packet> received = new List<Packet>();
            FrameParser.ParseFrames(buffer, received, "test");

            if (corrupt)
            {
                Assert.Empty(received);
                return;
            }
            Packet packet = Assert.Single(received);
            Assert.Empty(buffer);
            Assert.Equal(0x1235, packet.GetRouting().GetRequestId());
            Assert.Equal("291.2", packet.GetSourceAddress().ToDottedString());
            ValueMessage value = Assert.IsType<ValueMessage>(packet.GetCommand());
            Assert.Equal("1.772", value.Id().FormatId());
            Assert.Equal(new byte[] { 0x4E, 0x58 }, value.Data().ToArray());
        }

        [Theory]
        [InlineData("OOK", 1)]
        [InlineData("OKxOK", 2)]
        [InlineData("OxK", 0)]
        public void The_response_matcher_finds_its_bytes_in_the_stream(string stream, int matches)
        {
            ByteSequenceMatcher matcher = new ByteSequenceMatcher(new byte[] { (byte)'O', (byte)'K' });

            Assert.Equal(matches, stream.Count(c => matcher.MatchNextByte((byte)c)));
        }

        [Fact]
        public void The_response_matcher_keeps_the_part_of_a_broken_match_that_starts_it_again()
        {
            ByteSequenceMatcher matcher = new ByteSequenceMatcher(new byte[] { (byte)'A', (byte)'A', (byte)'B' });

            Assert.Equal(1, "AAAB".Count(c => matcher.MatchNextByte((byte)c)));
        }

        [Theory]
        [InlineData("flags=nr,mc", 0x30)]
        [InlineData("flags=sendmode, 4", 0x11)]
        [InlineData("flags:noresponse,unknown", 0x20)]
        [InlineData("get flags=nr,mc", 0x30)]
        [InlineData("nothing", 0x00)]
        public void Routing_flags_are_parsed_from_their_names(string text, int flags)
        {
            Request request = new GetRequest(new Address(5), new Address(7), new NmsId(1, 772));

            Assert.Equal(flags, request.ParseFlags(text));
            Assert.Equal(flags, FrameOf(request)[3]);
        }
    }
}
