/*
 * Hands out even request IDs that advance by 2 under a per-instance lock and wrap once the value
 * reaches 65533; ResetToRandomId jumps to a random even start drawn from one shared Random.
 */
namespace Protocol {
	using System;


	public class RequestIdGenerator
	{
		private const int     _step       = 2;
		private const int     _randomMax  = 65533;

		private ushort        _reqId      = _step;
		private static Random _rand       = new Random( DateTime.Now.Millisecond );
		private ushort        _callCount  = 0;
		private Object        _countProtectionLock = new Object();



		public RequestIdGenerator() { _callCount++; }

		public ushort CurrentRequestId { get { return _reqId; } }

		public RequestIdGenerator(bool bInit) {
			_callCount++;
			if(bInit) ResetToRandomId();
		}

		public RequestIdGenerator(ushort initReqId) {
			// Rounds down to even, e.g. 7 becomes 6.
			_reqId = (ushort)(initReqId - (initReqId % 2));   // initReqId should be even
		}



		public ushort ResetToRandomId() {
			lock( _countProtectionLock ) _reqId = generateNewId();
			return NextRequestId();
		}

		private ushort generateNewId() {
			ushort rand;
			// Random is not thread-safe, so the shared static instance is locked; the modulo gives
			// 0..65532.
			lock( _rand ) rand = (ushort)(_rand.Next() % _randomMax);
			return (ushort)(rand - (rand % 2));    // Only even req IDs
		}

		public ushort NextRequestId() {
			return NextId;
		}

		public static ushort IncrementId(ushort aId) {
			return (ushort)(aId + 1);
		}

		private ushort NextId {
			get {
				ushort iRes = 0;
				lock( _countProtectionLock ) {
					// Example: 65532 yields 65534, and the next call resets to 0 and yields 2.
					if(_reqId >= _randomMax)
						_reqId = 0;

					_reqId += _step;
					iRes = _reqId;
				}
				return iRes;
			}
		}
	}
}
