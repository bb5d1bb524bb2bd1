/*
 * Response type for setting the working antenna; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class SetWorkingAntennaResponse : RFEmbeddedResponse
	{
		public SetWorkingAntennaResponse(DataBuffer data):
			base(data)
		{
		}
	}
}
