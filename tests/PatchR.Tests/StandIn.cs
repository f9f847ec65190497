using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PatchR.Tests
{
    /// <summary>
    /// Starts the device stand-in (stubs/DeviceStandIn, built into the test output) for one test and kills it on Dispose.
    /// <c>using (StandIn device = StandIn.OnTcp(registers))</c> plays the device on a free 127.0.0.1 port: connect with
    /// <see cref="TcpConnectionString"/> (or <see cref="Port"/>). <c>StandIn.OnPty(registers)</c> plays it on one end of a
    /// socat pseudo-terminal pair: open <see cref="SerialConnectionString"/> (or <see cref="ClientPath"/>).
    /// registers maps "group.number" to its value as the register file takes it (text, or "hex:0A 0B");
    /// options are further "--name value" pairs for the stand-in. Both return once the stand-in listens;
    /// <see cref="Output"/> holds the lines it printed (one per answered request).
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly List<Process> _processes = new List<Process>();
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _output = new List<string>();

        public int Port { get; private set; }
        public string ClientPath { get; private set; }

        public string TcpConnectionString
        {
            get { return "sockettcp://host=127.0.0.1;port=" + Port + ";baud=38400;"; }
        }

        public string SerialConnectionString
        {
            get { return "serial:port=" + ClientPath + ";baud=38400;rts=false;dtr=false;"; }
        }

        public string[] Output
        {
            get { lock (_output) return _output.ToArray(); }
        }

        public static StandIn OnTcp(IDictionary<string, string> registers, params string[] options)
        {
            StandIn standIn = new StandIn();
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            standIn.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return standIn.Start(registers, options.Concat(new[] { "--tcp", "127.0.0.1:" + standIn.Port }));
        }

        public static StandIn OnPty(IDictionary<string, string> registers, params string[] options)
        {
            StandIn standIn = new StandIn();
            Directory.CreateDirectory(standIn._directory);
            standIn.ClientPath = Path.Combine(standIn._directory, "client");
            string devicePath = Path.Combine(standIn._directory, "device");
            standIn.Run("socat", "pty,raw,echo=0,link=" + standIn.ClientPath + " pty,raw,echo=0,link=" + devicePath);
            for (int i = 0; i < 100 && !(File.Exists(standIn.ClientPath) && File.Exists(devicePath)); i++)
            {
                Thread.Sleep(50);
            }
            return standIn.Start(registers, options.Concat(new[] { "--serial", devicePath }));
        }

        private StandIn Start(IDictionary<string, string> registers, IEnumerable<string> options)
        {
            Directory.CreateDirectory(_directory);
            string registerFile = Path.Combine(_directory, "registers.txt");
            File.WriteAllLines(registerFile, registers.Select(r => r.Key + " = " + r.Value));
            string dll = Path.Combine(AppContext.BaseDirectory, "DeviceStandIn.dll");
            Process process = Run("dotnet", "\"" + dll + "\" --registers \"" + registerFile + "\" " + string.Join(" ", options));
            for (int i = 0; i < 200 && !Output.Any(line => line.StartsWith("listening")); i++)
            {
                if (process.HasExited)
                {
                    break;
                }
                Thread.Sleep(50);
            }
            if (!Output.Any(line => line.StartsWith("listening")))
            {
                Dispose();
                throw new InvalidOperationException("the device stand-in did not start");
            }
            return this;
        }

        private Process Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, UseShellExecute = false };
            Process process = Process.Start(start);
            process.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e)
            {
                if (e.Data != null)
                {
                    lock (_output) _output.Add(e.Data);
                }
            };
            process.BeginOutputReadLine();
            _processes.Add(process);
            return process;
        }

        public void Dispose()
        {
            foreach (Process process in _processes)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
                process.Dispose();
            }
            _processes.Clear();
            if (Directory.Exists(_directory))
            {
                Directory.Delete(_directory, true);
            }
        }
    }
}
