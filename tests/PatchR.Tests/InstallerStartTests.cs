using System;
using System.IO;
using Protocol;
using Xunit;

namespace PatchR.Tests
{
    public class InstallerStartTests
    {
        private const int EC_HELP = 9;

        private static int RunMain(out string output, params string[] args)
        {
            return InstallerProcess.Run(Path.GetTempPath(), out output, args);
        }

        private static string MissingFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        }

        [Fact]
        public void Help_prints_the_registered_switches_but_not_the_hidden_ones()
        {
            Assert.Equal(EC_HELP, RunMain(out string output, "--help"));
            Assert.Contains("--fwfile, -f", output);
            Assert.Contains("--exit, -e [true|false]", output);
            Assert.DoesNotContain("--logfile", output);
        }

        [Fact]
        public void Hidden_help_prints_the_hidden_switches_too()
        {
            Assert.Equal(EC_HELP, RunMain(out string output, "--helpall"));
            Assert.Contains("--fwfile, -f", output);
            Assert.Contains("--logfile, -l", output);
            Assert.Contains("--blocksize, -b", output);
        }

        [Fact]
        public void Version_prints_the_version()
        {
            Assert.Equal(EC_HELP, RunMain(out string output, "-v"));
            Assert.Contains("Version " + typeof(Installer).Assembly.GetName().Version.ToString(4), output);
        }

        [Fact]
        public void No_arguments_name_the_missing_firmware_switch_and_end_with_the_code_Run_computes()
        {
            int code = RunMain(out string output);

            Assert.Contains("The required switch --fwfile is missing.", output);
            Assert.EndsWith("Result: " + code, output.TrimEnd());
            Assert.Equal((int)ErrorCode.EC_FW_FILE_MISSING, code);
        }

        [Fact]
        public void A_value_outside_the_allowed_list_is_refused_with_its_message()
        {
            RunMain(out string output, "--cmd", "flash");

            Assert.Contains("The value of switch --cmd is not one of its allowed values.", output);
        }

        // The key-wait switch is required too; the settings file shipped beside the program supplies it. The file that
        // must lie beside the program (GetString204) is checked first: were it missing, the run would end with EC_DLL_MISSING.
        [Fact]
        public void A_firmware_file_that_does_not_exist_is_reported_with_EC_FW_FILE_MISSING()
        {
            string file = MissingFile();

            Assert.Equal((int)ErrorCode.EC_FW_FILE_MISSING, RunMain(out string output, "-f", file));
            Assert.Contains("Firmware file not found: " + file, output);
        }

        // The old positional form "file port [baud]" is rewritten into switches when the switch form fails.
        [Fact]
        public void Positional_arguments_are_taken_as_firmware_file_and_port()
        {
            string file = MissingFile();

            Assert.Equal((int)ErrorCode.EC_FW_FILE_MISSING, RunMain(out string output, file, "/dev/ttyS9"));
            Assert.Contains("Firmware file not found: " + file, output);
        }
    }
}
