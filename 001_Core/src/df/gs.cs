namespace df
{
    /// <summary>The Norvinia string table (df.gs); the texts follow the App.Text.StringTable twins where the code has one.</summary>
    public partial class gs
    {
        public static string B()
        {
            return "";
        }

        public static string c()
        {
            return "<-";
        }

        public static string E()
        {
            return " ";
        }

        public static string f()
        {
            return ")";
        }

        public static string G()
        {
            return " bytes";
        }

        public static string j()
        {
            return "false";
        }

        public static string P()
        {
            return "GET";
        }

        public static string Q()
        {
            return "SET";
        }

        public static string s()
        {
            return "timeout";
        }

        public static string U()
        {
            return " ms";
        }

        public static string ag()
        {
            return "kbye";
        }

        public static string ak()
        {
            return "Product is not in a state where it is requred to send Recovery TELDANEX file ";
        }

        public static string BQ()
        {
            return "ERROR";
        }

        public static string BY()
        {
            return "baudRate=\\d{1,6}";
        }

        public static string By()
        {
            return "baudRate=";
        }

        public static string bX()
        {
            return " = ";
        }

        public static string Ca()
        {
            return "\\";
        }

        public static string Cn()
        {
            return ",";
        }

        public static string cH()
        {
            return "x";
        }

        public static string cJ()
        {
            return "d";
        }

        public static string cP()
        {
            return "r";
        }

        public static string Dd()
        {
            return "G";
        }

        public static string DI()
        {
            return "Job queue exception: ";
        }

        public static string Di()
        {
            return " in thread ";
        }

        public static string Dn()
        {
            return ".";
        }

        public static string DP()
        {
            return "\r\n";
        }

        public static string DQ()
        {
            return ", ";
        }

        public static string Dv()
        {
            return ": done in ";
        }

        public static string DW()
        {
            return "N";
        }

        public static string Dw()
        {
            return "Connection clean-up ";
        }

        public static string DX()
        {
            return " uuid=";
        }

        public static string Dx()
        {
            return " done";
        }

        public static string DY()
        {
            return "Media and protocol do not fit together on ";
        }

        public static string Dy()
        {
            return "Text handshake of media: ";
        }

        public static string DZ()
        {
            return ", text protocol: ";
        }

        public static string Dz()
        {
            return "Switch media interface on ";
        }

        public static string dA()
        {
            return "Closing current media";
        }

        public static string da()
        {
            return "Closing current media failed: ";
        }

        public static string dB()
        {
            return "Media detached";
        }

        public static string db()
        {
            return "Media attached";
        }

        public static string dC()
        {
            return "Switch media parameters on ";
        }

        public static string dc()
        {
            return "Switch protocol on ";
        }

        public static string dD()
        {
            return "Media and protocol do not fit together on ";
        }

        public static string dd()
        {
            return "Text handshake of media: ";
        }

        public static string de()
        {
            return ", parallel ";
        }

        public static string dJ()
        {
            return "ERROR";
        }

        public static string dj()
        {
            return "Connect delay: total ";
        }

        public static string dK()
        {
            return " ms (step ";
        }

        public static string dk()
        {
            return "Connect failure, errors added: ";
        }

        public static string dL()
        {
            return "CONNECT FAILED: ";
        }

        public static string dl()
        {
            return "Connect failed on ";
        }

        public static string dM()
        {
            return "connect";
        }

        public static string dm()
        {
            return "Connect failed, errors added ";
        }

        public static string dN()
        {
            return ", took ";
        }

        public static string dn()
        {
            return " ms on ";
        }

        public static string dO()
        {
            return "Connect ";
        }

        public static string @do()
        {
            return " uuid=";
        }

        public static string dP()
        {
            return ": already connected";
        }

        public static string dp()
        {
            return " allotted ms ";
        }

        public static string dQ()
        {
            return ", already open: ";
        }

        public static string dq()
        {
            return "Connect ";
        }

        public static string dR()
        {
            return " try took ms ";
        }

        public static string dr()
        {
            return " of ";
        }

        public static string dS()
        {
            return ", connect exceptions ";
        }

        public static string ds()
        {
            return "Connect forced, waiting";
        }

        public static string dT()
        {
            return "Connect ";
        }

        public static string dt()
        {
            return ": delay after forced connect ";
        }

        public static string dU()
        {
            return "Connect ";
        }

        public static string du()
        {
            return " timed out after ";
        }

        public static string dV()
        {
            return ": failed";
        }

        public static string dv()
        {
            return "connect timeout";
        }

        public static string dW()
        {
            return "connect failed";
        }

        public static string dw()
        {
            return "Disconnect, force work done: ";
        }

        public static string dX()
        {
            return ", reason: ";
        }

        public static string dx()
        {
            return ", connection lost: ";
        }

        public static string dY()
        {
            return ", inbound: ";
        }

        public static string dy()
        {
            return "Disconnect: media already gone";
        }

        public static string dZ()
        {
            return "Disconnect: closing media";
        }

        public static string dz()
        {
            return "Disconnect ";
        }

        public static string EA()
        {
            return ": media closed, connection lost: ";
        }

        public static string Ea()
        {
            return ": media closed";
        }

        public static string EB()
        {
            return "Disconnect ";
        }

        public static string Eb()
        {
            return ": done";
        }

        public static string EC()
        {
            return "Disconnect: nothing to do";
        }

        public static string Ec()
        {
            return "Job exception ";
        }

        public static string ED()
        {
            return "----------------------------------------";
        }

        public static string Ed()
        {
            return "job failed on connection";
        }

        public static string EE()
        {
            return "no job item";
        }

        public static string Ee()
        {
            return "Job aborted";
        }

        public static string EF()
        {
            return "Mute ";
        }

        public static string Ef()
        {
            return " job ";
        }

        public static string EG()
        {
            return ": nothing to mute";
        }

        public static string Eg()
        {
            return "Mute and terminate ";
        }

        public static string EH()
        {
            return " aborted: ";
        }

        public static string Eh()
        {
            return "Mute ";
        }

        public static string EI()
        {
            return " closed: ";
        }

        public static string Ei()
        {
            return "protocol";
        }

        public static string EJ()
        {
            return "Job start ";
        }

        public static string Ej()
        {
            return ": connection is already closed";
        }

        public static string EK()
        {
            return "--";
        }

        public static string Ek()
        {
            return "connection closed";
        }

        public static string EL()
        {
            return " still waiting ";
        }

        public static string El()
        {
            return " ms";
        }

        public static string EM()
        {
            return " ms requested";
        }

        public static string Em()
        {
            return " gave up after ";
        }

        public static string EN()
        {
            return " ms";
        }

        public static string En()
        {
            return "Mute for close ";
        }

        public static string EO()
        {
            return "no close";
        }

        public static string Eo()
        {
            return "close";
        }

        public static string EP()
        {
            return ": no data item";
        }

        public static string Ep()
        {
            return ": no common operation";
        }

        public static string EQ()
        {
            return ": common operation ";
        }

        public static string Eq()
        {
            return ", ";
        }

        public static string ER()
        {
            return "none";
        }

        public static string Er()
        {
            return "close";
        }

        public static string ES()
        {
            return "hangup";
        }

        public static string Es()
        {
            return "bye";
        }

        public static string ET()
        {
            return ": muting sending for ";
        }

        public static string Et()
        {
            return "bye";
        }

        public static string EU()
        {
            return "no data";
        }

        public static string Eu()
        {
            return "-";
        }

        public static string EV()
        {
            return "1";
        }

        public static string Ev()
        {
            return "Job ";
        }

        public static string EW()
        {
            return " trn ";
        }

        public static string Ew()
        {
            return "/";
        }

        public static string EX()
        {
            return "========================================";
        }

        public static string Ex()
        {
            return ": OPEN trn ";
        }

        public static string EY()
        {
            return ": CLOSE trn ";
        }

        public static string Ey()
        {
            return ": JOB START trn ";
        }

        public static string EZ()
        {
            return ", parallelism ";
        }

        public static string Ez()
        {
            return ": buffer reset for parallel job";
        }

        public static string eA()
        {
            return " ms";
        }

        public static string ea()
        {
            return ", aborted: ";
        }

        public static string eB()
        {
            return ", connection lost: ";
        }

        public static string eb()
        {
            return ": JOB END trn ";
        }

        public static string eC()
        {
            return ": auto close after work done";
        }

        public static string ec()
        {
            return ": closing after connection abort";
        }

        public static string eD()
        {
            return "connection aborted";
        }

        public static string ed()
        {
            return ": closing after connection loss";
        }

        public static string eE()
        {
            return "VIRT_CLOSE";
        }

        public static string ee()
        {
            return ": closing after connection failure";
        }

        public static string eF()
        {
            return "connection failed";
        }

        public static string ef()
        {
            return "job end";
        }

        public static string eG()
        {
            return ": text job ";
        }

        public static string eg()
        {
            return " is aborted, item skipped";
        }

        public static string eH()
        {
            return "text job aborted";
        }

        public static string eh()
        {
            return "connection failure";
        }

        public static string eI()
        {
            return "abort";
        }

        public static string ei()
        {
            return ": no item data (";
        }

        public static string eJ()
        {
            return "), items ";
        }

        public static string ej()
        {
            return " items";
        }

        public static string eK()
        {
            return ": media change ";
        }

        public static string ek()
        {
            return " -> ";
        }

        public static string eL()
        {
            return ": protocol change ";
        }

        public static string el()
        {
            return ": execute, retries ";
        }

        public static string eM()
        {
            return ", items ";
        }

        public static string em()
        {
            return ", data id ";
        }

        public static string eN()
        {
            return ": text job ";
        }

        public static string en()
        {
            return " gave no result";
        }

        public static string eO()
        {
            return ": protocol gave no result";
        }

        public static string eo()
        {
            return ": item done without reply";
        }

        public static string eP()
        {
            return ": buffer reset ";
        }

        public static string ep()
        {
            return " before execution";
        }

        public static string eQ()
        {
            return "retry";
        }

        public static string eq()
        {
            return ": retry, tries left ";
        }

        public static string eR()
        {
            return ", budget ";
        }

        public static string er()
        {
            return ", retries ";
        }

        public static string eS()
        {
            return " so far";
        }

        public static string es()
        {
            return ": done in ms ";
        }

        public static string eT()
        {
            return ", transaction ms ";
        }

        public static string et()
        {
            return ": responses ";
        }

        public static string eU()
        {
            return ", ms ";
        }

        public static string eu()
        {
            return "Job queue exception in job ";
        }

        public static string eV()
        {
            return "Job ";
        }

        public static string ev()
        {
            return " failed: ";
        }

        public static string eW()
        {
            return " failed, details: ";
        }

        public static string ew()
        {
            return "Job failed, the text job is aborted";
        }

        public static string eX()
        {
            return "Job failed: ";
        }

        public static string ex()
        {
            return "all work done";
        }

        public static string eY()
        {
            return "Sending muted on ";
        }

        public static string ey()
        {
            return ", data dropped";
        }

        public static string eZ()
        {
            return "Media event ";
        }

        public static string ez()
        {
            return "event ";
        }

        public static string FA()
        {
            return " (";
        }

        public static string Fa()
        {
            return "), exceptions ";
        }

        public static string FB()
        {
            return "Media event ";
        }

        public static string Fb()
        {
            return ": media event ";
        }

        public static string FC()
        {
            return "connection closed by media ";
        }

        public static string Fc()
        {
            return "data received";
        }

        public static string FD()
        {
            return "media opened ";
        }

        public static string Fd()
        {
            return "----------------";
        }

        public static string FE()
        {
            return "Text job check ";
        }

        public static string Fe()
        {
            return ": waiting text jobs ";
        }

        public static string FF()
        {
            return " found";
        }

        public static string Ff()
        {
            return "Text job check ";
        }

        public static string FG()
        {
            return ": no text job waiting, called by ";
        }

        public static string Fg()
        {
            return ": text job found, called by ";
        }

        public static string FH()
        {
            return "Text job check: queue is busy";
        }

        public static string Fh()
        {
            return ": incoming jobs ";
        }

        public static string FI()
        {
            return ", called by ";
        }

        public static string Fi()
        {
            return ": text jobs remain, called by ";
        }

        public static string FJ()
        {
            return "Text job response ";
        }

        public static string Fj()
        {
            return "no original text job";
        }

        public static string FK()
        {
            return "connection failure";
        }

        public static string Fk()
        {
            return "response built";
        }

        public static string FL()
        {
            return "response: ";
        }

        public static string Fl()
        {
            return "items";
        }

        public static string FM()
        {
            return "Protocol callback ";
        }

        public static string Fm()
        {
            return "sub items";
        }

        public static string FN()
        {
            return "items";
        }

        public static string Fn()
        {
            return " OK";
        }

        public static string FO()
        {
            return " FAILED";
        }

        public static string Fo()
        {
            return " ";
        }

        public static string FP()
        {
            return ": ";
        }

        public static string Fp()
        {
            return ": ";
        }

        public static string FQ()
        {
            return " (last)";
        }

        public static string Fq()
        {
            return "no text job for the response";
        }

        public static string FR()
        {
            return ", text job ";
        }

        public static string Fr()
        {
            return ", text job ";
        }

        public static string FS()
        {
            return " (retry)";
        }

        public static string Fs()
        {
            return ", tries left ";
        }

        public static string FT()
        {
            return " left";
        }

        public static string Ft()
        {
            return ", bytes ";
        }

        public static string FU()
        {
            return ", callbacks ";
        }

        public static string Fu()
        {
            return "retry because of error: ";
        }

        public static string FV()
        {
            return "Errors: text job ";
        }

        public static string Fv()
        {
            return ", response ";
        }

        public static string FW()
        {
            return " errors";
        }

        public static string Fw()
        {
            return "errors not yet counted ";
        }

        public static string FX()
        {
            return " of limit ";
        }

        public static string Fx()
        {
            return " errors";
        }

        public static string FY()
        {
            return "error limit reached: ";
        }

        public static string Fy()
        {
            return " errors";
        }

        public static string FZ()
        {
            return "max receive ";
        }

        public static string Fz()
        {
            return ", received so far ";
        }

        public static string fA()
        {
            return ", bytes ";
        }

        public static string fa()
        {
            return "max receive reached: ";
        }

        public static string fB()
        {
            return " bytes";
        }

        public static string fb()
        {
            return "unexpected response";
        }

        public static string fC()
        {
            return "text job completed";
        }

        public static string fc()
        {
            return "response bytes ";
        }

        public static string fD()
        {
            return ", data items ";
        }

        public static string fd()
        {
            return " items";
        }

        public static string fE()
        {
            return "response bytes ";
        }

        public static string fe()
        {
            return ", no data items";
        }

        public static string fF()
        {
            return "Timing ";
        }

        public static string ff()
        {
            return "timing of request failed: ";
        }

        public static string fG()
        {
            return "timing of response failed: ";
        }

        public static string fg()
        {
            return "-";
        }

        public static string fH()
        {
            return "Text job complete ";
        }

        public static string fh()
        {
            return "connect exceptions ";
        }

        public static string fI()
        {
            return "response handed to the request";
        }

        public static string fi()
        {
            return "orphan response on ";
        }

        public static string fN()
        {
            return " picks ";
        }

        public static string fo()
        {
            return "nowait1000";
        }

        public static string fP()
        {
            return "nowait500";
        }

        public static string fp()
        {
            return "nowait200";
        }

        public static string fQ()
        {
            return "nowait25";
        }

        public static string fq()
        {
            return "nowait100";
        }

        public static string fR()
        {
            return "nowait50";
        }

        public static string fr()
        {
            return "nowait10";
        }

        public static string fS()
        {
            return "nowait5";
        }

        public static string fs()
        {
            return "nowait1";
        }

        public static string Gw()
        {
            return "1.3091";
        }

        public static string GX()
        {
            return "Item count handler: ";
        }

        public static string Gx()
        {
            return " value length ";
        }

        public static string GY()
        {
            return "item count ";
        }

        public static string Gy()
        {
            return " on ";
        }

        public static string GZ()
        {
            return "count value ";
        }

        public static string Gz()
        {
            return "no items on ";
        }

        public static string gA()
        {
            return "the count value is shorter than 2 bytes";
        }

        public static string ga()
        {
            return "adding the request for item ";
        }

        public static string gB()
        {
            return " from ";
        }

        public static string gb()
        {
            return " -> ";
        }

        public static string gC()
        {
            return "unknown error";
        }

        public static string gc()
        {
            return " ";
        }

        public static string gD()
        {
            return "request failed";
        }

        public static string gd()
        {
            return "error response";
        }

        public static string gE()
        {
            return "GETALL: ignoring the echo of the GETALL request";
        }

        public static string ge()
        {
            return "GETALL: values received ";
        }

        public static string gF()
        {
            return "GETALL: expected values ";
        }

        public static string gf()
        {
            return "GETALL: end marker, expected ";
        }

        public static string gG()
        {
            return ", received ";
        }

        public static string gg()
        {
            return "GETALL: all expected values received";
        }

        public static string gH()
        {
            return "GETALL: error response";
        }

        public static string gh()
        {
            return "Reply ignored on ";
        }

        public static string gI()
        {
            return "Protocol internal reply on ";
        }

        public static string gi()
        {
            return " not stored";
        }

        public static string gJ()
        {
            return "Error response with code 0, reported as out of range";
        }

        public static string gj()
        {
            return "error response";
        }

        public static string gK()
        {
            return "value received";
        }

        public static string gk()
        {
            return "(?<name>[A-Za-z_]+)=(?<value>[^;]*)";
        }

        public static string gM()
        {
            return "^(?<PROTOCOL>transp|norvinia_nmsg1p2|nmsg1p2|textprotocol):(?<protocolparams>.*)$";
        }

        public static string gm()
        {
            return "PROTOCOL";
        }

        public static string gN()
        {
            return "protocolparams";
        }

        public static string gn()
        {
            return "nmsg1p2";
        }

        public static string gO()
        {
            return "norvinia_nmsg1p2";
        }

        public static string go()
        {
            return "transp";
        }

        public static string gP()
        {
            return "textprotocol";
        }

        public static string gp()
        {
            return "Unsupported protocol: ";
        }

        public static string gQ()
        {
            return "Unsupported protocol: ";
        }

        public static string gq()
        {
            return "Invalid protocol string: ";
        }

        public static string gR()
        {
            return "Invalid protocol string -> ";
        }

        public static string HC()
        {
            return "Worker thread created: ";
        }

        public static string Hc()
        {
            return "Worker ";
        }

        public static string HD()
        {
            return " stopping";
        }

        public static string Hd()
        {
            return " stop called from thread ";
        }

        public static string HE()
        {
            return " (worker thread ";
        }

        public static string He()
        {
            return "), stopped from its own thread";
        }

        public static string HF()
        {
            return "Worker ";
        }

        public static string Hf()
        {
            return " sweep loop started";
        }

        public static string HG()
        {
            return "Worker ";
        }

        public static string Hg()
        {
            return " alive, jobs done ";
        }

        public static string HH()
        {
            return " so far";
        }

        public static string Hh()
        {
            return " enabled changed to ";
        }

        public static string HI()
        {
            return " sweep loop ended";
        }

        public static string Hi()
        {
            return "Worker ";
        }

        public static string HJ()
        {
            return " final actions done";
        }

        public static string Hj()
        {
            return " [";
        }

        public static string HK()
        {
            return "/";
        }

        public static string Hk()
        {
            return "config";
        }

        public static string Hl()
        {
            return "Workers (";
        }

        public static string HM()
        {
            return "): active ";
        }

        public static string Hm()
        {
            return "): count ";
        }

        public static string Hr()
        {
            return "Enqueue ";
        }

        public static string HS()
        {
            return " text job ";
        }

        public static string Hs()
        {
            return ", workers ";
        }

        public static string HT()
        {
            return ", cut-off ";
        }

        public static string Ht()
        {
            return "Stopping workers";
        }

        public static string HU()
        {
            return "Queue stopped";
        }

        public static string Hu()
        {
            return "Pausing workers (";
        }

        public static string HV()
        {
            return "Workers paused";
        }

        public static string Hv()
        {
            return "Resuming workers (";
        }

        public static string HW()
        {
            return "Workers resumed";
        }

        public static string Hw()
        {
            return "Workers enabled";
        }

        public static string HX()
        {
            return "Waiting for all jobs done timed out";
        }

        public static string Hx()
        {
            return "All jobs done";
        }

        public static string HY()
        {
            return "worker ";
        }

        public static string Hy()
        {
            return ", queued ";
        }

        public static string HZ()
        {
            return ", enabled ";
        }

        public static string Hz()
        {
            return ", exit filter ";
        }

        public static string hA()
        {
            return ", concurrent ";
        }

        public static string ha()
        {
            return ", behind ";
        }

        public static string hB()
        {
            return ", item ";
        }

        public static string hb()
        {
            return "Job ";
        }

        public static string hC()
        {
            return " picked: ";
        }

        public static string hc()
        {
            return "Nothing to pick: ";
        }

        public static string hD()
        {
            return "Job held back: ";
        }

        public static string hd()
        {
            return "More workers needed: ";
        }

        public static string hE()
        {
            return "Adding workers: ";
        }

        public static string he()
        {
            return "pick";
        }

        public static string hF()
        {
            return "Worker list is inconsistent";
        }

        public static string hf()
        {
            return "Queue has no workers: ";
        }

        public static string hG()
        {
            return "Queue ";
        }

        public static string hg()
        {
            return " thread ";
        }

        public static string hH()
        {
            return "/";
        }

        public static string hh()
        {
            return ", queue size ";
        }

        public static string hI()
        {
            return ", thread ";
        }

        public static string hi()
        {
            return "Thread ";
        }

        public static string hJ()
        {
            return " job ";
        }

        public static string hj()
        {
            return ", parallelism ";
        }

        public static string hK()
        {
            return "Queue ";
        }

        public static string hk()
        {
            return " thread ";
        }

        public static string hL()
        {
            return " finished ";
        }

        public static string hl()
        {
            return ", queue size ";
        }

        public static string hM()
        {
            return "Queue ";
        }

        public static string hm()
        {
            return " thread ";
        }

        public static string hN()
        {
            return "Queue ";
        }

        public static string hn()
        {
            return " all work consumed, queue size ";
        }

        public static string iN()
        {
            return "VALUE";
        }

        public static string @in()
        {
            return "PING";
        }

        public static string iO()
        {
            return "STATUS";
        }

        public static string JN()
        {
            return "NOT_SET";
        }

        public static string Jn()
        {
            return "DELAYONLY";
        }

        public static string JO()
        {
            return "GETALL";
        }

        public static string Jo()
        {
            return "TRANSP";
        }

        public static string JP()
        {
            return "GETVLD";
        }

        public static string Jp()
        {
            return "SETVLD";
        }

        public static string JQ()
        {
            return "MEDIAEXCHANGE";
        }

        public static string Jq()
        {
            return "VIRT_OPEN";
        }

        public static string JR()
        {
            return "VIRT_TTI_JOB_START";
        }

        public static string Jr()
        {
            return "VIRT_TTI_JOB_END";
        }

        public static string JS()
        {
            return "UNKNOWN";
        }

        public static string JW()
        {
            return "norvinia_nmsg1p2:";
        }

        public static string Jw()
        {
            return "Error occurred in ";
        }

        public static string JX()
        {
            return " (";
        }

        public static string Jx()
        {
            return "), count ";
        }

        public static string JY()
        {
            return "Retry of ";
        }

        public static string Jy()
        {
            return " (";
        }

        public static string jo()
        {
            return "socket";
        }

        public static string Mq()
        {
            return "norvinia_nmsg1p2:";
        }

        public static string MR()
        {
            return "";
        }

        public static string Mr()
        {
            return "No response yet, waiting longer";
        }

        public static string MS()
        {
            return "Object ";
        }

        public static string Ms()
        {
            return " error: ";
        }

        public static string MT()
        {
            return "Reading the value failed";
        }

        public static string Mt()
        {
            return "No response from the device";
        }

        public static string MU()
        {
            return "Set request: ";
        }

        public static string Mu()
        {
            return "Writing the value failed";
        }

        public static string MV()
        {
            return "Set response: ";
        }

        public static string Mv()
        {
            return "Try ";
        }

        public static string MW()
        {
            return " opening ";
        }

        public static string Mw()
        {
            return "Exception: ";
        }

        public static string MX()
        {
            return "Retrying the connection to ";
        }

        public static string Mx()
        {
            return "Connecting, keep session: ";
        }

        public static string MY()
        {
            return "Cannot start the connection on ";
        }

        public static string My()
        {
            return "No response from the device on ";
        }

        public static string Mz()
        {
            return "The device did not answer the handshake";
        }

        public static string mA()
        {
            return "02 00 0B 00 00 02 00 00 00 00 FA 3A 12 8D C2 DE";
        }

        public static string ma()
        {
            return "\\02\\00\\0B\\00\\00\\02\\00\\00\\00\\00\\FA\\22\\3A\\01\\F7\\57";
        }

        public static string mB()
        {
            return "\\02\\00\\0C";
        }

        public static string mb()
        {
            return "The connection string has no baud rate";
        }

        public static string mC()
        {
            return "Disconnecting, force close: ";
        }

        public static string mc()
        {
            return "Connection released from the protocol";
        }

        public static string mD()
        {
            return "1.772";
        }

        public static string md()
        {
            return "Found ";
        }

        public static string mE()
        {
            return " bytes left on the port, flushed";
        }

        public static string me()
        {
            return "Error while flushing the port: ";
        }

        public static string mF()
        {
            return "ATPROG\r";
        }

        public static string mf()
        {
            return "Received: ";
        }

        public static string mG()
        {
            return "PROG OK";
        }

        public static string mg()
        {
            return "UNKNOWN COMMAND";
        }

        public static string mH()
        {
            return "Handshake time (ms): ";
        }

        public static string mh()
        {
            return "Handshake error: ";
        }

        public static string mI()
        {
            return "1.770";
        }

        public static string mO()
        {
            return "level";
        }

        public static string mo()
        {
            return "id";
        }

        public static string mP()
        {
            return "Access level of the value id is out of range (0-15)";
        }

        public static string mp()
        {
            return "Value id is out of range (0-4095)";
        }

        public static string mQ()
        {
            return "Invalid value id ->";
        }

        public static string mq()
        {
            return "^(?<level>\\d{1,2})\\.(?<id>\\d{1,4})$";
        }

        public static string Ql()
        {
            return "FrameEndTimeoutMs";
        }

        public static string qJ()
        {
            return "TRANSP ";
        }

        public static string qj()
        {
            return " trn ";
        }

        public static string qK()
        {
            return " timeout ";
        }

        public static string qk()
        {
            return "TRANSP done ";
        }

        public static string qL()
        {
            return " received ";
        }

        public static string ql()
        {
            return " bytes";
        }

        public static string qM()
        {
            return " send only, trn ";
        }

        public static string qm()
        {
            return "<SEND>";
        }

        public static string qN()
        {
            return "</SEND>";
        }

        public static string qn()
        {
            return "</TELDANEX>";
        }

        public static string qO()
        {
            return "TELDANEX";
        }

        public static string qo()
        {
            return "TextProtocol: sending collected responses";
        }

        public static string qP()
        {
            return "HTTP/1.1 200 OK\r\n";
        }

        public static string qp()
        {
            return "Server: NetCo\r\n";
        }

        public static string qQ()
        {
            return "Content-Type: text/plain; charset=utf-8\r\n";
        }

        public static string qq()
        {
            return "Cache-Control: no-cache\r\n";
        }

        public static string qR()
        {
            return "Connection: close\r\n";
        }

        public static string qr()
        {
            return "Content-Length: ";
        }

        public static string qS()
        {
            return "TextProtocol: execute transaction";
        }

        public static string qs()
        {
            return "TextProtocol: transaction ";
        }

        public static string qT()
        {
            return "TextProtocol: collecting coded response";
        }

        public static string qt()
        {
            return "TextProtocol: sending response";
        }

        public static string qU()
        {
            return "TextProtocol: command received";
        }

        public static string qu()
        {
            return "TextProtocol: command length ";
        }

        public static string qV()
        {
            return "TextProtocol: decoded command length ";
        }

        public static string qv()
        {
            return "TextProtocol: processing ";
        }

        public static string qW()
        {
            return "TextProtocol: TELDANEX signature found";
        }

        public static string qw()
        {
            return "TextProtocol: command start found";
        }

        public static string qX()
        {
            return "TextProtocol: collecting command";
        }

        public static string qx()
        {
            return "TextProtocol: end of coded content";
        }

        public static string qY()
        {
            return "TextProtocol: end of command";
        }

        public static string qy()
        {
            return "Job ";
        }

        public static string qZ()
        {
            return " must wait for ";
        }

        public static string qz()
        {
            return " of the same text job";
        }

        public static string TR()
        {
            return "check text job presence: ";
        }

        public static string Ts()
        {
            return "Unsupported array command: ";
        }

        public static string TT()
        {
            return "Array command ";
        }

        public static string Tt()
        {
            return ", has index: ";
        }

        public static string TU()
        {
            return ", index: ";
        }

        public static string Tu()
        {
            return ", content length: ";
        }

        public static string TV()
        {
            return "SETVLD has no value id";
        }

        public static string Tv()
        {
            return "GETVLD has no value id";
        }

        public static string TW()
        {
            return "General error";
        }
    }

    /// <summary>The same string table under the name that the protocol handlers use.</summary>
    public class TraceSw : gs
    {
    }
}
