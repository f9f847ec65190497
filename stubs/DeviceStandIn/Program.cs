// Device stand-in (stubs/, not the device itself): a small console program that plays an NMS1v2 device
// for the installer's tests and trial runs, on a TCP port of this machine or on a serial line (e.g. one end
// of a socat pty pair). Its registers come from a text file; every answer is computed from what it receives.
//
//   dotnet DeviceStandIn.dll --registers <file> --tcp <host>:<port>
//   dotnet DeviceStandIn.dll --registers <file> --serial <device path>
//
// Further "--name value" options are kept in Program.Options (the bootloader part reads its own there).
// It prints "listening <endpoint>" once it accepts bytes, and a line for every request it answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static Dictionary<string, string> Options = new Dictionary<string, string>();

        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                Options[args[i].TrimStart('-')] = args[i + 1];
            }
            if (!Options.ContainsKey("registers") || !(Options.ContainsKey("tcp") || Options.ContainsKey("serial")))
            {
                Console.Error.WriteLine("usage: DeviceStandIn --registers <file> (--tcp <host>:<port> | --serial <device path>)");
                return 2;
            }
            Device device = new Device(Device.LoadRegisters(Options["registers"]));
            if (Options.ContainsKey("serial"))
            {
                using (FileStream line = new FileStream(Options["serial"], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0))
                {
                    Console.WriteLine("listening " + Options["serial"]);
                    Serve(line, device);
                }
                return 0;
            }
            string[] endpoint = Options["tcp"].Split(':');
            TcpListener listener = new TcpListener(IPAddress.Parse(endpoint[0]), int.Parse(endpoint[1]));
            listener.Start();
            Console.WriteLine("listening " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(delegate () { using (client) Serve(client.GetStream(), device); }) { IsBackground = true }.Start();
            }
        }

        private static void Serve(Stream stream, Device device)
        {
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    device.Receive(buffer, count, delegate (byte[] data) { stream.Write(data, 0, data.Length); stream.Flush(); });
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
