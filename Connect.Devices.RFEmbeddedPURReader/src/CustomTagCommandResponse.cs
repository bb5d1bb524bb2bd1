/*
 * Response type for custom tag commands; its payload passes to the base unchanged.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class CustomTagCommandResponse : RFEmbeddedResponse
	{
		public CustomTagCommandResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
