/*
 * Response type for reading a parameter; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetParamResponse : RFEmbeddedResponse
	{
		public GetParamResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
