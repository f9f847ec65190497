namespace App.Text
{
    internal partial class StringTable
    {
        public static string GetString40()
        {
            return " ms";
        }

        public static string GetString226()
        {
            return "all";
        }

        public static string GetString264()
        {
            return "0";
        }

        public static string GetString319()
        {
            return "PatchR.SecretStore";
        }

        public static string GetString320()
        {
            return "PATCHRS:";
        }

        public static string GetString321()
        {
            return "Secret encrypted: ";
        }

        public static string GetString322()
        {
            return " bytes";
        }

        public static string GetString323()
        {
            return "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        }

        public static string GetString324()
        {
            return "The base32 text is too short.";
        }

        public static string GetString325()
        {
            return "Invalid base32 character '{0}'.";
        }

        public static string GetString326()
        {
            return "Exception: ";
        }

        public static string GetString327()
        {
            return " in thread ";
        }

        public static string LookupString935()
        {
            return " ";
        }

        public static string LookupString999()
        {
            return "0000";
        }

        public static string GetContextSuffix()
        {
            return "] ";
        }

        public static string GetFileIndexToken()
        {
            return "#fileidx#";
        }

        public static string GetFilenameFormat1()
        {
            return "MM";
        }

        public static string GetFilenameFormat10()
        {
            return "MM";
        }

        public static string GetFilenameFormat2()
        {
            return "MMM";
        }

        public static string GetFilenameFormat3()
        {
            return "dd";
        }

        public static string GetFilenameFormat4()
        {
            return "HH";
        }

        public static string GetFilenameFormat5()
        {
            return "mm";
        }

        public static string GetFilenameFormat6()
        {
            return "ss";
        }

        public static string GetFilenameFormat7()
        {
            return "ss";
        }

        public static string GetFilenameFormat8()
        {
            return "yyyy";
        }

        public static string GetFilenameFormat9()
        {
            return "yy";
        }

        public static string GetFilenameToken1()
        {
            return "#month#";
        }

        public static string GetFilenameToken10()
        {
            return "#ssO#";
        }

        public static string GetFilenameToken11()
        {
            return "#year#";
        }

        public static string GetFilenameToken12()
        {
            return "#yearO#";
        }

        public static string GetFilenameToken13()
        {
            return "#yy#";
        }

        public static string GetFilenameToken14()
        {
            return "#yyO#";
        }

        public static string GetFilenameToken15()
        {
            return "#monO#";
        }

        public static string GetFilenameToken2()
        {
            return "#mon#";
        }

        public static string GetFilenameToken3()
        {
            return "#day#";
        }

        public static string GetFilenameToken4()
        {
            return "#dayO#";
        }

        public static string GetFilenameToken5()
        {
            return "#hour#";
        }

        public static string GetFilenameToken6()
        {
            return "#hourO#";
        }

        public static string GetFilenameToken7()
        {
            return "#min#";
        }

        public static string GetFilenameToken8()
        {
            return "#minO#";
        }

        public static string GetFilenameToken9()
        {
            return "#ss#";
        }

        public static string GetIndexInsertMarker()
        {
            return ".log";
        }

        public static string GetIndexSeparator()
        {
            return ".";
        }

        public static string GetNoContextPrefix()
        {
            return "";
        }

        public static string GetResultErrorPrefix()
        {
            return "NES prog has terminated with ERROR RETVAL ";
        }

        public static string GetResultOkPrefix()
        {
            return "NES prog has terminated with success: ";
        }

        public static string GetStreamParamName()
        {
            return "stream";
        }

        public static string GetWriterParamName()
        {
            return "writer";
        }

        public static string NA()
        {
            return " M ";
        }

        public static string NB()
        {
            return " B ";
        }

        public static string NC()
        {
            return "queued";
        }

        public static string ND()
        {
            return "==================== trace started ====================";
        }

        public static string NE()
        {
            return "yyyy-MM-dd HH:mm:ss";
        }

        public static string NF()
        {
            return "\"";
        }

        public static string NG()
        {
            return "trace.log";
        }

        public static string NH()
        {
            return "std";
        }

        public static string NI()
        {
            return "FEWAI";
        }

        public static string NJ()
        {
            return "FEWAIDMGB";
        }

        public static string NK()
        {
            return "<:fsh:>";
        }

        public static string NL()
        {
            return "--- no trace for ";
        }

        public static string NM()
        {
            return "--- UTC ";
        }

        public static string NN()
        {
            return ", local ";
        }

        public static string NO()
        {
            return " N ";
        }

        public static string NP()
        {
            return " HH:mm";
        }

        public static string NQ()
        {
            return ".fff";
        }

        public static string NR()
        {
            return "01-01;12-25;12-26";
        }

        public static string NS()
        {
            return "en-US";
        }

        public static string NT()
        {
            return " (";
        }

        public static string NU()
        {
            return "interval set to ";
        }

        public static string NV()
        {
            return " ms";
        }

        public static string NW()
        {
            return "timer thread started";
        }

        public static string NX()
        {
            return "timer thread stopped after ";
        }

        public static string NY()
        {
            return "timer stopped";
        }

        public static string Na()
        {
            return " G ";
        }

        public static string Nb()
        {
            return " F  E ";
        }

        public static string Nc()
        {
            return "synchronous console";
        }

        public static string Nd()
        {
            return "Trace started at ";
        }

        public static string Ne()
        {
            return " (local time), output mode: ";
        }

        public static string Nf()
        {
            return "null";
        }

        public static string Ng()
        {
            return "STD";
        }

        public static string Nh()
        {
            return "std";
        }

        public static string Ni()
        {
            return "ALL";
        }

        public static string Nj()
        {
            return "HH:mm:ss.fff";
        }

        public static string Nk()
        {
            return "{0}.{1:00}:{2:00}:{3:00}.{4:000}";
        }

        public static string Nl()
        {
            return "-****";
        }

        public static string Nm()
        {
            return "yyyy-MM-dd HH:mm:ss";
        }

        public static string Nn()
        {
            return " ---";
        }

        public static string No()
        {
            return "yyyy-MM-dd";
        }

        public static string Np()
        {
            return ":ss";
        }

        public static string Nq()
        {
            return "0";
        }

        public static string Nr()
        {
            return "MM-dd";
        }

        public static string Ns()
        {
            return "Timer #";
        }

        public static string Nt()
        {
            return " ms): ";
        }

        public static string Nu()
        {
            return " ms (running)";
        }

        public static string Nv()
        {
            return "elapsed since last tick: ";
        }

        public static string Nw()
        {
            return "tick";
        }

        public static string Nx()
        {
            return "timer started";
        }

        public static string SA()
        {
            return "http://license.invalid/authorize";
        }

        public static string SB()
        {
            return "VersionCheckUrl";
        }

        public static string SC()
        {
            return "?appid=";
        }

        public static string SD()
        {
            return "utf-8";
        }

        public static string SE()
        {
            return "requirement";
        }

        public static string SF()
        {
            return "info";
        }

        public static string SG()
        {
            return " is not a valid version";
        }

        public static string SH()
        {
            return "v1.2.3";
        }

        public static string SI()
        {
            return "Version 3.1.4-beta";
        }

        public static string SJ()
        {
            return " -> ";
        }

        public static string SK()
        {
            return "1.2.3.4";
        }

        public static string SL()
        {
            return "10.20.30";
        }

        public static string SM()
        {
            return "1.x";
        }

        public static string SN()
        {
            return ", minor ";
        }

        public static string SO()
        {
            return ", extension ";
        }

        public static string SP()
        {
            return "1.3.0";
        }

        public static string SQ()
        {
            return "1.2.3 < 1.3.0: FAILED";
        }

        public static string SR()
        {
            return "1.9.9";
        }

        public static string SS()
        {
            return "2.0.0 > 1.9.9: FAILED";
        }

        public static string ST()
        {
            return "1.2.3-rc.1";
        }

        public static string SU()
        {
            return "1.2.3-rc.2 > 1.2.3-rc.1: FAILED";
        }

        public static string SV()
        {
            return "v1.9.0";
        }

        public static string SW()
        {
            return "v1.10.0 > v1.9.0: FAILED";
        }

        public static string SX()
        {
            return "v1.2.3 > v1.2.2: ok";
        }

        public static string SY()
        {
            return "1.2.3.4";
        }

        public static string SZ()
        {
            return "1.2.3.4 > 1.2.2.9 from level 2: ok";
        }

        public static string Sa()
        {
            return "/license/authorized";
        }

        public static string Sb()
        {
            return "http://updates.invalid/versioncheck";
        }

        public static string Sc()
        {
            return "&version=";
        }

        public static string Sd()
        {
            return "message";
        }

        public static string Se()
        {
            return "error";
        }

        public static string Sf()
        {
            return "^(\\d+)\\.(\\d+)(?:\\.(\\d+))?(?:[-.+](.+))?$";
        }

        public static string Sg()
        {
            return "^[^0-9]*";
        }

        public static string Sh()
        {
            return "V 2.0";
        }

        public static string Si()
        {
            return "1.0";
        }

        public static string Sj()
        {
            return "1.2";
        }

        public static string Sk()
        {
            return "2.0.1-rc.2";
        }

        public static string Sl()
        {
            return "v4.5.6";
        }

        public static string Sm()
        {
            return " -> major ";
        }

        public static string Sn()
        {
            return ", revision ";
        }

        public static string So()
        {
            return "1.2.3";
        }

        public static string Sp()
        {
            return "1.2.3 < 1.3.0: ok";
        }

        public static string Sq()
        {
            return "2.0.0";
        }

        public static string Sr()
        {
            return "2.0.0 > 1.9.9: ok";
        }

        public static string Ss()
        {
            return "1.2.3-rc.2";
        }

        public static string St()
        {
            return "1.2.3-rc.2 > 1.2.3-rc.1: ok";
        }

        public static string Su()
        {
            return "v1.10.0";
        }

        public static string Sv()
        {
            return "v1.10.0 > v1.9.0: ok";
        }

        public static string Sw()
        {
            return "v1.2.2";
        }

        public static string Sx()
        {
            return "v1.2.3 > v1.2.2: FAILED";
        }

        public static string Sy()
        {
            return "1.2.2.9";
        }

        public static string Sz()
        {
            return "1.2.3.4 > 1.2.2.9 from level 2: FAILED";
        }

        public static string Vo()
        {
            return "-----";
        }

        public static string lU()
        {
            return "off";
        }

        public static string mK()
        {
            return " /C ";
        }

        public static string mL()
        {
            return "Failed to execute external process";
        }

        public static string mM()
        {
            return "Execution takes ";
        }

        public static string mN()
        {
            return " ms, exit code = ";
        }

        public static string mO()
        {
            return "syscmd exit";
        }

        public static string mP()
        {
            return "syscmd start unsuccessful: ";
        }

        public static string mQ()
        {
            return "Call not executed, another process is active";
        }

        public static string mR()
        {
            return " arg=";
        }

        public static string mS()
        {
            return " with arg=";
        }

        public static string mT()
        {
            return "ExtData: ";
        }

        public static string mU()
        {
            return "Ext failure: no process is running";
        }

        public static string mV()
        {
            return "Ext command exit in ";
        }

        public static string mX()
        {
            return " F ";
        }

        public static string mY()
        {
            return " W ";
        }

        public static string mZ()
        {
            return " I ";
        }

        public static string mj()
        {
            return "cmd.exe";
        }

        public static string mk()
        {
            return "dot.ext_Start ";
        }

        public static string ml()
        {
            return "Failed to query the exitcode of the last program";
        }

        public static string mm()
        {
            return "0.00";
        }

        public static string mn()
        {
            return "/c ";
        }

        public static string mo()
        {
            return "syscmd.ext_Start ";
        }

        public static string mp()
        {
            return "Execution took ";
        }

        public static string mq()
        {
            return "ext.Start ";
        }

        public static string mr()
        {
            return "Cannot start ext ";
        }

        public static string ms()
        {
            return "Ext call OK.";
        }

        public static string mt()
        {
            return "ExtError: ";
        }

        public static string mu()
        {
            return "Ext thread wait is OK = ";
        }

        public static string mw()
        {
            return "yyyy-MM-dd HH:mm:ss.fff";
        }

        public static string mx()
        {
            return " E ";
        }

        public static string my()
        {
            return " A ";
        }

        public static string mz()
        {
            return " D ";
        }
    }
}
