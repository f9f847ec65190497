using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Norvinia.Configuration;
using Norvinia.Diagnostics;
using Norvinia.Protocol.Transaction;
using df;

namespace Norvinia.Protocol
{
	/// <summary>
	/// <img src="Doc-ProtocolTransparent.gif"/>
	/// Implementation of transparent protocol.
	/// </summary>
	public class ProtocolTransparent : IProtocol
	{
		private bool _responseIndicated;

		public override string Name
		{
			get
			{
				return TraceSw.go();
			}
		}

		private int _DefaultFrameEndTimeout_ms = 2500;
		protected Mutex _recvMutex = new Mutex();
		private DateTime _last_event_time = DateTime.Now;
		protected List<byte> _totalRcvdDataBuf = new List<byte>();

		public ProtocolTransparent(Dictionary<string, string> settings)
		{
			_DefaultFrameEndTimeout_ms = FlexSettings.GetIntWithDefaultValue(settings, TraceSw.Ql(), 2500);
        }

		public override void ProcessDataBuffer()
		{	
			_recvMutex.WaitOne();
			_last_event_time = DateTime.Now;
			_totalRcvdDataBuf.AddRange(_receivedDataBuffer);
			_receivedDataBuffer.Clear();
			MarkUpStreamEventSeen();
			_recvMutex.ReleaseMutex();
		}

		/// <summary>
		/// Create simple text transaction item.
		/// </summary>
		/// <returns>Transaction item in human readable format.</returns>
		public static TextTransactionItem ReturnTextTransactionItem(TransactionItem itm)
		{
			TextTransactionItem tmp = new TextTransactionItem();
			TextTransactionItem text_trn_item = itm.GetOriginalTextTransaction();
			tmp.protocol = TraceSw.go();
			if (text_trn_item != null)
			{
				tmp.operation = text_trn_item.operation;
				tmp.protocol = text_trn_item.protocol;
				tmp.network = text_trn_item.network;
			}
			switch (itm.OperType)
			{
				case TransactionItem.trnOperType.GET:
					tmp.operation = TraceSw.P();
					break;
				case TransactionItem.trnOperType.SET:
					tmp.operation = TraceSw.Q();
					break;
				case TransactionItem.trnOperType.VALUE:
					tmp.operation = TraceSw.iN();
					break;
				case TransactionItem.trnOperType.PING:
					tmp.operation = TraceSw.@in();
					break;
				case TransactionItem.trnOperType.STATUS:
					tmp.operation = TraceSw.iO();
					break;
				case TransactionItem.trnOperType.TRANSP:
					tmp.operation = TraceSw.Jo();
					break;
				default:
					break;
			}
			return tmp;
		}

		/// <summary>
		/// Send one protocol transaction over serial device.
		/// </summary>
		/// <param name="callback_ref">Opaque object for callback purposes.</param>
		/// <param name="cb_method">Method to use in delegate callback.</param>
		/// <param name="flashBda">BinaryDataAtom to send in request transaction.</param>
		public void SendFrame(object callback_ref, TransactionItem.sendData cb_method, BinaryDataAtom flashBda)
		{
			List<byte> buf = new List<byte>();
		    buf.AddRange(flashBda.Data);
			if (cb_method != null)
			{
				cb_method(callback_ref, buf);
			}
			else
			{
				if (_defaultSendFunc != null)
				{
					_defaultSendFunc(callback_ref, buf);
				}
			}
		}

