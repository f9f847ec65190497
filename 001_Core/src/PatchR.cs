/*
 * Runs a firmware install from the command line: Run registers switches, parses arguments into the
 * static settings, sets up logging and checks required files, then hands off to InstallPackage for
 * files with one extension and to InstallFirmware for all others. Both install paths open a
 * FirmwareFlasher, apply its prefix, do their work, then apply the suffix and release the media.
 * InstallPackage reads a verified manifest and, depending on the mode switch, either flashes the
 * products IdentifyProducts matched on the device or only prints product listings. Execute stores
 * the data directory that InstallPackage's default data path uses, then calls Run and times the
 * whole run. Progress text goes through an optional delegate, and results are ErrorCode values
 * cast to int.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Logging;
using App.Text;
using Conversions;
using Console = System.Console;

namespace Protocol
{
    public class Installer
    {
        /// <summary>
        /// Static, so every Installer shares the parsed switches; Run assigns it, and every other
        /// method here that reads a switch must run after that.
        /// </summary>
        public static ConfigReader settings;

        private void Init()
        {
        }

        public void SetExeName(string exeName)
        {
            _exeName = exeName;
        }

        /// <summary>
        /// Leaves the output delegate null, so WriteLine discards all text from this instance.
        /// </summary>
        public Installer()
        {
            Init();
        }

        public Installer(LogHandler writeLine)
        {
            Init();
            _wrLineDelegate = writeLine;
        }

        /// <summary>
        /// version replaces the default from StringTable.GetString184(); Run prints it in the
        /// banner and logs it.
        /// </summary>
        public Installer(string version, LogHandler writeLine)
        {
            Init();
            Version = version;
            _wrLineDelegate = writeLine;
        }

        private void WriteLine(string text)
        {
            if (_wrLineDelegate != null)
                _wrLineDelegate(text);
        }

        public string GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// Returns 9 when either parse attempt reports failure, and otherwise the cast ErrorCode.
        /// An argument error does not stop the method: logging is still set up and the file checks
        /// still run, but the install step is skipped because result is no longer EC_OK.
        /// </summary>
        public int Run(string[] args)
        {
            WriteLine(StringTable.GetString187() + Version);
            WriteLine(StringTable.GetString188());
            // Switches must be registered before CommandLine.TryParse runs, so the parser knows
            // them.
            RegisterSwitches();

            ErrorCode result = ErrorCode.EC_OK;
            string logFile, logFilter, firmwareFile;
            List<string> retryArgs;
            string thirdArg;

            try
            {
                if (!CommandLine.TryParse(args, out settings))
                {
                    return 9;
                }
            }
            catch (ArgumentException parseError)
            {
                // A failed parse is retried once with the positional arguments rewritten as
                // switches. If the first argument equals either of two table strings, it becomes
                // one switch by prefixing StringTable.GetString191(). Otherwise it becomes the
                // value of the StringTable.GetString192() switch, and when a second argument
                // exists a StringTable.GetString193() switch follows, whose value formats the
                // second argument with a third. Example: with two arguments the third value is
                // StringTable.GetString194(); with exactly three it is args[2]; with four or more
                // the default is used and the rest are ignored.
                if (args.Length > 0)
                {
                    retryArgs = new List<string>();
                    if (args[0] == StringTable.GetString189() || args[0] == StringTable.GetString190())
                    {
                        retryArgs.Add(StringTable.GetString191() + args[0]);
                    } else
                    {
                        retryArgs.Add(StringTable.GetString192());
                        retryArgs.Add(args[0]);

                        if (args.Length > 1)
                        {
                            retryArgs.Add(StringTable.GetString193());
                            thirdArg = StringTable.GetString194();

                            if (args.Length == 3)
                                thirdArg = args[2];

                            retryArgs.Add(String.Format(StringTable.GetString195(), args[1], thirdArg));
                        }
                    }

                    try
                    {
                        if (!CommandLine.TryParse(retryArgs.ToArray(), out settings))
                        {
                            return 9;
                        }
                    }
                    catch (ArgumentException retryError)
                    {
                        WriteLine(retryError.Message);
                        result = ErrorCode.EC_WRONG_ARGUMENTS;
                    }
                }
                else
                {
                    // With no arguments at all there is nothing to rewrite, so the parse error
                    // message is shown directly.
                    WriteLine(parseError.Message);
                    result = ErrorCode.EC_WRONG_ARGUMENTS;
                }
            }

            Logger.Enabled = settings.GetBool(StringTable.GetString196(), false);

            string logName = settings.GetString(StringTable.GetString197(), StringTable.GetString2());

            // The log file comes from this switch and, when that value has no characters, from the
            // hidden switch StringTable.GetString199() registered in RegisterSwitches.
            logFile = settings.GetString(StringTable.GetString198(), StringTable.GetString2());

            if (logFile.Length == 0)
            {
                logFile = settings.GetString(StringTable.GetString199(), String.Empty);
            }

            logFilter = settings.GetString(StringTable.GetString200(), StringTable.GetString2());

            Logger.Initialize(logName, logFilter, logFile);

            Logger.LogGeneral(StringTable.GetString187() + Version);

            Logger.LogGeneral(StringTable.GetString201() );

            // Every parsed key and its value are logged, which records the effective settings.
            foreach (string key in settings.GetValues().AllKeys)
                Logger.LogGeneral((key + StringTable.GetString202()) + settings.GetValues()[key]);

            firmwareFile = settings.GetString(StringTable.GetString203(), StringTable.GetString2());

            // Checked in order with else-if: the file next to the assembly first, and the firmware
            // file only when that one exists, so at most one of these two errors is reported.
            // Either failure overwrites an earlier EC_WRONG_ARGUMENTS.
            if (!File.Exists(Path.Combine(EnvironmentInfo.GetAssemblyDirectory(), StringTable.GetString204())))
            {
                WriteLine(StringTable.GetString205());
                result = ErrorCode.EC_DLL_MISSING;
            }
            else if (!File.Exists(firmwareFile))
            {
                WriteLine(StringTable.GetString206() + firmwareFile);
                result = ErrorCode.EC_FW_FILE_MISSING;
            }

            if (result == ErrorCode.EC_OK)
            {
                // The port name falls back to the registered default of the same switch, looked up
                // through CommandLine.
                string portName = settings.GetString(StringTable.GetString207(), CommandLine.GetDefaultValue(StringTable.GetString207()));

                string portSettings = settings.GetString(StringTable.GetString208(), StringTable.GetString209());

                AffixSet affixes = new AffixSet();

                // Read prefix detection settings getting rid of new line separated token to avoid conversion issues in serial port.
                affixes.Prefix = settings.GetString(StringTable.GetString210(), StringTable.GetString2()).Replace(StringTable.GetString211(), StringTable.GetString2()).Replace(StringTable.GetString8(), StringTable.GetString2());
                affixes.PrefixRes = settings.GetString(StringTable.GetString212(), StringTable.GetString2()).Replace(StringTable.GetString211(), StringTable.GetString2()).Replace(StringTable.GetString8(), StringTable.GetString2());

                // Read suffix detection settings getting rid of new line separated token to avoid conversion issues in serial port.
                affixes.Suffix = settings.GetString(StringTable.GetString213(), StringTable.GetString2()).Replace(StringTable.GetString211(), StringTable.GetString2()).Replace(StringTable.GetString8(), StringTable.GetString2());
                affixes.SuffixRes = settings.GetString(StringTable.GetString214(), StringTable.GetString2()).Replace(StringTable.GetString211(), StringTable.GetString2()).Replace(StringTable.GetString8(), StringTable.GetString2());

                // Path.GetExtension includes the leading dot and == compares case-sensitively, so
                // only an exact match with StringTable.GetString215() goes to InstallPackage.
                result = Path.GetExtension(firmwareFile) == StringTable.GetString215() ? InstallPackage(firmwareFile, portName, portSettings, affixes) : InstallFirmware(firmwareFile, portName, portSettings, affixes);
            }

            WriteLine(StringTable.GetString216() + (int)result);

            Logger.LogInfoAlt(StringTable.GetString217() + (int)result);

            // When the StringTable.GetString218() switch is false, the console waits for Enter;
            // with its default of true, the method only sleeps one second.
            if (!settings.GetBool(StringTable.GetString218(), true))
            {
                WriteLine(StringTable.GetString219());
                Console.ReadLine();
            }
            else
                System.Threading.Thread.Sleep(1000);

            return (int)result;
        }

        /// <summary>
        /// Returns EC_FILE_READ when the manifest cannot be loaded or fails verification. It
        /// returns EC_WRONG_ARGUMENTS for an unknown selector or, in the flashing mode, for no
        /// matching products, and otherwise the result of the chosen mode. Only the mode equal to
        /// StringTable.GetString221(), which is also the default, touches the device; the other two
        /// only print product lists.
        /// </summary>
        private ErrorCode InstallPackage(string packageFile, string portName, string portSettings, AffixSet affixes)
        {
            ErrorCode result = ErrorCode.EC_OK;

            ProductManifest2 manifest = new ProductManifest2();

            string mode = settings.GetString(StringTable.GetString220(), StringTable.GetString221());

            // The default data path sits under _dataDir, which Execute sets before Run calls this
            // method.
            string dataPath = settings.GetString(StringTable.GetString222(), Path.Combine(_dataDir, StringTable.GetString223()));

            string extractPath = settings.GetString(StringTable.GetString224(), StringTable.GetString225());

            string productFilter = settings.GetString(StringTable.GetString225(), StringTable.GetString226());

            string selector = settings.GetString(StringTable.GetString227(), StringTable.GetString2());

            bool simulate = settings.GetBool(StringTable.GetString228(), false);

            string mediaType = settings.GetString(StringTable.GetString229(), StringTable.GetString143());

            List<ProductManifest> products = new List<ProductManifest>();
            List<ProductManifest> allProducts;

            try
            {
                // Every exception in this block, including the ApplicationException thrown when
                // verification fails, becomes EC_FILE_READ below. A mode that matches none of the
                // three branches leaves products as an empty list.
                bool verified;

                manifest.LoadAndVerify(packageFile, out verified);

                if (!verified)
                {
                    Logger.LogErrorMessage(StringTable.GetString230());
                    throw new ApplicationException(StringTable.GetString230());
                }

                if (mode == StringTable.GetString221())
                {
                    products = manifest.GetProducts(true, dataPath);
                } else if (mode == StringTable.GetString231())
                {
                    products = manifest.GetProducts(false, StringTable.GetString2());
                } else if (mode == StringTable.GetString232())
                {
                    products = manifest.ReadProducts(productFilter, true, dataPath, extractPath, StringTable.GetString233());
                }
            }
            catch (Exception readError)
            {
                WriteLine(readError.Message);

                Logger.LogInfoAlt(readError.Message);
                result = ErrorCode.EC_FILE_READ;

                return result;
            }

            // A selector equal to StringTable.GetString2() becomes the first name the manifest
            // supports; any other selector must appear in that list.
            if (StringTable.GetString2() == selector)
            {
                selector = manifest.GetSupportedNames()[0];
            }
            else if (!manifest.GetSupportedNames().Contains(selector))
            {
                string message = StringTable.GetString5() + selector + StringTable.GetString234() +
                                           string.Join(StringTable.GetString235(), manifest.GetSupportedNames().ToArray());

                Logger.LogErrorMessage(message);
                WriteLine(StringTable.GetString236() + message);
                return ErrorCode.EC_WRONG_ARGUMENTS;
            }

            // Filtering iterates this copy and removes items from products, because removing from
            // the list being enumerated would make the enumerator throw InvalidOperationException.
            allProducts = new List<ProductManifest>(products);

            if (selector != StringTable.GetString2())
            {
                foreach (ProductManifest item in allProducts)
                {
                    // A product whose selectors equal StringTable.GetString2() applies to every
                    // selector. Otherwise its comma-separated list must contain the selector
                    // exactly, without trimming. Example: selector b is kept by "a,b" but removed
                    // by "a, b", which splits into "a" and " b".
                    if (item.selectors != StringTable.GetString2() && !new List<string>(item.selectors.Split(',')).Contains(selector))
                    {
                        products.Remove(item);
                    }
                }
            }

            // An empty list is an error only when flashing; the listing modes print a message for
            // it instead.
            if (products.Count == 0 && mode == StringTable.GetString221())
            {
                string noProducts = StringTable.GetString237();

                Logger.LogErrorMessage(noProducts);
                WriteLine(noProducts);
                return ErrorCode.EC_WRONG_ARGUMENTS;
            }

            if (mode == StringTable.GetString221())
            {
                Dictionary<string, bool> identified = new Dictionary<string, bool>();

                // The order is open, prefix, work, suffix, release. An open failure returns before
                // anything needs releasing, and a prefix failure releases the media before
                // returning.
                FirmwareFlasher flasher = new FirmwareFlasher(portName, simulate, portSettings, affixes, mediaType);
                try
                {
                    flasher.OpenMedia();
                }
                catch (Exception openError)
                {
                    WriteLine(openError.Message);
                    return ErrorCode.EC_SERIAL_PORT_OPEN;
                }

                if (!flasher.ApplyAffix(AffixKind.PREFIX))
                {
                    flasher.ReleaseMedia(false);
                    return ErrorCode.EC_PREFIX_HANDLING;
                }

                // When this returns EC_OK, identified has one entry per product, so the lookup in
                // the loop below finds every name. Product names must be unique, since
                // Dictionary.Add throws ArgumentException on a repeated key.
                result = IdentifyProducts(flasher, products, out identified);

                if (result == ErrorCode.EC_OK)
                {
                    foreach (ProductManifest item in products)
                    {
                        // Unidentified products are skipped with a warning and leave result at
                        // EC_OK, so they never stop the loop.
                        if (identified[item.productName])
                        {
                            WriteLine(StringTable.GetString46() + item.productName + StringTable.GetString238());

                            string message;

                            // Run Prerun Commands
                            if (item.prerun.Count > 0)
                            {
                                // Written straight to the console rather than through the
                                // delegate, so it appears even when no delegate was given.
                                Console.WriteLine(StringTable.GetString239());
                                var parsedOutput = new Dictionary<string, bool>();
                                result = flasher.ExecuteSequence(item.prerun, item.productName, false, out parsedOutput, out message);

                                if (!String.IsNullOrEmpty(message))
                                {
                                    WriteLine(message);
                                }
                            }

                            // result is EC_OK here when there were no prerun commands, because
                            // each product starts from EC_OK: a failure either ends the loop or is
                            // reset below.
                            if (result == ErrorCode.EC_OK)
                            {
                                result = flasher.FlashImage(item.attachment, item.inittransfer, out message, item.productName);

                                // The extracted attachment is deleted whether flashing succeeded
                                // or not.
                                if (File.Exists(item.attachment))
                                {
                                    File.Delete(item.attachment);
                                }

                                if (result != ErrorCode.EC_OK)
                                {
                                    WriteLine(message);
                                }
                                else
                                {
                                    Console.WriteLine(StringTable.GetString240());
                                    // Run Postrun Commands
                                    if (item.postrun.Count > 0)
                                    {
                                        var parsedOutput = new Dictionary<string, bool>();
                                        result = flasher.ExecuteSequence(item.postrun, item.productName, false, out parsedOutput, out message);

                                        if (!String.IsNullOrEmpty(message))
                                        {
                                            WriteLine(message);
                                        }
                                    }

                                    if (result == ErrorCode.EC_OK)
                                    {
                                        WriteLine(StringTable.GetString241() + item.productName + StringTable.GetString242());
                                        // Only reboot == 1 resets the connection; each successful
                                        // product is then followed by a two-second pause.
                                        if (item.reboot == 1)
                                        {
                                            // Reboot
                                            flasher.ResetConnection(true);
                                        }
                                        
                                        Logger.LogInfoAlt(StringTable.GetString243());
                                        System.Threading.Thread.Sleep(2000);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Logger.LogWarn(StringTable.GetString244() + item.productName + StringTable.GetString245());
                            WriteLine(StringTable.GetString244() + item.productName + StringTable.GetString245());
                        }

                        // When a product whose required is 0 fails, the failure is logged and
                        // reset to EC_OK so the next product still runs. For any other required
                        // value, the first failure ends the loop and is returned.
                        if (result != ErrorCode.EC_OK && item.required == 0) {
                            Logger.LogWarn(StringTable.GetString244() + item.productName + StringTable.GetString246());
                            WriteLine(StringTable.GetString244() + item.productName + StringTable.GetString246());
                            result = ErrorCode.EC_OK;
                        } else if (result != ErrorCode.EC_OK) {
                            break;
                        }
                    }
                }

                // Done installing packages
                if (result == ErrorCode.EC_OK)
                {
                    WriteLine(StringTable.GetString247());
                }

                // Suffix and release run whatever the result is; the suffix return value is
                // ignored here.
                flasher.ApplyAffix(AffixKind.SUFFIX);
                flasher.ReleaseMedia(false);
            }
            else if (mode == StringTable.GetString231())
            {
                WriteLine(StringTable.GetString2());

                if (products.Count == 0)
                {
                    WriteLine(StringTable.GetString248());
                }
                else
                {
                    WriteLine(StringTable.GetString249());

                    foreach (ProductManifest item in products)
                    {
                        string fileName = Path.GetFileName(item.attachment);

                        // Each product's attachment id is passed to the manifest for decryption,
                        // and the output is printed with the product name, the id and the
                        // attachment file name.
                        string attachmentInfo = manifest.DecryptAttachment(item.attachmentid);

                        WriteLine(StringTable.GetString250() + item.productName + StringTable.GetString251() + item.attachmentid + StringTable.GetString252() + attachmentInfo + StringTable.GetString253() + fileName);
                    }
                }

                WriteLine(StringTable.GetString2());

                result = ErrorCode.EC_OK;
            }
            else if (mode == StringTable.GetString232())
            {
                if (products.Count == 0)
                {
                    WriteLine(StringTable.GetString254() + productFilter);
                }
                else
                {
                    foreach (ProductManifest item in products)
                    {
                        // This mode prints each filtered product's attachment id and the path from
                        // ReadProducts; nothing is flashed.
                        WriteLine(StringTable.GetString255() + item.attachmentid + StringTable.GetString256() + item.attachment);
                    }
                }

                WriteLine(StringTable.GetString2());

                result = ErrorCode.EC_OK;
            }

            return result;
        }

        /// <summary>
        /// Fills identified with a flag per product and returns EC_OK, or stops early. In simulate
        /// mode every product is marked found without talking to the device. Otherwise a product
        /// without identification methods is marked found. For a product with methods, the methods
        /// run, and EC_OK or EC_COMPATIBILITY leads to evaluating its expression against the parsed
        /// output. A failed match returns EC_COMPATIBILITY at once for a required product and marks
        /// other products not found. Any other code prints the message and ends the loop, returning
        /// that code with identified only partly filled.
        /// </summary>
        private ErrorCode IdentifyProducts(FirmwareFlasher flasher, List<ProductManifest> products, out Dictionary<string, bool> identified)
        {
            ErrorCode result = ErrorCode.EC_OK;

            identified = new Dictionary<string, bool>();

            // Reads the same switch that InstallPackage and InstallFirmware pass to the flasher as
            // simulate.
            if (settings.GetBool(StringTable.GetString228(), false))
            {
                Console.WriteLine(StringTable.GetString123());
                Console.WriteLine(StringTable.GetString124());
                Console.WriteLine();

                foreach (ProductManifest item in products)
                    identified.Add(item.productName, true);

                return ErrorCode.EC_OK;
            }

            foreach (ProductManifest item in products)
            {
                Logger.LogInfoAlt(StringTable.GetString257() + item.productName + StringTable.GetString238());
                WriteLine(StringTable.GetString258() + item.productName + StringTable.GetString238());

                if (item.identificationMethods.Count > 0)
                {
                    string message;
                    Dictionary<string, bool> parsedOutput = new Dictionary<string, bool>();

                    result = flasher.ExecuteSequence(item.identificationMethods, item.productName, true, out parsedOutput, out message);

                    // result is reset to EC_OK after each evaluated product, so an
                    // EC_COMPATIBILITY from the sequence does not carry over into the return
                    // value.
                    if (result == ErrorCode.EC_COMPATIBILITY || result == ErrorCode.EC_OK)
                    {
                        if (flasher.EvaluateExpression(item.expression, parsedOutput))
                        {
                            identified.Add(item.productName, true);
                            result = ErrorCode.EC_OK;
                        }
                        else
                        {
                            if (item.required == 1)
                            {
                                WriteLine(StringTable.GetString259());
                                return ErrorCode.EC_COMPATIBILITY;
                            }
                            else
                            {
                                result = ErrorCode.EC_OK;
                                identified.Add(item.productName, false);
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(message))
                            WriteLine(message);

                        break;
                    }
                }
                else
                {
                    Logger.LogInfoAlt(StringTable.GetString260());
                    identified.Add(item.productName, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Flashes a single firmware file with the same open, prefix, suffix and release order as
        /// InstallPackage. The selector picks the call: a selector equal to
        /// StringTable.GetString261() uses FlashFirmware and always prints its message. Any other
        /// value, including the default, uses FlashFirmwareSafe, resets the connection whatever the
        /// outcome, and prints either the completion text or the error message.
        /// </summary>
        private ErrorCode InstallFirmware(string firmwareFile, string portName, string portSettings, AffixSet affixes)
        {
            ErrorCode result = ErrorCode.EC_OK;

            bool simulate = settings.GetBool(StringTable.GetString228(), false);

            string selector = settings.GetString(StringTable.GetString227(), StringTable.GetString2());

            string mediaType = settings.GetString(StringTable.GetString229(), StringTable.GetString143());

            FirmwareFlasher flasher = new FirmwareFlasher(portName, simulate, portSettings, affixes, mediaType);

            string message;

            try
            {
                flasher.OpenMedia();
            }
            catch (Exception openError)
            {
                WriteLine(openError.Message);
                return ErrorCode.EC_SERIAL_PORT_OPEN;
            }

            if (!flasher.ApplyAffix(AffixKind.PREFIX))
            {
                flasher.ReleaseMedia(false);
                return ErrorCode.EC_PREFIX_HANDLING;
            }

            if (selector == StringTable.GetString261())
            {
                result = flasher.FlashFirmware(firmwareFile, out message);
                WriteLine(message);
            }
            else
            {
                result = flasher.FlashFirmwareSafe(firmwareFile, out message);
                flasher.ResetConnection(true);

                if (result == ErrorCode.EC_OK)
                {
                    WriteLine(StringTable.GetString247());
                }
                else
                {
                    WriteLine(message);
                }
            }

            flasher.ApplyAffix(AffixKind.SUFFIX);
            flasher.ReleaseMedia(false);

            return result;
        }

        /// <summary>
        /// Sets _dataDir before Run, since InstallPackage builds its default data path from it, and
        /// returns Run's exit code. When the timing switch is on, elapsed time is printed in
        /// milliseconds, and also in seconds once it reaches 2000 ms; for example, 2500 ms prints
        /// both, with a seconds value of 2.5 before formatting. Logging is turned off at the end,
        /// after the result has been logged.
        /// </summary>
        public int Execute(string exePath, string dataDir, string[] args)
        {
            int result = 0;

            DateTime started = DateTime.Now;

            _dataDir = dataDir;

            result = Run(args);

            if (settings.GetBool(StringTable.GetString262(), false))
            {

                DateTime finished = DateTime.Now;

                string elapsed = StringTable.GetString263() + finished.Subtract(started).TotalMilliseconds.ToString(StringTable.GetString264()) + StringTable.GetString40();

                if (finished.Subtract(started).TotalMilliseconds >= 2000)
                {
                    elapsed += StringTable.GetString265() + finished.Subtract(started).TotalSeconds.ToString(StringTable.GetString266()) + StringTable.GetString267();
                }

                WriteLine(elapsed);
            }

            Logger.LogInfoAlt(StringTable.GetString268() + result);

            Logger.Enabled = false;

            return result;
        }

        /// <summary>
        /// Registers every switch Run's parser accepts, and must run before CommandLine.TryParse.
        /// The keys are the same StringTable strings that the other methods read through settings,
        /// so a renamed key has to be changed in both places.
        /// </summary>
        private static void RegisterSwitches()
        {
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString203(), StringTable.GetString269(), true, null, StringTable.GetString2(), StringTable.GetString270()));
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString207(), StringTable.GetString271(), false, null, StringTable.GetString272(), StringTable.GetString273()));

            // The three allowed values of the mode switch are the three strings InstallPackage
            // branches on, with StringTable.GetString221() as the default.
            string[] values = new string[] { StringTable.GetString231(), StringTable.GetString232(), StringTable.GetString221() };
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString220(), StringTable.GetString274(), false, new List<string>(values), StringTable.GetString221(), StringTable.GetString275()));

            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString225(), StringTable.GetString276(), false, null, StringTable.GetString226(), StringTable.GetString277()));
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString222(), StringTable.GetString278(), false, null, StringTable.GetString2(), StringTable.GetString279()));
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString224(), StringTable.GetString280(), false, null, StringTable.GetString225(), StringTable.GetString281()));

            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString199(), StringTable.GetString282(), false, null, StringTable.GetString2(), StringTable.GetString283()) { Hidden = true });

            // This two-value list backs the next three switches, which Run, InstallPackage,
            // IdentifyProducts and InstallFirmware read with settings.GetBool.
            values = new string[] { StringTable.GetString20(), StringTable.GetString19() };

            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString218(), StringTable.GetString284(), true, new List<string>(values), StringTable.GetString20(), StringTable.GetString285()));
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString228(), StringTable.GetString286(), false, new List<string>(values), StringTable.GetString19(), StringTable.GetString287()) { Hidden = true });

            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString196(), StringTable.GetString288(), false, new List<string>(values), StringTable.GetString19(), StringTable.GetString289()) { Hidden = true });

            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString197(), StringTable.GetString290(), false, null, StringTable.GetString2(), StringTable.GetString291()) { Hidden = true });
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString208(), StringTable.GetString292(), false, null, StringTable.GetString209(), StringTable.GetString293()) { Hidden = false });

            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString227(), StringTable.GetString294(), false, null, StringTable.GetString2(), StringTable.GetString295()) { Hidden = true });

            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString210(), StringTable.GetString296(), false, null, StringTable.GetString2(), StringTable.GetString297()) { Hidden = false });
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString212(), StringTable.GetString298(), false, null, StringTable.GetString2(), StringTable.GetString299()) { Hidden = false });

            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString213(), StringTable.GetString300(), false, null, StringTable.GetString2(), StringTable.GetString301()) { Hidden = false });
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString214(), StringTable.GetString302(), false, null, StringTable.GetString2(), StringTable.GetString303()) { Hidden = false });

            // The allowed media types; the chosen one is passed to each FirmwareFlasher, with
            // StringTable.GetString143() as the default.
            values = new string[] { StringTable.GetString143(), StringTable.GetString0(), StringTable.GetString304(), StringTable.GetString305(), StringTable.GetString306(), StringTable.GetString307(), StringTable.GetString308(), StringTable.GetString309(),
                                StringTable.GetString310(), StringTable.GetString311(), StringTable.GetString312(), StringTable.GetString313(), StringTable.GetString314(), StringTable.GetString315(), StringTable.GetString316() };
            CommandLine.RegisterSwitch(new SwitchDefinition(StringTable.GetString229(), StringTable.GetString317(), false, new List<string>(values), StringTable.GetString143(), StringTable.GetString318()) { Hidden = true });
        }

        public delegate void LogHandler(string text);

        private LogHandler _wrLineDelegate;
        public string Version = StringTable.GetString184();
        public string appName = StringTable.GetString185();
        /// <summary>
        /// Holds StringTable.GetString2() until Execute sets it, and InstallPackage's default data
        /// path is built from it.
        /// </summary>
        private string _dataDir = StringTable.GetString2();
        private string _exeName = StringTable.GetString186();
    }
}
