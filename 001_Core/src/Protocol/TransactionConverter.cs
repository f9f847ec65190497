/*
 * Converts between text-level Transaction3 messages and protocol transactions, and builds requests
 * from query parameters. ToTextItem and ToTransaction each map one message and handle only a few
 * operation kinds. ProcessTransaction is the main path: it settles addresses from the message,
 * then protocol settings, then per-item overrides; it builds item-less requests for PING, WINK,
 * RESTART and IDENTITY directly, and otherwise walks the data items, choosing a GET, SET, array
 * command or VALUE response for each. Item transactions go through AddTransaction, which attaches
 * the item, applies delay and timeout, parses request flags and appends to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using App.Logging;
using App.Text;
using Conversions;
using Messages;
using Messages2;

namespace Protocol
{
    public static class TransactionConverter
    {
        /// <summary>
        /// Only GET, SET, VALUE, PING and STATUS get a transaction name; other operation types
        /// leave it at the Transaction3 default.
        /// </summary>
        public static Transaction3 ToTextItem(Transaction w)
        {
            var sipItem = new Transaction3();
            switch (w.OperType)
            {
                case Transaction.OperationType.GET:
                    sipItem.TransactionName = StringTable.GetString30();
                    break;
                case Transaction.OperationType.SET:
                    sipItem.TransactionName = StringTable.GetString32();
                    break;
                case Transaction.OperationType.VALUE:
                    sipItem.TransactionName = StringTable.LookupString1102();
                    break;
                case Transaction.OperationType.PING:
                    sipItem.TransactionName = StringTable.LookupString1103();
                    break;
                case Transaction.OperationType.STATUS:
                    sipItem.TransactionName = StringTable.LookupString1104();
                    break;
            }

            // A REQUEST-type transaction must be a Request, or the cast throws
            // InvalidCastException. ToDevice needs exactly one content item, since SingleItem
            // returns null otherwise and calling ToString on it throws. FromDevice receives the
            // item count, so a single-item request gives "1".
            if (w.GetTransactionType() == Transaction.TransactionType.REQUEST)
            {
                var req = (Request) w;
                sipItem.FromDevice = req.GetFirstRequestId().ToString();
                sipItem.ToDevice = req.SingleItem().ToString();
            }
            else if (w.GetTransactionType() == Transaction.TransactionType.RESPONSE)
            {
                // Values from the Response are narrowed to ushort before becoming decimal text.
                var resp = (Response) w;
                sipItem.FromDevice = ((ushort) resp.SingleItem()).ToString();
                sipItem.ToDevice = ((ushort) resp.SingleItemIndex()).ToString();
            }

            return sipItem;
        }

        /// <summary>
        /// Builds a GetRequest or SetRequest from a GET or SET message; every other verb returns
        /// null. Addresses start at 0 and come from the message only for these two verbs.
        /// </summary>
        public static Transaction ToTransaction(Transaction3 xMsg)
        {
            Transaction netcoClientRequest = null;

            Address from_adr = (Address) (ushort) 0;
            Address to_adr = (Address) (ushort) 0;

            var from2 = (ushort) 0;

            var verb = xMsg.GetTransactionType();

            Logger.LogDebug(StringTable.LookupString1105());
            if (verb == Transaction3.TransactionType.GET || verb == Transaction3.TransactionType.SET)
            {
                from_adr = (Address) xMsg.FromDevice;
                to_adr = (Address) xMsg.ToDevice;
            }

            switch (verb)
            {
                case Transaction3.TransactionType.GET:
                    // The data id is taken from the first item only; with no items it stays 0.
                    if (xMsg.DataItems.Count > 0)
                        from2 = (ushort) (NmsId) xMsg.DataItems[0].ID;
                    netcoClientRequest = new GetRequest(from_adr, to_adr, (NmsId) from2);
                    break;
                case Transaction3.TransactionType.SET:
                    byte[] data = null;
                    if (xMsg.DataItems.Count > 0)
                    {
                        from2 = (ushort) (NmsId) xMsg.DataItems[0].ID;
                        // The first item's Value is parsed as hex into the payload; with no items
                        // the SetRequest gets a null payload.
                        data = BinaryText.HexToBytes(xMsg.DataItems[0].Value);
                    }

                    netcoClientRequest = new SetRequest(from_adr, to_adr, (NmsId) from2, data);
                    break;
            }

            // Delay comes from the first item, and a zero message timeout leaves the request's own
            // timeout unchanged.
            if (netcoClientRequest != null)
            {
                if (xMsg.DataItems.Count > 0)
                    netcoClientRequest.OptDelayMs = xMsg.DataItems[0].OptDelayMs;
                if (xMsg.Content.GetTimeoutMs() != 0)
                    netcoClientRequest.TimeoutMs = xMsg.Content.GetTimeoutMs();
            }

            return netcoClientRequest;
        }

        /// <summary>
        /// Finishes one built transaction and appends it to trnItemList.
        /// OperationFactory.AttachReference links the item and transaction first; it takes frm_base
        /// by ref, so the null check comes after it, and a null result means nothing is added.
        /// </summary>
        private static void AddTransaction(ProtocolBase h, ref Transaction3 sipItem, ref DataItem frm_base_unit,
            ref Transaction frm_base, ref List<Transaction> trnItemList)
        {
            OperationFactory.AttachReference(ref frm_base_unit, ref frm_base);

            if (frm_base != null)
            {
                // The item's delay always overwrites the transaction's; the message timeout
                // applies only when non-zero.
                frm_base.OptDelayMs = frm_base_unit.OptDelayMs;
                if (sipItem.Content.GetTimeoutMs() != 0)
                    frm_base.TimeoutMs = sipItem.Content.GetTimeoutMs();

                // Payload size is only used in the log lines; a null payload counts as 0.
                var dataSize = 0;
                if (frm_base_unit.Data != null)
                    dataSize = frm_base_unit.Data.Count;

                // The list count before adding is the new transaction's zero-based position, so
                // the third one added is logged as "2".
                var trnNum = trnItemList.Count.ToString();
                // Flags are parsed only for request-like kinds: RESPONSE and NOT_SET transactions
                // skip this step.
                if (frm_base.GetTransactionKind() != Transaction.TransactionType.RESPONSE)
                    if (frm_base.GetTransactionKind() != Transaction.TransactionType.NOT_SET)
                    {
                        // The item's Opt1 wins; otherwise, if the protocol settings hold the flags
                        // key, a StringTable prefix plus that setting is used. If neither exists,
                        // errorMsg stays null or empty and is still passed on.
                        var errorMsg = frm_base_unit.Opt1;
                        if (string.IsNullOrEmpty(errorMsg))
                            if (h.ProtocolSettings.ContainsKey(StringTable.LookupString1106()))
                                errorMsg = StringTable.LookupString1107() + h.ProtocolSettings[StringTable.LookupString1106()];

                        // The cast sits inside the try, so a transaction that is not a Request is
                        // reported by this warning rather than thrown, and the transaction is
                        // still added below.
                        try
                        {
                            ((Request) frm_base).ParseFlags(errorMsg);
                        }
                        catch (Exception exc)
                        {
                            Logger.LogWarnSecondary(StringTable.LookupString1108()
                                + trnNum
                                + StringTable.GetCachedText550()
                                + frm_base.TransactionTypeText().Substring(0, 3)
                                + StringTable.GetString202()
                                + frm_base.OperName()
                                + StringTable.LookupString1109()
                                + frm_base_unit.DataId()
                                + StringTable.LookupString1110()
                                + dataSize
                                + StringTable.LookupString1111()
                                + exc.Message);
                        }
                    }

                // Logged for every added transaction, including those whose flags failed to parse.
                Logger.LogDebug(StringTable.LookupString1108()
                    + trnNum
                    + StringTable.GetCachedText550()
                    + frm_base.TransactionTypeText().Substring(0, 3)
                    + StringTable.GetString202()
                    + frm_base.OperName()
                    + StringTable.LookupString1109()
                    + frm_base_unit.DataId()
                    + StringTable.LookupString1110()
                    + dataSize);

                trnItemList.Add(frm_base);
            }
        }

        /// <summary>
        /// The code becomes the item's data id and origin_id and also the NmsId of the GetRequest,
        /// which then goes through AddTransaction like any item transaction.
        /// </summary>
        private static void AddGetRequest(ProtocolBase h, ref Transaction3 sipItem, ref List<Transaction> trnItemList,
            Address from_adr, Address to_adr, string code)
        {
            var frm_base_unit = new DataItem(code);
            Transaction frm_base = new GetRequest(from_adr, to_adr, (NmsId) frm_base_unit.DataId());
            AddTransaction(h, ref sipItem, ref frm_base_unit, ref frm_base, ref trnItemList);
        }

        /// <summary>
        /// Appends built transactions to trnItemList and returns that same list. The message's verb
        /// decides the path; vDataList supplies the items only when the verb is not one of the
        /// item-less kinds.
        /// </summary>
        public static List<Transaction> ProcessTransaction(ProtocolBase h, Transaction3 sipItem, ref DataItemList vDataList,
            ref List<Transaction> trnItemList)
        {
            Address from_adr = (Address) (ushort) 0;
            Address to_adr = (Address) (ushort) 0;
            Address from22 = (Address) (ushort) 0;
            Address to22 = (Address) (ushort) 0;
            DataItem frm_base_unit = null;
            Transaction frm_base = null;
            DataItemList frmNuclBdLst = new DataItemList();

            var verb = sipItem.GetTransactionType();

            // Only these verbs take addresses from the message; for the rest both stay at address
            // 0 unless the settings below supply one.
            if (verb == Transaction3.TransactionType.GET
                || verb == Transaction3.TransactionType.PING
                || verb == Transaction3.TransactionType.WINK
                || verb == Transaction3.TransactionType.VALUE
                || verb == Transaction3.TransactionType.IDENTITY
                || verb == Transaction3.TransactionType.SET
                || verb == Transaction3.TransactionType.GetValidate
                || verb == Transaction3.TransactionType.SETVLD)
            {
                from_adr = (Address) sipItem.FromDevice;
                to_adr = (Address) sipItem.ToDevice;
            }

            // Protocol settings are consulted next, with the current address in dotted form passed
            // as the default; to22 also serves as the destination for the PING, WINK and RESTART
            // requests.
            from_adr = (Address) ConfigReader.GetValue(h.ProtocolSettings, StringTable.LookupString1112(), from_adr.ToDottedString());
            from22 = from_adr;
            to_adr = (Address) ConfigReader.GetValue(h.ProtocolSettings, StringTable.LookupString1113(), to_adr.ToDottedString());
            to22 = to_adr;
            // The error budget follows the same pattern, with the message's current budget passed
            // as the default.
            sipItem.Content.SetErrorBudget(ConfigReader.GetValue(h.ProtocolSettings, StringTable.LookupString1114(), sipItem.Content.GetErrorBudget()));

            var numberOfDataItems = vDataList.Count();
            var endNN = vDataList.Count();

            Logger.LogDebug(StringTable.LookupString1115() + numberOfDataItems + StringTable.LookupString1116() + endNN);

            var flgInterpretAddrFromDataContent = true;

            // Item-less verbs ignore vDataList: numberOfDataItems is zeroed and the item loop is
            // switched off.
            if (verb == Transaction3.TransactionType.PING
                || verb == Transaction3.TransactionType.WINK
                || verb == Transaction3.TransactionType.RESTART
                || verb == Transaction3.TransactionType.IDENTITY)
            {
                numberOfDataItems = 0;
                frm_base = null;
                switch (verb)
                {
                    // PING and WINK both send a get of the script PING id; they differ only in the
                    // timing value, 2 against 1, with an error budget of 1 each.
                    case Transaction3.TransactionType.PING:
                        sipItem.Content.SetErrorBudget(1);
                        sipItem.Content.SetTiming(2);
                        frm_base = new GetRequest(from_adr, to22,
                            (NmsId) ProtocolHelper.GetScriptDataId(ProtocolHelper.ScriptCommand.PING));
                        flgInterpretAddrFromDataContent = false;
                        break;
                    case Transaction3.TransactionType.WINK:
                        sipItem.Content.SetErrorBudget(1);
                        sipItem.Content.SetTiming(1);
                        frm_base = new GetRequest(from_adr, to22,
                            (NmsId) ProtocolHelper.GetScriptDataId(ProtocolHelper.ScriptCommand.PING));
                        flgInterpretAddrFromDataContent = false;
                        break;
                    // RESTART sends a set of the script RESTART id, with its payload parsed from
                    // the script data hex text.
                    case Transaction3.TransactionType.RESTART:
                        var restartData = BinaryText.HexToBytes(ProtocolHelper.GetScriptData(ProtocolHelper.ScriptCommand.RESTART));
                        frm_base = new SetRequest(from_adr, to22,
                            (NmsId) ProtocolHelper.GetScriptDataId(ProtocolHelper.ScriptCommand.RESTART), restartData);
                        flgInterpretAddrFromDataContent = false;
                        break;
                    // IDENTITY issues one GetRequest per known id longer than one character, each
                    // added through AddGetRequest; these use the message's own FromDevice and
                    // ToDevice, not the settings-resolved addresses, and leave frm_base null so
                    // nothing else is added.
                    case Transaction3.TransactionType.IDENTITY:
                        foreach (var obj_code in ProtocolHelper.GetKnownIds())
                            if (obj_code.Length > 1)
                                AddGetRequest(h, ref sipItem, ref trnItemList, (Address) sipItem.FromDevice,
                                    (Address) sipItem.ToDevice, obj_code);

                        frm_base = null;
                        flgInterpretAddrFromDataContent = false;
                        break;
                }

                // Unlike item transactions, the single PING, WINK or RESTART request is added
                // directly, without AddTransaction, so no item is attached and no flags are
                // parsed; only a non-zero message timeout is applied.
                if (frm_base != null)
                {
                    if (sipItem.Content.GetTimeoutMs() != 0)
                        frm_base.TimeoutMs = sipItem.Content.GetTimeoutMs();

                    trnItemList.Add(frm_base);
                }

                frm_base = null;
            }

            if (flgInterpretAddrFromDataContent)
            {
                for (var nn = 0; nn < numberOfDataItems; nn++)
                {
                    frm_base_unit = vDataList.GetItem(nn);

                    // Each item starts from the settings-resolved addresses and then applies its
                    // own overrides, so one item's override never carries into the next.
                    from22 = from_adr;
                    to22 = to_adr;
                    if (frm_base_unit.OvrdFrom != null)
                        from22 = (Address) frm_base_unit.OvrdFrom;
                    if (frm_base_unit.OvrdTo != null)
                        to22 = (Address) frm_base_unit.OvrdTo;

                    frm_base_unit.ArrayIndex();

                    // OperationFactory gets the first chance to build the operation; only when it
                    // returns null does the verb-specific code below run.
                    frm_base = OperationFactory.CreateCommonOperation(ref sipItem, ref frm_base_unit);
                    if (frm_base == null)
                    {
                        // The shared list is cleared and refilled with just the current item, so
                        // each request built below is given one item.
                        frmNuclBdLst.Clear();
                        frmNuclBdLst.Add(frm_base_unit);

                        // opMsg prefixes every log line for this item with its data id and, for an
                        // array item, its index.
                        var opMsg = StringTable.km() + frm_base_unit.DataId();
                        if (frm_base_unit.ArrayIndex() >= 0)
                            opMsg += StringTable.GetCachedText548() + frm_base_unit.ArrayIndex() + StringTable.GetCachedText550();

                        var c_mode = StringTable.GetString2();
                        if (frm_base_unit.ItemOp() != null)
                            c_mode = frm_base_unit.ItemOp();

                        // The item's routing verb can override the message verb: one StringTable
                        // value forces SET, another forces GET, compared in lower case; any other
                        // verb keeps the message's.
                        var realVerb = verb;
                        var nucleiVerb = frm_base_unit.Nuclei.Verb().ToLower();
                        if (nucleiVerb == StringTable.kN())
                            realVerb = Transaction3.TransactionType.SET;
                        else if (nucleiVerb == StringTable.kn())
                            realVerb = Transaction3.TransactionType.GET;

                        if (verb != realVerb)
                            Logger.LogDebug(opMsg + StringTable.kO() + verb + StringTable.LookupString867() + realVerb);

                        // Any exception while building the operation is caught below and turned
                        // into an ErrorTransaction for this item.
                        try
                        {
                            // Verbs that build nothing here leave frm_base null, so the item is
                            // skipped at the end of the loop.
                            switch (realVerb)
                            {
                                case Transaction3.TransactionType.PING:
                                    frm_base = null;
                                    break;
                                case Transaction3.TransactionType.WINK:
                                    frm_base = null;
                                    break;
                                case Transaction3.TransactionType.RESTART:
                                    frm_base = null;
                                    break;
                                case Transaction3.TransactionType.GetValidate:
                                    Logger.LogErrorMessage(StringTable.ko());
                                    frm_base = null;
                                    break;
                                case Transaction3.TransactionType.GET:
                                    // A GET item with no index whose item op starts with the
                                    // marker is promoted to index 0 with a new item op. The local
                                    // c_mode keeps the old text, so the new op only affects the
                                    // ItemOp() test for a get-all further down.
                                    if (frm_base_unit.ArrayIndex() < 0)
                                        if (c_mode.IndexOf(StringTable.kP()) == 0)
                                        {
                                            frm_base_unit.SetArrayIndex(0);
                                            frm_base_unit.SetItemOp(StringTable.kp());
                                        }

                                    var attr_ADDR_processed = false;
                                    // Any of these four markers in the item op selects a count
                                    // query at index 0, so such an item yields a GetItemCount
                                    // SetRequest whatever its earlier index.
                                    if (c_mode.IndexOf(StringTable.kp()) >= 0
                                        || c_mode.IndexOf(StringTable.kQ()) >= 0
                                        || c_mode.IndexOf(StringTable.kq()) >= 0
                                        || c_mode.IndexOf(StringTable.kR()) >= 0)
                                    {
                                        attr_ADDR_processed = true;
                                        frm_base_unit.SetArrayIndex(0);
                                    }

                                    if (frm_base_unit.ArrayIndex() == 0 && attr_ADDR_processed)
                                    {
                                        byte[] d7 = null;

                                        Logger.LogDebug(opMsg + StringTable.kr());
                                        // ProtoOpt 2 marks the count query, and ProtoOptPar
                                        // records the item's position nn in the incoming list.
                                        frm_base_unit.ProtoOpt = 2;
                                        frm_base_unit.ProtoOptPar = nn;
                                        frm_base = new SetRequest(ref frmNuclBdLst, from22, to22,
                                            (NmsId) frm_base_unit.DataId(), ProtocolHelper.ArrayCommand.GetItemCount, d7);
                                    }
                                    else if (frm_base_unit.ArrayIndex() == 0 && frm_base_unit.ItemOp() == StringTable.GetString226())
                                    {
                                        byte[] d7 = null;

                                        // Index 0 with the get-all item op, for instance after the
                                        // promotion above, asks for all array items instead of a
                                        // count.
                                        Logger.LogDebug(opMsg + StringTable.kS());
                                        frm_base = new SetRequest(ref frmNuclBdLst, from22, to22,
                                            (NmsId) frm_base_unit.DataId(), ProtocolHelper.ArrayCommand.GetAllItems, d7);
                                    }
                                    else
                                    {
                                        Logger.LogDebug(opMsg + StringTable.ks());
                                        // A plain get is built only when the message verb itself
                                        // is GET; if GET came only from the item's routing verb,
                                        // frm_base stays null and the item adds nothing.
                                        if (verb == Transaction3.TransactionType.GET)
                                            frm_base = new GetRequest(ref frmNuclBdLst, from22, to22, (NmsId) frm_base_unit.DataId());
                                        else frm_base = null;
                                    }

                                    break;
                                case Transaction3.TransactionType.SETVLD:
                                    Logger.LogErrorMessage(StringTable.kT());
                                    frm_base = null;
                                    break;
                                case Transaction3.TransactionType.SET:
                                    // flgProcessSetAsAtomic stays true only if no array path is
                                    // taken; flgProcessSetAsIndexed is cleared only by the
                                    // delete-and-reread path.
                                    var flgProcessSetAsAtomic = true;
                                    if (flgProcessSetAsAtomic)
                                    {
                                        var flgProcessSetAsIndexed = true;
                                        // With this marker the array is cleared by an internal
                                        // DeleteAllItems request and then re-read by a GetRequest
                                        // built from that request; both are added here, frm_base
                                        // is reset to null, and no further SET handling follows.
                                        if (c_mode.IndexOf(StringTable.kt()) >= 0)
                                        {
                                            byte[] d7 = null;
                                            frm_base_unit.SetArrayIndex(0);
                                            frm_base_unit.ProtoOpt = 4;
                                            frm_base_unit.ProtoOptPar = nn;
                                            Logger.LogDebug(opMsg + StringTable.kU());
                                            frm_base = new SetRequest(ref frmNuclBdLst, from22, to22,
                                                (NmsId) frm_base_unit.DataId(), ProtocolHelper.ArrayCommand.DeleteAllItems, d7);
                                            frm_base.IsProtocolInternal = true;

                                            AddTransaction(h, ref sipItem, ref frm_base_unit, ref frm_base, ref trnItemList);

                                            // get the old list and update the changes
                                            Logger.LogDebug(opMsg + StringTable.ku());
                                            // The re-read uses a copy of the item with index -1;
                                            // the copy constructor skips the item op, Opt1 and
                                            // delay, so those take defaults on the copy.
                                            var frm_base_unit2 = new DataItem(frm_base_unit);
                                            frm_base_unit2.SetArrayIndex(-1);
                                            frm_base = new GetRequest(ref frm_base, from22, to22,
                                                (NmsId) frm_base_unit.DataId(), false);
                                            frm_base.IsProtocolInternal = false;

                                            AddTransaction(h, ref sipItem, ref frm_base_unit2, ref frm_base, ref trnItemList);
                                            frm_base = null;

                                            flgProcessSetAsAtomic = false;
                                            flgProcessSetAsIndexed = false;
                                        }
                                        else if (frm_base_unit.ArrayIndex() == 0
                                                 && c_mode != StringTable.kV()
                                                 && c_mode != StringTable.kv())
                                        {
                                            // Index 0 without the two set-mode markers also clears
                                            // the array first, but here the indexed write below
                                            // still runs, so two transactions result:
                                            // DeleteAllItems and then the item write.
                                            byte[] d7 = null;
                                            frm_base_unit.ProtoOpt = 4;
                                            frm_base_unit.ProtoOptPar = nn;
                                            frm_base_unit.SetArrayIndex(0);
                                            Logger.LogDebug(opMsg + StringTable.kW());
                                            frm_base = new SetRequest(ref frmNuclBdLst, from22, to22,
                                                (NmsId) frm_base_unit.DataId(), ProtocolHelper.ArrayCommand.DeleteAllItems, d7);
                                            frm_base.IsProtocolInternal = true;

                                            AddTransaction(h, ref sipItem, ref frm_base_unit, ref frm_base, ref trnItemList);

                                            flgProcessSetAsAtomic = false;
                                        }

                                        // Indexes 0 to 65534 become an array write carrying the
                                        // payload; -1 or 65535 and above fall through to a plain
                                        // SetRequest. The command is AddNewItem unless the item op
                                        // holds the set-item marker without the add marker; the
                                        // prefix added to c_mode only changes the log text.
                                        if (flgProcessSetAsIndexed && frm_base_unit.ArrayIndex() >= 0
                                                                   && frm_base_unit.ArrayIndex() < 65535)
                                        {
                                            var cmd_uns = ProtocolHelper.ArrayCommand.AddNewItem;
                                            if (c_mode.IndexOf(StringTable.kw()) >= 0)
                                                cmd_uns = ProtocolHelper.ArrayCommand.AddNewItem;
                                            else if (c_mode.IndexOf(StringTable.kv()) >= 0)
                                                cmd_uns = ProtocolHelper.ArrayCommand.SetItem;
                                            else
                                            {
                                                cmd_uns = ProtocolHelper.ArrayCommand.AddNewItem;
                                                if (c_mode.IndexOf(StringTable.kw()) < 0)
                                                    c_mode = StringTable.kX() + c_mode;
                                            }

                                            Logger.LogDebug(opMsg + StringTable.kx() + c_mode + StringTable.GetCachedText712()
                                                + ((ushort) cmd_uns) + StringTable.kY()
                                                + frm_base_unit.ArrayIndex());

                                            frm_base = new SetRequest(ref frmNuclBdLst, from22, to22,
                                                (NmsId) frm_base_unit.DataId(), cmd_uns, frm_base_unit.Data.ToArray());
                                            flgProcessSetAsAtomic = false;
                                        }
                                    }

                                    // Reached only when no array path was taken, for example with
                                    // an index of -1; the whole payload goes out in one
                                    // SetRequest. Data must be non-null here and in the array
                                    // write.
                                    if (flgProcessSetAsAtomic)
                                    {
                                        Logger.LogDebug(opMsg + StringTable.ky());
                                        frm_base = new SetRequest(ref frmNuclBdLst, from22, to22,
                                            (NmsId) frm_base_unit.DataId(), frm_base_unit.Data.ToArray());
                                    }

                                    break;
                                case Transaction3.TransactionType.VALUE:
                                    Logger.LogDebug(opMsg + StringTable.kZ());

                                    // VALUE answers an earlier request rather than sending a new
                                    // one: the message's reference transaction must be a Request,
                                    // its routing header is copied with addresses swapped so the
                                    // reply goes back to the sender, and a ValueMessage with the
                                    // item's id and payload is wrapped as its Response. A failed
                                    // cast lands in the catch.
                                    var callerRequest = (Request) sipItem.GetRefTrnItem();

                                    var binQuant = new RoutingHeader(callerRequest.GetResponses().GetRouting());
                                    binQuant.SwapAddresses();

                                    Command resultDataContent = new ValueMessage((NmsId) frm_base_unit.DataId(), frm_base_unit.Data.ToArray());

                                    var ovpBd = new Packet(binQuant, resultDataContent);
                                    frm_base = new Response((RequestTransaction) callerRequest, ovpBd);

                                    break;
                                case Transaction3.TransactionType.STATUS:
                                    break;
                            }
                        }
                        catch (Exception e2331)
                        {
                            // The error transaction takes the exception text, the message as
                            // related item and the message's queue id, and is flagged as an error;
                            // it is then added like any other item transaction. Transactions
                            // already added for this item in the SET paths stay in the list.
                            Logger.LogErrorMessage(opMsg + StringTable.kz() + e2331.Message);
                            frm_base = new ErrorTransaction();
                            frm_base_unit.OptErrorMsg = e2331.Message;
                            frm_base.SetRelatedTextItem(sipItem);
                            frm_base.NetwrkConnInternal = true;
                            frm_base.IsError = true;
                            frm_base.OptErrorText = e2331.Message;
                            frm_base.SetWorkQueueId(sipItem.GetWorkQueueId());
                        }
                    }

                    // frm_base is null when every path declined the item; in the delete-and-reread
                    // path it was reset to null after its own additions.
                    if (frm_base != null)
                        AddTransaction(h, ref sipItem, ref frm_base_unit, ref frm_base, ref trnItemList);
                }
            }

            return trnItemList;
        }

        /// <summary>
        /// Picks the request class from the lowercased action parameter, matched against four
        /// StringTable values: GetRequest, SetRequest, RawRequest or GetAllRequest. A missing
        /// action parameter gives null through ?., matches none, and throws like an unknown action.
        /// </summary>
        public static RequestTransaction FromQueryString(NameValueCollection nvc)
        {
            RequestTransaction objRet = null;

            var gg = nvc[StringTable.LA()]?.ToLower();

            if (gg == StringTable.La())
            {
                var from2 = (ushort) (NmsId) nvc[StringTable.Lc()];
                objRet = new GetRequest((Address) nvc[StringTable.LD()], (Address) nvc[StringTable.Ld()], (NmsId) from2);
            }
            else if (gg == StringTable.LB())
            {
                var from22 = (ushort) (NmsId) nvc[StringTable.Lc()];
                // Set and raw payloads are both parsed from hex text held in the same parameter.
                var data = BinaryText.HexToBytes(nvc[StringTable.LE()]);
                objRet = new SetRequest((Address) nvc[StringTable.LD()], (Address) nvc[StringTable.Ld()], (NmsId) from22, data);
            }
            else if (gg == StringTable.Lb())
            {
                objRet = new RawRequest(BinaryText.HexToBytes(nvc[StringTable.LE()]));
            }
            else if (gg == StringTable.LC())
            {
                objRet = new GetAllRequest((Address) nvc[StringTable.LD()], (Address) nvc[StringTable.Ld()]);
            }
            else
            {
                throw new Exception(StringTable.Le());
            }

            return objRet;
        }
    }
}
