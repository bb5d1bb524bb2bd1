/*
 * Response type for reading the working antenna; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetWorkingAntennaResponse : RFEmbeddedResponse
	{
		public GetWorkingAntennaResponse(DataBuffer data):
			base(data)
		{
		}
	}
}
