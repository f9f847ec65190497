namespace App.Text
{
    internal partial class StringTable
    {
        public static string GetString0()
        {
            return "A";
        }

        public static string GetString1()
        {
            return "Test response method ->";
        }

        public static string GetString3()
        {
            return "Response from data exchange -> ";
        }

        public static string GetString4()
        {
            return "  for expected ->";
        }

        public static string GetString6()
        {
            return "Wrong response ->";
        }

        public static string GetString7()
        {
            return "<- for data exchange -> ";
        }

        public static string GetString9()
        {
            return "&&";
        }

        public static string GetString10()
        {
            return " AND ";
        }

        public static string GetString12()
        {
            return " OR ";
        }

        public static string GetString14()
        {
            return " OR ";
        }

        public static string GetString15()
        {
            return "==";
        }

        public static string GetString16()
        {
            return "=";
        }

        public static string GetString17()
        {
            return "!=";
        }

        public static string GetString18()
        {
            return "<>";
        }

        public static string GetString21()
        {
            return "Device has been reopened";
        }

        public static string GetString22()
        {
            return "Wait for reopen device -> ";
        }

        public static string GetString23()
        {
            return "Device has not been reopened";
        }

        public static string GetString24()
        {
            return "Try to reopen connection again";
        }

        public static string GetString25()
        {
            return "Error in reopening connection -> ";
        }

        public static string GetString26()
        {
            return "After waitting reopen always fail";
        }

        public static string GetString27()
        {
            return "CloseUnitConnection i exception:";
        }

        public static string GetString28()
        {
            return ".";
        }

        public static string GetString29()
        {
            return "0";
        }

        public static string GetString31()
        {
            return "Try reopen connection -> ";
        }

        public static string GetString33()
        {
            return "NMSWaitForPoller";
        }

        public static string GetString34()
        {
            return "Enter NMSWaitForPoller";
        }

        public static string GetString35()
        {
            return "Waitining for finish POLLER log";
        }

        public static string GetString36()
        {
            return "Interval";
        }

        public static string GetString38()
        {
            return "Logon data Timeout ->";
        }

        public static string GetString39()
        {
            return "   Interval ->";
        }

        public static string GetString41()
        {
            return "Process was stopped  ->";
        }

        public static string GetString42()
        {
            return "After waitting reopen always fail";
        }

        public static string GetString43()
        {
            return "Expected exception logging test wait - > ";
        }

        public static string GetString44()
        {
            return "Try reopen connection for seconds->";
        }

        public static string GetString45()
        {
            return "Logging data responese -> ";
        }

        public static string GetString46()
        {
            return "Logging data for ";
        }

        public static string GetString47()
        {
            return " : ";
        }

        public static string GetString48()
        {
            return " %";
        }

        public static string GetString49()
        {
            return "Cekuju se v cyklu uz -> ";
        }

        public static string GetString50()
        {
            return "Timeout was expired ->";
        }

        public static string GetString51()
        {
            return "Waiting for PLLER, time over";
        }

        public static string GetString52()
        {
            return "Reconection and POLLER end successfull";
        }

        public static string GetString53()
        {
            return "Method type unknown ";
        }

        public static string GetString54()
        {
            return "NMS";
        }

        public static string GetString56()
        {
            return "Maybe invalud firmware pacakage, wrong response to SCL read versus SCL write";
        }

        public static string GetString57()
        {
            return "Result of HTTP command is OK";
        }

        public static string GetString58()
        {
            return "SLEEP";
        }

        public static string GetString59()
        {
            return "Sleeping for ";
        }

        public static string GetString60()
        {
            return " sec";
        }

        public static string GetString61()
        {
            return "RECONNECT";
        }

        public static string GetString62()
        {
            return "Reset connection, ";
        }

        public static string GetString63()
        {
            return "TELDANEX neznama komunikacni metoda ";
        }

        public static string GetString64()
        {
            return "TELDANEX nema zap. a asi vse info je fatisfuk ";
        }

        public static string GetString65()
        {
            return "SUFFIX";
        }

        public static string GetString66()
        {
            return "PREFIX";
        }

        public static string GetString67()
        {
            return "H";
        }

        public static string GetString68()
        {
            return "Prefix command error: ";
        }

        public static string GetString69()
        {
            return "->";
        }

        public static string GetString71()
        {
            return "Starting firmware update process";
        }

        public static string GetString72()
        {
            return " subor nebol najdeny";
        }

        public static string GetString74()
        {
            return "Sending 0x05 byte value ";
        }

        public static string GetString75()
        {
            return "Can't open firmware update file ";
        }

        public static string GetString76()
        {
            return "SLU";
        }

        public static string GetString77()
        {
            return "PST06-BO";
        }

        public static string GetString78()
        {
            return "MR230-BO";
        }

        public static string GetString79()
        {
            return "MR231-BO";
        }

        public static string GetString80()
        {
            return "PST07-BO";
        }

        public static string GetString81()
        {
            return "MR400-BO";
        }

        public static string GetString82()
        {
            return "MR401-BO";
        }

        public static string GetString83()
        {
            return "PST08-BO";
        }

        public static string GetString84()
        {
            return "PST09-BO";
        }

        public static string GetString85()
        {
            return "MR410-BO";
        }

        public static string GetString86()
        {
            return "MR411-BO";
        }

        public static string GetString87()
        {
            return "PST16-BO";
        }

        public static string GetString88()
        {
            return "PST17-BO";
        }

        public static string GetString89()
        {
            return "MR420-BO";
        }

        public static string GetString90()
        {
            return "MR421-BO";
        }

        public static string GetString91()
        {
            return "PST18-BO";
        }

        public static string GetString92()
        {
            return "PST19-BO";
        }

        public static string GetString93()
        {
            return "MR470-BO";
        }

        public static string GetString94()
        {
            return "MR471-BO";
        }

        public static string GetString95()
        {
            return "PST1A-BO";
        }

        public static string GetString96()
        {
            return "PST34-BO";
        }

        public static string GetString97()
        {
            return "PST35-BO";
        }

        public static string GetString98()
        {
            return "PST36-BO";
        }

        public static string GetString99()
        {
            return "PST37-BO";
        }

        public static string GetString100()
        {
            return "PST3A-BO";
        }

        public static string GetString101()
        {
            return "PST4A-BO";
        }

        public static string GetString102()
        {
            return "PST4B-BO";
        }

        public static string GetString103()
        {
            return "PST4C-BO";
        }

        public static string GetString104()
        {
            return "PST4D-BO";
        }

        public static string GetString105()
        {
            return "PST4E-BO";
        }

        public static string GetString106()
        {
            return "PST4F-BO";
        }

        public static string GetString107()
        {
            return "PST3B-BO";
        }

        public static string GetString108()
        {
            return "MR232-BO";
        }

        public static string GetString109()
        {
            return "MR402-BO";
        }

        public static string GetString110()
        {
            return "MR412-BO";
        }

        public static string GetString111()
        {
            return "MR472-BO";
        }

        public static string GetString112()
        {
            return "Device boot name -> ";
        }

        public static string GetString113()
        {
            return " and is not equal to file content -> ";
        }

        public static string GetString114()
        {
            return "!!!Warning Device boot name and product ID file content is different!!!";
        }

        public static string GetString115()
        {
            return "Boot device name";
        }

        public static string GetString116()
        {
            return "Incorrect block size and CRC16 value on end of file";
        }

        public static string GetString117()
        {
            return "Sending 0x05 sync byte two times ";
        }

        public static string GetString118()
        {
            return "BAUDRATE";
        }

        public static string GetString119()
        {
            return "ATDNLD";
        }

        public static string GetString120()
        {
            return "\\x06";
        }

        public static string GetString121()
        {
            return "Error during erasing flash";
        }

        public static string GetString122()
        {
            return "Reading FirmwarePackageID (0xA8 0x00)";
        }

        public static string GetString125()
        {
            return "Reading Firmware package ID...";
        }

        public static string GetString126()
        {
            return "Can't get firmware package ID...maybe older device version...OR PROBLEM WITH THIS DEVICE VERSION";
        }

        public static string GetString127()
        {
            return "ATBLOCK=";
        }

        public static string GetString128()
        {
            return "D";
        }

        public static string GetString129()
        {
            return "\r";
        }

        public static string GetString130()
        {
            return "Setting block size -> ";
        }

        public static string GetString131()
        {
            return "Block size response ->";
        }

        public static string GetString132()
        {
            return "BLOCK OK";
        }

        public static string GetString133()
        {
            return "Reading supported block sizes";
        }

        public static string GetString134()
        {
            return "ATBLOCK?\r";
        }

        public static string GetString135()
        {
            return "Supported block sizes response ->";
        }

        public static string GetString136()
        {
            return "ERROR";
        }

        public static string GetString137()
        {
            return "Invalid block size value -> ";
        }

        public static string GetString138()
        {
            return "Reading the largest block size";
        }

        public static string GetString139()
        {
            return "Largest block size response ->";
        }

        public static string GetString140()
        {
            return "Invalid largest block size -> ";
        }

        public static string GetString141()
        {
            return "Device doesn't report the largest block size";
        }

        public static string GetString142()
        {
            return "Can't set programming mode on ";
        }

        public static string GetString144()
        {
            return "Device doesn't report supported block sizes";
        }

        public static string GetString145()
        {
            return "Block size ";
        }

        public static string GetString146()
        {
            return " isn't supported by device";
        }

        public static string GetString147()
        {
            return "Device doesn't confirm block size ";
        }

        public static string GetString148()
        {
            return "Block size set to ";
        }

        public static string GetString150()
        {
            return "Incorrect file content -> ";
        }

        public static string GetString151()
        {
            return "File can't decrypted or uncompressed -> handled wiht trim null term.";
        }

        public static string GetString154()
        {
            return "This method is for serial driver only. Not eligible to a spectre or ethernet device!";
        }

        public static string GetString155()
        {
            return "-> Handling upgrade methods";
        }

        public static string GetString156()
        {
            return "Handling upgrade method";
        }

        public static string GetString157()
        {
            return "Sending baudRate -> ";
        }

        public static string GetString158()
        {
            return "Neplatna metoda pro prechod do bootloaderu ";
        }

        public static string GetString159()
        {
            return " a ";
        }

        public static string GetString160()
        {
            return "Method in content doesnt support ";
        }

        public static string GetString161()
        {
            return "Read response in buffer after writing";
        }

        public static string GetString162()
        {
            return "Prijata odpoved pri prechodu do bootloaderu->";
        }

        public static string GetString163()
        {
            return "Switching to baudRate switch OK";
        }

        public static string GetString165()
        {
            return "Set max upgrade baud rate for media usb";
        }

        public static string GetString166()
        {
            return "Sending 0x05 byte";
        }

        public static string GetString167()
        {
            return "Product do not confirm 0x05 byte";
        }

        public static string GetString168()
        {
            return "Sending 0x48 byte";
        }

        public static string GetString169()
        {
            return "Product do not confirm 0x48 byte";
        }

        public static string GetString170()
        {
            return "Sending SLG commands to erase flash";
        }

        public static string GetString172()
        {
            return "01";
        }

        public static string GetString173()
        {
            return "Exception wehile writing data -> written as expected (because of reset)";
        }

        public static string GetString174()
        {
            return "Sending 0x43 command";
        }

        public static string GetString175()
        {
            return "Product do not confirm 0x43 byte";
        }

        public static string GetString176()
        {
            return " -> ";
        }

        public static string GetString177()
        {
            return "Sending zero block followed by CRC-16 and ensure end marker";
        }

        public static string GetString178()
        {
            return "End packet has not been confirmed";
        }

        public static string GetString179()
        {
            return "End packet has not been confirmed";
        }

        public static string GetString180()
        {
            return "Length remaining bytes to send isn't correct";
        }

        public static string GetString181()
        {
            return "File cut off on length =";
        }

        public static string GetString183()
        {
            return "WaitForAck neco spatne: ";
        }
    }
}
