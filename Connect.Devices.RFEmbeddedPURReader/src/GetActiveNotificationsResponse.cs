/*
 * Response type for reading the active notifications; its payload passes to the base without
 * parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetActiveNotificationsResponse : RFEmbeddedResponse
	{
		public GetActiveNotificationsResponse(DataBuffer data):
			base(data)
		{
		}
	}
}
