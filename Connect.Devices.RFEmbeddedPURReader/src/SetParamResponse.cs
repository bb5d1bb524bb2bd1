/*
 * Response to setting a parameter; it derives from RFEmbeddedStatusResponse.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class SetParamResponse : RFEmbeddedStatusResponse
	{
		public SetParamResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
