using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Logging;
using App.Text;
using Conversions;
using Messages;
using Messages2;
using Protocol;
using Xunit;

namespace PatchR.Tests
{
    public class NmsTests
    {
        private static Dictionary<string, string> Registers()
        {
            return new Dictionary<string, string>
            {
                { StringTable.MasterObjectId(), "SIM-0001" },
                { StringTable.DeviceIdObjectId(), "PKG-7" },
                { StringTable.LookupString1021(), "NX-200" },
            };
        }

        private static string Read(DeviceClient client, string id)
        {
            string error;
            return Encoding.UTF8.GetString(client.ReadNamedRegisterChecked(id, false, false, out error).ToArray());
        }

        // Writes NMS frames with their last checksum byte flipped
        private class CorruptingSocket : SocketMedia
        {
            public CorruptingSocket(int port) : base(MediaTypeParser.ParseParameters("host=127.0.0.1;port=" + port + ";"))
            {
            }

            protected override void WriteImpl(byte[] buf, int offset, int len)
            {
                if (buf[offset] == 0x02)
                {
                    buf[offset + len - 1] ^= 0xFF;
                }
                base.WriteImpl(buf, offset, len);
            }
        }

        [Fact]
        public void DeviceClient_reads_and_writes_a_named_register_of_the_device()
        {
            using (StandIn device = StandIn.OnTcp(Registers()))
            {
                DeviceClient client = new DeviceClient();
                client.ConnectSession(MediaTypeParser.CreateConnection(device.TcpConnectionString), false);

                Assert.Equal("PKG-7", Read(client, StringTable.DeviceIdObjectId()));
                client.WriteNamedRegister(StringTable.DeviceIdObjectId(), BinaryText.Utf8ToHex("PKG-8"), false);
                Assert.Equal("PKG-8", client.ReadDeviceIdText());
                client.Disconnect();
            }
        }

        [Theory]
        [InlineData(false, "9.999", "ERROR_UNSUPPORTED_ID")]
        [InlineData(true, "1.770", "ERROR_PROTOCOL_ERR")]
        public void DeviceClient_reports_an_error_reply_and_a_frame_with_a_wrong_checksum(bool corrupt, string id, string error)
        {
            using (StandIn device = StandIn.OnTcp(Registers()))
            {
                DeviceClient client = new DeviceClient();
                client.ConnectSession(corrupt ? new CorruptingSocket(device.Port) : MediaTypeParser.CreateConnection(device.TcpConnectionString), false);

                Exception thrown = Assert.ThrowsAny<Exception>(() => Read(client, id));
                Assert.Contains(error, thrown.Message);
                client.Disconnect();
            }
        }

        [Fact]
        public void SerialConnection_reads_a_register_over_a_pty_pair()
        {
            using (StandIn device = StandIn.OnPty(Registers()))
            {
                DeviceClient client = new DeviceClient();
                client.ConnectSession(MediaTypeParser.CreateConnection(device.SerialConnectionString), false);

                Assert.Equal("SIM-0001", Read(client, StringTable.MasterObjectId()));
                client.Disconnect();
            }
        }

        // The bridge counts the values of a read-all only: its handler listens only while that read runs
        [Fact]
        public void ViewModelBridge_reads_a_value_by_id_without_counting_it_as_read_all()
        {
            using (StandIn device = StandIn.OnTcp(Registers()))
            {
                ConnectionBase connection = MediaTypeParser.CreateConnection(device.TcpConnectionString);
                ViewModelBridge bridge = new ViewModelBridge(connection, (NmsClient)ProtocolParser.CreateProtocolInstance(StringTable.DefaultProtocol()), new NmsDatabase());
                ValueBaseWorker values = new ValueBaseWorker();

                bridge.RunGetOneById(new Address(0), new Address(0), values, (NmsId)StringTable.DeviceIdObjectId());

                Assert.Equal("PKG-7", Encoding.UTF8.GetString(values.GetItem((NmsId)StringTable.DeviceIdObjectId()).DevValue.GetBytes()));
                Assert.Equal(0, bridge._counter);
                connection.Disconnect();
            }
        }

        [Fact]
        public void TryHandshake_wakes_the_device_and_reads_its_model()
        {
            using (StandIn device = StandIn.OnTcp(Registers()))
            {
                string error, model;
                int baudrate;
                bool found = new DeviceClient().TryHandshake(MediaTypeParser.CreateConnection(device.TcpConnectionString), false, out error, out model, out baudrate);

                Assert.True(found, error);
                Assert.Equal("NX-200", model);
                Assert.Equal(38400, baudrate);
            }
        }

