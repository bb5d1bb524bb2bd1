/*
 * Response type for reading GPIO direction; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetGPIODirectionResponse : RFEmbeddedResponse
	{
		public GetGPIODirectionResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
