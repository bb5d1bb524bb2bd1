/*
 * Response type for setting GPIO values; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class SetGPIOResponse : RFEmbeddedResponse
	{
		public SetGPIOResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
