namespace App.Text
{
    internal partial class StringTable
    {
        public static string GetString11()
        {
            return "||";
        }

        public static string GetString70()
        {
            return ":";
        }

        public static string GetString164()
        {
            return "serial";
        }

        public static string GetString182()
        {
            return " bytes";
        }

        public static string GetString191()
        {
            return "-";
        }

        public static string GetString194()
        {
            return "9600";
        }

        public static string GetString272()
        {
            return "serial:port=/dev/ttyUSB0;baud=9600;";
        }

        public static string GetString280()
        {
            return "n";
        }

        public static string ML()
        {
            return "127.0.0.1";
        }

        public static string MR()
        {
            return "extra";
        }

        public static string MW()
        {
            return "sockettcp";
        }

        public static string Mw()
        {
            return "loopback";
        }

        public static string TT()
        {
            return "uniqopts";
        }

        public static string TU()
        {
            return "filename";
        }

        public static string TV()
        {
            return "loopback";
        }

        public static string TW()
        {
            return "Cannot open loopback channel ";
        }

        public static string TX()
        {
            return "Loopback ";
        }

        public static string TY()
        {
            return " thread stopping";
        }

        public static string TZ()
        {
            return "Loopback write: ";
        }

        public static string Ts()
        {
            return "0";
        }

        public static string Tt()
        {
            return "opts";
        }

        public static string Tu()
        {
            return "loopback";
        }

        public static string Tv()
        {
            return "Loopback open failed: ";
        }

        public static string Tw()
        {
            return "Not supported by this media";
        }

        public static string Tx()
        {
            return " thread started";
        }

        public static string Ty()
        {
            return " thread stopped";
        }

        public static string Tz()
        {
            return " bytes, queued before: ";
        }

        public static string UA()
        {
            return "230k4";
        }

        public static string UB()
        {
            return "B460800";
        }

        public static string UC()
        {
            return "460k8";
        }

        public static string UD()
        {
            return "460k";
        }

        public static string UE()
        {
            return "460kbps";
        }

        public static string UF()
        {
            return "921600";
        }

        public static string UG()
        {
            return "921600bps";
        }

        public static string UH()
        {
            return "921.6k";
        }

        public static string UI()
        {
            return "0.92m";
        }

        public static string UJ()
        {
            return "max";
        }

        public static string UK()
        {
            return "None";
        }

        public static string UL()
        {
            return "stopbits";
        }

        public static string UM()
        {
            return "one";
        }

        public static string UN()
        {
            return "onepointfive";
        }

        public static string UO()
        {
            return "One";
        }

        public static string UP()
        {
            return "hs";
        }

        public static string UQ()
        {
            return "rdtmo";
        }

        public static string UR()
        {
            return "wrtmo";
        }

        public static string US()
        {
            return "dtr";
        }

        public static string UT()
        {
            return "Serial read thread is still running";
        }

        public static string UU()
        {
            return "Serial port already open: ";
        }

        public static string UV()
        {
            return "Opening serial port ";
        }

        public static string UW()
        {
            return "Failed to open serial port ";
        }

        public static string UX()
        {
            return "Serial port opened: ";
        }

        public static string UY()
        {
            return "Serial port state failed: ";
        }

        public static string UZ()
        {
            return " read poll failed, thread stopping";
        }

        public static string Ua()
        {
            return "460800";
        }

        public static string Ub()
        {
            return "460800bps";
        }

        public static string Uc()
        {
            return "460.8k";
        }

        public static string Ud()
        {
            return "0.46m";
        }

        public static string Ue()
        {
            return "460kbaud";
        }

        public static string Uf()
        {
            return "B921600";
        }

        public static string Ug()
        {
            return "921k6";
        }

        public static string Uh()
        {
            return "921k";
        }

        public static string Ui()
        {
            return "921kbps";
        }

        public static string Uj()
        {
            return "parity";
        }

        public static string Uk()
        {
            return "databits";
        }

        public static string Ul()
        {
            return "stop";
        }

        public static string Um()
        {
            return "1.5";
        }

