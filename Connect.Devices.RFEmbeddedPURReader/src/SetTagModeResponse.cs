/*
 * Response type for setting the tag mode; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class SetTagModeResponse : RFEmbeddedResponse
	{
		public SetTagModeResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
