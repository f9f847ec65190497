using System;
using System.Collections.Generic;
using System.Text;
using App.Logging;
using App.Text;
using Messages;

namespace Protocol
{
    /// <summary>
    /// Builder of transactions
    /// </summary>
    public class OperationFactory
    {
        /// <summary>
        /// Returns the first operation built from a transaction item
        /// </summary>
        /// <param name="strProtocol">Protocol used to build the operations</param>
        /// <param name="tti">Transaction item</param>
        /// <returns>Operation</returns>
        public static Transaction CreateFirstOperation(string strProtocol, Transaction3 tti)
        {
            Logger.LogWarn(StringTable.LookupString1199());
            List<Transaction> lsttti = OperationFactory.BuildOperations(strProtocol, null, tti);
            if (lsttti.Count > 0)
            {
                return lsttti[0];
            }
            return null;
        }

        /// <summary>
        /// Returns an operation of a given type for a transaction item
        /// </summary>
        /// <returns>Operation</returns>
        public static Transaction CreateOperation(
            Transaction3 refTtiConn,
            Transaction.OperationType operType,
            bool NetwrkConnInternal
        )
        {
            Transaction tti = new ErrorTransaction();

            tti.OperType = operType;
            tti.NetwrkConnInternal = NetwrkConnInternal;
            if( refTtiConn != null ) {
                tti.SetRelatedTextItem(refTtiConn);
                tti.SetWorkQueueId(refTtiConn.GetWorkQueueId());
                if (refTtiConn.Content != null) {
                    tti.parallelism = refTtiConn.Content.parallelism;
                }
            }
            return tti;
        }

        /// <summary>
        /// Returns an operation of a given type and parallelism for a transaction item
        /// </summary>
        /// <returns>Operation</returns>
        public static Transaction CreateOperationWithParallelism(
            Transaction3 refTtiConn,
            Transaction.OperationType operType,
            bool NetwrkConnInternal,
            int _parallelism
        )
        {
            Transaction tti = new ErrorTransaction();

            tti.OperType = operType;
            tti.NetwrkConnInternal = NetwrkConnInternal;
            tti.parallelism = _parallelism;
            if( refTtiConn != null ) {
                tti.SetRelatedTextItem(refTtiConn);
                tti.SetWorkQueueId(refTtiConn.GetWorkQueueId());
            }
            return tti;
        }

        /// <summary>
        /// Renders the sequence of operations for a transaction item: job start,
        /// open or close, the protocol specific operations and job end.
        /// </summary>
        /// <param name="strProtocol">Protocol used to build the operations</param>
        /// <param name="context">Context handed to the protocol converter</param>
        /// <param name="tti">Transaction item</param>
        /// <returns>Operations</returns>
        public static List<Transaction> BuildOperations(string strProtocol, ProtocolBase context, Transaction3 tti)
        {
            List<Transaction> lstReturned = new List<Transaction>();
            DataItemList dataItems = new DataItemList();

            foreach (DataItem2 da in tti.DataItems)
            {
                List<byte> payload = null;
                if (!string.IsNullOrEmpty(da.Value))
                {
                    payload = AffixSet.Encoder.Encode(da.Encoding, da.Value);
                }
                else
                {
                    payload = new List<byte>();
                }
                DataItem dataItem = new DataItem(da.ID, payload);
                da.CopyToSnapshot(ref dataItem);
                dataItems.Add(dataItem);
            }

            lstReturned.Add(CreateOperationWithParallelism(tti, Transaction.OperationType.VIRT_TTI_JOB_START, true, 1));
            switch (tti.GetTransactionType())
            {
                case Transaction3.TransactionType.OPEN:
                    lstReturned.Add(CreateOperationWithParallelism(tti, Transaction.OperationType.VIRT_OPEN, true, 1));
                    break;
                case Transaction3.TransactionType.CLOSE:
                    lstReturned.Add(CreateOperationWithParallelism(tti, Transaction.OperationType.VIRT_CLOSE, true, 1));
                    break;
            }

            if (strProtocol == StringTable.LookupString892())
            {
                TransactionConverter.ProcessTransaction(context, tti, ref dataItems, ref lstReturned);
            }
            else if (strProtocol == StringTable.LookupString893())
            {
                FirmwareFlasher.LegacyProcessor.ProcessTransaction(context, tti, ref dataItems, ref lstReturned);
            }

            lstReturned.Add(CreateOperation(tti, Transaction.OperationType.VIRT_TTI_JOB_END, true));
            if (tti != null && tti.Content != null)
            {
                foreach (Transaction op in lstReturned)
                {
                    if (op.OperType == Transaction.OperationType.VIRT_CLOSE)
                    {
                        op.parallelism = 1;
                    }
                    else
                    {
                        op.parallelism = tti.Content.parallelism;
                    }
                }
            }
            return lstReturned;
        }

        /// <summary>
        /// Extracts the transaction item from an operation
        /// </summary>
        /// <param name="strProtocol">Protocol the operation was built with</param>
        /// <param name="op">Operation</param>
        /// <returns>Transaction item, null for other protocols</returns>
        public static Transaction3 ExtractTransaction(string strProtocol, Transaction op)
        {
            if (strProtocol == StringTable.LookupString892())
            {
                return TransactionConverter.ToTextItem(op);
            }
            if (strProtocol == StringTable.LookupString893())
            {
                return FirmwareFlasher.LegacyProcessor.ToTransaction(op);
            }
            return null;
        }

        /// <summary>
        /// Returns an operation for the common operation of a data item, or null if none is needed
        /// </summary>
        /// <param name="tti">Transaction item</param>
        /// <param name="dataItem">Data item</param>
        /// <returns>Operation or null</returns>
        public static Transaction CreateCommonOperation(ref Transaction3 tti, ref DataItem dataItem)
        {
            bool bCreate = false;
            bool bNoId = string.IsNullOrEmpty(dataItem.DataId());
            if (!string.IsNullOrEmpty(dataItem.CommonOp) || bNoId)
            {
                string commonOp = (dataItem.CommonOp ?? string.Empty).Trim().ToLower();
                if (commonOp.Length > 0)
                {
                    if (commonOp == StringTable.GetCachedText644())
                    {
                        bCreate = true;
                    }
                    else if (commonOp == StringTable.GetCachedText647() ||
                             commonOp == StringTable.GetCachedText645() ||
                             commonOp == StringTable.GetCachedText646())
                    {
                        if (bNoId)
                        {
                            bCreate = true;
                        }
                    }
                }
                else if (string.IsNullOrEmpty(dataItem.DataId()))
                {
                    bCreate = true;
                }

                if (bCreate)
                {
                    ErrorTransaction op = new ErrorTransaction();
                    op.SetRelatedTextItem(tti);
                    op.NetwrkConnInternal = true;
                    op.OptDelayMs = dataItem.OptDelayMs;
                    return op;
                }
            }
            return null;
        }

        /// <summary>
        /// Attaches a data item to an operation as its reference
        /// </summary>
        /// <param name="dataItem">Data item</param>
        /// <param name="op">Operation</param>
        public static void AttachReference(ref DataItem dataItem, ref Transaction op)
        {
            if (op != null)
            {
                if (op.GetResponses().Count() == 0)
                {
                    op.GetResponses().Add(dataItem);
                }
                op.refBda = dataItem;
            }
        }
    }
}
