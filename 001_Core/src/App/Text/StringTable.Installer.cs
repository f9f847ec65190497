namespace App.Text
{
    internal partial class StringTable
    {
        public static string GetString13()
        {
            return "|";
        }

        public static string GetString19()
        {
            return "false";
        }

        public static string GetString20()
        {
            return "true";
        }

        public static string GetString123()
        {
            return "Reading FirmwarePackageID (0xA8 0x00)";
        }

        public static string GetString124()
        {
            return "Working in forced mode, so device_ID is NOT necessary";
        }

        public static string GetString143()
        {
            return "[AutoBlockSize]";
        }

        public static string GetString184()
        {
            return "1.0.0.0";
        }

        public static string GetString185()
        {
            return "PatchR";
        }

        public static string GetString186()
        {
            return "PatchR.exe";
        }

        public static string GetString187()
        {
            return "PatchR firmware installer ";
        }

        public static string GetString188()
        {
            return "Flashes firmware and installs product packages on a device.";
        }

        public static string GetString189()
        {
            return "v";
        }

        public static string GetString190()
        {
            return "?";
        }

        public static string GetString192()
        {
            return "--fwfile";
        }

        public static string GetString193()
        {
            return "--connection";
        }

        public static string GetString195()
        {
            return "serial:port={0};baud={1};";
        }

        public static string GetString196()
        {
            return "trace";
        }

        public static string GetString197()
        {
            return "tracefilter";
        }

        public static string GetString198()
        {
            return "tracefile";
        }

        public static string GetString199()
        {
            return "logfile";
        }

        public static string GetString200()
        {
            return "tracename";
        }

        public static string GetString201()
        {
            return "Settings:";
        }

        public static string GetString203()
        {
            return "fwfile";
        }

        public static string GetString204()
        {
            return "System.IO.Ports.dll";
        }

        public static string GetString205()
        {
            return "The serial port library System.IO.Ports.dll is missing beside the program.";
        }

        public static string GetString206()
        {
            return "Firmware file not found: ";
        }

        public static string GetString207()
        {
            return "connection";
        }

        public static string GetString208()
        {
            return "oemflashspeed";
        }

        public static string GetString209()
        {
            return "38400";
        }

        public static string GetString210()
        {
            return "prefix";
        }

        public static string GetString211()
        {
            return "\\";
        }

        public static string GetString212()
        {
            return "prefix_res";
        }

        public static string GetString213()
        {
            return "suffix";
        }

        public static string GetString214()
        {
            return "suffix_res";
        }

        public static string GetString215()
        {
            return ".pff";
        }

        public static string GetString216()
        {
            return "Result: ";
        }

        public static string GetString217()
        {
            return "Installer finished with code ";
        }

        public static string GetString218()
        {
            return "exit";
        }

        public static string GetString219()
        {
            return "Press Enter to close.";
        }

        public static string GetString220()
        {
            return "cmd";
        }

        public static string GetString221()
        {
            return "install";
        }

        public static string GetString222()
        {
            return "outdir";
        }

        public static string GetString223()
        {
            return "data";
        }

        public static string GetString224()
        {
            return "outfile";
        }

        public static string GetString227()
        {
            return "selector";
        }

        public static string GetString228()
        {
            return "forceflash";
        }

        public static string GetString229()
        {
            return "blocksize";
        }

        public static string GetString230()
        {
            return "The package signature is not valid.";
        }

        public static string GetString231()
        {
            return "list";
        }

        public static string GetString232()
        {
            return "extract";
        }

        public static string GetString234()
        {
            return " is not offered by the package; it offers: ";
        }

        public static string GetString236()
        {
            return "--";
        }

        public static string GetString237()
        {
            return "The package holds no product for this selection.";
        }

        public static string GetString238()
        {
            return " ...";
        }

        public static string GetString239()
        {
            return "Running the pre-install commands...";
        }

        public static string GetString240()
        {
            return "Firmware image written.";
        }

        public static string GetString241()
        {
            return "Product ";
        }

        public static string GetString242()
        {
            return " installed.";
        }

        public static string GetString243()
        {
            return "Waiting for the device to restart.";
        }

        public static string GetString244()
        {
            return "Product ";
        }

        public static string GetString245()
        {
            return " was not identified on the device and is skipped.";
        }

        public static string GetString246()
        {
            return " is optional and could not be installed; going on.";
        }

        public static string GetString247()
        {
            return "Installation completed.";
        }

        public static string GetString248()
        {
            return "The package holds no products.";
        }

        public static string GetString249()
        {
            return "Products in the package:";
        }

        public static string GetString250()
        {
            return "  ";
        }

        public static string GetString251()
        {
            return ": attachment ";
        }

        public static string GetString252()
        {
            return ", ";
        }

        public static string GetString253()
        {
            return ", file ";
        }

        public static string GetString254()
        {
            return "No product found for id ";
        }

        public static string GetString255()
        {
            return "Extracted attachment ";
        }

        public static string GetString256()
        {
            return " to ";
        }

        public static string GetString257()
        {
            return "Identification of product ";
        }

        public static string GetString258()
        {
            return "Identifying product ";
        }

        public static string GetString259()
        {
            return "A required product was not identified on the device.";
        }

        public static string GetString260()
        {
            return "The product has no identification steps and is taken as identified.";
        }

        public static string GetString261()
        {
            return "recovery";
        }

        public static string GetString262()
        {
            return "showtime";
        }

        public static string GetString263()
        {
            return "Elapsed time: ";
        }

        public static string GetString265()
        {
            return " (";
        }

        public static string GetString266()
        {
            return "0.0";
        }

        public static string GetString267()
        {
            return " s)";
        }

        public static string GetString268()
        {
            return "Exit code: ";
        }

        public static string GetString269()
        {
            return "f";
        }

        public static string GetString270()
        {
            return "Firmware file or product package (.pff) to install";
        }

        public static string GetString271()
        {
            return "c";
        }

        public static string GetString273()
        {
            return "Connection to the device (connection string)";
        }

        public static string GetString274()
        {
            return "x";
        }

        public static string GetString275()
        {
            return "What to do with a package";
        }

        public static string GetString276()
        {
            return "i";
        }

        public static string GetString277()
        {
            return "Id of the product to extract";
        }

        public static string GetString278()
        {
            return "d";
        }

        public static string GetString279()
        {
            return "Folder for the files taken from a package";
        }

        public static string GetString281()
        {
            return "Name of an extracted file";
        }

        public static string GetString282()
        {
            return "l";
        }

        public static string GetString283()
        {
            return "Log file";
        }

        public static string GetString284()
        {
            return "e";
        }

        public static string GetString285()
        {
            return "Close at the end (true) or wait for Enter (false)";
        }

        public static string GetString286()
        {
            return "o";
        }

        public static string GetString287()
        {
            return "Flash without identifying the products first";
        }

        public static string GetString288()
        {
            return "t";
        }

        public static string GetString289()
        {
            return "Write a trace log";
        }

        public static string GetString290()
        {
            return "r";
        }

        public static string GetString291()
        {
            return "Trace filter";
        }

        public static string GetString292()
        {
            return "s";
        }

        public static string GetString293()
        {
            return "Baud rate for flashing";
        }

        public static string GetString294()
        {
            return "k";
        }

        public static string GetString295()
        {
            return "Product selector of the package, or recovery for a firmware file";
        }

        public static string GetString296()
        {
            return "p";
        }

        public static string GetString297()
        {
            return "Text sent to the device before flashing";
        }

        public static string GetString298()
        {
            return "q";
        }

        public static string GetString299()
        {
            return "Answer expected to the prefix";
        }

        public static string GetString300()
        {
            return "u";
        }

        public static string GetString301()
        {
            return "Text sent to the device after flashing";
        }

        public static string GetString302()
        {
            return "w";
        }

        public static string GetString303()
        {
            return "Answer expected to the suffix";
        }

        public static string GetString305()
        {
            return "0";
        }

        public static string GetString306()
        {
            return "8";
        }

        public static string GetString307()
        {
            return "1";
        }

        public static string GetString308()
        {
            return "2";
        }

        public static string GetString309()
        {
            return "3";
        }

        public static string GetString310()
        {
            return "4";
        }

        public static string GetString311()
        {
            return "5";
        }

        public static string GetString312()
        {
            return "6";
        }

        public static string GetString313()
        {
            return "9";
        }

        public static string GetString314()
        {
            return "10";
        }

        public static string GetString315()
        {
            return "11";
        }

        public static string GetString316()
        {
            return "12";
        }

        public static string GetString317()
        {
            return "b";
        }

        public static string GetString318()
        {
            return "Block size code sent to the device";
        }

        public static string Ob()
        {
            return "version";
        }

        public static string QF()
        {
            return "[";
        }

        public static string QL()
        {
            return "A hex byte has one or two digits.";
        }

        public static string QM()
        {
            return ",false,no,off,0,";
        }

        public static string QN()
        {
            return "^-(?<key>[^-].*)$";
        }

        public static string QO()
        {
            return "help";
        }

        public static string QP()
        {
            return "Show the switches";
        }

        public static string QQ()
        {
            return "Show the version";
        }

        public static string QR()
        {
            return "The short switch name '";
        }

        public static string QS()
        {
            return "helpall";
        }

        public static string QT()
        {
            return "The required switch --";
        }

        public static string QU()
        {
            return "The value of switch --";
        }

        public static string QV()
        {
            return "Version ";
        }

        public static string QW()
        {
            return "  --{0}, -{1} ";
        }

        public static string QX()
        {
            return "  (required)";
        }

        public static string QY()
        {
            return "key";
        }

        public static string QZ()
        {
            return "--version";
        }

        public static string Qf()
        {
            return "]";
        }

        public static string Qk()
        {
            return "X2";
        }

        public static string Ql()
        {
            return ",true,yes,on,1,";
        }

        public static string Qm()
        {
            return "+";
        }

        public static string Qn()
        {
            return "^--(?<key>.+)$";
        }

        public static string Qo()
        {
            return "h";
        }

        public static string Qp()
        {
            return "v";
        }

        public static string Qq()
        {
            return "A short switch name has one character.";
        }

        public static string Qr()
        {
            return "' is registered twice.";
        }

        public static string Qs()
        {
            return "info";
        }

        public static string Qt()
        {
            return " is missing.";
        }

        public static string Qu()
        {
            return " is not one of its allowed values.";
        }

        public static string Qv()
        {
            return "Switches:";
        }

        public static string Qw()
        {
            return "{0}";
        }

        public static string Qx()
        {
            return "      default: {0}";
        }

        public static string Qy()
        {
            return "-v";
        }

        public static string Qz()
        {
            return "-?";
        }

        public static string Rl()
        {
            return ".config";
        }

        public static string pC()
        {
            return "{0}";
        }

        public static string pj()
        {
            return "      ";
        }

        public static string qA()
        {
            return "--help";
        }

        public static string qB()
        {
            return "---";
        }

        public static string qC()
        {
            return "..";
        }

        public static string qa()
        {
            return "++++";
        }

        public static string qb()
        {
            return "--+";
        }

        public static string rQ()
        {
            return "MacOSX";
        }

        public static string rR()
        {
            return "unix";
        }

        public static string rS()
        {
            return "file:\\";
        }

        public static string rT()
        {
            return "\\..";
        }

        public static string rU()
        {
            return "Windows 95,4.0";
        }

        public static string rV()
        {
            return "Windows 98,4.10";
        }

        public static string rW()
        {
            return "Windows 2000,5.0";
        }

        public static string rX()
        {
            return "Windows Server 2003,5.2";
        }

        public static string rY()
        {
            return "Windows 7,6.1";
        }

        public static string rZ()
        {
            return "Windows 8.1,6.3";
        }

        public static string rp()
        {
            return "Unix";
        }

        public static string rq()
        {
            return "Windows";
        }

        public static string rr()
        {
            return ".exe";
        }

        public static string rs()
        {
            return "file:";
        }

        public static string rt()
        {
            return "/..";
        }

        public static string ru()
        {
            return "Windows Me,4.90";
        }

        public static string rv()
        {
            return "Windows NT 4.0,4.0";
        }

        public static string rw()
        {
            return "Windows XP,5.1";
        }

        public static string rx()
        {
            return "Windows Vista,6.0";
        }

        public static string ry()
        {
            return "Windows 8,6.2";
        }

        public static string rz()
        {
            return "Windows 10,10.0";
        }
    }
}
