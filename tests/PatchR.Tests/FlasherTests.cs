using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using App.Logging;
using App.Proxy;
using App.Text;
using Protocol;
using Xunit;

namespace PatchR.Tests
{
    // Flashing a firmware file and installing a package, from the program's start against the device stand-in.
    // Firmware files are encrypted with KeyFile under the program's key, packages written by ProductManifest2 (PackageTests).
    public class FlasherTests : IDisposable
    {
        private const string Module = "APP-MOD";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "FlasherTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _image;

        public FlasherTests()
        {
            Directory.CreateDirectory(_dir);
            _image = Path.Combine(_dir, "stored.bin");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static Dictionary<string, string> Registers(string deviceId)
        {
            return new Dictionary<string, string>
            {
                { StringTable.MasterObjectId(), "SIM-0001" },
                { StringTable.DeviceIdObjectId(), deviceId },
                { StringTable.LookupString1021(), StringTable.GetString76() },
                { StringTable.GetString171(), "00" },
            };
        }

        private StandIn Device(bool serial, Dictionary<string, string> registers, params string[] options)
        {
            string[] all = options.Concat(new[] { "--image", _image }).ToArray();
            return serial ? StandIn.OnPty(registers, all) : StandIn.OnTcp(registers, all);
        }

        private static string Connection(StandIn device)
        {
            return device.ClientPath != null ? device.SerialConnectionString : device.TcpConnectionString;
        }

        // The program as a user starts it: its own process, "--name value" switches; the exit code as the shell sees it.
        private int Run(out string output, params string[] switches)
        {
            return InstallerProcess.RunSwitches(_dir, out output, switches);
        }

        private static int Exit(ErrorCode code)
        {
            return InstallerProcess.ExitCode(code);
        }

        private string Firmware(byte[] image, string module = Module)
        {
            return PackageTests.EncryptFirmware(Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".bin"), module, image);
        }

        private static byte[] WithoutCrc(byte[] image)
        {
            return image.Take(image.Length - 2).ToArray();
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(true, true)]
        public void A_firmware_file_flashes_and_the_device_stores_its_image(bool serial, bool recovery)
        {
            byte[] image = PackageTests.FirmwareImage(3, 9);
            string file = Firmware(image, recovery ? StringTable.GetString77() : Module);
            using (StandIn device = Device(serial, Registers(Module + " 1.0"), recovery ? new[] { "--recovery", "1" } : new string[0]))
            {
                string output;
                List<string> switches = new List<string> { StringTable.GetString203(), file, StringTable.GetString207(), Connection(device) };
                if (recovery)
                {
                    switches.AddRange(new[] { StringTable.GetString227(), StringTable.GetString261() });
                }

                int result = Run(out output, switches.ToArray());

                Assert.True(result == 0, output);
                Assert.Equal(WithoutCrc(image), File.ReadAllBytes(_image));
                Assert.Contains("bootloader erase 255", device.Output);
                Assert.DoesNotContain("bootloader erase 1", device.Output);
            }
        }

        private string Package(string requiredPattern, out byte[] image)
        {
            image = PackageTests.FirmwareImage(5, 3);
            List<ProductManifest> products = new List<ProductManifest>
            {
                Product("APP", Firmware(image), requiredPattern, 1, 1),
                Product("EXT", Firmware(PackageTests.FirmwareImage(1, 1), "EXT-MOD"), "EXT-MOD*", 0, 0)
            };
            NameValueCollection header = new NameValueCollection();
            header["SELECTORS"] = "eu";
            string package = Path.Combine(_dir, "products" + StringTable.GetString215());
            new ProductManifest2().WriteManifest(package, header, products);
            return package;
        }

        private static ProductManifest Product(string name, string attachment, string pattern, int reboot, int required)
        {
            IdentificationStep identify = new IdentificationStep
            {
                protocol = StringTable.GetString54(), id = "m1", subunit = StringTable.GetString2(), response = pattern,
                request = new CommandRequest { type = StringTable.GetString30(), id = StringTable.DeviceIdObjectId(), data = StringTable.GetString2() }
            };
            IdentificationStep download = new IdentificationStep
            {
                protocol = StringTable.GetString118(), id = "d1", subunit = StringTable.GetString2(), response = StringTable.GetString120(),
                request = new CommandRequest { type = StringTable.GetString119(), id = StringTable.GetString2(), data = StringTable.GetString2() }
            };
            return new ProductManifest
            {
                productName = name, attachmentid = name, attachment = attachment, version = "1.0", encryption = "protector", selectors = "eu",
                reboot = reboot, required = required, expression = "m1",
                identificationMethods = new List<IdentificationStep> { identify },
                inittransfer = new List<IdentificationStep> { download },
                prerun = new List<IdentificationStep>(),
                postrun = new List<IdentificationStep>()
            };
        }

