/*
 * Entry point: builds an Installer with the assembly's four-part version and a console printer,
 * records the process name, and returns Execute's exit code, using the current directory as the
 * data directory.
 */
using System;
using System.Reflection;

namespace Protocol
{
    class Program
    {
        public static string GetAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
        }

        public static void PrintLine(string text)
        {
            Console.WriteLine(text);
        }

        public static int Main(string[] args)
        {
            Installer installer = new Installer(GetAppVersion(), PrintLine);

            installer.SetExeName(AppDomain.CurrentDomain.FriendlyName);
            return installer.Execute(null, Environment.CurrentDirectory, args);
        }
    }
}
