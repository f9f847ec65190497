namespace App.Text
{
    internal partial class StringTable
    {
        public static string GetString37()
        {
            return "timeout";
        }

        public static string GetString73()
        {
            return "Product is not in a state where it is requred to send Recovery TELDANEX file ";
        }

        public static string GetString152()
        {
            return "baud=\\d{1,6}";
        }

        public static string GetString153()
        {
            return "baud=";
        }

        public static string LookupString793()
        {
            return "ConnectorModeTable";
        }

        public static string LookupString820()
        {
            return "ProcessUpstreamFrame[";
        }

        public static string LookupString828()
        {
            return " timeoutMs=";
        }

        public static string LookupString850()
        {
            return "X4";
        }

        public static string LookupString858()
        {
            return "Item count handler: ";
        }

        public static string LookupString859()
        {
            return " value length ";
        }

        public static string LookupString860()
        {
            return "item count ";
        }

        public static string LookupString861()
        {
            return " on ";
        }

        public static string LookupString862()
        {
            return "count value ";
        }

        public static string LookupString863()
        {
            return "no items on ";
        }

        public static string LookupString864()
        {
            return "the count value is shorter than 2 bytes";
        }

        public static string LookupString865()
        {
            return "adding the request for item ";
        }

        public static string LookupString866()
        {
            return " from ";
        }

        public static string LookupString868()
        {
            return "unknown error";
        }

        public static string LookupString869()
        {
            return " ";
        }

        public static string LookupString870()
        {
            return "request failed";
        }

        public static string LookupString871()
        {
            return "error response";
        }

        public static string LookupString872()
        {
            return "GETALL: ignoring the echo of the GETALL request";
        }

        public static string LookupString873()
        {
            return "GETALL: values received ";
        }

        public static string LookupString874()
        {
            return "GETALL: expected values ";
        }

        public static string LookupString875()
        {
            return "GETALL: end marker, expected ";
        }

        public static string LookupString876()
        {
            return ", received ";
        }

        public static string LookupString877()
        {
            return "GETALL: all expected values received";
        }

        public static string LookupString878()
        {
            return "GETALL: error response";
        }

        public static string LookupString879()
        {
            return "Reply ignored on ";
        }

        public static string LookupString880()
        {
            return "Protocol internal reply on ";
        }

        public static string LookupString881()
        {
            return " not stored";
        }

        public static string LookupString882()
        {
            return "Error response with code 0, reported as out of range";
        }

        public static string LookupString883()
        {
            return "error response";
        }

        public static string LookupString884()
        {
            return "value received";
        }

        public static string LookupString885()
        {
            return "(?<name>[A-Za-z_]+)=(?<value>[^;]*)";
        }

        public static string LookupString887()
        {
            return "value";
        }

        public static string LookupString888()
        {
            return "^(?<PROTOCOL>transp|norvinia_nmsg1p2|nmsg1p2|textprotocol):(?<protocolparams>.*)$";
        }

        public static string LookupString889()
        {
            return "PROTOCOL";
        }

        public static string LookupString890()
        {
            return "protocolparams";
        }

        public static string LookupString891()
        {
            return "nmsg1p2";
        }

        public static string LookupString892()
        {
            return "norvinia_nmsg1p2";
        }

        public static string LookupString894()
        {
            return "textprotocol";
        }

        public static string LookupString895()
        {
            return "Unsupported protocol: ";
        }

        public static string LookupString896()
        {
            return "Unsupported protocol: ";
        }

        public static string LookupString897()
        {
            return "Invalid protocol string: ";
        }

        public static string LookupString898()
        {
            return "Invalid protocol string -> ";
        }

        public static string LookupString1021()
        {
            return "1.653";
        }

        public static string LookupString1077()
        {
            return "->";
        }

        public static string LookupString1223()
        {
            return ", trace ";
        }

        public static string LookupString1930()
        {
            return "****************************************";
        }

        public static string LookupString1931()
        {
            return "NMS protocol created";
        }

        public static string LookupString1932()
        {
            return "NMS protocol: response received, notifying observer";
        }

        public static string LookupString1933()
        {
            return "NMS protocol: new request id assigned";
        }

        public static string LookupString1934()
        {
            return "----------------------------------------";
        }

        public static string LookupString1935()
        {
            return "NMS protocol[";
        }

        public static string LookupString1936()
        {
            return "] execute job=";
        }

        public static string LookupString1937()
        {
            return " id=";
        }

        public static string LookupString1938()
        {
            return " (0x";
        }

        public static string LookupString1939()
        {
            return ") contexts=";
        }

        public static string LookupString1940()
        {
            return " reqId=";
        }

        public static string LookupString1941()
        {
            return "] sending response";
        }

        public static string LookupString1942()
        {
            return "NMS protocol: VALUE messages received (";
        }

        public static string LookupString1943()
        {
            return ")";
        }

        public static string LookupString1944()
        {
            return "NMS protocol: ERROR messages received (";
        }

        public static string LookupString1945()
        {
            return "BuildResponseFrames[";
        }

        public static string LookupString1946()
        {
            return "] no values, error: ";
        }

        public static string LookupString1947()
        {
            return "] no values: ";
        }

        public static string LookupString1948()
        {
            return "] array index ";
        }

        public static string LookupString1949()
        {
            return ", count ";
        }

        public static string LookupString1950()
        {
            return "Error ";
        }

        public static string LookupString1951()
        {
            return "] contents ";
        }

        public static string LookupString1952()
        {
            return ", items ";
        }

        public static string LookupString1953()
        {
            return "fixaddr";
        }

        public static string LookupString1954()
        {
            return "request ";
        }

        public static string LookupString1955()
        {
            return ", reply ";
        }

        public static string LookupString1956()
        {
            return "address mismatch (not corrected)";
        }

        public static string LookupString1957()
        {
            return "address mismatch (corrected)";
        }

        public static string LookupString1958()
        {
            return "ValidateResponseAddresses[";
        }

        public static string LookupString1959()
        {
            return "] ACK ";
        }

        public static string LookupString1960()
        {
            return "] reply ";
        }

        public static string LookupString1961()
        {
            return ".";
        }

        public static string LookupString1962()
        {
            return "ValidateResponseAddresses: non-unicast request from ";
        }

        public static string LookupString1963()
        {
            return " answered to ";
        }

        public static string LookupString1964()
        {
            return "CompleteTransaction ok=";
        }

        public static string LookupString1965()
        {
            return " msg=";
        }

        public static string LookupString1966()
        {
            return "] no transaction for frame ";
        }

        public static string LookupString1967()
        {
            return " (dropped)";
        }

        public static string LookupString1968()
        {
            return "] unsolicited request";
        }

        public static string LookupString1969()
        {
            return "GenerateResponse[";
        }

        public static string LookupString1970()
        {
            return "] start";
        }

        public static string LookupString1971()
        {
            return "] VALUE";
        }

        public static string LookupString1972()
        {
            return "] sending ACK";
        }

        public static string ConnRetry()
        {
            return "Retrying the connection to ";
        }

        public static string ConnectKeepSession()
        {
            return "Connecting, keep session: ";
        }

        public static string DefaultAckOkTime()
        {
            return "100";
        }

        public static string DefaultProtocol()
        {
            return "norvinia_nmsg1p2:";
        }

        public static string DeviceIdObjectId()
        {
            return "1.770";
        }

        public static string ElapsedLabel()
        {
            return "Handshake time (ms): ";
        }

        public static string ExceptionPrefix()
        {
            return "Exception: ";
        }

        public static string FlushError()
        {
            return "Error while flushing the port: ";
        }

        public static string ForceCloseLabel()
        {
            return "Disconnecting, force close: ";
        }

        public static string ForceCloseRepeater()
        {
            return "Connection released from the protocol";
        }

        public static string GetValueFailMsg()
        {
            return "Reading the value failed";
        }

        public static string InvalidPort()
        {
            return "The port is not open";
        }

        public static string InvalidProtocolString()
        {
            return "The connection string has no baud rate";
        }

        public static string MasterId()
        {
            return "socket";
        }

        public static string MasterObjectId()
        {
            return "1.772";
        }

        public static string MissedResponse()
        {
            return "No response from the device";
        }

        public static string MissedResponseRetry()
        {
            return "No response yet, waiting longer";
        }

        public static string MsgFound()
        {
            return "Found ";
        }

        public static string NoAssociationPort()
        {
            return "Cannot start the connection on ";
        }

        public static string NoHandshakeResponse()
        {
            return "The device did not answer the handshake";
        }

        public static string NoResponsePort()
        {
            return "No response from the device on ";
        }

        public static string ObjectErrorPrefix()
        {
            return "Object ";
        }

        public static string OpenConnection()
        {
            return " opening ";
        }

        public static string PowerStatusText()
        {
            return "NMS device";
        }

        public static string ReadReaderSetting()
        {
            return "02 00 0B 00 00 02 00 00 00 00 FA 3A 12 8D C2 DE";
        }

        public static string ReaderErrorPrefix()
        {
            return "\\02\\00\\0C";
        }

        public static string ReaderInfoSuccessString()
        {
            return "\\02\\00\\0B\\00\\00\\02\\00\\00\\00\\00\\FA\\22\\3A\\01\\F7\\57";
        }

        public static string ResponseError()
        {
            return " error: ";
        }

        public static string RxLabel()
        {
            return "Received: ";
        }

        public static string SetRequestLabel()
        {
            return "Set request: ";
        }

        public static string SetResponseLabel()
        {
            return "Set response: ";
        }

        public static string SetValueFailMsg()
        {
            return "Writing the value failed";
        }

        public static string TryCounter()
        {
            return "Try ";
        }

        public static string UartFlush()
        {
            return " bytes left on the port, flushed";
        }

        public static string UnrecognizedReply()
        {
            return "UNKNOWN COMMAND";
        }

        public static string WakeCommand()
        {
            return "ATPROG\r";
        }

        public static string WakeError()
        {
            return "Handshake error: ";
        }

        public static string WakeReply()
        {
            return "PROG OK";
        }
    }
}
