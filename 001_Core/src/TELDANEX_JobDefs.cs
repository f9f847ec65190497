/*
 * Static handlers for answer frames that an NmsClient matches to a TransactionJob, plus the rule
 * that chooses among them. SelectResponseHandler looks at the request item's item-count mode, an
 * operation marker and the request frame's kind. Handlers store frames on the job with
 * AddOrReplaceValue and call IO_Done on the client. They finish the job with TrnComplete, or leave
 * it open to wait for more frames. The item-count handler can also queue follow-up GetRequests in
 * the client's _InternalTrnList, which ExecuteTransaction drains.
 */
using System;
using System.Collections.Generic;
using Conversions;
using Messages;
using Messages2;
using App.Logging;
using App.Text;

namespace Protocol {
    public static class TransactionHandlers {

        public delegate void ResponseHandler(NmsClient ctx, TransactionJob thisJob, Packet req);

        /// <summary>
        /// Choice order: any of the three item-count modes selects the count handler, and a marker
        /// in the item operation overrides that with the ignore handler. Only if neither applies
        /// does the frame kind decide. A SETVAL to one particular id selects the GETALL handler,
        /// and everything else the default handler. A null item means mode None.
        /// </summary>
        public static ResponseHandler SelectResponseHandler(ref DataItem reqProtocolMetaItem, Packet req, ref string nameOfTheMatch)
        {
            ResponseHandler ret = null;
            ProtocolHelper.ItemCountMode useopt = ProtocolHelper.ItemCountMode.None;
            if (reqProtocolMetaItem != null)
            {
                useopt = (ProtocolHelper.ItemCountMode)reqProtocolMetaItem.ProtoOpt;
            }
            switch (useopt)
            {
                case ProtocolHelper.ItemCountMode.GetItemCountForGet1By1:
                    ret = HandleGetItemCountResponse;
                    break;
                case ProtocolHelper.ItemCountMode.GetItemCountForDelete1By1:
                    ret = HandleGetItemCountResponse;
                    break;
                case ProtocolHelper.ItemCountMode.GetItemCount:
                    ret = HandleGetItemCountResponse;
                    break;
                default: break;
            }
            if (reqProtocolMetaItem!=null && reqProtocolMetaItem.ItemOp() != null && reqProtocolMetaItem.ItemOp().IndexOf(StringTable.LookupString793()) > -1)
            {
                ret = HandleIgnoredResponse;
            }
            if (ret == null)
            {
                ret = HandleDefaultResponse;
                switch (req.GetCommand().GetClientProtoTypeClass())
                {
                    case FrameKinds.FrameKind.GETVAL:
                        ret = HandleDefaultResponse;
                        GetValueRequest getreq = (GetValueRequest)req.GetCommand();
                        break;
                    case FrameKinds.FrameKind.SETVAL:
                        if (((SetValueRequest)req.GetCommand()).Id().FormatId() == StringTable.LookupString857())
                        {
                            ret = HandleGetAllResponse;
                        }
                        break;
                    default: ret = HandleDefaultResponse; break;
                }
            }
            return ret;
        }