		/// <summary>
		/// Process one protocol transaction item over serial device.
		/// </summary>
		/// <param name="transactionId">Transaction identifier for tracking purposes.</param>
		/// <param name="transactionItem">TransactionItem used to convey request and gather reply.</param>
		/// <returns>Completed transaction item</returns>
		public override TransactionItem ExecuteTransactionItem(int transactionId, TransactionItem transactionItem)
		{
			bool waitForSend = true;
			int preAfterDelayMs = 0;
			Response resp = null;
			if ((transactionItem.GetTransactionItemType() == TransactionItem.trnType.REQUEST)
				|| (transactionItem.GetTransactionItemType() == TransactionItem.trnType.TRANSP))
			{
				_recvMutex.WaitOne();
				_totalRcvdDataBuf.Clear();
				_recvMutex.ReleaseMutex();

				Request rq = (Request)transactionItem;


				// set defaults if not specified manually
				if (rq.TimeoutMs <= 0)
				{
					rq.TimeoutMs = _DefaultFrameEndTimeout_ms;
				}
				Trace.Debug(TraceSw.qJ() + GetMediaTraceName() + TraceSw.qj() + transactionId.ToString() +
					TraceSw.qK() + rq.TimeoutMs.ToString() + TraceSw.U());

				// Valid input criteria of transaction
				BinaryDataAtom bda = null;
				if (transactionItem.TrnData.Count == 1)
				{
					bda = transactionItem.TrnData.GetAt(0);
					Dictionary<string, int> opdel = new Dictionary <string, int>();
					opdel.Add(TraceSw.fo(), 1000);
					opdel.Add(TraceSw.fP(), 500);
					opdel.Add(TraceSw.fp(), 200);
					opdel.Add(TraceSw.fQ(), 25);
					opdel.Add(TraceSw.fq(), 100);
					opdel.Add(TraceSw.fR(), 50);
					opdel.Add(TraceSw.fr(), 10);
					opdel.Add(TraceSw.fS(), 5);
					opdel.Add(TraceSw.fs(), 1);
					foreach (KeyValuePair<string, int> op in opdel)
					{
						if (bda.ItemOp != null && bda.ItemOp.IndexOf(op.Key) >= 0)
						{
							waitForSend = false;
							preAfterDelayMs = op.Value;
							break;
						}
					}
				}

				int save_to_ms = rq.TimeoutMs;
				if (bda != null)
				{
					if (bda.TrnTimeoutMs > 0 && bda.TrnTimeoutMs < (60 * 1000 * 10) )
					{
						rq.TimeoutMs = bda.TrnTimeoutMs;
					}
					SendFrame(
						transactionItem,
						transactionItem.GetSendFunction(),
						bda);
				}
				
				DateTime tim0 = DateTime.Now;
				_last_event_time = tim0;
				DateTime tim1 = tim0;
				int trn_duration_ms = preAfterDelayMs;
				if (waitForSend)
				{
					_responseIndicated = true;
					while (_responseIndicated)
					{
						tim1 = DateTime.Now;
						trn_duration_ms = (int) (tim1.Subtract(tim0).TotalMilliseconds);
						if (trn_duration_ms > rq.TimeoutMs)
						{
							_responseIndicated = false;
						}
						if (bda != null && bda.TranspFrameEndTmoMs > 0)
						{
							_recvMutex.WaitOne();
							if (_totalRcvdDataBuf.Count > 0)
							{
								if (_last_event_time.Subtract(tim0).TotalMilliseconds >= 1.0)
								{
									if (tim1.Subtract(_last_event_time).TotalMilliseconds > bda.TranspFrameEndTmoMs)
									{
										_responseIndicated = false;
									}
								}
							}
							_recvMutex.ReleaseMutex();
						}
						Thread.Sleep(5);	
					}
					_recvMutex.WaitOne();
				}
				if (preAfterDelayMs > 0)
				{
					Thread.Sleep(preAfterDelayMs);
				}
				if (!waitForSend)
				{
					_recvMutex.WaitOne();
				}
				int trn_bytes = _totalRcvdDataBuf.Count;

				BinaryDataAtom rsp_atom = (bda != null) ? new BinaryDataAtom(bda) : new BinaryDataAtom(TraceSw.B(), _totalRcvdDataBuf);
				rsp_atom.SetData(_totalRcvdDataBuf);
				rsp_atom.TrnDurationMs = trn_duration_ms;
				if (bda != null)
				{
					bda.TrnDurationMs = trn_duration_ms;
				}

				_recvMutex.ReleaseMutex();
				Trace.Debug(TraceSw.qk() + GetMediaTraceName() + TraceSw.qj() + transactionId.ToString() +
					TraceSw.qL() + trn_bytes.ToString() + TraceSw.ql());
				rq.TimeoutMs = save_to_ms;

				// Build response
				resp = new Response(rq);
				resp.TrnData.Add(rsp_atom);
				rq.DoneOK = true;
				resp.DoneOK = true;
				// pass required reply information to the modem transaction reply and finish it
				resp.SetOriginalTextTransaction(transactionItem.GetOriginalTextTransaction());
				resp.SetWorkQueueId(rq.GetWorkQueueId());
				resp.SetIndataListBuffer(_totalRcvdDataBuf);
				MakeCallBack(cbType.RECEIVE_TRN_ITEM, resp);
			}
			else
			{
				Trace.Debug(TraceSw.qJ() + GetMediaTraceName() + TraceSw.qM() +
					transactionId.ToString());
				transactionItem.CallSendFunction(
					transactionItem.GetRefObject(),
					transactionItem.GetIndataListBuffer());
				transactionItem.DoneOK = true;
				resp = null;
			}

			return resp;
		}

