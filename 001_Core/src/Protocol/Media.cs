namespace Protocol
{
    /// <summary>
    /// Connection-string vocabulary: the media names that MediaTypeParser selects a connection by, the parameter keys
    /// it reads, and the handshake types and simulation directions that ConnectionBase compares with.
    /// </summary>
    public static class Media
    {
        // Media names (the text before the first ':' of a connection string); each equals its connection's GetAddress()
        public const string cSERIAL = Messages2.SerialConnection.mediaName;
        public const string cSOCKETTCP = Messages2.SocketMedia.mediaName;
        public const string cVPORT = Messages2.LoopbackChannel.mediaName;

        // Parameter keys
        public const string cRVCID = ConnectionBase.cRVCID_NAME;
        public const string cCONNTMO = ConnectionBase.cCONNTMO_NAME;
        public const string cPREFIXTYPE = ConnectionBase.cCONNPREFIXTYPE_NAME;
        public const string cPREFIX = ConnectionBase.cCONNPREFIX_NAME;
        public const string cPREFIX_RES = ConnectionBase.cCONNPREFIX_RES_NAME;
        public const string cSUFFIXTYPE = ConnectionBase.cCONNSUFFIXTYPE_NAME;
        public const string cSUFFIX = ConnectionBase.cCONNSUFFIX_NAME;
        public const string cSUFFIX_RES = ConnectionBase.cCONNSUFFIX_RES_NAME;
        public const string cITF = "itf";
        public const string cIPV4 = "ipv4";
        public const string cIPV6 = "ipv6";
        public const string cPROTOCOL = "protocol";
        public const string cSRCPORT = "srcport";
        public const string cDSTPORT = "dstport";
        public const string cTHR = "thr";
        public const string cCOM = "com";
        public const string cFD = "fd";
        public const string cFILENAME = "filename";
        public const string cBAUDRATE = "baudrate";
        public const string cEXC = "exc";
        public const string cTHROUGHPUT = "throughput";

        // A host name holds no space
        public const string cSPACE = " ";

        // Prefix/suffix handshake types: none, hex bytes, text, text (expected text matched as written)
        public const string cPROCESS = "None";
        public const string cBINARY = "X";
        public const string cEXPECT = "H";
        public const string cREGEXP = "HT";

        // Simulated-exception directions (written in the "exc" mode text)
        public const string cTXBYTES = "TXBYTES";
        public const string cRXBYTES = "RXBYTES";
    }
}