        /// <summary>
        /// The first VALUE frame carries the item count in its first two bytes, big-endian; bytes
        /// 0x01 0x2C give 300. That frame is stored with array index -1 and ends the job
        /// successfully. In Get1By1 mode with a count above zero, one GetRequest per index is
        /// queued first. Later VALUE frames are only stored, ERROR fails the job, and other kinds
        /// are ignored.
        /// </summary>
        public static void HandleGetItemCountResponse(NmsClient ctx, TransactionJob thisJob, Packet inputReq)
        {
            ValueMessage valuexx = null;
            bool iszdone = inputReq.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.VALUE;
            bool iszerror = inputReq.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR;
            bool gotok = false;
            string procprefix = StringTable.LookupString858();
            Logger.LogDebug(procprefix + ctx.GetName());
            DataItem thisJobItem = ((Transaction)thisJob._req).SingleItem();
            if (thisJobItem != null)
            {
                // The request item's options and array index are copied onto the frame before it
                // is stored.
                inputReq.SetProtoOption(thisJobItem.ProtoOpt);
                inputReq.SetProtoOptionParam(thisJobItem.ProtoOptPar);
                inputReq.SetArrayIndex(thisJobItem.ArrayIndex());
            }
            if (iszdone)
            {
                valuexx = (ValueMessage)inputReq.GetCommand();
                thisJob.got_values++;
                if (thisJob.got_values == 1)
                {
                    ushort lenct = 0;
                    Logger.LogDebug(procprefix + ctx.GetName() + StringTable.LookupString859() + valuexx.Data().Count.ToString());
                    // Data shorter than two bytes is logged as an error. The job still completes
                    // successfully, with nothing queued.
                    if (valuexx.Data().Count >= 2)
                    {
                        // prvni odpoved je vzdy pocet zaznamu
                        byte[] tt = valuexx.ToBytes().ToArray();
                        Logger.LogDebug(StringTable.GetString8());
                        lenct = (ushort)((tt[0] << 8) + tt[1]);
                        Logger.LogDebug(procprefix + StringTable.LookupString860() + lenct.ToString() + StringTable.LookupString861() + ctx.GetName());
                        Logger.LogDebug(procprefix + StringTable.LookupString862() + valuexx.ToString());
                        inputReq.SetArrayIndex(-1);
                        thisJob.AddOrReplaceValue(inputReq);
                        if (lenct == 0)
                        {
                            Logger.LogDebug(procprefix + StringTable.LookupString863() + ctx.GetName());
                            thisJobItem = null;
                        }
                        else
                        {
                            ((Transaction)thisJob._req).RelatedTextItem().IncrementSubTrnTotal(1);
                        }
                        gotok = true; // je to v poho jestli bude count only nebo count + (lenct-1)
                    }
                    else
                    {
                        Logger.LogErrorMessage(procprefix + StringTable.LookupString864());
                        thisJobItem = null;
                        gotok = true;
                    }

                    // je 1by1 mod? - vlozit lenct novych requestu do fronty
                    if (thisJobItem != null)
                    {
                        Logger.LogDebug(StringTable.GetString8());
                        Transaction3 thisDepTrn = ((Transaction)thisJob._req).RelatedTextItem();
                        // Indexes 0 to lenct-1 each get a copy of the item with mode None. Answers
                        // to these copies are therefore not read as counts again.
                        if (thisJobItem.ProtoOpt == (int)ProtocolHelper.ItemCountMode.GetItemCountForGet1By1 && lenct > 0)
                        {
                            // inject
                            DataItemList gridRows = new DataItemList();
                            for (int i = 0; i < lenct; i++)
                            {
                                gridRows.Clear();
                                DataItem getthisindexrow = new DataItem(thisJobItem);
                                getthisindexrow.SetArrayIndex(i);
                                getthisindexrow.ProtoOpt = (int)ProtocolHelper.ItemCountMode.None;
                                gridRows.Add(getthisindexrow);
                                Transaction getthisitem = new GetRequest(ref gridRows, (Address)thisJob._req.GetFirstRequestId().ToString(), (Address)thisJob._req.SingleItem().ToString(), (NmsId)getthisindexrow.DataId());
                                // pridat do stejneho deploy container jobu
                                getthisitem.CopyBasicsFrom((Transaction)thisJob._req);
                                if (i > 0)
                                {
                                    getthisitem.LookupText(1);
                                }
                                Logger.LogDebug(StringTable.LookupString865() + i.ToString() + StringTable.LookupString866() + thisJob._req.GetFirstRequestId().ToString() + StringTable.LookupString867() + thisJob._req.SingleItem().ToString());
                                Logger.LogDebug(StringTable.GetString8());
                                getthisitem.IsProtocolInternal = false;
                                // Queued on the client, so the running ExecuteTransaction loop
                                // sends these after the current request.
                                ctx._InternalTrnList.Add(getthisitem);
                            }
                        }
                    }
                    // test je-li to vsechno - ukoncit tuto transakci
                    if (gotok)
                    {
                        thisJob.TrnComplete(true, StringTable.GetString2(), StringTable.GetString2(), StringTable.GetString2());
                    }
                    else
                    {
                        ctx.CompleteTransaction(thisJob, true, StringTable.GetString2());
                    }
                }
                else
                {
                    thisJob.AddOrReplaceValue(inputReq);
                }
            }
            else
            if (iszerror)
            {
                string emsg = StringTable.LookupString868();
                // If the frame cannot be read as an ErrorMessage, the default table message is
                // kept.
                try
                {
                    ErrorMessage errorReq = (ErrorMessage)inputReq.GetCommand();
                    emsg = ((int)errorReq.ErrorCode()).ToString() + StringTable.LookupString869() + errorReq.ErrorText();
                }
                catch(Exception)
                {
                }
                thisJob.TrnComplete(false, emsg, StringTable.GetString2(), StringTable.GetString2());
            }
        }

        /// <summary>
        /// Fails the job with a fixed message, whatever the frame holds.
        /// </summary>
        public static void HandleFailureResponse(NmsClient ctx, TransactionJob thisJob, Packet inputReq)
        {
            thisJob.TrnComplete(false, StringTable.LookupString870(), StringTable.GetString2(), StringTable.GetString2());
        }

        /// <summary>
        /// Stores every frame. Only an ERROR ends the job, as a failure; other frames leave it
        /// open.
        /// </summary>
        public static void HandleGenericResponse(NmsClient ctx, TransactionJob thisJob, Packet inputReq)
        {
            thisJob.AddOrReplaceValue(inputReq);
            ctx.IO_Done();
            if (inputReq.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR)
            {
                thisJob.TrnComplete(false, StringTable.LookupString871(), StringTable.GetString2(), StringTable.GetString2());
            }
        }

