/*
 * Response type for clearing GPIO; it does no parsing beyond what RFEmbeddedResponse does.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class ClearGPIOResponse : RFEmbeddedResponse
	{
		public ClearGPIOResponse(DataBuffer data):
			base(data)
		{
		}
	}
}
