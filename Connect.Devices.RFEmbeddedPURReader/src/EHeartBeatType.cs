/*
 * Heartbeat modes numbered 0 to 4 in declaration order, starting with HEARBEAT_OFF as 0.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EHeartBeatType
	{
		HEARBEAT_OFF = 0,
		HEARBEAT_ON,
		HEARBEAT_DUPLEX_ON,
		HEARBEAT_STATE_ON,
		HEARBEAT_DUPLEX_STATE_ON
	}
}
