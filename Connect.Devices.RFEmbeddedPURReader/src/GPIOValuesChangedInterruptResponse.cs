/*
 * Response type for GPIO value change interrupts; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GPIOValuesChangedInterruptResponse : RFEmbeddedResponse
	{
		public GPIOValuesChangedInterruptResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