		public override bool IsTextProtocol()
		{
			return false;
		}
	}

	/// <summary>
	/// String search on data stream.
	/// </summary>
	public class WordMatcher
	{
		private byte[] _Search;
		private int _SearchIndex;
		private int _MatchCount;

		public WordMatcher(string s)
		{
			this._Search = this.ConvertStringToExpectedDataFormat(s);
		}

		private byte[] ConvertStringToExpectedDataFormat(string s)
		{
			return new UTF8Encoding().GetBytes(s);
		}

		public int GetLength()
		{
			return _Search.Length;
		}

		public bool CheckNextByte(byte b)
		{
			if (b == _Search[_SearchIndex])
			{
				_SearchIndex++;
				if (_SearchIndex >= _Search.Length)
				{
					// Get success!
					_SearchIndex = 0;
					_MatchCount++;
					return true;
				}
			}
			else
			{
				_SearchIndex = global::Protocol.ByteSequenceMatcher.FallbackIndex(_Search, _SearchIndex, b);
			}

			return false;
		}
	}

	/// <summary>
	/// String search with a second 'WordMatcher' to compare with the result.
	/// As searched string in our case my be use an URL-encoding, We have to compare
	/// the expected data whith its URL-encoded data value in case we read it.
	/// </summary>
	public class TwinWordMatcher
	{
		private WordMatcher _PlainMatcher;
		private WordMatcher _URLEncodingMatcher;
		private bool _Primary_Matched;
		private bool _Secondary_Matched;
		private string _URLencoded_Value;

		public TwinWordMatcher(string s)
		{
			this._PlainMatcher = new WordMatcher(s);
			this._URLencoded_Value = global::Conversions.UriEscaper.EscapeUriData(s);
			this._URLEncodingMatcher = new WordMatcher(this._URLencoded_Value);
		}

		public int GetLength()
		{
			if ((this._Primary_Matched == false) && (this._Secondary_Matched == false))
			{
				// If we have not matched any string yet, we return the shorter length
				// of both searched strings.
				if (this._PlainMatcher.GetLength() <= this._URLEncodingMatcher.GetLength())
				{
					return this._PlainMatcher.GetLength();
				}
				else
				{
					return this._URLEncodingMatcher.GetLength();
				}
			}
			else
			{
				// If we have matched something before, we return the length of the
				// URL-encoded string when it matched, otherwise the plain one.
				if (this._Secondary_Matched == true)
				{
					return this._URLEncodingMatcher.GetLength();
				}
				else
				{
					return this._PlainMatcher.GetLength();
				}
			}
		}

		public bool CheckNextByte(byte b)
		{
			bool success = false;
			if (this._PlainMatcher.CheckNextByte(b))
			{
				_Primary_Matched = true;
				success = true;
			}

			if (_URLEncodingMatcher.CheckNextByte(b))
			{
				_Secondary_Matched = true;
				success = true;
			}

			return success;
		}
	}
}
