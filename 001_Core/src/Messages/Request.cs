/*
 * Holds a request: a routing header, a protocol command, the packet built from both and the frame
 * that carries it, plus the Response attached once reply packets arrive. Subclass constructors
 * call SetRoute or SetRouteWithId, then one of the Init*Command methods, then RelatedTextItem,
 * which joins route and command into the packet and frame. FromPacket fills the same fields from a
 * received packet instead. The route object is shared by reference with the packet, so later
 * request id or flag changes show up when the packet is serialized.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Messages
{
    public class Request : Messages2.RequestTransaction
    {
        /// <summary>
        /// Null until AddResponses runs; each call replaces it with a new Response.
        /// </summary>
        Response _response = null;//one or more
        /// <summary>
        /// The packet built by RelatedTextItem or taken in by FromPacket; GetResponses returns it.
        /// </summary>
        Messages2.Packet _waiting_for = null;
        Protocol.Command _command = null;
        Protocol.RoutingHeader _route = null;
        /// <summary>
        /// The frame wrapping the packet; RawRequest stores a RawFrame here instead.
        /// </summary>
        protected Protocol.Frame _trFrame = null;
        protected void SetRoute(Protocol.Address source, Protocol.Address dest)
        {
            _route = new Protocol.RoutingHeader(source, dest);
        }

        protected void SetRouteWithId(Protocol.Address source, Protocol.Address dest, ushort requestId)
        {
            _route = new Protocol.RoutingHeader(source, dest, requestId);
        }

        /// <summary>
        /// Writes into the shared routing header, so the id also changes in the packet that is
        /// already built. Throws NullReferenceException if no route was set yet.
        /// </summary>
        public void SetRequestId(ushort requestId)
        {
            _route.SetRequestId(requestId);
        }

        public ushort OtherTransaction()
        {
            return _route.GetRequestId();
        }
        public Messages2.Packet GetResponses()
        {
            return _waiting_for;
        }
        /// <summary>
        /// Returns the current flag byte of the routing header.
        /// </summary>
        public byte GetResponseList()
        {
            return _route.GetFlags();
        }
        public void SetFlags(byte flags)
        {
            _route.WriteFlags(flags);
        }
        /// <summary>
        /// Sets or clears the bit that RoutingHeader resolves from name and returns the whole
        /// updated flag byte.
        /// </summary>
        public byte SetFlag(string name, bool value)
        {
            return _route.SetFlag(name, value);
        }
        /// <summary>
        /// Reads a comma-separated flag list that follows one of two prefixes from the string
        /// table; the second prefix is tried only when the first is absent from the lowercased
        /// text. Flags already set are kept, and listed flags are only ever turned on. For null or
        /// empty text, or when neither prefix is found, the current flags come back unchanged.
        /// Example: the prefix followed by two recognized names sets both bits and returns the
        /// combined byte.
        /// </summary>
        public byte ParseFlags(string text)
        {
            byte flags = GetResponseList();
            if (!string.IsNullOrEmpty(text))
            {
                string prefix = App.Text.StringTable.LookupString2242();
                int position = text.ToLower().IndexOf(prefix);
                if (position < 0)
                {
                    prefix = App.Text.StringTable.LookupString1107();
                    position = text.ToLower().IndexOf(prefix);
                }
                if (position >= 0)
                {
                    // Everything after the prefix is split on commas, so tokens may carry spaces;
                    // each token is trimmed below.
                    string[] parts = text.Substring(position + prefix.Length).Split(new char[]
                    {
                        ','
                    });
                    foreach (string part in parts)
                    {
                        string flag = part.ToLower().Trim();
                        // Each case first matches the token's hash and then compares the actual
                        // string, so a token that only collides on the hash is skipped by
                        // continue.
                        switch (Conversions.FnvHash.Fnv1aHash(flag))
                        {
                            // The first eight cases are names that SetFlag accepts directly; they
                            // break out of the switch and reach the SetFlag call after it.
                            case 890022063:
                                if (!(flag == App.Text.StringTable.GetCachedText392()))
                                {
                                    continue;
                                }
                                break;
                            case 873244444:
                                if (!(flag == App.Text.StringTable.GetCachedText651()))
                                {
                                    continue;
                                }
                                break;
                            case 923577301:
                                if (!(flag == App.Text.StringTable.LookupString1087()))
                                {
                                    continue;
                                }
                                break;
                            case 906799682:
                                if (!(flag == App.Text.StringTable.LookupString1088()))
                                {
                                    continue;
                                }
                                break;
                            case 822911587:
                                if (!(flag == App.Text.StringTable.LookupString1089()))
                                {
                                    continue;
                                }
                                break;
                            case 806133968:
                                if (!(flag == App.Text.StringTable.LookupString1090()))
                                {
                                    continue;
                                }
                                break;
                            case 856466825:
                                if (!(flag == App.Text.StringTable.LookupString1091()))
                                {
                                    continue;
                                }
                                break;
                            case 839689206:
                                if (!(flag == App.Text.StringTable.GetString304()))
                                {
                                    continue;
                                }
                                break;
                            // The remaining cases are aliases. Each sets the flag under another
                            // looked-up name and then continues, so it never reaches the shared
                            // SetFlag call below.
                            case 600304936:
                                if (flag == App.Text.StringTable.LookupString1098())
                                {
                                    flags = SetFlag(App.Text.StringTable.LookupString1101(), true);
                                }
                                continue;
                            case 1146230589:
                                if (flag == App.Text.StringTable.LookupString1101())
                                {
                                    flags = SetFlag(App.Text.StringTable.LookupString1101(), true);
                                }
                                continue;
                            case 1478006829:
                                if (flag == App.Text.StringTable.LookupString1093())
                                {
                                    flags = SetFlag(App.Text.StringTable.LookupString1095(), true);
                                }
                                continue;
                            case 1194739065:
                                if (flag == App.Text.StringTable.LookupString1095())
                                {
                                    flags = SetFlag(App.Text.StringTable.LookupString1095(), true);
                                }
                                continue;
                            case 269537153:
                                if (flag == App.Text.StringTable.LookupString1011())
                                {
                                    flags = SetFlag(App.Text.StringTable.LookupString1097(), true);
                                }
                                continue;
                            case 1714300801:
                                if (flag == App.Text.StringTable.LookupString1097())
                                {
                                    flags = SetFlag(App.Text.StringTable.LookupString1097(), true);
                                }
                                continue;
                            // Unknown tokens are ignored without error.
                            default:
                                continue;
                        }
                        // Reached only through a break from one of the first eight cases.
                        flags = SetFlag(part.ToLower().Trim(), true);
                    }
                }
            }
            return flags;
        }
        /// <summary>
        /// Rebuilds a request from a received packet, sharing its routing header and command
        /// objects rather than copying them. OperType follows the command's frame kind; kinds
        /// without a case leave OperType as the base class set it. The response starts empty.
        /// </summary>
        public static Request FromPacket(Messages2.Packet packet)
        {
            Request request = new Request();


            request._waiting_for = packet;
            request._route = packet.GetRouting();
            request._command = packet.GetCommand();
            switch (request._command.GetClientProtoTypeClass())
            {
                case Protocol.FrameKinds.FrameKind.SETVAL:
                    request.OperType = Protocol.Transaction.OperationType.SET;
                    break;
                case Protocol.FrameKinds.FrameKind.GETVAL:
                    request.OperType = Protocol.Transaction.OperationType.GET;
                    break;
                case Protocol.FrameKinds.FrameKind.SETVLD:
                    request.OperType = Protocol.Transaction.OperationType.SETVLD;
                    break;
                case Protocol.FrameKinds.FrameKind.GETVLD:
                    request.OperType = Protocol.Transaction.OperationType.GETVLD;
                    break;
                case Protocol.FrameKinds.FrameKind.ERROR:
                    request.OperType = Protocol.Transaction.OperationType.ERROR;
                    break;
                case Protocol.FrameKinds.FrameKind.VALUE:
                    request.OperType = Protocol.Transaction.OperationType.VALUE;
                    break;
            }

            // The frame wraps the same received packet, so formatting the request shows what was
            // received.
            request._trFrame = new Protocol.Frame(packet);
            request._response = null;

            return request;
        }

        public override Messages2.ResponseMessage GetResponse()
        {
            return this._response;
        }


        /// <summary>
        /// Encodes an array operation as one operation byte, then a two-byte big-endian index for
        /// SetItem and GetItem, then the data bytes for AddNewItem and SetItem. Example: SetItem
        /// with index 0x0102 and data {0xAA, 0xBB} gives size 1+2+2 = 5 and the bytes [op, 0x01,
        /// 0x02, 0xAA, 0xBB]. GetItemCount gives just [op].
        /// </summary>
        protected byte[] BuildPayload(Protocol.ProtocolHelper.ArrayCommand operation, ushort index, byte[] data)
        {

            int size = 1;
            bool b_size2 = true;
            bool b_size = false;
            int es = 0;

            switch (operation)
            {
                case Protocol.ProtocolHelper.ArrayCommand.GetMaxSize:
                    b_size2 = false;
                    b_size = false;
                    break;
                case Protocol.ProtocolHelper.ArrayCommand.GetItemCount:
                    b_size2 = false;
                    b_size = false;
                    break;
                case Protocol.ProtocolHelper.ArrayCommand.DeleteAllItems:
                    b_size2 = false;
                    b_size = false;
                    break;
                case Protocol.ProtocolHelper.ArrayCommand.GetAllItems:
                    b_size2 = false;
                    b_size = false;
                    break;
                case Protocol.ProtocolHelper.ArrayCommand.AddNewItem:
                    b_size2 = false;
                    b_size = true;
                    break;
                case Protocol.ProtocolHelper.ArrayCommand.SetItem:
                    b_size2 = true;
                    b_size = true;
                    break;
                case Protocol.ProtocolHelper.ArrayCommand.GetItem:
                    b_size2 = true;
                    b_size = false;
                    break;
                // Unknown operations are logged but keep the starting settings, so they still get
                // the index bytes and no data.
                default:
                    {
                        App.Logging.Logger.LogErrorMessage(App.Text.StringTable.LookupString2243() + ((int)operation).ToString());
                        break;
                    }

            }

            if (b_size2)
                size += 2;

            // Operations that carry data need a non-null array, since its length is taken here.
            if (b_size)
            {
                es = data.Length;
                size += data.Length;
            }

            App.Logging.Logger.LogDebug(App.Text.StringTable.LookupString2244() + Protocol.ProtocolHelper.GetArrayCommandName(operation) + App.Text.StringTable.LookupString2245() + b_size2.ToString() + App.Text.StringTable.LookupString2246() +  index.ToString() + App.Text.StringTable.LookupString2247() + es.ToString());

            int arridx = 0;

            
            Byte[] payload = new Byte[size];

            // The enum value is cast to a byte, so only its low 8 bits are written.
            payload[arridx++] = (Byte)operation;

            
            if (b_size2)
            {
                // High byte first: index 300 (0x012C) is written as 0x01 then 0x2C.
                payload[arridx++] = (Byte)(index >> 8);
                payload[arridx++] = (Byte)(index & 0xFF);
            }

            if ((b_size) && (data != null))
            {
                data.CopyTo(payload, arridx);
            }

            return payload;
        }


        /// <summary>
        /// When the base reports a single item index of zero or more, the read is sent as a GetItem
        /// array payload inside a SetValueRequest; otherwise a plain GetValueRequest for id is
        /// built. The GetItem payload has no data part, so the null data argument is never read.
        /// </summary>
        protected void InitCommand(App.Logging.NmsId id)
        {
            int arridx = base.SingleItemIndex();
            if (arridx >= 0)
            {
                byte[] payload = BuildPayload(Protocol.ProtocolHelper.ArrayCommand.GetItem, (ushort)arridx, null);
                _command = new Messages2.SetValueRequest(id, payload);
            }
            else
                _command = new Messages2.GetValueRequest(id);
        }


        /// <summary>
        /// With ArrayCommand.None, InitCommandOp turns this into SetItem when an item index exists,
        /// or sends data unwrapped when none does.
        /// </summary>
        protected void InitSetCommand(App.Logging.NmsId id, byte[] data)
        {
            InitCommandOp(id, Protocol.ProtocolHelper.ArrayCommand.None, data);
        }

        /// <summary>
        /// An explicit operation is kept as given; only None is replaced, and only when an index
        /// exists.
        /// </summary>
        protected void InitCommandOp(App.Logging.NmsId id, Protocol.ProtocolHelper.ArrayCommand operation, byte[] data)
        {
            int arridx = base.SingleItemIndex();

            if ((arridx >= 0) && (operation == Protocol.ProtocolHelper.ArrayCommand.None))
                operation = Protocol.ProtocolHelper.ArrayCommand.SetItem;

            InitCommandAt(id, operation, arridx, data);
        }


        /// <summary>
        /// With a negative index the operation is dropped and data goes out unwrapped in the
        /// SetValueRequest. With an index of zero or more, the index is cast to ushort for
        /// BuildPayload.
        /// </summary>
        protected void InitCommandAt(App.Logging.NmsId id, Protocol.ProtocolHelper.ArrayCommand operation, int arridx, byte[] data)
        {
            if (arridx >= 0)
            {
                byte[] payload = BuildPayload(operation, (ushort)arridx, data);
                _command = new Messages2.SetValueRequest(id, payload);
            }
            else
                _command = new Messages2.SetValueRequest(id, data);
        }

        /// <summary>
        /// Replaces the command with a GetAllValueRequest, which takes no id or payload.
        /// </summary>
        protected void IsControlOperation()
        {
            base.SingleItemIndex();
            _command = new GetAllValueRequest();
        }

        /// <summary>
        /// Returns the id carried by value, set-value and get-value commands by casting to the
        /// concrete type that the frame kind names. SETVLD and GETVLD log an error and, like every
        /// other kind, yield id 0. A command must already be set.
        /// </summary>
        public App.Logging.NmsId OperName()
        {
            switch (_command.GetClientProtoTypeClass())
            {
                case Protocol.FrameKinds.FrameKind.VALUE:
                    {
                        return ((Messages2.ValueMessage)_command).Id();
                    }
                case Protocol.FrameKinds.FrameKind.SETVAL:
                    {
                        return ((Messages2.SetValueRequest)_command).Id();
                    }
                case Protocol.FrameKinds.FrameKind.GETVAL:
                    {
                        return ((Messages2.GetValueRequest)_command).Id();
                    }
                case Protocol.FrameKinds.FrameKind.SETVLD:
                    {
                        App.Logging.Logger.LogErrorMessage(App.Text.StringTable.LookupString2248());
                        return (App.Logging.NmsId)0;
                    }
                case Protocol.FrameKinds.FrameKind.GETVLD:
                    {
                        App.Logging.Logger.LogErrorMessage(App.Text.StringTable.LookupString2249());
                        return (App.Logging.NmsId)0;
                    }
                default:
                    {
                        return (App.Logging.NmsId)0;
                    }

            }
        }

        /// <summary>
        /// Returns the source address of the routing header.
        /// </summary>
        public Protocol.Address GetFirstRequestId()
        {
            return _route.GetSourceAddress();
        }

        /// <summary>
        /// Returns the destination address of the routing header.
        /// </summary>
        public Protocol.Address SingleItem()
        {
            return _route.GetDestAddress();
        }
        /// <summary>
        /// Returns the frame built by RelatedTextItem or FromPacket, or the RawFrame of a
        /// RawRequest.
        /// </summary>
        public Protocol.Frame SingleItemIndex()
        {
            return _trFrame;
        }

        /// <summary>
        /// Must run after the route and command are set, because the packet captures both
        /// references at this point. The frame is rebuilt around the new packet, replacing any
        /// earlier frame.
        /// </summary>
        protected void RelatedTextItem()
        {
            _waiting_for = new Messages2.Packet(_route, _command);
            _trFrame = new Protocol.Frame(_waiting_for);
        }
        public void ReceivePacket(Messages2.Packet packet)
        {
        }
        /// <summary>
        /// Each call creates a fresh Response tied to this request, so packets added by earlier
        /// calls are dropped; a null list leaves the new response empty.
        /// </summary>
        public void AddResponses(List<Messages2.Packet> packets)
        {
            _response = new Response(this);
            _response.AddResponses(packets);
        }

        /// <summary>
        /// Formats the packet inside the frame; RawRequest overrides this because its frame may
        /// hold no packet.
        /// </summary>
        public override string ToString2()
        {
            return Protocol.FrameParser.FormatMessage(_trFrame.GetContent());
        }

    }
}
