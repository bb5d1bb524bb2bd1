/*
 * Response to starting cyclic inventory; it exposes only the status, cast from byte 0.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class InventoryCyclicResponse : RFEmbeddedResponse
	{
	    public EStatus Status { get; private set; }

		public InventoryCyclicResponse(DataBuffer data) :
			base(data)
		{
            Status = (EStatus)data[0];
        }
	}
}
