/*
 * Response type for reading GPIO values; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetGPIOResponse : RFEmbeddedResponse
	{
		public GetGPIOResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
