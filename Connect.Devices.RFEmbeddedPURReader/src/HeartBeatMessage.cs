/*
 * Message object for the heartbeat interrupt command; its constructor takes no arguments.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public class HeartBeatMessage : RFEmbeddedMessage
	{
		public HeartBeatMessage () : base(ECommand.HeartBeatInterrupt)
		{
		}
	}
}