        // The device offers block-size codes 7 and 8: the default (auto) block size takes 8, blocks of 264 bytes.
        [Fact]
        public void A_package_installs_the_identified_product_skips_the_optional_one_and_reboots()
        {
            byte[] image;
            string package = Package(Module + "*", out image);
            using (StandIn device = Device(false, Registers(Module + " 1.0"), "--block-sizes", "7,8"))
            {
                string output;

                int result = Run(out output, StringTable.GetString203(), package, StringTable.GetString207(), Connection(device));

                Assert.True(result == 0, output);
                Assert.Equal(WithoutCrc(image), File.ReadAllBytes(_image));
                Assert.Contains(StringTable.GetString244() + "EXT" + StringTable.GetString245(), output);
                Assert.Contains("SET " + StringTable.GetString171(), device.Output);
                Assert.Contains("bootloader image " + (image.Length - 2) + " bytes", device.Output);
            }
        }

        [Fact]
        public void A_package_whose_required_product_is_not_identified_ends_with_EC_COMPATIBILITY()
        {
            byte[] image;
            string package = Package("OTHER-MOD*", out image);
            using (StandIn device = Device(false, Registers(Module + " 1.0")))
            {
                string output;

                Assert.Equal(Exit(ErrorCode.EC_COMPATIBILITY), Run(out output, StringTable.GetString203(), package, StringTable.GetString207(), Connection(device)));
                Assert.False(File.Exists(_image));
            }
        }

        [Fact]
        public void Without_a_listening_device_the_flash_ends_with_EC_SERIAL_PORT_OPEN()
        {
            string output;
            StandIn closed = StandIn.OnTcp(Registers(Module));
            string connection = closed.TcpConnectionString;
            closed.Dispose();

            Assert.Equal(Exit(ErrorCode.EC_SERIAL_PORT_OPEN), Run(out output, StringTable.GetString203(), Firmware(PackageTests.FirmwareImage(1, 1)), StringTable.GetString207(), connection));
        }

        [Fact]
        public void A_firmware_file_with_a_wrong_CRC_is_refused_with_EC_FW_FILE_CRC()
        {
            byte[] image = PackageTests.FirmwareImage(2, 4);
            image[image.Length - 1] ^= 0x01;
            using (StandIn device = Device(false, Registers(Module)))
            {
                string output;

                Assert.Equal(Exit(ErrorCode.EC_FW_FILE_CRC), Run(out output, StringTable.GetString203(), Firmware(image), StringTable.GetString207(), Connection(device)));
                Assert.DoesNotContain("bootloader download", device.Output);
            }
        }

        [Fact]
        public void A_block_the_device_refuses_ends_with_EC_BLOCK_WRITE_RESP()
        {
            using (StandIn device = Device(false, Registers(Module), "--damage-block", "2"))
            {
                string output;

                Assert.Equal(Exit(ErrorCode.EC_BLOCK_WRITE_RESP), Run(out output, StringTable.GetString203(), Firmware(PackageTests.FirmwareImage(3, 2)), StringTable.GetString207(), Connection(device)));
                Assert.Contains("bootloader block 2 refused", device.Output);
            }
        }

        [Fact]
        public void A_prefix_answer_that_does_not_match_ends_with_EC_PREFIX_HANDLING()
        {
            using (StandIn device = Device(false, Registers(Module)))
            {
                string output;

                Assert.Equal(Exit(ErrorCode.EC_PREFIX_HANDLING), Run(out output, StringTable.GetString203(), Firmware(PackageTests.FirmwareImage(1, 1)), StringTable.GetString207(), Connection(device),
                    StringTable.GetString210(), "HELLO\r", StringTable.GetString212(), "WELCOME"));
                Assert.Contains("reply UNKNOWN COMMAND", device.Output);
            }
        }

        [Fact]
        public void The_log_file_switch_writes_the_log_and_the_time_switch_prints_the_time()
        {
            string log = Path.Combine(_dir, "run.log");
            string output;

            Run(out output, StringTable.GetString203(), Path.Combine(_dir, "missing.bin"), StringTable.GetString197(), "EWI", StringTable.GetString199(), log, StringTable.GetString262(), StringTable.GetString20());

            Assert.Contains(StringTable.GetString263(), output);
            Assert.Contains(StringTable.GetString217() + (int)ErrorCode.EC_FW_FILE_MISSING, File.ReadAllText(log));
        }

        // The rules the jobs rest on.

        [Theory]
        [InlineData("A && B", false)]
        [InlineData("A || B", true)]
        [InlineData("A | B", true)]
        [InlineData("A != B", true)]
        [InlineData("A == B", false)]
        public void An_identification_expression_is_evaluated_over_the_step_results(string expression, bool expected)
        {
            FirmwareFlasher flasher = new FirmwareFlasher("none", false, StringTable.GetString209(), new AffixSet(), StringTable.GetString0());

            Assert.Equal(expected, flasher.EvaluateExpression(expression, new Dictionary<string, bool> { { "A", true }, { "B", false } }));
        }

        [Fact]
        public void A_decrypted_image_that_is_no_whole_number_of_blocks_and_a_CRC_is_refused()
        {
            byte[] image = PackageTests.FirmwareImage(2, 4).Skip(1).ToArray();
            FirmwareFlasher flasher = new FirmwareFlasher("none", false, StringTable.GetString209(), new AffixSet(), StringTable.GetString0());
            string error;

            Assert.Equal(ErrorCode.EC_BLOCK_COUNT, flasher.FlashImage(Firmware(image), new List<IdentificationStep> { default(IdentificationStep) }, out error, "APP"));
            Assert.Equal(StringTable.GetString116(), error);
        }
    }
}
