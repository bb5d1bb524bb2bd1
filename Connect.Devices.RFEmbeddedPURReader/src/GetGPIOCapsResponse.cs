/*
 * Response type for reading GPIO capabilities; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetGPIOCapsResponse : RFEmbeddedResponse
	{
		public GetGPIOCapsResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
