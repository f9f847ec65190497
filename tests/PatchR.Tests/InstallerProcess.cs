using System.Diagnostics;
using App.Text;
using Protocol;

namespace PatchR.Tests
{
    /// <summary>
    /// Starts the installer as a user does: `dotnet PatchR.dll` with its own process (the switches are registered once a
    /// process), and returns its exit code (on Linux only the low byte of the installer's result) and what it printed.
    /// </summary>
    internal static class InstallerProcess
    {
        public static int Run(string workingDirectory, out string output, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(typeof(Installer).Assembly.Location);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Runs with switch names and values given in pairs ("--" is put before each name), and --exit true.</summary>
        public static int RunSwitches(string workingDirectory, out string output, params string[] namesAndValues)
        {
            string[] args = new string[namesAndValues.Length + 2];
            for (int i = 0; i < namesAndValues.Length; i++)
            {
                args[i] = i % 2 == 0 ? StringTable.GetString236() + namesAndValues[i] : namesAndValues[i];
            }
            args[args.Length - 2] = StringTable.GetString236() + StringTable.GetString218();
            args[args.Length - 1] = StringTable.GetString20();
            return Run(workingDirectory, out output, args);
        }

        public static int ExitCode(ErrorCode code)
        {
            return (int)code & 0xFF;
        }
    }
}
