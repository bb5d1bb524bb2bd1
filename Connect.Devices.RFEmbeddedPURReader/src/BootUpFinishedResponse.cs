/*
 * Response type for boot-up finished; its DataBuffer goes to the base class without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class BootUpFinishedResponse : RFEmbeddedResponse
	{
		public BootUpFinishedResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
