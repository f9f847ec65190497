/*
 * Collects the NMS content items that answer a request and uses the first item's routing data as
 * the response's own addressing. The base Response constructor links this response and its request
 * to each other.
 */
using Norvinia;
using Norvinia.Protocol.Transaction;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Norvinia.Protocol.Nmsg1v2
{
    public class NMSResponse : Response
    {
        /// <summary>
        /// Each read wraps the live list in a new read-only view, so items added later show through
        /// it.
        /// </summary>
        public ReadOnlyCollection<NMSContent> Responses 
        {
            get
            {
                return new ReadOnlyCollection<NMSContent>(this._responses);
            }
        }

        protected string _generalError = df.gs.TW();
        protected List<NMSContent> _responses = new List<NMSContent>();

        /// <summary>
        /// Leaves Valid at false and the list empty; content arrives later through AddContent.
        /// </summary>
        public NMSResponse(Request request)
            : base(request)
        {
        }

        public NMSResponse(Request request, NMSContent single_response)
            : base(request)
        {
            this._responses.Add(single_response);
            this.Valid = true; 
        }

        public void AddContent(List<NMSContent> responses)
        {
            if (responses != null)
            {
                this._responses.AddRange(responses);
            }
        }
        /// <summary>
        /// Returns the inner list itself, so callers can change it.
        /// </summary>
        public List<NMSContent> GetResponses()
        {
            return this._responses;
        }
        /// <summary>
        /// SetRequestId, GetRequestId and CreateFrame index item 0, so they need at least one
        /// content item; on an empty list the indexer throws.
        /// </summary>
        public void SetRequestId(ushort requestId)
        {
            this._responses[0].RoutingData.RequestID = requestId;
        }
        public ushort GetRequestId()
        {
            return this._responses[0].RoutingData.RequestID;
        }
        public NMSAddress GetSourceDevice()
        {
            // With no content, address 0 is returned rather than indexing the empty list.
            if (this._responses.Count == 0) return new NMSAddress(0);
            return this._responses[0].RoutingData.Source;
        }
        public NMSAddress GetDestinationDevice()
        {
            if (this._responses.Count == 0) return new NMSAddress(0);
            return _responses[0].RoutingData.Destination;
        }
        public NMSFrame CreateFrame()
        {
            NMSFrame frame = new NMSFrame(_responses[0]);
            return frame;
        }

    }
}
