/*
 * Response type for reading the device name; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetDeviceNameResponse : RFEmbeddedResponse
	{
		public GetDeviceNameResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
