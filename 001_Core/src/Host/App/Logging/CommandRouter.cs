using System.Collections.Generic;
using App.Text;
using Messages;
using Messages2;
using Protocol;

namespace App.Logging
{
    public static class CommandRouter
    {
        public enum CommandCode
        {
            ACMD_GetMaxSize = 0,
            ACMD_GetItemCount = 1,
            ACMD_AddNewItem = 2,
            ACMD_GetItem = 3,
            ACMD_InsertItem = 4,
            ACMD_DeleteItem = 5,
            ACMD_DeleteAllItems = 6,
            ACMD_SetItem = 7,
            ACMD_GetAllItems = 11,
            ACMD_SetAllItems = 12,

        }

        private static List<ValueMessage> _valList = new List<ValueMessage>();
        private static List<ErrorMessage> _errList = new List<ErrorMessage>();
        private static Response _lastResponse = null;

        public static Response LastResponse { get { return _lastResponse; } }

        private static void SortResults()
        {
            foreach (Packet ao in _lastResponse.GetResponses())
            {
                if (ao.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.VALUE)
                {
                    ValueMessage aui = (ValueMessage)ao.GetCommand();
                    if (aui.Data().Count == 0)
                    {                   // returned empty "value" list
                        Logger.LogGeneral(StringTable.NoValueInGivenIdType());
                        continue;
                    }
                    _valList.Add(aui);
                }
                if (ao.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR)
                {
                    _errList.Add((ErrorMessage)ao.GetCommand());
                }
            }
        }

        public static bool HasValues { get { return _valList.Count > 0; } }
        public static bool HasErrors { get { return _errList.Count > 0; } }
        public static string GetErrorText()
        {
            string cr_lf = string.Empty;
            if (!((ResponseMessage)_lastResponse).OtherTransaction() || (_lastResponse.GetResponses().Count == 0))
            {
                cr_lf = _lastResponse.ToString2();
            }
            else
            {
                foreach (ErrorMessage uk in _errList)
                {
                    cr_lf += uk.ToString() + StringTable.GetCachedText541();
                }
            }
            return cr_lf;
        }

        private static Response Send(Request reqObj, DeviceConnection conn)
        {
            _valList.Clear();
            _errList.Clear();
            conn.Send(reqObj);               // Send request and wait for a single anonymous response
            conn.ForceMonResponse(false);
            _lastResponse = (Response)reqObj.GetResponse();
            SortResults();
            return _lastResponse;
        }

        private static Response Send(ValueBase ssicReqPayload, DeviceConnection conn, Address from, Address to, NmsId tr) // Normal mode
        {
            Request reqObj = new SetRequest(from, to, tr, ssicReqPayload.GetBytes());
            return Send(reqObj, conn);               // Normal mode
        }

        public static void SetCompactRow(DeviceConnection conn, Address from, Address to, NmsId tr, TableRow hwFsItem)
        {
            Send(new CompactRowMessage(2, hwFsItem), conn, from, to, tr);
        }

        public static void SetRowWithIndex(DeviceConnection conn, Address from, Address to, NmsId tr, ushort index, TableRow hwFsItem)
        {
            Send(new RowMessage(4, hwFsItem), conn, from, to, tr);
        }

        public static void DeleteIndexedItem(DeviceConnection conn, Address from, Address to, NmsId tr, ushort index)
        {
            Send(new IndexedMessage(5, index), conn, from, to, tr);
        }

        public static void SetItemThenRow(DeviceConnection conn, Address from, Address to, NmsId tr, ushort index, TableRow hwFsItem)
        {
            DeleteIndexedItem(conn, from, to, tr, index);
            Send(new RowMessage(7, hwFsItem), conn, from, to, tr);
        }

        public static List<PayloadElement> ParseElements(TableRow hwFsItemModuChWd, NmsId read_intention)
        {
            List<PayloadElement> L_list = new List<PayloadElement>();

            string readIn = read_intention.FormatId();

            if (readIn == StringTable.NeighborRecordKey())
            {
                L_list.Add(new NeighborRecord(hwFsItemModuChWd.GetItemBytes(), 0));
            }
            else if (readIn == StringTable.DeviceNameKey())
            {
                L_list.Add(new DeviceNameElement(hwFsItemModuChWd.GetItemBytes(), 0));
            }
            else if (readIn == StringTable.NetworkAddressKey())
            {
                L_list.Add(new NetworkAddressElement(hwFsItemModuChWd.GetItemBytes(), 0));
            }
            else if (readIn == StringTable.ByteSequenceKey())
            {
                L_list.Add(new ByteSequenceElement(hwFsItemModuChWd.GetItemBytes(), 0));
            }
            else if (readIn == StringTable.MacFlagKey() || readIn == StringTable.MacFlagAltKey())
            {
                L_list.Add(new MacFlagElement(hwFsItemModuChWd.GetItemBytes(), 0));
            }
            else if (readIn == StringTable.ModulationKey() || readIn == StringTable.ModulationAltKey() || readIn == StringTable.ModulationAlt2Key())
            {
                L_list.Add(new ModulationElement(hwFsItemModuChWd.GetItemBytes(), 0));
            }

            return L_list;
        }

        public static ushort ReadIndex(DeviceConnection conn, Address from, Address to, NmsId tr)
        {
            return GetMaxCount(Send(new GetRequest(from, to, tr), conn));
        }
        public static TableRow ReadValueElement(DeviceConnection conn, Address from, Address to, NmsId tr, ushort i)
        {
            Send(new IndexedMessage(3, i), conn, from, to, tr);
            if (_valList.Count > 0)
            {
                return new TableRow(_valList[0].Data());
            }
            return new TableRow(i);                                   // A "null" object is returned if the config is empty
        }
        public static List<TableRow> ReadValueElements(DeviceConnection conn, Address from, Address to, NmsId tr)
        {
            List<TableRow> rowList = new List<TableRow>();
            Send(new SingleByteMessage(11), conn, from, to, tr);
            foreach (ValueMessage awRecord in _valList)
            {
                rowList.Add(new TableRow(awRecord.Data()));
            }
            return rowList;
        }
        public static void DeleteAllItems(DeviceConnection conn, Address from, Address to, NmsId tr)
        {
            Send(new SingleByteMessage(6), conn, from, to, tr);
        }
        public static ushort ReadItemCount(DeviceConnection conn, Address from, Address to, NmsId tr)
        {
            return GetMaxCount(Send(new SingleByteMessage(0), conn, from, to, tr));
        }
        /// <summary>
        /// Parse return
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        private static ushort GetMaxCount(Response res)
        {
            ushort count = 0;
            if ((_valList.Count > 0) && (_valList[0].Data().Count >= 2))
            {
                count = ByteOrder.BytesToUInt16(new byte[] { _valList[0].Data()[0], _valList[0].Data()[1] });
            }
            return count;
        }
    }
}
