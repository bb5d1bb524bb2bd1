using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	/// <summary>
	/// Adds no parsing; any reply bytes stay in the raw base payload.
	/// </summary>
	public class KillTagResponse : RFEmbeddedResponse
	{
		public KillTagResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
