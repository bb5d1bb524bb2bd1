/*
 * Response type for deactivating notifications; its payload goes to RFEmbeddedResponse without
 * parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class DeactivateNotificationsResponse : RFEmbeddedResponse
	{
		public DeactivateNotificationsResponse(DataBuffer data):
			base(data)
		{
		}
	}
}
