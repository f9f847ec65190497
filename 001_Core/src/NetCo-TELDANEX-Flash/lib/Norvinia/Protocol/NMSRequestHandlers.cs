/*
 * Picks and runs the callback that processes each NMS reply of a transaction. SelectHandler looks
 * at the request atom's protocol option, its ItemOp text and the command type to choose a
 * requestHandler, which is then called with the protocol, the context and each reply. Handlers
 * record replies on the context through AddReply, count values in ctx.got_values and close the
 * transaction with ctx.FinishCurrent on success or error. GetArrayCountFirstHandler can also queue
 * per-item get requests on proto._InternalTrnList, so a single count reply can spawn further
 * transactions.
 */
using System;
using Norvinia.Configuration;
using Norvinia.Diagnostics;
using Norvinia.Protocol.Transaction;
using Norvinia.Protocol.Nmsg1v2;
using df;

namespace Norvinia.Protocol
{
	/// <summary>
	/// Selector and implementation of handlers of NMS requests.
	/// </summary>
	public static class NMSRequestHandlers
	{
		/// <summary>
		/// Request handler function header.
		/// </summary>
		public delegate void requestHandler(ProtocolNMS p, NorviniaNmsContext ctx, NMSContent response);

		/// <summary>
		/// Selector of appropriate handler for the type of original NMS request.
		/// </summary>
		/// <param name="b">BinaryDataAtom, request part of current transaction.</param>
		/// <param name="c">NMSContent, request which was used to generate transaction.</param>
		/// <param name="d">Send data stream.</param>
		/// <returns></returns>
		public static requestHandler SelectHandler(ref BinaryDataAtom b, NMSContent c, ref string d)
		{
			// Selecting handler for request
			requestHandler ret = (requestHandler)null;
			// Without a request atom the option stays None, and selection falls through to the
			// later checks.
			NmsConsts.ProtoOpt proto_go = NmsConsts.ProtoOpt.None;
			if (b != null)
			{
				proto_go = (NmsConsts.ProtoOpt)b.ProtoOpt;
			}
			switch (proto_go)
			{
				// The three count-first options share one handler, which reads an item count
				// before anything else.
				case NmsConsts.ProtoOpt.GetItemCountForGet1By1:
				case NmsConsts.ProtoOpt.GetItemCountForDelete1By1:
				case NmsConsts.ProtoOpt.GetItemCount:
					ret = new requestHandler(GetArrayCountFirstHandler);
					break;
				case NmsConsts.ProtoOpt.None: 
				default:
					break;
			}

			// This check runs after the switch, so an ItemOp containing TraceSw.fQ() overrides any
			// option-based choice; such requests get a handler that never finishes the
			// transaction.
			if ( b != null && b.ItemOp != null && (b.ItemOp.IndexOf(TraceSw.fQ()) > -1) )
			{
				ret = new requestHandler(WaitNoReplyHandler);
			}

			// The command type decides only when neither earlier check picked a handler; c must
			// not be null here, because c.Command is read.
			if (ret == null)
			{
				ret = new requestHandler(DefaultHandler);
				// GETVAL and every other type keep DefaultHandler; only a SETVAL whose value ID in
				// dotted form equals TraceSw.Gw() switches to GetAllHandler.
				switch (c.Command.Type)
				{
					case NMSCommand.commandType.GETVAL:
						ret = new requestHandler(DefaultHandler);
						break;
					case NMSCommand.commandType.SETVAL:
						// The cast assumes a SETVAL command is an NMSCommandSetVal; any other type
						// throws InvalidCastException.
						NMSCommandSetVal cs = (NMSCommandSetVal)c.Command;
						string value_id = cs.NMSValueID.ToDottedString();
						if (value_id == TraceSw.Gw())
						{
                            ret = new requestHandler(GetAllHandler);
						}
						break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Handler for responses for GetAll request.
		/// </summary>
		/// <param name="proto"></param>
		/// <param name="ctx"></param>
		/// <param name="response"></param>
		public static void GetArrayCountFirstHandler(ProtocolNMS proto, NorviniaNmsContext ctx, NMSContent response)
		{
			bool val_ok_resp = false;
			bool err_resp = false;
			bool flag = false;
			string facility = TraceSw.GX();

			Trace.Debug(facility + proto.GetTraceName());
			// Copying the request atom's option, option parameter and array index onto the reply
			// ties the reply back to its request.
			BinaryDataAtom b = ctx._req.GetSingleBDA();
			if (b != null)
			{
				response.ProtoOpt = b.ProtoOpt;
				response.ProtoOptPar = b.ProtoOptPar;
				response.ArrIdx = b.ArrIdx;
			}

			val_ok_resp = (response.Command.Type == NMSCommand.commandType.VALUE);
			err_resp = (response.Command.Type == NMSCommand.commandType.ERROR);

			// Replies that are neither VALUE nor ERROR fall through both blocks and are ignored.
			if (val_ok_resp)
			{
				int item_count = 0;
				NMSCommandValue nc_resp = response.Command as NMSCommandValue;
				ctx.got_values++;
				// Only the first VALUE reply is read as the count; later VALUE replies are just
				// added to the context.
				if (ctx.got_values == 1)
				{
					Trace.Debug(facility + proto.GetTraceName() +
						TraceSw.Gx() +
						nc_resp.ParameterData.Count.ToString());
					if (nc_resp.ParameterData.Count >= 2)
					{
						byte[] tdata = nc_resp.GetDataContentListCopy().ToArray();
						Trace.Debug(TraceSw.E());
						// The count is two bytes, high byte first; for example, bytes 0x01 0x2C
						// give (1 << 8) + 44 = 300.
						item_count = (tdata[0] << 8) + tdata[1];
						Trace.Debug(facility + TraceSw.GY() + item_count.ToString() + TraceSw.Gy() +
							proto.GetTraceName());
						Trace.Debug(facility + TraceSw.GZ() + nc_resp.ToString());
						// Index -1 marks this reply as the count rather than an array element.
						response.ArrIdx = -1;
						ctx.AddReply(response);
						if (item_count == 0)
						{
							Trace.Debug(facility + TraceSw.Gz() +
								proto.GetTraceName());
							// Clearing b skips the spawning step below when there are no items.
							b = null;
						}
						else
						{
							// A non-zero count raises the original text transaction's
							// total-to-receive by one.
							ctx._req.GetOriginalTextTransaction().IncTotalToReceiveCount( 1 );
						}
						flag = true;
					}
					else
					{
						// With fewer than two data bytes no count can be read, so nothing is
						// spawned, but the transaction is still finished below.
						Trace.Error(facility + TraceSw.gA());
						b = null;
						flag = true;
					}

					if (b != null)
					{
						Trace.Debug(TraceSw.E());
						TextTransactionItem tti = ctx._req.GetOriginalTextTransaction();
						// Only the Get1By1 variant spawns per-item gets; the Delete1By1 and plain
						// count variants just finish.
						if (b.ProtoOpt == (int)NmsConsts.ProtoOpt.GetItemCountForGet1By1 && item_count > 0)
						{
							TransactionDataList tdl = new TransactionDataList();
							for (int i = 0; i < item_count; i++)
							{
								// The list is reused, so it is cleared and refilled on each pass
								// with one new atom built from b.
								tdl.Clear();
								BinaryDataAtom bda_org = new BinaryDataAtom(b);
								// Each spawned atom asks for element i, with its option reset to
								// 0.
								bda_org.ArrIdx = i;
								bda_org.ProtoOpt = 0;
								tdl.Add(bda_org);
								TransactionItem ti_get = new NMSGetValueRequest(
									ref tdl,
									ctx._req.GetSourceDevice().ToString(),
									ctx._req.GetDestinationDevice().ToString(),
									bda_org.DataId
									);

								ti_get.CopySpawnedFields(ctx._req);
								// Item 0 adds nothing here, and each later item raises the
								// original's expected item count by one; for example, 3 items add
								// 2.
								if (i > 0)
								{
									ti_get.IncOrigTextExpectedItemCount(1);
								}
								Trace.Debug(TraceSw.ga() + i.ToString() + TraceSw.gB() +
									ctx._req.GetSourceDevice().ToString() + TraceSw.gb() + ctx._req.GetDestinationDevice().ToString());
								Trace.Debug(TraceSw.E());
								// Non-internal requests have their replies added to the context by
								// DefaultHandler.
								ti_get.IsProtocolInternal = false;
								// Queued on the protocol's internal list instead of being sent
								// from here.
								proto._InternalTrnList.Add(ti_get);
							}
						}
					}

					if (flag)
					{
						ctx.FinishCurrent(
							true,
							TraceSw.B(),
							TraceSw.B(),
							TraceSw.B()
							);
					}
					else
					{
						proto.FinishInternalStep(ctx, true, TraceSw.B());
					}
				}
				else
				{
					ctx.AddReply(response);
				}
				return;
			}

			if (err_resp)
			{
				string nak_text = TraceSw.gC();
				// If the cast or the text lookup throws, nak_text keeps TraceSw.gC().
				try
				{
					NMSCommandError nc_resp = response.Command as NMSCommandError;
					// The failure text is the numeric code, the separator TraceSw.gc(), then the
					// code's text.
					nak_text = (int)nc_resp.ErrorCode + TraceSw.gc() + nc_resp.GetErrorCodeText();
				}
				catch (Exception)
				{
				}
				ctx.FinishCurrent(false, nak_text,
					TraceSw.B(),
					TraceSw.B()
					);
			}
		}

		/// <summary>
		/// Handler for rejected NMS requests.
		/// </summary>
		/// <param name="proto"></param>
		/// <param name="ctx"></param>
		/// <param name="response"></param>
		public static void RejectionHandler(ProtocolNMS proto, NorviniaNmsContext ctx, NMSContent response)
		{
			// Ends the current transaction as failed with the fixed text TraceSw.gD(), whatever
			// the reply holds.
			ctx.FinishCurrent(false, TraceSw.gD(),
				TraceSw.B(),
				TraceSw.B()
				);
		}

		/// <summary>
		/// Handler for responses for GetArrayContent (SPort_get_array_p7) request.
		/// </summary>
		/// <param name="proto"></param>
		/// <param name="ctx"></param>
		/// <param name="response"></param>
		public static void ArrayGetAllHandler(ProtocolNMS proto, NorviniaNmsContext ctx, NMSContent response)
		{
			// Every reply, errors included, is recorded first; replies that are not errors leave
			// the transaction open.
			ctx.AddReply(response);
			proto.MarkUpStreamEventSeen();
			if (response.Command.Type == NMSCommand.commandType.ERROR)
			{
				ctx.FinishCurrent(
					false,
					TraceSw.gd(),
					TraceSw.B(),
					TraceSw.B()
					);
			}
		}

		/// <summary>
		/// Handler for responses for GetAll request.
		/// </summary>
		/// <param name="proto"></param>
		/// <param name="ctx"></param>
		/// <param name="response"></param>
		public static void GetAllHandler(ProtocolNMS proto, NorviniaNmsContext ctx, NMSContent response)
		{
			NMSCommandValue nc_resp = null;
			// Replies are recorded before classification, so even an uncounted first echo is kept.
			ctx.AddReply(response);
			bool val_ok_resp = (response.Command.Type == NMSCommand.commandType.VALUE);
			bool err_resp = (response.Command.Type == NMSCommand.commandType.ERROR);
			bool finished_get_all = false;
			string nak_text = TraceSw.B();

			if (val_ok_resp)
			{
				nc_resp = response.Command as NMSCommandValue;
				// A first VALUE carrying cGetAll_id is not counted, because clearing val_ok_resp
				// means it neither raises got_values nor can finish the transaction.
				if ((ctx.got_values == 0) && (nc_resp.ValueID == ProtocolNMS.cGetAll_id))
				{
					Trace.Debug(TraceSw.gE());
					val_ok_resp = false;
				}
			}

			if (val_ok_resp)
			{
				ctx.got_values++;
				if (ctx.got_values == 1)
				{
					Trace.Debug(TraceSw.ge() + ctx.got_values.ToString());
				}
				proto.MarkUpStreamEventSeen();
				if (nc_resp.ValueID == ProtocolNMS.cCount_id)
				{
					byte[] cnt_bytes = new byte[2];
					nc_resp.ParameterData.CopyTo(cnt_bytes, 0);
					// The count value sets expected_count from its two data bytes, and it is
					// itself counted in got_values.
					ctx.expected_count = Conversions.ByteConverter.FromNetData(cnt_bytes);
					Trace.Info(TraceSw.gF() + ctx.expected_count.ToString());
				}
				if (nc_resp.ValueID == ProtocolNMS.cEnd_id)
				{
					Trace.Debug(TraceSw.gf() + ctx.expected_count.ToString() + 
						TraceSw.gG() + ctx.got_values.ToString());
				}
				if ((ctx.expected_count == ctx.got_values) && ctx.expected_count > 0)
				{
					Trace.Debug(TraceSw.gg());
				}

				// Finished when the cEnd_id value arrives or, once a non-zero count is known, when
				// got_values reaches it; with a count of 5, the fifth counted value, including the
				// count reply, finishes it.
				finished_get_all = ((nc_resp.ValueID == ProtocolNMS.cEnd_id) ||
					((ctx.expected_count > 0) && (ctx.expected_count == ctx.got_values)));
			}

			if (finished_get_all || err_resp)
			{
				if (err_resp)
				{
					nak_text = TraceSw.gH();

					ctx.FinishCurrent(
						false,
						nak_text,
						TraceSw.B(),
						TraceSw.B()
						);
				}
				else
				{
					ctx.FinishCurrent(
						true,
						nak_text,
						TraceSw.B(),
						TraceSw.B()
						);
				}
			}
		}

		/// <summary>
		/// Handler for SET request when reply is not expected.
		/// </summary>
		/// <param name="proto"></param>
		/// <param name="ctx"></param>
		/// <param name="response"></param>
		public static void WaitNoReplyHandler(ProtocolNMS proto, NorviniaNmsContext ctx, NMSContent response)
		{
			// Never calls AddReply or FinishCurrent; it only marks upstream activity and logs.
			proto.MarkUpStreamEventSeen();
			Trace.Debug(TraceSw.gh() + proto.GetTraceName());
		}

		/// <summary>
		/// Default response handler.
		/// </summary>
		/// <param name="proto"></param>
		/// <param name="ctx"></param>
		/// <param name="response"></param>
		public static void DefaultHandler(ProtocolNMS proto, NorviniaNmsContext ctx, NMSContent response)
		{
			BinaryDataAtom bda_req = ctx._req.GetSingleBDA();
			if (bda_req != null)
			{
				response.ProtoOpt = bda_req.ProtoOpt;
				response.ProtoOptPar = bda_req.ProtoOptPar;
				response.ArrIdx = bda_req.ArrIdx;
			}
			proto.MarkUpStreamEventSeen();

			// Replies to protocol-internal requests are only logged and never added to the
			// context.
			if (ctx._req.IsProtocolInternal == false)
			{
				ctx.AddReply(response);
			}
			else
			{
				Trace.Debug(TraceSw.gI() + proto.GetTraceName() + TraceSw.gi());
			}

			bool val_ok_resp = (response.Command.Type == NMSCommand.commandType.VALUE);

			if (response.Command.Type == NMSCommand.commandType.ERROR)
			{
				NMSCommandError nc = (NMSCommandError)(response.Command);
				int res_nak_code = (int)nc.ErrorCode;
				string res_nak_text = nc.GetErrorCodeText();
				// A zero error code is replaced by ERROR_OUT_OF_RANGE, so the failure text always
				// carries a non-zero code.
				if (res_nak_code == 0)
				{
					Trace.Error(TraceSw.gJ());
					res_nak_code = (int)NmsConsts.errCode.ERROR_OUT_OF_RANGE;
					res_nak_text = NmsConsts.errCode.ERROR_OUT_OF_RANGE.ToString();
				}

				ctx.FinishCurrent(
					false, 
					res_nak_code.ToString() + TraceSw.gc() + res_nak_text,
					TraceSw.gj(),
					TraceSw.B()
					);
			}
			else
			{
				// A reply that is neither VALUE nor ERROR leaves the transaction open.
				if (val_ok_resp)
				{
					ctx.FinishCurrent(
						true,
						TraceSw.B(),
						TraceSw.gK(),
						TraceSw.B()
						);
				}
			}
		}
	}

}
