/*
 * Holds an NMS request's route, command, packed content and frame, and links the request to its
 * response. Subclass constructors call SetRoute, then a SetCommand or SetArrayCommand overload,
 * then CreateFrame. CreateFrame packs the route and command into an NMSContent and wraps that in
 * an NMSFrame. CreateFromContent instead rebuilds a request from received content and maps the
 * command type onto OperType. When the transaction data holds exactly one atom with an array
 * index, the command carries a subcommand buffer built by CreateArrayCmdData. CreateResponse
 * attaches an NMSResponse holding the content produced for this request.
 */
using Norvinia;
using Norvinia.Data.Nms1;
using Norvinia.Protocol.Transaction;
using Norvinia.Protocol.Nmsg1v2;
using System.Collections.Generic;
using System;


namespace Norvinia.Protocol.Nmsg1v2
{
    public class NMSRequest : Request
    {
		/// <summary>
		/// Stays null until CreateResponse runs, so GetResponse returns null before that.
		/// </summary>
		private NMSResponse _response = null;
		private NMSContent _contentNMS;
		private NMSCommand _command;
		private NMSRoutingData _routingData;

		/// <summary>
		/// Set by CreateFrame or CreateFromContent; it is null until one of them has run.
		/// </summary>
		protected NMSFrame _trFrame;


		protected void SetRoute(NMSAddress sourceAddress, NMSAddress destinationAddress)
		{
			_routingData = new NMSRoutingData(sourceAddress, destinationAddress);
		}

		/// <summary>
		/// SetRequestId and GetRequestId use _routingData, so SetRoute or CreateFromContent must
		/// have run first.
		/// </summary>
		public void SetRequestId(ushort requestId)
		{
			_routingData.RequestID = requestId;
		}

		public ushort GetRequestId()
		{
			return _routingData.RequestID;
		}

		public NMSContent GetContent()
		{
			return _contentNMS;
		}

        /// <summary>
        /// Takes the routing data and command straight from the content. A command type outside the
        /// six listed cases leaves OperType at the field default, NOT_SET (0).
        /// </summary>
        public static NMSRequest CreateFromContent(NMSContent content)
        {
            NMSRequest req = new NMSRequest();

            req._contentNMS = content;
			req._routingData = content.RoutingData;
			req._command = content.Command;

            switch (req._command.Type)
            {
                case NMSCommand.commandType.SETVAL:
                    req.OperType = TransactionItem.trnOperType.SET;
                    break;
                case NMSCommand.commandType.GETVAL:
                    req.OperType = TransactionItem.trnOperType.GET;
                    break;
                case NMSCommand.commandType.SETVLD:
                    req.OperType = TransactionItem.trnOperType.SETVLD;
                    break;
                case NMSCommand.commandType.GETVLD:
                    req.OperType = TransactionItem.trnOperType.GETVLD;
                    break;
                case NMSCommand.commandType.ERROR:
                    req.OperType = TransactionItem.trnOperType.ERROR;
                    break;
                case NMSCommand.commandType.VALUE:
                    req.OperType = TransactionItem.trnOperType.VALUE;
                    break;
            };
            // The frame is built from the given content rather than through CreateFrame. As a
            // result, _contentNMS stays the object that was passed in.
            req._trFrame = new NMSFrame(content);
            req._response = null;
            return req;
        }

        public override Response GetResponse()
        {
            return this._response;
        }

        /// <summary>
        /// Packs an array subcommand as one command byte, then a two-byte big-endian index when the
        /// subcommand takes one, then the content bytes when it carries data. Example: SetItem, idx
        /// 0x0102, content {0xAA} gives {(byte)SetItem, 0x01, 0x02, 0xAA}, which is 4 bytes.
        /// Another example: GetItem with idx 5 gives {(byte)GetItem, 0x00, 0x05}. An unlisted
        /// subcommand is traced as an error but still packed with an index and no content, because
        /// hasIdx starts as true.
        /// </summary>
        protected byte[] CreateArrayCmdData(NmsConsts.ACMD acmd, UInt16 idx, byte[] content)
        {
            int len = 1;
            bool hasIdx = true;
            bool isDataContent = false;
            int contentLen = 0;

			switch (acmd)
			{
				case NmsConsts.ACMD.GetMaxSize:
					{
						hasIdx = false;
						isDataContent = false;
					}
					break;
				case NmsConsts.ACMD.GetItemCount:
					{
						hasIdx = false;
						isDataContent = false;
					}
					break;
				case NmsConsts.ACMD.DeleteAllItems:
					{
						hasIdx = false;
						isDataContent = false;
					}
					break;
				case NmsConsts.ACMD.GetAllItems:
					{
						hasIdx = false;
						isDataContent = false;
					}
					break;
				case NmsConsts.ACMD.AddNewItem:
					{
						hasIdx = false;
						isDataContent = true;
					}
					break;
				case NmsConsts.ACMD.SetItem:
					{
						hasIdx = true;
						isDataContent = true;
					}
					break;
				case NmsConsts.ACMD.GetItem:
					{
						hasIdx = true;
						isDataContent = false;
					}
					break;
				default:
					{
						Diagnostics.Trace.Error(df.gs.Ts() + (int)acmd);
					}
					break;
			}

			if (hasIdx)
            {
                len += 2; 
            }
            if (isDataContent)
            {
                // For AddNewItem and SetItem the content length is read here, so those subcommands
                // need a non-null content.
                contentLen = content.Length;
                len += contentLen;
            }

            Norvinia.Diagnostics.Trace.Debug(df.gs.TT() + NmsConsts.GetACmdName(acmd) + df.gs.Tt() + hasIdx + df.gs.TU() + idx + df.gs.Tu() + contentLen);

            int ptr_0_d = 0;
            byte[] arrayCmdDataFormated = new byte[len];
            

            arrayCmdDataFormated[ptr_0_d++] = (byte)acmd;

            if (hasIdx)
            {
                // High byte first, then low byte.
                arrayCmdDataFormated[ptr_0_d++] = (byte)(idx >> 8);
                arrayCmdDataFormated[ptr_0_d++] = (byte)(idx & 0xff);
            }
            // The null check lets index-only subcommands such as GetItem be called with null
            // content.
            if (isDataContent && content != null)
            {
                content.CopyTo(arrayCmdDataFormated, ptr_0_d);
            }
            return arrayCmdDataFormated;
        }

