/*
 * Builds a fixed set-value request that writes the single byte 1 to an id taken from the string
 * table.
 */
namespace Messages {
	using App.Logging;
	using App.Text;
	using Messages2;


	public sealed class GetAllValueRequest
		: SetValueRequest
	{
		public const string GetAllValueId = "1.3091";


		public GetAllValueRequest() : base( (NmsId)StringTable.LookupString857(), new byte[]{ 1 } ) {
		}


		public override string ToString() {
			return StringTable.vc();
		}
	}
}
