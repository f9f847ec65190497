/*
 * Collects the reply packets for one request together with a validity flag and an error text, and
 * answers questions about the first reply. Constructors given packets mark the response valid, and
 * the one given an error marks it invalid and keeps the text. The request-only constructor leaves
 * validity to the base class. Accessors on the first packet need at least one packet, except the
 * two address getters, which fall back to address 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Messages
{
    public class Response : Messages2.ResponseMessage
    {
        protected Protocol.Frame _trFrame;
        /// <summary>
        /// Returns the error text, which holds a default from the string table until the error
        /// constructor replaces it.
        /// </summary>
        public string OtherTransaction()
        {
            return _generalError;
        }
        /// <summary>
        /// The read-only wrapper reflects later additions, since it wraps the list rather than
        /// copying it.
        /// </summary>
        public ReadOnlyCollection<Messages2.Packet> GetResponses()
        {
            return new ReadOnlyCollection<Messages2.Packet>(this._responses);
        }
        protected string _generalError = App.Text.StringTable.LookupString2250();
        protected List<Messages2.Packet> _responses = new List<Messages2.Packet>();
        public Response(Messages2.RequestTransaction request): base(request)
        {
        }

        public Response(Messages2.RequestTransaction request, Messages2.Packet packet): base(request)
        {
            _responses.Add(packet);
            base.SetValid(true);
        }
        public Response(Messages2.RequestTransaction request, List<Messages2.Packet> packets): base(request)
        {
            _responses.AddRange(packets);
            base.SetValid(true);
        }
        public Response(Messages2.RequestTransaction request, String error): base(request)
        {
            _generalError = error;
            base.SetValid(false);
        }

        /// <summary>
        /// Appends to any packets already held; null is ignored.
        /// </summary>
        public void AddResponses(List<Messages2.Packet> packets)
        {
            if (packets != null)
            {
                _responses.AddRange(packets);
            }
        }
        /// <summary>
        /// Returns the live list, so callers can change the packets of this response.
        /// </summary>
        public List<Messages2.Packet> GetResponseList()
        {
            return _responses;
        }

        public List<Messages2.Packet> IsControlOperation()
        {
            return _responses;
        }

        public Messages2.Packet OperName()
        {
            return _responses[0];
        }

        /// <summary>
        /// Changes the request id inside the routing header of the first packet; throws
        /// ArgumentOutOfRangeException when no packet is held.
        /// </summary>
        public void SetFirstRequestId(ushort requestId)
        {
            _responses[0].GetRouting().SetRequestId(requestId);
        }

        public ushort GetFirstRequestId()
        {
            return _responses[0].GetRouting().GetRequestId();
        }
        public Protocol.Address SingleItem()
        {
            if (_responses.Count == 0)
                return new Protocol.Address(0);
            else
                return _responses[0].GetRouting().GetSourceAddress();
        }
        public Protocol.Address SingleItemIndex()
        {
            if (_responses.Count == 0)
                return new Protocol.Address(0);
            else
                return _responses[0].GetRouting().GetDestAddress();
        }

        /// <summary>
        /// Returns the id of the first packet only if its command is a value message, otherwise 0;
        /// needs at least one packet.
        /// </summary>
        public App.Logging.NmsId RelatedTextItem()
        {
            if (_responses[0].GetCommand().GetClientProtoTypeClass() == Protocol.FrameKinds.FrameKind.VALUE)
            {
                return ((Messages2.ValueMessage)_responses[0].GetCommand()).Id();
            }
            else
                return (App.Logging.NmsId)0;
        }

        /// <summary>
        /// Joins the formatted text of every packet, each followed by the same separator string,
        /// including the last.
        /// </summary>
        string DescribeResponses()
        {
            string text = string.Empty;
            foreach (Messages2.Packet packet in this._responses)
            {
                text = text + Protocol.FrameParser.FormatMessage(packet) + App.Text.StringTable.GetCachedText541();
            }
            return text;
        }

        /// <summary>
        /// An invalid response shows only its error text; a valid one lists its packets.
        /// </summary>
        public override string ToString2()
        {
            if (!base.OtherTransaction())
            {
                return _generalError;
            }
            return DescribeResponses();
        }
        public override string LookupText2(int index)
        {
            return ToString2();
        }


        /// <summary>
        /// Wraps the first packet in a new frame; needs at least one packet.
        /// </summary>
        public Protocol.Frame CreateFirstFrame()
        {
            return new Protocol.Frame(_responses[0]);
        }
    }
}
