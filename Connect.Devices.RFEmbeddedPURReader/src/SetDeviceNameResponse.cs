/*
 * Response to setting the device name; it derives from RFEmbeddedStatusResponse.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class SetDeviceNameResponse : RFEmbeddedStatusResponse
	{
		public SetDeviceNameResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
