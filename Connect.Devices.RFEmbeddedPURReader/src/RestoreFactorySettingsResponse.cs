/*
 * Response to restoring factory settings; it exposes payload byte 0 as an EStatus.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class RestoreFactorySettingsResponse : RFEmbeddedResponse
	{
	    public EStatus Status { get; private set; }

		public RestoreFactorySettingsResponse(DataBuffer data) :
			base(data)
		{
		    Status = (EStatus) data[0];
		}
	}
	
}
