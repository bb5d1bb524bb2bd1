using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
	/// <summary>
	/// Adds no parsing; any payload stays in the raw base payload.
	/// </summary>
	public class OperationResultInterruptResponse : RFEmbeddedResponse
	{
		public OperationResultInterruptResponse(DataBuffer data) :
			base(data)
		{
		}
	}
}
