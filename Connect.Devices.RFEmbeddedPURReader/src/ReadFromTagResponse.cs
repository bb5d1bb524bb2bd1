/*
 * Response type for reading from a tag; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class ReadFromTagResponse : RFEmbeddedResponse
	{
		public ReadFromTagResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
