using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App.Text;
using Messages2;
using Protocol;
using Xunit;

namespace PatchR.Tests
{
    public class MediaTests
    {
        // The media name before the first ':' picks the connection class; the key=value; pairs after it configure it.
        public static IEnumerable<object[]> ConnectionStrings()
        {
            yield return new object[] { "sockettcp://host=127.0.0.1;port=4001;", typeof(SocketMedia), "127.0.0.1_4001" };
            yield return new object[] { StringTable.GetString272(), typeof(SerialConnection), "-dev-ttyUSB0" };
            yield return new object[] { "loopback:id=3;", typeof(LoopbackChannel), "loopback3" };
        }

        [Theory]
        [MemberData(nameof(ConnectionStrings))]
        public void CreateConnection_picks_and_configures_the_connection_by_its_media_name(string text, Type type, string endpoint)
        {
            ConnectionBase connection = MediaTypeParser.CreateConnection(text);

            Assert.IsType(type, connection);
            Assert.Equal(MediaTypeParser.GetMediaSubtype(text), connection.GetAddress());
            Assert.Equal(endpoint, connection.GetEndpoint());
            Assert.False(connection.IsConnected());
        }

        [Fact]
        public void SerialConnection_takes_a_speed_under_an_alternate_key_and_stop_bits_given_as_zero()
        {
            System.IO.Ports.SerialPort port = ((SerialConnection)MediaTypeParser.CreateConnection("serial:port=/dev/ttyUSB0;speed=250000;stopbits=0;")).UniqueMci();

            Assert.Equal(250000, port.BaudRate);
            Assert.Equal(System.IO.Ports.StopBits.One, port.StopBits);
        }

        [Fact]
        public void CreateConnection_takes_the_connection_timeout_and_the_expected_prefix_answer_from_their_keys()
        {
            ConnectionBase connection = MediaTypeParser.CreateConnection("sockettcp://host=127.0.0.1;port=4001;conntmo=1500;verbose=1;prefix_res=OK;");

            Assert.Equal(1500, connection.GetConnectionTimeout());
            Assert.Equal("OK", connection.CONNPREFIX_RES);
        }

        [Theory]
        [InlineData("modem://port=1;", "Unrecognized protocol")]
        [InlineData("/dev/ttyUSB0", "is not supported")]
        public void CreateConnection_rejects_unknown_media_and_text_outside_the_grammar(string text, string message)
        {
            Exception error = Assert.ThrowsAny<Exception>(() => MediaTypeParser.CreateConnection(text));
            Assert.Contains(message, error.Message);
        }

        [Fact]
        public void ParseParameters_reads_terminated_pairs_and_the_last_value_of_a_key_wins()
        {
            Dictionary<string, string> parameters = MediaTypeParser.ParseParameters("port=1;mode=a=b;port=2;tail=3");

            Assert.Equal(2, parameters.Count);
            Assert.Equal("2", parameters["port"]);
            Assert.Equal("a=b", parameters["mode"]);
        }

        [Fact]
        public void Initialize_refuses_another_media_and_a_string_without_parameters()
        {
            ConnectionBase connection = MediaTypeParser.CreateConnection("sockettcp://host=127.0.0.1;port=4001;");

            Assert.ThrowsAny<Exception>(() => connection.Initialize("serial:port=/dev/ttyUSB0;"));
            Exception error = Assert.ThrowsAny<Exception>(() => connection.Initialize("sockettcp:"));
            Assert.Contains("Failed to obtain", error.Message);
        }

        // Writes a text command and reads until the device's answer line is complete.
        private static string Exchange(ConnectionBase connection, string command)
        {
            connection.Write(Encoding.ASCII.GetBytes(command), 0, command.Length);
            List<byte> reply = new List<byte>();
            DateTime start = DateTime.Now;
            while (reply.IndexOf((byte)'\n') < 0 && (DateTime.Now - start).TotalSeconds < 5)
            {
                if (connection.IsReadable())
                {
                    connection.Receive(reply);
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
            return Encoding.ASCII.GetString(reply.ToArray());
        }

        [Fact]
        public void SocketMedia_from_the_port_switch_text_exchanges_bytes_with_the_device_and_reconnects()
        {
            using (StandIn device = StandIn.OnTcp(new Dictionary<string, string>()))
            {
                ConnectionBase connection = MediaTypeParser.CreateConnection(device.TcpConnectionString);
                connection.Open();
                Assert.Contains(StringTable.WakeReply(), Exchange(connection, StringTable.WakeCommand()));

                connection.Initialize(device.TcpConnectionString.Replace("baud=38400", "baud=115200"));
                Assert.True(connection.IsConnected());
                connection.Disconnect();
                Assert.False(connection.IsConnected());

                connection.Open();
                Assert.Contains(StringTable.UnrecognizedReply(), Exchange(connection, StringTable.WakeCommand()));
                connection.Disconnect();
            }
        }

        [Fact]
        public void SerialConnection_exchanges_bytes_with_the_device_over_a_pty_pair()
        {
            using (StandIn device = StandIn.OnPty(new Dictionary<string, string>()))
            {
                ConnectionBase connection = MediaTypeParser.CreateConnection(device.SerialConnectionString);
                connection.Open();
                connection.Initialize(device.SerialConnectionString.Replace("baud=38400", "baud=115200"));
                Assert.Contains(StringTable.WakeReply(), Exchange(connection, StringTable.WakeCommand()));

                connection.Disconnect();
                Assert.False(connection.IsConnected());
            }
        }

        [Fact]
        public void Open_fails_when_no_device_answers_the_port()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.ThrowsAny<Exception>(() => MediaTypeParser.CreateConnection("sockettcp://host=127.0.0.1;port=" + port + ";").Open());
            Assert.ThrowsAny<Exception>(() => MediaTypeParser.CreateConnection("serial:port=/dev/patchr-missing;").Open());
        }

        [Fact]
        public void Loopback_takes_the_written_bytes_and_answers_with_its_reply_file()
        {
            string replyFile = Path.GetTempFileName();
            File.WriteAllText(replyFile, "01 02 03");
            try
            {
                ConnectionBase connection = MediaTypeParser.CreateConnection("loopback:id=1;filename=" + replyFile + ";");
                connection.Open();
                connection.Send(new List<byte> { 0x09 });
                List<byte> reply = new List<byte>();
                connection.Receive(reply);

                Assert.Equal(new byte[] { 0x09 }, connection.GetPendingBytes());
                Assert.Equal(new byte[] { 1, 2, 3 }, reply);
                connection.Disconnect();
                Assert.False(connection.IsConnected());
            }
            finally
            {
                File.Delete(replyFile);
            }
        }
    }
}
