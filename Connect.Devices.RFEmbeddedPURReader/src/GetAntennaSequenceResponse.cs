/*
 * Response type for reading the antenna sequence; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetAntennaSequenceResponse : RFEmbeddedResponse
	{
		public GetAntennaSequenceResponse(DataBuffer data):
			base(data)
		{
		}
	}
}