        public static string Un()
        {
            return "two";
        }

        public static string Uo()
        {
            return "handshake";
        }

        public static string Up()
        {
            return "readtimeout";
        }

        public static string Uq()
        {
            return "writetimeout";
        }

        public static string Ur()
        {
            return "rts";
        }

        public static string Us()
        {
            return "Media name does not match the serial port";
        }

        public static string Ut()
        {
            return "Serial port is closing";
        }

        public static string Uu()
        {
            return "Serial port already open";
        }

        public static string Uv()
        {
            return " ...";
        }

        public static string Uw()
        {
            return ": ";
        }

        public static string Ux()
        {
            return "Serial port open: ";
        }

        public static string Uy()
        {
            return "Serial port ";
        }

        public static string Uz()
        {
            return "Serial port ";
        }

        public static string lK()
        {
            return "_";
        }

        public static string lT()
        {
            return "TXBYTES";
        }

        public static string lp()
        {
            return "IDLE";
        }

        public static string lr()
        {
            return "RXBYTES";
        }

        public static string mC()
        {
            return "TCP server cannot listen: ";
        }

        public static string mD()
        {
            return ":";
        }

        public static string mE()
        {
            return "host";
        }

        public static string mF()
        {
            return "text";
        }

        public static string mG()
        {
            return "New client ";
        }

        public static string mH()
        {
            return "Client ";
        }

        public static string mI()
        {
            return "TCP server stopping";
        }

        public static string mJ()
        {
            return "TCP server stopped";
        }

        public static string mc()
        {
            return "TCP server listening on ";
        }

        public static string md()
        {
            return "TCP server accepting a connection on port ";
        }

        public static string me()
        {
            return "port";
        }

        public static string mf()
        {
            return "TCP server stopped listening on ";
        }

        public static string mg()
        {
            return " for protocol ";
        }

        public static string mh()
        {
            return " connected as ";
        }

        public static string mi()
        {
            return "TCP server waiting for the listener";
        }

        public static string tA()
        {
            return "Loopback write done: ";
        }

        public static string tB()
        {
            return "Loopback input: ";
        }

        public static string tC()
        {
            return "Loopback pending output: ";
        }

        public static string tD()
        {
            return "Loopback pending output cleared: ";
        }

        public static string tE()
        {
            return " closing";
        }

        public static string tF()
        {
            return "baud";
        }

        public static string tG()
        {
            return "bitrate";
        }

        public static string tH()
        {
            return "bps";
        }

        public static string tI()
        {
            return "B300";
        }

        public static string tJ()
        {
            return "1200";
        }

        public static string tK()
        {
            return "1200bps";
        }

        public static string tL()
        {
            return "2400";
        }

        public static string tM()
        {
            return "2400bps";
        }

        public static string tN()
        {
            return "4800";
        }

        public static string tO()
        {
            return "4800bps";
        }

        public static string tP()
        {
            return "9600";
        }

        public static string tQ()
        {
            return "9600bps";
        }

        public static string tR()
        {
            return "B19200";
        }

        public static string tS()
        {
            return "19k2";
        }

        public static string tT()
        {
            return "B38400";
        }

        public static string tU()
        {
            return "57600";
        }

        public static string tV()
        {
            return "57600bps";
        }

        public static string tW()
        {
            return "56k";
        }

        public static string tX()
        {
            return "B115200";
        }

        public static string tY()
        {
            return "115k2";
        }

        public static string tZ()
        {
            return "B230400";
        }

        public static string ta()
        {
            return " bytes, queued now: ";
        }

        public static string tb()
        {
            return " bytes, buffered before: ";
        }

        public static string tc()
        {
            return " bytes";
        }

        public static string td()
        {
            return "Loopback close ";
        }

        public static string te()
        {
            return " closed";
        }

        public static string tf()
        {
            return "speed";
        }

        public static string tg()
        {
            return "rate";
        }

        public static string th()
        {
            return "300";
        }

        public static string ti()
        {
            return "300bps";
        }

        public static string tj()
        {
            return "B1200";
        }

        public static string tk()
        {
            return "1k2";
        }