        [Theory]
        [InlineData("norvinia_nmsg1p2:", typeof(NmsClient))]
        [InlineData("nmsg1p2:trntmo=300;errmode=1", typeof(NmsClient))]
        [InlineData("transp:", typeof(TransparentProtocol))]
        [InlineData("textprotocol:", typeof(TextProtocol))]
        [InlineData("modbus:", null)]
        public void ProtocolParser_builds_the_named_protocol_with_its_settings(string text, Type type)
        {
            if (type == null)
            {
                Assert.ThrowsAny<Exception>(() => ProtocolParser.CreateProtocolInstance(text));
                return;
            }
            ProtocolBase protocol = ProtocolParser.CreateProtocolInstance(text);

            Assert.IsType(type, protocol);
            if (text.Contains("trntmo"))
            {
                Assert.Equal(300, ((NmsClient)protocol).GetTrnTimeoutMs());
                Assert.Equal(1, ((NmsClient)protocol).GetErrorFrameHandleMode());
            }
        }

        private static List<byte> FrameBytes(RoutingHeader routing, Command command)
        {
            List<byte> data = new List<byte>();
            new Frame(new Packet(routing, command)).Serialize(data);
            return data;
        }

        [Fact]
        public void FrameParser_takes_a_frame_by_its_crc_and_drops_one_with_a_wrong_checksum()
        {
            List<byte> good = FrameBytes(new RoutingHeader(new Address(1), new Address(2), 8), new ValueMessage((NmsId)"1.772", new byte[] { 0x41 }));
            List<byte> bad = new List<byte>(good);
            bad[bad.Count - 1] ^= 0xFF;
            List<byte> buffer = bad.Concat(good).ToList();
            List<Packet> packets = new List<Packet>();

            FrameParser.ParseFrames(buffer, packets, "test");

            ushort crc = Crc16.Compute(good.GetRange(3, good.Count - 5).ToArray());
            Assert.Equal(new byte[] { (byte)(crc >> 8), (byte)crc }, good.GetRange(good.Count - 2, 2).ToArray());
            Assert.Single(packets);
            Assert.Equal(8, packets[0].GetRouting().GetRequestId());
            Assert.Equal(new byte[] { 0x41 }, ((ValueMessage)packets[0].GetCommand()).Data().ToArray());
        }

        // The engine takes a VALUE as the answer of the request whose id + 1 it carries; any other ends in the timeout
        [Theory]
        [InlineData(1, true)]
        [InlineData(3, false)]
        public void NmsClient_matches_replies_to_the_request_by_request_id(int idStep, bool answered)
        {
            NmsClient nms = (NmsClient)ProtocolParser.CreateProtocolInstance(StringTable.DefaultProtocol() + "trntmo=300");
            nms.SetDefaultSendFunction(delegate (object source, List<byte> data)
            {
                List<Packet> sent = new List<Packet>();
                FrameParser.ParseFrames(new List<byte>(data), sent, "test");
                RoutingHeader routing = new RoutingHeader(sent[0].GetRouting());
                routing.SwapAddresses();
                routing.SetRequestId((ushort)(routing.GetRequestId() + idStep));
                nms.PushReceivedBytes(FrameBytes(routing, new ValueMessage((NmsId)"1.772", new byte[] { 7 })));
            });
            Request request = new GetRequest(new Address(0), new Address(0), (NmsId)"1.772");

            Response response = (Response)nms.BeginTransaction(1, request);

            Assert.Equal(answered, ((ResponseMessage)response).OtherTransaction());
            Assert.Equal(answered ? StringTable.GetString2() : StringTable.GetString37(), response.OptErrorText);
            Assert.Equal(answered ? 1 : 0, response.GetResponses().Count);
        }

        [Fact]
        public void NmsClient_acknowledges_a_request_of_the_device_and_hands_it_on()
        {
            NmsClient nms = (NmsClient)ProtocolParser.CreateProtocolInstance(StringTable.DefaultProtocol());
            List<Packet> sent = new List<Packet>();
            object handed = null;
            nms.SetDefaultSendFunction(delegate (object source, List<byte> data) { FrameParser.ParseFrames(new List<byte>(data), sent, "test"); });
            nms.SetProcessingHandler(delegate (ProtocolBase.IO_Event ioEvent, ProtocolBase caller, object item)
            {
                if (ioEvent == ProtocolBase.IO_Event.RECEIVE_TRN_ITEM) handed = item;
            });

            nms.PushReceivedBytes(FrameBytes(new RoutingHeader(new Address(5), new Address(0), 40), new GetValueRequest((NmsId)"1.650")));

            AckMessage ack = (AckMessage)sent.Single().GetCommand();
            Assert.Equal(FrameKinds.FrameKind.GETVAL, ack.AckCommand);
            Assert.Equal(FrameKinds.AckStatus.ACK_OK, ack.AckType());
            Assert.Equal(40, sent[0].GetRouting().GetRequestId());
            Assert.Equal(5, (ushort)sent[0].GetDestAddress());
            Assert.IsAssignableFrom<Request>(handed);
        }
    }
}
