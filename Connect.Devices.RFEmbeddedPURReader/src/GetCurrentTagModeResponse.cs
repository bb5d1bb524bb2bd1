/*
 * Response type for reading the current tag mode; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetCurrentTagModeResponse : RFEmbeddedResponse
	{
		public GetCurrentTagModeResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
