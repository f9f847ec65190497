namespace df
{
    public partial class gs
    {
        public static string aJ()
        {
            return ":";
        }

        public static string bE()
        {
            return "serial";
        }

        public static string bN()
        {
            return " bytes";
        }

        public static string br()
        {
            return "-";
        }

        public static string CA()
        {
            return "prefix";
        }

        public static string CB()
        {
            return "prefix_res";
        }

        public static string Cb()
        {
            return "suffix";
        }

        public static string CC()
        {
            return "suffix_res";
        }

        public static string cC()
        {
            return "0";
        }

        public static string Ch()
        {
            return "id";
        }

        public static string CI()
        {
            return "all";
        }

        public static string Dm()
        {
            return "[";
        }

        public static string Dr()
        {
            return "none";
        }

        public static string gL()
        {
            return "name";
        }

        public static string gl()
        {
            return "value";
        }

        public static string hp()
        {
            return "0000";
        }

        public static string ji()
        {
            return "\t";
        }

        public static string jk()
        {
            return "None";
        }

        public static string js()
        {
            return "_";
        }

        public static string jZ()
        {
            return "GetQueueDepth";
        }

        public static string kA()
        {
            return "i://";
        }

        public static string ka()
        {
            return "i://c:";
        }

        public static string KB()
        {
            return "ReadImpl";
        }

        public static string kB()
        {
            return "w://";
        }

        public static string kb()
        {
            return "w://d:";
        }

        public static string Kc()
        {
            return "WriteImpl";
        }

        public static string kC()
        {
            return "v://";
        }

        public static string kc()
        {
            return "v://d:";
        }

        public static string kD()
        {
            return "m://";
        }

        public static string kd()
        {
            return "conntmo";
        }

        public static string kE()
        {
            return "rvcid";
        }

        public static string ke()
        {
            return "prefixtype";
        }

        public static string Kf()
        {
            return "off";
        }

        public static string kF()
        {
            return "conn_prefix";
        }

        public static string kf()
        {
            return "suffixtype";
        }

        public static string kG()
        {
            return "conn_suffix";
        }

        public static string kg()
        {
            return "exc";
        }

        public static string kH()
        {
            return "cfgSimItfExceptionCallCount";
        }

        public static string kh()
        {
            return "throughput";
        }

        public static string kI()
        {
            return "cfgSimItfIdleExceptionS";
        }

        public static string ki()
        {
            return "cfgSimItfIdleExceptionFreqS";
        }

        public static string kJ()
        {
            return "cfgSimRxByteErrorsEnabled";
        }

        public static string kj()
        {
            return "cfgSimRxByteErrorModifiedMsgCount";
        }

        public static string kK()
        {
            return "cfgSimRxByteRandomByteAddedMsgCount";
        }

        public static string kk()
        {
            return "cfgSimRxByteRemovedMsgCount";
        }

        public static string kL()
        {
            return "tcpc";
        }

        public static string kl()
        {
            return "loopb";
        }

        public static string kM()
        {
            return "Unrecognized protocol in string";
        }

        public static string km()
        {
            return "Protocol ";
        }

        public static string kN()
        {
            return " is not supported by SerialHeroHal, please use one of ";
        }

        public static string kn()
        {
            return "|";
        }

        public static string kO()
        {
            return " is not supported by SerialHeroHal, please use one of ";
        }

        public static string ks()
        {
            return "HH:mm:ss.fff";
        }

        public static string kT()
        {
            return " [F] ";
        }

        public static string kt()
        {
            return " [E] ";
        }

        public static string kU()
        {
            return " [W] ";
        }

        public static string ku()
        {
            return " [A] ";
        }

        public static string Kv()
        {
            return "MediaType1";
        }

        public static string kV()
        {
            return " [I] ";
        }

        public static string kv()
        {
            return " [D] ";
        }

        public static string KW()
        {
            return "Parameters";
        }

        public static string Kw()
        {
            return "hsvs://";
        }

        public static string kW()
        {
            return " [M] ";
        }

        public static string kw()
        {
            return " [G] ";
        }

        public static string KX()
        {
            return "h://c:";
        }

        public static string Kx()
        {
            return "tcp://";
        }

        public static string kX()
        {
            return " [B] ";
        }

        public static string kx()
        {
            return " [N] ";
        }

        public static string KY()
        {
            return "tcpc://";
        }

        public static string Ky()
        {
            return "/";
        }

        public static string kY()
        {
            return " [F]  [E] ";
        }

        public static string ky()
        {
            return "buffered";
        }

        public static string KZ()
        {
            return "/55555";
        }

        public static string Kz()
        {
            return "Connection string changed to: ";
        }

        public static string kZ()
        {
            return "console, synchronous";
        }

        public static string kz()
        {
            return "-------------------- trace start --------------------";
        }

        public static string LA()
        {
            return "Trace started ";
        }

        public static string La()
        {
            return "yyyy-MM-dd HH:mm:ss";
        }

        public static string LB()
        {
            return ", output: ";
        }

        public static string Lb()
        {
            return ", filter: ";
        }

        public static string LC()
        {
            return "\"";
        }

        public static string Lc()
        {
            return "null";
        }

        public static string LD()
        {
            return "trace_#yyyy#-#MM#-#dd#.log";
        }

        public static string Ld()
        {
            return "ALL";
        }

        public static string LE()
        {
            return "all";
        }

        public static string Le()
        {
            return "full";
        }

        public static string LF()
        {
            return "BFEWAIDMG";
        }

        public static string Lf()
        {
            return "def";
        }

        public static string LG()
        {
            return "FEWI";
        }

        public static string Lg()
        {
            return "yyyy-MM-dd HH:mm:ss.fff";
        }

        public static string LH()
        {
            return "<:fsh:>";
        }

        public static string Lh()
        {
            return "{0}d {1:00}:{2:00}:{3:00}.{4:000}";
        }

        public static string LI()
        {
            return "---- pause of ";
        }

        public static string Li()
        {
            return "-9999";
        }

        public static string LJ()
        {
            return "Time check: UTC ";
        }

        public static string Lj()
        {
            return "yyyy-MM-dd HH:mm:ss";
        }

        public static string LK()
        {
            return ", local ";
        }

        public static string Lk()
        {
            return ", traces written: ";
        }

        public static string LL()
        {
            return "yy";
        }

        public static string LP()
        {
            return "Timer ";
        }

        public static string Lp()
        {
            return " [";
        }

        public static string LQ()
        {
            return " ms] ";
        }

        public static string Lq()
        {
            return "interval changes to ";
        }

        public static string LR()
        {
            return " ms from the next wait";
        }

        public static string Lr()
        {
            return " ms";
        }

        public static string LS()
        {
            return "timing reset, ms since the last reset: ";
        }

        public static string Ls()
        {
            return "timer thread started";
        }

        public static string LT()
        {
            return "elapsed";
        }

        public static string Lt()
        {
            return "timer thread stopped, ms since the last elapsed: ";
        }

        public static string LU()
        {
            return "enabled";
        }

        public static string Lu()
        {
            return "disabled";
        }

        public static string RC()
        {
            return "0";
        }

        public static string Rc()
        {
            return "uniqopts";
        }

        public static string RD()
        {
            return "opts";
        }

        public static string Rd()
        {
            return "filename";
        }

        public static string RE()
        {
            return "loopback";
        }

        public static string Re()
        {
            return "loopback";
        }

        public static string RF()
        {
            return "Loopback open failed: ";
        }

        public static string Rf()
        {
            return "Cannot open loopback channel ";
        }

        public static string Rg()
        {
            return "Loopback ";
        }

        public static string RH()
        {
            return " thread started";
        }

        public static string Rh()
        {
            return " thread stopping";
        }

        public static string RI()
        {
            return " thread stopped";
        }

        public static string Ri()
        {
            return "Loopback write: ";
        }

        public static string RJ()
        {
            return " bytes, queued before: ";
        }

        public static string Rj()
        {
            return "Loopback write done: ";
        }

        public static string RK()
        {
            return " bytes, queued now: ";
        }

        public static string Rk()
        {
            return "Loopback input: ";
        }

        public static string RL()
        {
            return " bytes, buffered before: ";
        }

        public static string RN()
        {
            return "Loopback close ";
        }

        public static string Rn()
        {
            return " closing";
        }

        public static string RO()
        {
            return " closed";
        }

        public static string Ro()
        {
            return "port";
        }

        public static string sA()
        {
            return ": ";
        }

        public static string sa()
        {
            return "Cannot open connection to ";
        }

        public static string sB()
        {
            return "Connection with RVCID ";
        }

        public static string sb()
        {
            return " is inbound: it is not opened from here";
        }

        public static string sC()
        {
            return "TCP client ";
        }

        public static string sc()
        {
            return " connection thread started, rvcid=";
        }

        public static string sD()
        {
            return " connection thread ends, connection lost: ";
        }

        public static string sd()
        {
            return " connection lost";
        }

        public static string sE()
        {
            return " connection thread ending";
        }

        public static string se()
        {
            return " closing the stream";
        }

        public static string sF()
        {
            return " disconnecting the socket";
        }

        public static string sf()
        {
            return " closing the client";
        }

        public static string sG()
        {
            return " connection thread ended";
        }

        public static string sg()
        {
            return " connection thread ended after the connection was lost";
        }

        public static string sH()
        {
            return "Connection lost: ";
        }

        public static string sh()
        {
            return ", closing";
        }

        public static string sI()
        {
            return "Write failed: ";
        }

        public static string si()
        {
            return "TCP client ";
        }

        public static string sJ()
        {
            return " received ";
        }

        public static string sj()
        {
            return "Connection lost while reading";
        }

        public static string sK()
        {
            return "Read failed: ";
        }

        public static string sk()
        {
            return "TCP client close ";
        }

        public static string sL()
        {
            return "Media name does not match the TCP client";
        }

        public static string sl()
        {
            return "Data check failed: ";
        }

        public static string sM()
        {
            return "#yyyy#";
        }

        public static string sm()
        {
            return "yyyy";
        }

        public static string sN()
        {
            return "#yy#";
        }

        public static string sn()
        {
            return "#YY#";
        }

        public static string sO()
        {
            return "#MM#";
        }

        public static string so()
        {
            return "MM";
        }

        public static string sP()
        {
            return "#month#";
        }

        public static string sp()
        {
            return "#MMM#";
        }

        public static string sQ()
        {
            return "MMM";
        }

        public static string sq()
        {
            return "#mon#";
        }

        public static string sR()
        {
            return "#M#";
        }

        public static string sr()
        {
            return "#dd#";
        }

        public static string Ss()
        {
            return "host";
        }

        public static string sS()
        {
            return "dd";
        }

        public static string ss()
        {
            return "#day#";
        }

        public static string ST()
        {
            return "default";
        }

        public static string St()
        {
            return "auto";
        }

        public static string sT()
        {
            return "#ddd#";
        }

        public static string st()
        {
            return "ddd";
        }

        public static string SU()
        {
            return "any";
        }

        public static string Su()
        {
            return "text";
        }

        public static string sU()
        {
            return "#dddd#";
        }

        public static string su()
        {
            return "dddd";
        }

        public static string sV()
        {
            return "#HH#";
        }

        public static string sv()
        {
            return "HH";
        }

        public static string SW()
        {
            return " rvcid=";
        }

        public static string Sw()
        {
            return "TCP client: connection attempt timed out";
        }

        public static string sW()
        {
            return "#hour#";
        }

        public static string sw()
        {
            return "#hh#";
        }

        public static string SX()
        {
            return "Cannot connect to ";
        }

        public static string Sx()
        {
            return "TCP client connected";
        }

        public static string sX()
        {
            return "#mi#";
        }

        public static string sx()
        {
            return "mm";
        }

        public static string SY()
        {
            return "Connection to ";
        }

        public static string Sy()
        {
            return " is not alive";
        }

        public static string sY()
        {
            return "#min#";
        }

        public static string sy()
        {
            return "#nn#";
        }

        public static string SZ()
        {
            return "Socket is not alive after connecting";
        }

        public static string Sz()
        {
            return "Connect failed to ";
        }

        public static string sZ()
        {
            return "#ss#";
        }

        public static string sz()
        {
            return "ss";
        }

        public static string TA()
        {
            return "#sec#";
        }

        public static string Ta()
        {
            return "#fileidx#";
        }

        public static string TB()
        {
            return ".log";
        }

        public static string Tc()
        {
            return "] ";
        }

        public static string TD()
        {
            return "[-] ";
        }

        public static string Td()
        {
            return "----------------------------------------";
        }
    }
}
