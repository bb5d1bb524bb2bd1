/*
 * Response type for status register change interrupts; its payload passes to the base without
 * parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class StatusRegChangedInterruptResponse : RFEmbeddedResponse
	{
		public StatusRegChangedInterruptResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
