using System;
using System.IO;
using App.Text;
using Conversions;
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

        // The key-wait switch is required too; the settings file shipped beside the program supplies it.
        [Fact]
        public void A_firmware_file_that_does_not_exist_is_reported_with_EC_FW_FILE_MISSING()
        {
            string file = MissingFile();

            Assert.Equal((int)ErrorCode.EC_FW_FILE_MISSING, RunMain(out string output, "-f", file));
            Assert.Contains("Firmware file not found: " + file, output);
        }

        [Fact]
        public void The_file_the_start_checks_for_lies_beside_the_program()
        {
            Assert.True(File.Exists(Path.Combine(EnvironmentInfo.GetAssemblyDirectory(), StringTable.GetString204())));
        }

        // The old positional form "file port [baud]" is rewritten into switches when the switch form fails.
        [Fact]
        public void Positional_arguments_are_taken_as_firmware_file_and_port()
        {
            string file = MissingFile();

            Assert.Equal((int)ErrorCode.EC_FW_FILE_MISSING, RunMain(out string output, file, "/dev/ttyS9"));
            Assert.Contains("Firmware file not found: " + file, output);
        }

        [Fact]
        public void Typed_values_are_written_and_read_high_byte_first()
        {
            bool ok;
            byte[] bytes = BinaryText.ParseTypedValue("0x1234", BinaryText.DataKind.UINT16, out ok);

            Assert.True(ok);
            Assert.Equal(new byte[] { 0x12, 0x34 }, bytes);
            Assert.Equal("4660", BinaryText.FormatTypedValue(bytes, BinaryText.DataKind.UINT16));
            Assert.Equal(-2, BinaryText.ParseInt32Checked("FF FF FF FE", out ok));
        }
    }
}
