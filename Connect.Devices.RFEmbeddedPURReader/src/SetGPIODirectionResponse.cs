/*
 * Response type for setting GPIO direction; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class SetGPIODirectionResponse : RFEmbeddedResponse
	{
		public SetGPIODirectionResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
