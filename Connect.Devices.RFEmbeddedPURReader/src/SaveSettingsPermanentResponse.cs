/*
 * Response to saving settings permanently; it derives from RFEmbeddedStatusResponse rather than
 * RFEmbeddedResponse.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class SaveSettingsPermanentResponse : RFEmbeddedStatusResponse
	{
		public SaveSettingsPermanentResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
