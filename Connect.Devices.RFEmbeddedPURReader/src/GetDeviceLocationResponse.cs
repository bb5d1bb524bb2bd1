/*
 * Response type for reading the device location; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetDeviceLocationResponse : RFEmbeddedResponse
	{
		public GetDeviceLocationResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