		/// <summary>
		/// With a single array index, the value is read through a GetItem subcommand carried in an
		/// NMSCommandSetVal. With no index (-1), a plain NMSCommandGetVal is used.
		/// </summary>
		protected void SetCommand(NMSValueID valueID)
		{
			// check for Arrays and append Index at array index level
			int idx = GetSingleArrayOpIndex();
			if (idx >= 0)
			{
				byte[] sbuf = this.CreateArrayCmdData(NmsConsts.ACMD.GetItem, (UInt16)idx, null);
				_command = new NMSCommandSetVal(valueID, sbuf);
			}
			else
			{
				_command = new NMSCommandGetVal(valueID);
			}
		}

		/// <summary>
		/// A write with no explicit subcommand. SetArrayCommand changes None into SetItem when a
		/// single array index exists.
		/// </summary>
		protected void SetCommand(NMSValueID valueID, byte[] content)
		{
			SetArrayCommand(valueID, NmsConsts.ACMD.None, content);
		}

		/// <summary>
		/// An explicit arrayCommand is kept as given. None is replaced by SetItem only when idx is
		/// 0 or more. With idx -1 the content is sent unwrapped.
		/// </summary>
		protected void SetArrayCommand(NMSValueID valueID, NmsConsts.ACMD arrayCommand, byte[] content)
		{
			int idx = GetSingleArrayOpIndex();
			if (idx >= 0 && arrayCommand == NmsConsts.ACMD.None)
			{
				arrayCommand = NmsConsts.ACMD.SetItem;
			}

			SetArrayCommand(valueID, arrayCommand, idx, content);
		}

		/// <summary>
		/// Here idx is passed in directly instead of being read from the atoms. It is cast to
		/// UInt16, so only values 0 to 65535 are kept as given.
		/// </summary>
		protected void SetArrayCommand(NMSValueID valueID, NmsConsts.ACMD arrayCommand, int idx, byte[] content)
		{
			if (idx >= 0)
			{
				byte[] sbuf = this.CreateArrayCmdData(arrayCommand, (UInt16)idx, content);
				_command = new NMSCommandSetVal(valueID, sbuf);
			}
			else
			{
				_command = new NMSCommandSetVal(valueID, content);
			}
		}

		/// <summary>
		/// Reads the value id from whichever command subtype is held. The two validation types
		/// trace an error and give 0, and any other type also gives 0.
		/// </summary>
		public NMSValueID GetValueId()
        {
            switch (this._command.Type)
            {
				case NMSCommand.commandType.VALUE:
					return ((NMSCommandValue)_command).ValueID;
				case NMSCommand.commandType.SETVAL:
					return ((NMSCommandSetVal)_command).NMSValueID;
				case NMSCommand.commandType.GETVAL:
					return ((NMSCommandGetVal)_command).ValueID;
				case NMSCommand.commandType.SETVLD:
					Diagnostics.Trace.Error(df.gs.TV());
					return 0;
				case NMSCommand.commandType.GETVLD:
					Diagnostics.Trace.Error(df.gs.Tv());
					return 0;
				default:
					return 0;
			}
        }

		/// <summary>
		/// Reads from _routingData, so SetRoute or CreateFromContent must have run first.
		/// </summary>
		public NMSAddress GetSourceDevice()
		{
			return _routingData.Source;
		}
		
		public NMSAddress GetDestinationDevice()
		{
			return _routingData.Destination;
		}

		public NMSFrame GetFrame()
		{
			return _trFrame;
		}

		/// <summary>
		/// Must follow SetRoute and a SetCommand variant, because it packs _routingData and
		/// _command as they stand. It replaces any earlier content and frame.
		/// </summary>
		protected void CreateFrame()
		{
			this._contentNMS = new NMSContent(this._routingData, this._command);
			this._trFrame = new NMSFrame(this._contentNMS);
		}

		public void Record(NMSContent _content)
		{
		}

		/// <summary>
		/// Creates a new NMSResponse on each call, replacing any earlier one. A null list leaves
		/// the new response empty.
		/// </summary>
		public void CreateResponse(List<NMSContent> spawnedNMS)
		{
			this._response = new NMSResponse(this);
			this._response.AddContent(spawnedNMS);
		}

	}
}
