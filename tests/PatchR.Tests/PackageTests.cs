using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using App.Logging;
using App.Proxy;
using App.Text;
using Protocol;
using Xunit;

namespace PatchR.Tests
{
    // Packages and firmware files are made the way the program makes them: the attachment (or firmware file) with
    // KeyFile under the program's key (StringTable.GetString149, a protected-key blob), the package with
    // ProductManifest2.WriteManifest.
    public class PackageTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "PackageTests-" + Guid.NewGuid().ToString("N"));

        public PackageTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>A firmware image as the flasher wants it: blocks of 132 bytes, then their CRC-16, high byte first.</summary>
        public static byte[] FirmwareImage(int blocks, byte seed)
        {
            byte[] image = new byte[blocks * 132 + 2];
            for (int i = 0; i < image.Length - 2; i++)
                image[i] = (byte)(seed + i * 7);
            ushort crc = Crc16.Compute(image, 0, image.Length - 2);
            image[image.Length - 2] = (byte)(crc >> 8);
            image[image.Length - 1] = (byte)crc;
            return image;
        }

        /// <summary>Encrypts <paramref name="payload"/> into <paramref name="path"/> as a firmware file of the given module type.</summary>
        public static string EncryptFirmware(string path, string moduleType, byte[] payload)
        {
            KeyFile file = new KeyFile();
            file.SetUseFileId(true);
            file.SetFileIdText(moduleType);
            file.SetDataCompressed(true);
            file.SetCryptKey(Conversions.BinaryText.HexToBytes(StringTable.GetString149()));
            file.WriteEncryptedFile(payload, path, true);
            return path;
        }

        private static IdentificationStep Step(string protocol, string type, string address, string data, string response, string id)
        {
            CommandRequest request = new CommandRequest { type = type, id = address, data = data };
            return new IdentificationStep { protocol = protocol, request = request, response = response, subunit = "0", id = id };
        }

        private static ProductManifest Product(string name, string id, string attachment, string selectors, int reboot, int required)
        {
            return new ProductManifest
            {
                productName = name,
                attachmentid = id,
                attachment = attachment,
                version = "1." + reboot,
                encryption = "protector",
                selectors = selectors,
                reboot = reboot,
                required = required,
                expression = "true",
                identificationMethods = new List<IdentificationStep> { Step("NMS", "GET", "1.772", "/41//", name + "*|LDR*", "s1") },
                inittransfer = new List<IdentificationStep> { Step(StringTable.GetString55(), "POST", "", "/upload/", "OK", "") },
                prerun = new List<IdentificationStep>(),
                postrun = new List<IdentificationStep>()
            };
        }

        /// <summary>
        /// Writes a package with two products, BOOT (attachment B1, module BOOT-MOD, selector eu) and APP (A2, APP-MOD,
        /// selectors eu,us); supported selectors eu,us. Returns its path.
        /// </summary>
        public static string WritePackage(string dir, out byte[] bootFile, out byte[] appFile)
        {
            string boot = EncryptFirmware(Path.Combine(dir, "boot.fw"), "BOOT-MOD", FirmwareImage(2, 1));
            string app = EncryptFirmware(Path.Combine(dir, "app.fw"), "APP-MOD", FirmwareImage(3, 5));
            bootFile = File.ReadAllBytes(boot);
            appFile = File.ReadAllBytes(app);

            NameValueCollection header = new NameValueCollection();
            header["SELECTORS"] = "eu,us";
            List<ProductManifest> products = new List<ProductManifest>
            {
                Product("BOOT", "B1", boot, "eu", 0, 1),
                Product("APP", "A2", app, "eu,us", 1, 0)
            };
            string package = Path.Combine(dir, "products" + StringTable.GetString215());
            new ProductManifest2().WriteManifest(package, header, products);
            return package;
        }

        private string WritePackage()
        {
            byte[] bootFile, appFile;
            return WritePackage(_dir, out bootFile, out appFile);
        }

        private int RunProgram(out string output, params string[] switches)
        {
            return InstallerProcess.RunSwitches(_dir, out output, switches);
        }

        [Fact]
        public void List_mode_prints_each_product_with_its_attachment_id_module_type_and_file()
        {
            string output;

            int result = RunProgram(out output, StringTable.GetString203(), WritePackage(), StringTable.GetString220(), StringTable.GetString231());

            Assert.Equal((int)ErrorCode.EC_OK, result);
            foreach (string[] product in new[] { new[] { "BOOT", "B1", "BOOT-MOD", "boot.fw" }, new[] { "APP", "A2", "APP-MOD", "app.fw" } })
                Assert.Contains(StringTable.GetString250() + product[0] + StringTable.GetString251() + product[1] + StringTable.GetString252()
                    + product[2] + StringTable.GetString253() + product[3], output);
        }

        [Fact]
        public void Extract_mode_writes_the_attachments_of_the_filtered_product_as_they_went_in()
        {
            byte[] bootFile, appFile;
            string package = WritePackage(_dir, out bootFile, out appFile);
            string extractDir = Path.Combine(_dir, "out");
            string output;

            int result = RunProgram(out output, StringTable.GetString203(), package, StringTable.GetString220(), StringTable.GetString232(),
                StringTable.GetString225(), "A2", StringTable.GetString222(), extractDir);

            Assert.Equal((int)ErrorCode.EC_OK, result);
            string extracted = Assert.Single(Directory.GetFiles(extractDir));
            Assert.Equal(Path.Combine(extractDir, "A2.fw"), extracted);
            Assert.Contains(StringTable.GetString255() + "A2" + StringTable.GetString256() + extracted, output);
            Assert.Equal(appFile, File.ReadAllBytes(extracted));
        }

        [Fact]
        public void Extract_mode_names_a_filter_that_matches_no_product()
        {
            string output;

            int result = RunProgram(out output, StringTable.GetString203(), WritePackage(), StringTable.GetString220(), StringTable.GetString232(),
                StringTable.GetString225(), "X9");

            Assert.Equal((int)ErrorCode.EC_OK, result);
            Assert.Contains(StringTable.GetString254() + "X9", output);
        }

        [Fact]
        public void A_package_with_a_changed_checksum_is_refused()
        {
            string package = WritePackage();
            File.WriteAllText(package, File.ReadAllText(package).Replace("<CHECKSUM>", "<CHECKSUM>0"));
            string output;

            int result = RunProgram(out output, StringTable.GetString203(), package, StringTable.GetString220(), StringTable.GetString231());

            Assert.Equal(InstallerProcess.ExitCode(ErrorCode.EC_FILE_READ), result);
            Assert.Contains(StringTable.GetString230(), output);
        }

        [Fact]
        public void A_selector_the_package_does_not_offer_is_refused_with_the_offered_ones()
        {
            string output;

            int result = RunProgram(out output, StringTable.GetString203(), WritePackage(), StringTable.GetString220(), StringTable.GetString231(),
                StringTable.GetString227(), "asia");

            Assert.Equal((int)ErrorCode.EC_WRONG_ARGUMENTS, result);
            Assert.Contains(StringTable.GetString5() + "asia" + StringTable.GetString234() + "eu" + StringTable.GetString235() + "us", output);
        }

        [Fact]
        public void A_written_package_reads_back_its_products_steps_and_attachment_info()
        {
            ProductManifest2 manifest = new ProductManifest2();
            bool verified;
            manifest.LoadAndVerify(WritePackage(), out verified);

            List<ProductManifest> products = manifest.GetProducts(false, StringTable.GetString2());

            Assert.True(verified);
            Assert.Equal(new[] { "eu", "us" }, manifest.GetSupportedNames());
            Assert.Equal(new[] { "BOOT", "APP" }, products.ConvertAll(p => p.productName));
            ProductManifest app = products[1];
            Assert.Equal(("A2", "app.fw", "1.1", "protector"), (app.attachmentid, app.attachment, app.version, app.encryption));
            Assert.Equal(("eu,us", 1, 0, "true"), (app.selectors, app.reboot, app.required, app.expression));
            IdentificationStep identify = Assert.Single(app.identificationMethods);
            Assert.Equal(("NMS", "GET", "1.772", "s1", "0"), (identify.protocol, identify.request.type, identify.request.id, identify.id, identify.subunit));
            // '/hh' stands for a byte and '//' for '/', except in HTTP steps.
            Assert.Equal(("A/", "APP*|LDR*"), (identify.request.data, identify.response));
            Assert.Equal("/upload/", Assert.Single(app.inittransfer).request.data);
            Assert.Empty(app.prerun);
            Assert.Equal("APP-MOD", manifest.DecryptAttachment("A2"));
            Assert.Equal("BOOT-MOD", manifest.DecryptAttachment("B1"));
        }

        [Fact]
        public void ReadProducts_can_extract_an_attachment_under_its_original_name()
        {
            byte[] bootFile, appFile;
            string package = WritePackage(_dir, out bootFile, out appFile);
            string extractDir = Path.Combine(_dir, "out");
            ProductManifest2 manifest = new ProductManifest2();
            bool verified;
            manifest.LoadAndVerify(package, out verified);

            ProductManifest byName = Assert.Single(manifest.ReadProducts("B1", true, extractDir, StringTable.GetString233(), StringTable.GetString233()));

            Assert.Equal(Path.Combine(extractDir, "boot.fw"), byName.attachment);
            Assert.Equal(bootFile, File.ReadAllBytes(byName.attachment));
        }

        [Theory]
        [InlineData("<REBOOT>1</REBOOT>", "<REBOOT>0</REBOOT>")]
        [InlineData("<VER_MINOR>3</VER_MINOR>", "<VER_MINOR>3</VER_MINOR><EXTRA>1</EXTRA>")]
        public void LoadAndVerify_reports_a_changed_body_or_header(string text, string changed)
        {
            string package = WritePackage();
            File.WriteAllText(package, File.ReadAllText(package).Replace(text, changed));
            bool verified;

            new ProductManifest2().LoadAndVerify(package, out verified);

            Assert.False(verified);
        }

        [Fact]
        public void LoadAndVerify_refuses_another_format_version()
        {
            string package = WritePackage();
            File.WriteAllText(package, File.ReadAllText(package).Replace("<VER_MINOR>3<", "<VER_MINOR>4<"));
            bool verified;

            Exception error = Assert.Throws<ApplicationException>(() => new ProductManifest2().LoadAndVerify(package, out verified));

            Assert.Equal(StringTable.nR() + "0.4", error.Message);
        }

        [Fact]
        public void A_changed_or_cut_encrypted_file_is_refused()
        {
            byte[] encrypted = File.ReadAllBytes(EncryptFirmware(Path.Combine(_dir, "fw.bin"), "MOD", FirmwareImage(1, 3)));
            KeyFile file = new KeyFile();
            file.SetCryptKey(Conversions.BinaryText.HexToBytes(StringTable.GetString149()));
            byte[] changed = (byte[])encrypted.Clone();
            changed[60] ^= 1;
            byte[] cut = new byte[encrypted.Length - 2];
            Array.Copy(encrypted, cut, cut.Length);

            Exception changedError = Assert.ThrowsAny<Exception>(() => file.DecryptData(changed, true));
            Exception cutError = Assert.ThrowsAny<Exception>(() => file.DecryptData(cut, true));

            Assert.Equal(Support.StringTable.GetChecksumErrorText(), changedError.Message);
            Assert.Equal(Support.StringTable.GetInvalidFileText(), cutError.Message);
        }

        [Theory]
        [InlineData(CipherAlgorithm.DESAlgorithm)]
        [InlineData(CipherAlgorithm.SimpleAlgorithm)]
        public void A_protected_key_gives_back_the_key_it_was_built_from(CipherAlgorithm algorithm)
        {
            byte[] key = Encoding.ASCII.GetBytes("0123456789abcdefXY");
            byte[] blob = new ProtectorHeader().BuildHeader(algorithm, key);
            ProtectorHeader header = new ProtectorHeader();

            header.LoadHeader(blob);

            Assert.Equal(key.Length, header.GetKeyLength());
            for (int i = key.Length - 1; i >= 0; i--)
                Assert.Equal(key[i], header.GetKeyByte(i));
            blob[0] ^= 0x10;
            Exception error = Assert.Throws<ArgumentException>(() => new ProtectorHeader().LoadHeader(blob));
            Assert.Equal(Support.StringTable.GetInvalidAlgorithmText(), error.Message);
        }

        [Fact]
        public void The_checksums_are_the_common_CRC32_and_a_trailing_big_endian_CRC16()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            byte[] framed = new byte[] { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x29, 0xB1 };

            Assert.Equal(0xCBF43926u, Crc32.Crc32Process(0xEDB88320, 0xFFFFFFFF, check));
            Assert.True(Checksum2.VerifyCrc(framed));
            Assert.False(Checksum2.VerifyCrc(new byte[] { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0xB1, 0x29 }));
        }

        [Theory]
        [InlineData("BOOT-MOD v2", "LDR*|BOOT*", true)]
        [InlineData("APP-MOD", "LDR*|BOOT*", false)]
        public void A_response_matches_any_of_its_wildcard_alternatives(string value, string patterns, bool matches)
        {
            Assert.Equal(matches, ProductManifest2.MatchesAnyPattern(value, patterns));
        }
    }
}