        /// <summary>
        /// Stores every frame, counts VALUE frames, and succeeds on the end-marker id or when the
        /// count reaches a non-zero expected count. The count value itself is counted: if it says 3
        /// and arrives first, two more values bring got_values to 3 and complete the job. ERROR
        /// fails it.
        /// </summary>
        public static void HandleGetAllResponse(NmsClient ctx, TransactionJob thisJob, Packet inputReq)
        {
            ValueMessage valuexx = null;
            thisJob.AddOrReplaceValue(inputReq);
            bool iszdone = inputReq.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.VALUE;
            bool iszerror = inputReq.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR;
            bool gotok = false;
            string okmsg = StringTable.GetString2();
            if (iszdone)
            {
                valuexx = (ValueMessage)inputReq.GetCommand();
                // A GETALL-id value arriving before any counted value is stored but not counted.
                if (thisJob.got_values == 0 && valuexx.Id() == NmsClient.cGetAll_id)
                {
                    // ignore localized GETALL responses
                    Logger.LogDebug(StringTable.LookupString872());
                    iszdone = false;
                }
            }
            if (iszdone)
            {
                thisJob.got_values++;
                if (thisJob.got_values == 1)
                {
                    Logger.LogDebug(StringTable.LookupString873()  + thisJob.got_values.ToString());
                }
                ctx.IO_Done();
                if (valuexx.Id() == (NmsId)NmsClient.cCount_id)
                {
                    byte[] cntraw = new byte[2];
                    // The expected count is read from the first two data bytes through ByteOrder.
                    valuexx.Data().CopyTo(cntraw, 0);
                    thisJob.expected_count = ByteOrder.BytesToUInt16(cntraw);
                    Logger.LogInfoAlt(StringTable.LookupString874() + thisJob.expected_count.ToString());
                }
                if (valuexx.Id() == (NmsId)NmsClient.cEnd_id)
                {
                    Logger.LogDebug(StringTable.LookupString875() + thisJob.expected_count.ToString() + StringTable.LookupString876() + thisJob.got_values.ToString());
                }
                if (thisJob.expected_count == thisJob.got_values && thisJob.expected_count > 0)
                {
                    Logger.LogDebug(StringTable.LookupString877());
                }
                gotok = valuexx.Id() == (NmsId)NmsClient.cEnd_id || (thisJob.expected_count > 0 && thisJob.expected_count == thisJob.got_values);
            }
            if (gotok | iszerror)
            {
                if (iszerror)
                {
                    okmsg = StringTable.LookupString878();
                    thisJob.TrnComplete(false, okmsg, StringTable.GetString2(), StringTable.GetString2());
                    return;
                }
                thisJob.TrnComplete(true, okmsg, StringTable.GetString2(), StringTable.GetString2());
            }
        }



        /// <summary>
        /// Stores nothing and leaves the job uncompleted; it only signals IO_Done and logs.
        /// </summary>
        public static void HandleIgnoredResponse(NmsClient ctx, TransactionJob thisJob, Packet inputReq)
        {
            ctx.IO_Done();
            // ukoncil se set a navazny neni povolen tak konec
            Logger.LogDebug(StringTable.LookupString879() + ctx.GetName());
        }


        /// <summary>
        /// Stores the frame unless the request is protocol-internal. ERROR fails the job, with code
        /// 0 replaced by ERROR_OUT_OF_RANGE and that enum name as text. VALUE completes it
        /// successfully, and other kinds such as ACK leave it waiting.
        /// </summary>
        public static void HandleDefaultResponse(NmsClient ctx, TransactionJob thisJob, Packet inputReq)
        {
            DataItem thisJobItem = ((Transaction)thisJob._req).SingleItem();
            if (thisJobItem != null)
            {
                inputReq.SetProtoOption(thisJobItem.ProtoOpt);
                inputReq.SetProtoOptionParam(thisJobItem.ProtoOptPar);
                inputReq.SetArrayIndex(thisJobItem.ArrayIndex());
            }
            ctx.IO_Done();
            if (!thisJob._req.IsProtocolInternal)
            {
                thisJob.AddOrReplaceValue(inputReq);
            }
            else
            {
                Logger.LogDebug(StringTable.LookupString880() + ctx.GetName() + StringTable.LookupString881());
            }
            bool iszdone = inputReq.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.VALUE;
            if (inputReq.GetCommand().GetClientProtoTypeClass() == FrameKinds.FrameKind.ERROR)
            {
                ErrorMessage errorReq = (ErrorMessage)inputReq.GetCommand();
                int code = (int)errorReq.ErrorCode();
                string desc = errorReq.ErrorText();
                if (code == 0)
                {
                    Logger.LogErrorMessage(StringTable.LookupString882());
                    code = (int)ProtocolHelper.ErrorCode.ERROR_OUT_OF_RANGE;
                    desc = ((ProtocolHelper.ErrorCode)code).ToString();
                }
                thisJob.TrnComplete(false, code.ToString() + StringTable.LookupString869() + desc, StringTable.LookupString883(), StringTable.GetString2());
                return;
            }
            else if (iszdone)
            {
                thisJob.TrnComplete(true, StringTable.GetString2(), StringTable.LookupString884(), StringTable.GetString2());
            }
        }
    }
}
