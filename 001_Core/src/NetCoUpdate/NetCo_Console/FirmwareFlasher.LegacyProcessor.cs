using System.Collections.Generic;
using App.Text;
using Messages;

namespace Protocol
{
    public partial class FirmwareFlasher
    {
        /// <summary>
        /// Text transactions of the transparent protocol: each data item goes out as its raw bytes
        /// </summary>
        public static class LegacyProcessor
        {
            public static List<Transaction> ProcessTransaction(ProtocolBase context, Transaction3 tti, ref DataItemList dataItems, ref List<Transaction> trnItemList)
            {
                for (int n = 0; n < dataItems.Count(); n++)
                {
                    DataItem dataItem = dataItems.GetItem(n);
                    DataItemList items = new DataItemList();
                    items.Add(dataItem);
                    Transaction op = new RawRequest(ref items, dataItem.Data.ToArray());
                    op.OperType = Transaction.OperationType.TRANSP;
                    op.SetRelatedTextItem(tti);
                    op.SetWorkQueueId(tti.GetWorkQueueId());
                    op.OptDelayMs = dataItem.OptDelayMs;
                    if (tti.Content.GetTimeoutMs() != 0)
                        op.TimeoutMs = tti.Content.GetTimeoutMs();
                    trnItemList.Add(op);
                }
                return trnItemList;
            }

            public static Transaction3 ToTransaction(Transaction op)
            {
                Transaction3 item = new Transaction3();
                Transaction3 text = op.RelatedTextItem();
                item.Content.protocol = StringTable.LookupString893();
                if (text != null)
                {
                    item.TransactionName = text.TransactionName;
                    item.Content.protocol = text.Content.protocol;
                    item.Content.network = text.Content.network;
                }
                switch (op.OperType)
                {
                    case Transaction.OperationType.GET:
                        item.TransactionName = StringTable.GetString30();
                        break;
                    case Transaction.OperationType.SET:
                        item.TransactionName = StringTable.GetString32();
                        break;
                    case Transaction.OperationType.VALUE:
                        item.TransactionName = StringTable.LookupString1102();
                        break;
                    case Transaction.OperationType.PING:
                        item.TransactionName = StringTable.LookupString1103();
                        break;
                    case Transaction.OperationType.STATUS:
                        item.TransactionName = StringTable.LookupString1104();
                        break;
                    case Transaction.OperationType.TRANSP:
                        item.TransactionName = StringTable.LookupString1156();
                        break;
                }
                return item;
            }
        }
    }
}
