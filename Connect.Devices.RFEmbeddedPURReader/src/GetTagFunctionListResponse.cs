/*
 * Response type for reading the tag function list; its payload passes to the base without parsing.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class GetTagFunctionListResponse : RFEmbeddedResponse
	{
		public GetTagFunctionListResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
