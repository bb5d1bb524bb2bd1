/*
 * Antenna power flag, with Off as 0 and On as 1.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EAntennaMode
	{
		Off = 0,
		On = 1
	}
}