        public static string tl()
        {
            return "B2400";
        }

        public static string tm()
        {
            return "2k4";
        }

        public static string tn()
        {
            return "B4800";
        }

        public static string to()
        {
            return "4k8";
        }

        public static string tp()
        {
            return "B9600";
        }

        public static string tq()
        {
            return "19200";
        }

        public static string tr()
        {
            return "19200bps";
        }

        public static string ts()
        {
            return "38400";
        }

        public static string tt()
        {
            return "38400bps";
        }

        public static string tu()
        {
            return "B57600";
        }

        public static string tv()
        {
            return "57k6";
        }

        public static string tw()
        {
            return "115200";
        }

        public static string tx()
        {
            return "115200bps";
        }

        public static string ty()
        {
            return "230400";
        }

        public static string tz()
        {
            return "230400bps";
        }

        public static string uA()
        {
            return " thread ending";
        }

        public static string uB()
        {
            return " close failed";
        }

        public static string uC()
        {
            return "Serial thread exited: ";
        }

        public static string uD()
        {
            return "Serial write failed: ";
        }

        public static string uE()
        {
            return "Serial close ";
        }

        public static string uF()
        {
            return " stopping read thread";
        }

        public static string uG()
        {
            return " timed out waiting for the read thread";
        }

        public static string uH()
        {
            return "default";
        }

        public static string uI()
        {
            return "*";
        }

        public static string uJ()
        {
            return ".DIC+";
        }

        public static string uK()
        {
            return "TCP connect timed out";
        }

        public static string uL()
        {
            return "TCP connection established";
        }

        public static string uM()
        {
            return " is not alive";
        }

        public static string uN()
        {
            return "TCP connect to ";
        }

        public static string uO()
        {
            return "Cannot connect to ";
        }

        public static string uP()
        {
            return ") is opened by the listener only";
        }

        public static string uQ()
        {
            return " listener started, rvcid=";
        }

        public static string uR()
        {
            return " connection lost";
        }

        public static string uS()
        {
            return " disconnecting socket";
        }

        public static string uT()
        {
            return " socket disconnected";
        }

        public static string uU()
        {
            return " listener exited after connection loss";
        }

        public static string uV()
        {
            return " marked as lost";
        }

        public static string uW()
        {
            return "TCP ";
        }

        public static string uX()
        {
            return "TCP read: connection error";
        }

        public static string uY()
        {
            return "TCP close ";
        }

        public static string uZ()
        {
            return "TCP poll failed: ";
        }

        public static string ua()
        {
            return "Closing serial port ";
        }

        public static string ub()
        {
            return " thread ended";
        }

        public static string uc()
        {
            return "Serial write failed: ";
        }

        public static string ud()
        {
            return "Serial read timed out: ";
        }

        public static string ue()
        {
            return " requested";
        }

        public static string uf()
        {
            return "Serial close ";
        }

        public static string ug()
        {
            return " done, success=";
        }

        public static string uh()
        {
            return "auto";
        }

        public static string ui()
        {
            return "+CID.";
        }

        public static string uj()
        {
            return "#";
        }

        public static string uk()
        {
            return "Connection timed out: ";
        }

        public static string ul()
        {
            return "TCP connection to ";
        }

        public static string um()
        {
            return "Connection not alive";
        }

        public static string un()
        {
            return " failed: ";
        }

        public static string uo()
        {
            return "An inbound connection (rvcid ";
        }

        public static string up()
        {
            return "TCP ";
        }

        public static string uq()
        {
            return " listener ended, connection lost=";
        }

        public static string ur()
        {
            return " closing stream";
        }

        public static string us()
        {
            return " stream closed";
        }

        public static string ut()
        {
            return " listener exited";
        }

        public static string uu()
        {
            return "TCP error: ";
        }

        public static string uv()
        {
            return "TCP write failed: ";
        }

        public static string uw()
        {
            return " received ";
        }

        public static string ux()
        {
            return "TCP read failed: ";
        }

        public static string uy()
        {
            return "Media name does not match the TCP client";
        }
    }
}
