/*
 * A command-line firmware updater. Switches are registered with ArgumentHandler, the arguments are
 * parsed into the shared static settings, tracing is configured, and then the firmware file's
 * extension picks either the TELDANEX container path or the raw binary path. Both paths drive
 * FwUpd over a serial port: open it, exchange the prefix, flash, exchange the suffix and close.
 * MainLikeFunction wraps DoProgramLogic and can add timing output. Each outcome is an ErrReason
 * cast to int, which is printed through the WriteLineDelegate and returned as the exit code.
 */
using System.IO.Ports;
using Norvinia.Configuration;
using Norvinia.Diagnostics;

namespace FwUpdate;

public class TeldanexFlashUpdate
{
    /// <summary>
    /// Sink for the user-visible output lines that go through clilist.
    /// </summary>
    public delegate void WriteLineDelegate(String line);

    /// <summary>
    /// Registers every switch with its help text, its allowed values (or null for free values) and
    /// its default. This must run before ProcessArguments and before ArgumentHandler.GetDefault is
    /// used later. The third argument is true only for the firmware-file and hide-key switches.
    /// </summary>
    private static void Initialize()
    {
        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_FWFILE, SWITCH_FWFILE_HELP, true, null,
            df.gs.B(), SWITCH_FWFILE_HELPVALUE));

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_COMPORT, SWITCH_COMPORT_HELP, false,
            null, SWITCH_COMPORT_DEFAULT, SWITCH_COMPORT_HELPVALUE));

        // MODE_FW_UPDATE is also the registered default, so omitting the mode switch means
        // flashing.
        var modes_available = new string[] { MODE_PFF_PRODUCT, MODE_PFF_ATTACHMENT, MODE_FW_UPDATE };
        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_MODE, SWITCH_MODE_HELP, false,
            new List<string>(modes_available), MODE_FW_UPDATE, SWITCH_MODE_HELPVALUE));

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_SUBSTITUTIONXML, SWITCH_SUBSTITUTIONXML_HELP, false,
            null, SWITCH_SUBSTITUTIONXML_DEFAULT, SWITCH_SUBSTITUTIONXML_HELPVALUE));

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_CONFIGPATH, SWITCH_CONFIGPATH_HELP, false,
            null, df.gs.B(), SWITCH_CONFIGPATH_HELPVALUE));

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_OPTIONLINE, SWITCH_OPTIONLINE_HELP, false,
            null, SWITCH_OPTIONLINE_DEFAULT, SWITCH_OPTIONLINE_HELPVALUE));

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_EXENAME, SWITCH_EXENAME_HELP, false,
            null, df.gs.B(), SWITCH_EXENAME_HELPVALUE) { Hidden = true });

        // Shared list of allowed values for the on/off switches. It holds SWITCH_TRUE and
        // SWITCH_FALSE.
        var no_off = new string[] { SWITCH_TRUE, SWITCH_FALSE };
        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_HIDEKEY, SWITCH_HIDEKEY_HELP, true,
            new List<string>(no_off), SWITCH_TRUE, SWITCH_HIDEKEY_HELPVALUE));

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_SIMULATION, SWITCH_SIMULATION_HELP, false,
            new List<string>(no_off), SWITCH_FALSE, SWITCH_SIMULATION_HELPVALUE) { Hidden = true });

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_DEBUGFLAG, SWITCH_DEBUGFLAG_HELP, false,
            new List<string>(no_off), SWITCH_FALSE, SWITCH_DEBUGFLAG_HELPVALUE) { Hidden = true });

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_LOGPATH, SWITCH_LOGPATH_HELP, false, null,
            df.gs.B(), SWITCH_LOGPATH_HELPVALUE) { Hidden = true });

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_COMPORT_SETTINGS, SWITCH_COMPORT_SETTINGS_HELP, false,
            null, SWITCH_COMPORT_SETTINGS_DEFAULT, SWITCH_COMPORT_SETTINGS_HELPVALUE) { Hidden = false });

        ArgumentHandler.AddSwitch(new SwitchItem(SWITCH_SELECTOR, SWITCH_SELECTOR_HELP, false,
            null, df.gs.B(), SWITCH_SELECTOR_HELPVALUE) { Hidden = true });

        ArgumentHandler.AddSwitch(
            new SwitchItem(SWITCH_PREFIXSUFFIX_PREFIXCHAR, SWITCH_PREFIXSUFFIX_PREFIXCHAR_HELP,
                false, null, df.gs.B(), SWITCH_PREFIXSUFFIX_PREFIXCHAR_HELPVALUE) { Hidden = false });

        ArgumentHandler.AddSwitch(
            new SwitchItem(SWITCH_PREFIXSUFFIX_PREFIXRESPONSE, SWITCH_PREFIXSUFFIX_PREFIXRESPONSE_HELP,
                false, null, df.gs.B(), SWITCH_PREFIXSUFFIX_PREFIXRESPONSE_HELPVALUE) { Hidden = false });

        ArgumentHandler.AddSwitch(
            new SwitchItem(SWITCH_PREFIXSUFFIX_SUFFIXCHAR, SWITCH_PREFIXSUFFIX_SUFFIXCHAR_HELP,
                false, null, df.gs.B(), SWITCH_PREFIXSUFFIX_SUFFIXCHAR_HELPVALUE) { Hidden = false });

        ArgumentHandler.AddSwitch(
            new SwitchItem(SWITCH_PREFIXSUFFIX_SUFFIXRESPONSE, SWITCH_PREFIXSUFFIX_SUFFIXRESPONSE_HELP,
                false, null, df.gs.B(), SWITCH_PREFIXSUFFIX_SUFFIXRESPONSE_HELPVALUE) { Hidden = false });

        // Allowed clear-to-send methods. The first entry is the default, which FwUpd also gets
        // when the switch is absent.
        var clearToSend = new string[] { SWITCH_CLEARTOSEND_DEFAULT, df.gs.A(), df.gs.cW(), df.gs.cw(),
            df.gs.cX(), df.gs.cx(), df.gs.cY(), df.gs.cy(), df.gs.cZ(), df.gs.cz(), df.gs.DA(), df.gs.Da(),
            df.gs.DB(), df.gs.Db(), df.gs.DC() };

        ArgumentHandler.AddSwitch(
            new SwitchItem(SWITCH_CLEARTOSEND_METHOD, SWITCH_CLEARTOSEND_METHOD_HELP, false, new(clearToSend),
                SWITCH_CLEARTOSEND_DEFAULT, SWITCH_CLEARTOSEND_METHOD_HELPVALUE) { Hidden = true });

        ArgumentHandler.AddSwitch(
            new SwitchItem(SWITCH_TELDANEX_KEY, SWITCH_TELDANEX_KEY_HELP, false, null,
                SWITCH_TELDANEX_KEY_DEFAULT, SWITCH_TELDANEX_KEY_HELPVALUE) { Hidden = false });
    }

    /// <summary>
    /// Static, so it is shared by all instances. ProcessArguments fills it, and the later methods
    /// dereference it with the null-forgiving operator, assuming parsing assigned it.
    /// </summary>
    public static Norvinia.Configuration.FlexSettings? settings;
    public string Version = df.gs.bO();
    public string appName = df.gs.bo();
    /// <summary>
    /// MainLikeFunction overwrites this. TELDANEXMode uses it as the first part of the default
    /// configuration path.
    /// </summary>
    private string _selfName = df.gs.B();
    private string _configExeName = df.gs.bP();

    public void ConfigExeName(string n)
    {
        _configExeName = n;
    }

    WriteLineDelegate? _clilist;

    /// <summary>
    /// A null delegate turns all console output into a no-op.
    /// </summary>
    private void clilist(string s)
    {
        if (_clilist != null) _clilist(s);
    }

    public TeldanexFlashUpdate(string v, WriteLineDelegate cl)
    {
        Version = v;
        _clilist = cl;
    }

    /// <summary>
    /// Prints the version banner, registers switches, parses arguments, sets up tracing, checks the
    /// firmware file, and then dispatches on its extension. It always prints and traces the numeric
    /// result and then pauses, except when parsing returns false, which exits at once with
    /// EC_USER_ABORT.
    /// </summary>
    public int DoProgramLogic(string[] args)
    {
        clilist(df.gs.bp() + Version);
        clilist(df.gs.bQ());
        Initialize();

        // Only parse failures or a missing firmware file change this before dispatch. Any non-OK
        // value skips flashing.
        ErrReason reason = ErrReason.EC_OK;
        try
        {
            if (ArgumentHandler.ProcessArguments(args, out settings) == false)
            {
                return (int)ErrReason.EC_USER_ABORT;
            }
        }
        catch (ArgumentException e)
        {
            // On a parse error, the positional form is tried. If the first argument is one of two
            // special values, it is prefixed and passed alone. Otherwise it becomes the value
            // after a df.gs.bS() switch. A second argument is formatted with df.gs.bt() together
            // with a default third value. For example, ["f", "p"] becomes [bS, "f", bs, format(bt,
            // "p", bT)].
            if (args.Length > 0)
            {
                List<String> arguments = new List<String>();
                if (args[0] == df.gs.bq() || args[0] == df.gs.bR())
                {
                    arguments.Add(df.gs.br() + args[0]);
                }
                else
                {
                    arguments.Add(df.gs.bS());
                    arguments.Add(args[0]);

                    if (args.Length > 1)
                    {
                        arguments.Add(df.gs.bs());

                        var baud = df.gs.bT();
                        // Only exactly three arguments replace the default. With four or more, the
                        // extra ones are ignored and the default stays.
                        if (args.Length == 3)
                            baud = args[2];

                        arguments.Add(String.Format(df.gs.bt(), args[1], baud));
                    }
                }

                try
                {
                    if (ArgumentHandler.ProcessArguments(arguments.ToArray(), out settings) == false)
                    {
                        return (int)ErrReason.EC_USER_ABORT;
                    }
                }
                catch (ArgumentException e1)
                {
                    // The second parse failed. Its message is shown and the error code is set, but
                    // execution goes on to tracing with whatever settings holds.
                    clilist(e1.Message);
                    reason = ErrReason.EC_WRONG_ARGUMENTS;
                }
            }
            else
            {
                clilist(e.Message);
                reason = ErrReason.EC_WRONG_ARGUMENTS;
            }
        }

        //logging
        Trace.Enabled = settings!.GetBooleanSetting(SWITCH_DEBUGFLAG, false);
        // The trace exe name comes from SWITCH_TRACE_EXENAME and falls back to SWITCH_EXENAME when
        // empty.
        string workingDirectory = settings.GetSetting(SWITCH_LOGPATH, df.gs.B());
        string exeName = settings.GetSetting(SWITCH_TRACE_EXENAME, df.gs.B());
        if (exeName.Length == 0)
        {
            exeName = settings.GetSetting(SWITCH_EXENAME, String.Empty);
        }
        string logFileName = settings.GetSetting(SWITCH_LOGFILENAME, df.gs.B());
        // Must run before the Trace.WriteLine calls below, so that they go to the configured log.
        Trace.Configure(workingDirectory, logFileName, exeName);

        Trace.WriteLine(df.gs.bp() + Version);
        Trace.WriteLine(df.gs.bw());
        // Writes every parsed setting as a key/value line to the trace.
        foreach (string key in settings.SettingCollection.AllKeys)
        {
            Trace.WriteLine(key + df.gs.bX() + settings.SettingCollection[key]);
        }

        String firmwareFile = settings.GetSetting(SWITCH_FWFILE, df.gs.B());
        // A missing file is reported and sets EC_FW_FILE_MISSING. The exit code is still printed,
        // and the pause or Enter prompt still happens.
        if (!File.Exists(firmwareFile))
        {
            clilist(df.gs.bY() + firmwareFile);
            reason = ErrReason.EC_FW_FILE_MISSING;
        }

        if (reason == ErrReason.EC_OK)
        {
            String comPort = settings.GetSetting(SWITCH_COMPORT,
                ArgumentHandler.GetDefault(SWITCH_COMPORT));

            String comPortSetting = settings.GetSetting(SWITCH_COMPORT_SETTINGS, SWITCH_COMPORT_SETTINGS_DEFAULT);


            // Each of the four prefix/suffix values has two substrings (df.gs.Ca() and df.gs.E())
            // replaced by df.gs.B() before it reaches FwUpd.
            var pps = new PrefixSuffixParams
            {
                Prefix = settings.GetSetting(SWITCH_PREFIXSUFFIX_PREFIXCHAR, df.gs.B())
                    .Replace(df.gs.Ca(), df.gs.B()).Replace(df.gs.E(), df.gs.B()),
                PrefixRes = settings.GetSetting(SWITCH_PREFIXSUFFIX_PREFIXRESPONSE, df.gs.B())
                    .Replace(df.gs.Ca(), df.gs.B()).Replace(df.gs.E(), df.gs.B()),
                Suffix = settings.GetSetting(SWITCH_PREFIXSUFFIX_SUFFIXCHAR, df.gs.B())
                    .Replace(df.gs.Ca(), df.gs.B()).Replace(df.gs.E(), df.gs.B()),
                SuffixRes = settings.GetSetting(SWITCH_PREFIXSUFFIX_SUFFIXRESPONSE, df.gs.B())
                    .Replace(df.gs.Ca(), df.gs.B()).Replace(df.gs.E(), df.gs.B())
            };
            // Path.GetExtension includes the leading dot, and string == is ordinal, so the
            // extension must match TELDANEX_EXTENSION exactly, case included. Any other extension
            // goes to BinMode.
            if (Path.GetExtension(firmwareFile) == TELDANEX_EXTENSION)
                reason = TELDANEXMode(firmwareFile, comPort, comPortSetting, pps);
            else
                reason = BinMode(firmwareFile, comPort, comPortSetting, pps);
        }

        // The result code is shown to the user and also written to the trace.
        clilist(df.gs.CD() + ((int)reason).ToString());
        Trace.Info(df.gs.Cd() + ((int)reason).ToString());

        // The hide-key switch defaults to true, which gives a one-second pause. Setting it false
        // waits for Enter instead.
        if (!settings.GetBooleanSetting(SWITCH_HIDEKEY, true))
        {
            clilist(df.gs.Ce());
            Console.ReadLine();
        }
        else
        {
            Thread.Sleep(1000);
        }

        return (int)reason;
    }

    /// <summary>
    /// Reads and validates the container with the configured key, gets the product list for the
    /// chosen mode, and narrows it by selector. It then flashes the products, lists them, or lists
    /// attachments. Read or listing errors return before any port is opened.
    /// </summary>
    private ErrReason TELDANEXMode(string firmwareFile, string comPort, string comPortSetting, PrefixSuffixParams pps)
    {
        ErrReason r = ErrReason.EC_OK;
        Norvinia.Data.TELDANEX.TELDANEXHandler TELDANEXHandler = new Norvinia.Data.TELDANEX.TELDANEXHandler();
        var mode = settings!.GetSetting(SWITCH_MODE, MODE_FW_UPDATE);
        // If no configuration path is given, the default joins _selfName with CONFIGPATH_FILENAME.
        string catweaselConfigPath = settings.GetSetting(SWITCH_CONFIGPATH, Path.Combine(_selfName, CONFIGPATH_FILENAME));
        var optionLine = settings.GetSetting(SWITCH_OPTIONLINE, SWITCH_OPTIONLINE_DEFAULT);
        var substitutionXML = settings.GetSetting(SWITCH_SUBSTITUTIONXML, SWITCH_SUBSTITUTIONXML_DEFAULT);
        var selector = settings.GetSetting(SWITCH_SELECTOR, df.gs.B());
        bool simulation = settings.GetBooleanSetting(SWITCH_SIMULATION, false);
        //cleartosend setting for OS communication
        var c2s = settings.GetSetting(SWITCH_CLEARTOSEND_METHOD, SWITCH_CLEARTOSEND_DEFAULT);
        var teldanexKey = settings.GetSetting(SWITCH_TELDANEX_KEY, SWITCH_TELDANEX_KEY_DEFAULT);

        //will store the only needed files
        List<Norvinia.Data.TELDANEX.Item> itemsToDecode = new List<Norvinia.Data.TELDANEX.Item>();

        //Read the TELDANEX File.
        try
        {
            //Validate the TELDANEX file.
            bool valid;
            // Read reports validity through the out flag. An invalid file is turned into an
            // exception, so it takes the same EC_FILE_READ path as read errors.
            TELDANEXHandler.Read(firmwareFile, teldanexKey, out valid);
            if (!valid)
            {
                Trace.Error(df.gs.CL());
                throw new ApplicationException(df.gs.CL());
            }

            // If the mode matches no branch, the list stays empty and the later mode branches do
            // nothing, so the method returns EC_OK.
            if (mode == MODE_FW_UPDATE)
            {
                // Flashing and attachment listing use the configuration path. Product listing
                // calls GetProducts with false and df.gs.B().
                itemsToDecode = TELDANEXHandler.GetProducts(true, catweaselConfigPath);
            }
            else if (mode == MODE_PFF_PRODUCT)
            {
                itemsToDecode = TELDANEXHandler.GetProducts(false, df.gs.B());
            }
            else if (mode == MODE_PFF_ATTACHMENT)
            {
                itemsToDecode = TELDANEXHandler.GetProductsEx(substitutionXML, true, catweaselConfigPath, optionLine,
                    df.gs.Cm());
            }
        }
        catch (Exception e)
        {
            clilist(e.Message);
            Trace.Info(e.Message);
            r = ErrReason.EC_FILE_READ;
            return r;
        }

        //Check selector parameter
        if (selector == df.gs.B())
        {
            // A selector equal to df.gs.B(), its default, is replaced by the first selector the
            // file declares.
            selector = TELDANEXHandler.GetSelectors()[0];
        }
        else if (!TELDANEXHandler.GetSelectors().Contains(selector))
        {
            // An unknown selector is rejected and the valid ones are listed in the message.
            string msg = df.gs.c() + selector + df.gs.CN() + string.Join(df.gs.Cn(), TELDANEXHandler.GetSelectors().ToArray());
            Trace.Error(msg);
            clilist(df.gs.CO() + msg);
            return ErrReason.EC_WRONG_ARGUMENTS;
        }

        // A copy is made so that removing from itemsToDecode does not invalidate the list being
        // enumerated.
        List<Norvinia.Data.TELDANEX.Item> allItems = new List<Norvinia.Data.TELDANEX.Item>(itemsToDecode);

        // An item stays if its selectors field equals df.gs.B() or if its comma-split parts
        // contain the selector exactly. Parts are not trimmed, so "a,b" matches "b" but "a, b"
        // does not.
        if (selector != df.gs.B())
        {
            foreach (var item in allItems)
            {
                if (item.selectors != df.gs.B() &&
                    !new List<string>(item.selectors.Split(',', StringSplitOptions.None)).Contains(selector))
                {
                    itemsToDecode.Remove(item);
                }
            }
        }

        // Only flash mode treats an empty list as an error. The listing modes print a message
        // instead.
        if (itemsToDecode.Count == 0 && mode == MODE_FW_UPDATE)
        {
            string s = df.gs.Co();
            Trace.Error(s);
            clilist(s);
            return ErrReason.EC_WRONG_ARGUMENTS;
        }

        if (mode == MODE_FW_UPDATE)
        {
            // Maps product name to whether identification says the product should be flashed.
            Dictionary<string, bool> items_to_idfy = new Dictionary<string, bool>();

            FwUpd Flash = new FwUpd(comPort, simulation, comPortSetting, pps, c2s);

            try
            {
                // If the open fails, the method returns before the prefix exchange, and no close
                // is attempted.
                Flash.OpenMedia();
            }
            catch (Exception e3)
            {
                clilist(e3.Message);
                return ErrReason.EC_SERIAL_PORT_OPEN;
            }

            // A failed prefix exchange closes the port before returning, so the port is not left
            // open.
            if (!Flash.HandlePrefixSuffix(SuffixPrefix.PREFIX))
            {
                Flash.CloseMedia(false);
                return ErrReason.EC_PREFIX_HANDLING;
            }

            // Product names must be unique, because a repeated name makes Dictionary.Add throw in
            // EvaluateSpecialProducts.
            r = EvaluateSpecialProducts(Flash, itemsToDecode, out items_to_idfy);

            if (r == ErrReason.EC_OK)
            {
                //loop the products
                foreach (Norvinia.Data.TELDANEX.Item item in itemsToDecode)
                {
                    // The indexer throws if a name is missing. That cannot happen after an EC_OK
                    // result, because every product has been added by then.
                    if (items_to_idfy[item.productName])
                    {
                        clilist(df.gs.X() + item.productName + df.gs.CP());
                        //scripting before the download
                        if (item.prerun.Count > 0)
                        {
                            // Pre-run scripts replace r, so a failing script skips this product's
                            // download.
                            Console.WriteLine(df.gs.Cp());
                            Dictionary<string, bool> items_to_idfy_prerun = new();
                            r = Flash.HandlePffMethods(item.prerun, item.productName, false, out items_to_idfy_prerun,
                                out var ScriptingLogLine);
                            if (!string.IsNullOrEmpty(ScriptingLogLine))
                                clilist(ScriptingLogLine);
                        }

                        if (r == ErrReason.EC_OK)
                        {
                            //DO the download
                            var log_line = "";
                            // The extracted attachment is deleted after the attempt, whether it
                            // succeeded or failed.
                            r = Flash.DoPffFlash(item.attachment, item.inittransfer, out log_line, item.productName);
                            if (File.Exists(item.attachment))
                                File.Delete(item.attachment);

                            if (r != ErrReason.EC_OK)
                            {
                                clilist(log_line);
                            }
                            else
                            {
                                Console.WriteLine(df.gs.CQ());
                                // Post-run scripts run only after a successful download, and their
                                // result decides success.
                                if (item.postrun.Count > 0)
                                {
                                    Dictionary<string, bool> items_to_idfy_postrun = new();
                                    //scripting after the download
                                    r = Flash.HandlePffMethods(item.postrun, item.productName, false,
                                        out items_to_idfy_postrun,
                                        out var ScriptingLogLine);
                                    if (!string.IsNullOrEmpty(ScriptingLogLine))
                                        clilist(ScriptingLogLine);
                                }

                                if (r == ErrReason.EC_OK)
                                {
                                    clilist(df.gs.Cq() + item.productName + df.gs.CR());
                                    // The device is rebooted only when reboot is exactly 1. The
                                    // two-second pause comes before the next product.
                                    if (item.reboot == 1)
                                        Flash.RebootDevice(true);
                                    Trace.Info(df.gs.Cr());
                                    Thread.Sleep(2000);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Identification marked this product false, so it is skipped with a
                        // warning.
                        Trace.Warn(df.gs.CS() + item.productName + df.gs.Cs());
                        clilist(df.gs.CS() + item.productName + df.gs.Cs());
                    }

                    // An optional product (required == 0) that fails is reported and r is reset,
                    // so the loop continues. A failing required product stops the loop and keeps
                    // its error code.
                    if (r != ErrReason.EC_OK && item.required == 0)
                    {
                        Trace.Warn(df.gs.CS() + item.productName + df.gs.CT());
                        clilist(df.gs.CS() + item.productName + df.gs.CT());
                        r = ErrReason.EC_OK;
                    }
                    else if (r != ErrReason.EC_OK)
                    {
                        break;
                    }
                }
            }


            // The overall success message appears only if every product ended with EC_OK.
            if (r == ErrReason.EC_OK)
            {
                clilist(df.gs.Ct());
            }


            // Once the prefix has succeeded, the suffix exchange and close always run, even after
            // a break. The suffix result is ignored.
            Flash.HandlePrefixSuffix(SuffixPrefix.SUFFIX);
            Flash.CloseMedia(false);
        }
        else if (mode == MODE_PFF_PRODUCT)
        {
            // Prints one line per product with its name, attachment id, the file id looked up by
            // TELDANEXHandler, and the attachment's file name.
            clilist(df.gs.B());
            if (itemsToDecode.Count == 0)
            {
                clilist(df.gs.CU());
            }
            else
            {
                clilist(df.gs.Cu());
                foreach (var sitem in itemsToDecode)
                {
                    string att_base = Path.GetFileName(sitem.attachment);
                    var att_id = TELDANEXHandler.GetFileID(sitem.attachmentid);
                    clilist(df.gs.CV() + sitem.productName + df.gs.Cv() + sitem.attachmentid + df.gs.CW() + att_id +
                            df.gs.Cw() + att_base);
                }
            }

            clilist(df.gs.B());
            r = ErrReason.EC_OK;
        }
        else if (mode == MODE_PFF_ATTACHMENT)
        {
            if (itemsToDecode.Count == 0)
            {
                // No attachments were found, so the substitution XML path is echoed in the
                // message.
                clilist(df.gs.CX() + substitutionXML);
            }
            else
            {
                //print config files
                foreach (var att_item in itemsToDecode)
                {
                    clilist(df.gs.Cx() + att_item.attachmentid + df.gs.CY() + att_item.attachment);
                }
            }

            clilist(df.gs.B());
            r = ErrReason.EC_OK;
        }

        return r;
    }

    /// <summary>
    /// Decides per product whether to flash it. Each product's identification methods are run on
    /// the device, and its expression is evaluated on the results. On an early exit the dictionary
    /// is partly filled.
    /// </summary>
    private ErrReason EvaluateSpecialProducts(FwUpd Flash, List<Norvinia.Data.TELDANEX.Item> fe,
        out Dictionary<string, bool> item_to_idfy)
    {
        ErrReason result = ErrReason.EC_OK;
        item_to_idfy = new Dictionary<string, bool>();

        //Simulation mode
        if (settings!.GetBooleanSetting(SWITCH_SIMULATION, false))
        {
            Console.WriteLine(df.gs.Bj());
            Console.WriteLine(df.gs.BK());
            Console.WriteLine();
            foreach (Norvinia.Data.TELDANEX.Item item in fe)
            {
                item_to_idfy.Add(item.productName, true);
            }

            return ErrReason.EC_OK;
        }
        else
        {
            foreach (Norvinia.Data.TELDANEX.Item item in fe)
            {
                Trace.Info(df.gs.Cy() + item.productName + df.gs.CP());
                clilist(df.gs.CZ() + item.productName + df.gs.CP());
                if (item.identificationMethods.Count > 0)
                {
                    string slid;
                    Dictionary<string, bool> termo_res = new();
                    // The flag true marks an identification run, unlike the pre-run and post-run
                    // calls. termo_res collects the term results that ParseLogic evaluates.
                    result = Flash.HandlePffMethods(item.identificationMethods, item.productName, true, out termo_res,
                        out slid);
                    // EC_COMPATIBILITY from the methods still counts as usable results. The
                    // expression decides, and result is reset to EC_OK either way unless a
                    // required product fails.
                    if (result is ErrReason.EC_COMPATIBILITY or ErrReason.EC_OK)
                    {
                        if (Flash.ParseLogic(item.expression, termo_res))
                        {
                            item_to_idfy.Add(item.productName, true);
                            result = ErrReason.EC_OK;
                        }
                        else
                        {
                            // A required product that does not match stops everything with
                            // EC_COMPATIBILITY. An optional one is marked false and skipped later.
                            if (item.required == 1)
                            {
                                clilist(df.gs.Cz());
                                return ErrReason.EC_COMPATIBILITY;
                            }
                            else
                            {
                                result = ErrReason.EC_OK;
                                item_to_idfy.Add(item.productName, false);
                            }
                        }
                    }
                    else if (string.IsNullOrEmpty(slid))
                    {
                        // Any other error stops the loop and keeps that error as the result. slid
                        // is printed only when it has text.
                        break;
                    }
                    else
                    {
                        clilist(slid);
                        break;
                    }
                }
                else
                {
                    //no identification needed.
                    Trace.Info(df.gs.cA());
                    // Products with no identification methods are always marked for flashing.
                    item_to_idfy.Add(item.productName, true);
                }
            }
        }

        // This is the result of the last product handled, which is EC_OK unless the loop stopped
        // on an error.
        return result;
    }


    /// <summary>
    /// Flashes a raw image with the same open, prefix, flash, suffix and close sequence as the
    /// container path, with the selector choosing between recovery and normal flashing.
    /// </summary>
    private ErrReason BinMode(string firmwareFile, string comPort, string comPortSetting, PrefixSuffixParams pps)
    {
        ErrReason r = ErrReason.EC_OK;
        bool v_mode = settings!.GetBooleanSetting(SWITCH_SIMULATION, false);
        string selector = settings.GetSetting(SWITCH_SELECTOR, df.gs.B());
        var c2s = settings.GetSetting(SWITCH_CLEARTOSEND_METHOD, SWITCH_CLEARTOSEND_DEFAULT);
        FwUpd Flash = new FwUpd(comPort, v_mode, comPortSetting, pps, c2s);

        string loglines;
        try
        {
            Flash.OpenMedia();
        }
        catch (Exception e)
        {
            clilist(e.Message);
            return ErrReason.EC_SERIAL_PORT_OPEN;
        }

        if (!Flash.HandlePrefixSuffix(SuffixPrefix.PREFIX))
        {
            Flash.CloseMedia(false);
            return ErrReason.EC_PREFIX_HANDLING;
        }

        // Recovery flashing always prints its log lines and does not reboot.
        if (selector == SELECTOR_RECOVERY)
        {
            r = Flash.DoRecoveryFlash(firmwareFile, out loglines);
            clilist(loglines);
        }
        else
        {
            r = Flash.DoFlashBinFile(firmwareFile, out loglines);
            // The device is rebooted after a normal flash whether or not it succeeded. The log is
            // printed only on failure.
            Flash.RebootDevice(true);
            if (r == ErrReason.EC_OK)
            {
                clilist(df.gs.Ct());
            }
            else
            {
                clilist(loglines);
            }
        }

        // Both branches reach this point, so the suffix exchange and close always follow a
        // successful prefix.
        Flash.HandlePrefixSuffix(SuffixPrefix.SUFFIX);
        Flash.CloseMedia(false);

        return r;
    }


    /// <summary>
    /// Stores the executable name used for default paths, runs DoProgramLogic, and returns its
    /// code. Tracing is switched off at the end.
    /// </summary>
    public int MainLikeFunction(String self_path, String self_name, String[] args)
    {
        int returnValue = 0;
        var StartTime = DateTime.Now;
        _selfName = self_name;
        if (returnValue == 0)
        {
            returnValue = DoProgramLogic(args);
            // When the boolean setting under df.gs.cB() is true, the run time is printed in
            // milliseconds. A seconds figure is added from 2000 ms on, so 3500 ms prints both
            // parts and 1500 ms prints only milliseconds.
            if (settings!.GetBooleanSetting(df.gs.cB(), false))
            {
                string TimingMessage;
                var EndTime = DateTime.Now;
                TimingMessage = df.gs.cb() + (EndTime.Subtract(StartTime).TotalMilliseconds).ToString(df.gs.cC()) + df.gs.U();
                if (EndTime.Subtract(StartTime).TotalMilliseconds >= 2000)
                    TimingMessage += df.gs.cc() + (EndTime.Subtract(StartTime).TotalSeconds).ToString(df.gs.cD()) + df.gs.cd();
                clilist(TimingMessage);
            }
        }

        Trace.Info(df.gs.cE() + returnValue.ToString());
        // The exit code is traced before tracing is turned off.
        Trace.Enabled = false;
        return returnValue;
    }

    #region Constants

    //Command line switches
    protected static readonly String SWITCH_FWFILE = df.gs.bx();
    protected static readonly String SWITCH_FWFILE_HELP = df.gs.ce();
    protected static readonly String SWITCH_FWFILE_HELPVALUE = df.gs.cF();

    /// <summary>
    /// Compared with the dotted result of Path.GetExtension to choose TELDANEXMode.
    /// </summary>
    protected static readonly String TELDANEX_EXTENSION = df.gs.Cc();

    //COM port
    protected static readonly String SWITCH_COMPORT = df.gs.by();
    protected static readonly String SWITCH_COMPORT_HELP = df.gs.cf();
    protected static readonly String SWITCH_COMPORT_DEFAULT = df.gs.cG();
    protected static readonly String SWITCH_COMPORT_HELPVALUE = df.gs.cg();

    protected static readonly String SWITCH_COMPORT_SETTINGS = df.gs.bZ();
    protected static readonly String SWITCH_COMPORT_SETTINGS_HELP = df.gs.cQ();
    protected static readonly String SWITCH_COMPORT_SETTINGS_DEFAULT = df.gs.bz();
    protected static readonly String SWITCH_COMPORT_SETTINGS_HELPVALUE = df.gs.cq();

    //What is done with the TELDANEX file: flash, list products or list attachments
    protected static readonly String SWITCH_MODE = df.gs.CF();
    protected static readonly String MODE_PFF_PRODUCT = df.gs.Cl();
    protected static readonly String MODE_PFF_ATTACHMENT = df.gs.CM();
    protected static readonly String MODE_FW_UPDATE = df.gs.Cf();
    protected static readonly String SWITCH_MODE_HELP = df.gs.cH();
    protected static readonly String SWITCH_MODE_HELPVALUE = df.gs.ch();

    protected static readonly String SWITCH_SUBSTITUTIONXML = df.gs.Ch();
    protected static readonly String SWITCH_SUBSTITUTIONXML_HELP = df.gs.cI();
    protected static readonly String SWITCH_SUBSTITUTIONXML_DEFAULT = df.gs.CI();
    protected static readonly String SWITCH_SUBSTITUTIONXML_HELPVALUE = df.gs.ci();

    protected static readonly String SWITCH_CONFIGPATH = df.gs.CG();
    protected static readonly String SWITCH_CONFIGPATH_HELP = df.gs.cJ();
    protected static readonly String SWITCH_CONFIGPATH_HELPVALUE = df.gs.cj();
    protected static readonly String CONFIGPATH_FILENAME = df.gs.Cg();

    protected static readonly String SWITCH_OPTIONLINE = df.gs.CH();
    protected static readonly String SWITCH_OPTIONLINE_HELP = df.gs.cK();
    protected static readonly String SWITCH_OPTIONLINE_DEFAULT = df.gs.Ch();
    protected static readonly String SWITCH_OPTIONLINE_HELPVALUE = df.gs.ck();

    protected static readonly String SWITCH_EXENAME = df.gs.bv();
    protected static readonly String SWITCH_EXENAME_HELP = df.gs.cL();
    protected static readonly String SWITCH_EXENAME_HELPVALUE = df.gs.cl();
    /// <summary>
    /// Read before SWITCH_EXENAME when naming the trace; the exe-name switch is used only if this
    /// is empty.
    /// </summary>
    protected static readonly String SWITCH_TRACE_EXENAME = df.gs.bV();

    //Do not hide the "Press ENTER to continue.."
    protected static readonly String SWITCH_HIDEKEY = df.gs.CE();
    protected static readonly String SWITCH_HIDEKEY_HELP = df.gs.cM();
    protected static readonly String SWITCH_HIDEKEY_HELPVALUE = df.gs.cm();

    //Simulation mode
    protected static readonly String SWITCH_SIMULATION = df.gs.CJ();
    protected static readonly String SWITCH_SIMULATION_HELP = df.gs.cN();
    protected static readonly String SWITCH_SIMULATION_HELPVALUE = df.gs.cn();

    /// <summary>
    /// These two values are the only ones allowed for the on/off switches registered in Initialize.
    /// </summary>
    protected static readonly String SWITCH_TRUE = df.gs.K();
    protected static readonly String SWITCH_FALSE = df.gs.j();

    protected static readonly String SWITCH_DEBUGFLAG = df.gs.bU();
    protected static readonly String SWITCH_DEBUGFLAG_HELP = df.gs.cO();
    protected static readonly String SWITCH_DEBUGFLAG_HELPVALUE = df.gs.co();

    //logfile
    protected static readonly String SWITCH_LOGPATH = df.gs.bu();
    protected static readonly String SWITCH_LOGPATH_HELP = df.gs.cP();
    protected static readonly String SWITCH_LOGPATH_HELPVALUE = df.gs.cp();
    /// <summary>
    /// Read only when configuring the trace.
    /// </summary>
    protected static readonly String SWITCH_LOGFILENAME = df.gs.bW();

    protected static readonly String SWITCH_SELECTOR = df.gs.Ci();
    protected static readonly String SWITCH_SELECTOR_HELP = df.gs.cR();
    protected static readonly String SWITCH_SELECTOR_HELPVALUE = df.gs.cr();
    /// <summary>
    /// A selector equal to this value makes BinMode use recovery flashing.
    /// </summary>
    protected static readonly String SELECTOR_RECOVERY = df.gs.ca();

    //Prefix/Suffix characters
    protected static readonly String SWITCH_PREFIXSUFFIX_PREFIXCHAR = df.gs.CA();
    protected static readonly String SWITCH_PREFIXSUFFIX_PREFIXCHAR_HELP = df.gs.cS();
    protected static readonly String SWITCH_PREFIXSUFFIX_PREFIXCHAR_HELPVALUE = df.gs.cs();
    protected static readonly String SWITCH_PREFIXSUFFIX_PREFIXRESPONSE = df.gs.CB();
    protected static readonly String SWITCH_PREFIXSUFFIX_PREFIXRESPONSE_HELP = df.gs.cT();
    protected static readonly String SWITCH_PREFIXSUFFIX_PREFIXRESPONSE_HELPVALUE = df.gs.ct();
    protected static readonly String SWITCH_PREFIXSUFFIX_SUFFIXCHAR = df.gs.Cb();
    protected static readonly String SWITCH_PREFIXSUFFIX_SUFFIXCHAR_HELP = df.gs.cU();
    protected static readonly String SWITCH_PREFIXSUFFIX_SUFFIXCHAR_HELPVALUE = df.gs.cu();
    protected static readonly String SWITCH_PREFIXSUFFIX_SUFFIXRESPONSE = df.gs.CC();
    protected static readonly String SWITCH_PREFIXSUFFIX_SUFFIXRESPONSE_HELP = df.gs.cV();
    protected static readonly String SWITCH_PREFIXSUFFIX_SUFFIXRESPONSE_HELPVALUE = df.gs.cv();

    //Cleartosend methods
    protected static readonly String SWITCH_CLEARTOSEND_METHOD = df.gs.Cj();
    protected static readonly String SWITCH_CLEARTOSEND_METHOD_HELP = df.gs.Dc();
    protected static readonly String SWITCH_CLEARTOSEND_METHOD_HELPVALUE = df.gs.DD();
    /// <summary>
    /// This is both the registered default and the first allowed value in the clear-to-send list.
    /// </summary>
    protected static readonly String SWITCH_CLEARTOSEND_DEFAULT = df.gs.Bt();

    /// <summary>
    /// Its value is passed to TELDANEXHandler.Read to open and validate the container.
    /// </summary>
    protected static readonly String SWITCH_TELDANEX_KEY = df.gs.CK();
    protected static readonly String SWITCH_TELDANEX_KEY_HELP = df.gs.Dd();
    protected static readonly String SWITCH_TELDANEX_KEY_DEFAULT = df.gs.Ck();
    protected static readonly String SWITCH_TELDANEX_KEY_HELPVALUE = df.gs.DE();

    #endregion
}
