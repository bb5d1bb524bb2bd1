/*
 * Reader inventory mode, with Polling as 0 and Autonomous as 1.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EReaderInventoryMode
	{
		Polling = 0,
		Autonomous = 1
	}
}
