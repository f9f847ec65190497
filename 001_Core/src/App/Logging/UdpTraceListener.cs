using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using App.Text;

namespace App.Logging
{
    /// <summary>   trace listener that sends each trace line as a UDP datagram
    /// to every server of a comma-separated server list.
    /// </summary>
    public partial class UdpTraceListener : TraceListener
    {
        private bool _upAndRunning;
        private Dictionary<string, System.Net.Sockets.UdpClient> _UDPServerClients;
        protected void ResetState()
        {
            _upAndRunning = false;
            _UDPServerClients = new Dictionary<string, System.Net.Sockets.UdpClient>();
        }

        private string _UDPTraceServers = StringTable.GetString2();

        private int _UDPServerPort = 20000;

        public UdpTraceListener() { ResetState(); }

        public UdpTraceListener(string FileName, int Port)
        {
            ResetState();
            ConfigureServers(FileName, Port);
        }
        //----------------------------------------------------------------------
        public override void Write(string message) // override according to help file
        {
            if (!Enabled())
                return;
            //-------------------------------------------------------
            if (NeedIndent) WriteIndent();

            SendDatagram(message);

        }
        //----------------------------------------------------------------------
        public override void WriteLine(string message)  // override according to help file
        {
            if (!Enabled())
                return;
            //-------------------------------------------------------
            if (NeedIndent) WriteIndent();
            SendDatagram(message);
        }

        public override void Close()
        {
            foreach (var kvp in _UDPServerClients)
            {
                kvp.Value.Close();
            }
        }

        public override void Flush()
        {
        }

        protected override void WriteIndent()
        {
        }

        private bool Enabled()
        {
            return true;
        }
        /// <summary> Accepts
        /// 1) any comma-seperated list of hostnames
        /// 2) a port (0 disables sending)
        ///</summary>
        public void ConfigureServers(string server, int port)
        {
            _UDPTraceServers = server;
            _UDPServerPort = port;
            ConnectServers();
        }
        public void ConnectServers()
        {
            if (_UDPServerClients.Count > 0)
            {
                foreach (var kvp in _UDPServerClients)
                {
                    kvp.Value.Close();
                }
                _UDPServerClients.Clear();
            }

            if (_UDPTraceServers.Length == 0 || _UDPServerPort == 0)
                return;

            string[] arrs = _UDPTraceServers.Split(',');
            int iOfs = 0;
            _upAndRunning = true;
            try
            {
                foreach (var s in arrs)
                {
                    var udpClient = new UdpClient();
                    var key = iOfs.ToString();
                    iOfs++;

                    try
                    {
                        udpClient.Connect(s, _UDPServerPort);
                        RegisterClient(key, udpClient);
                    }
                    catch (Exception)
                    {
                        udpClient.Close();
                    }

                }
                _upAndRunning = _UDPServerClients.Count > 0;
            }
            catch (Exception)
            {
                _upAndRunning = false;
            }
        }
        /// <summary> Adds the client under the given key or replaces the one stored there.
        /// </summary>
        protected void RegisterClient(string sKey, System.Net.Sockets.UdpClient client)
        {

            if (_UDPServerClients.ContainsKey(sKey))
            {
                _UDPServerClients[sKey] = client;
            }
            else
            {
                _UDPServerClients.Add(sKey, client);
            }
        }

        /// <summary> sends a write msg over the UDP channel to each connected server,
        /// reconnecting first if the servers are not up and running.
        /// </summary>
        protected void SendDatagram(string message)
        {
            if (_upAndRunning == false)
            {
                ConnectServers();
                if (_upAndRunning == false)
                    return;
            }
            if (_UDPServerPort == 0) return;
            if (_UDPServerClients.Count == 0) return;

            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(message);
            foreach (var element in _UDPServerClients)
            {
                try
                {
                    element.Value.Send(buffer, buffer.Length);
                }
                catch (Exception)
                {
                    // nothing to do - its like calling a destination without any receiver - receiver may be started later on!
                }
            }
        }




    };


}
