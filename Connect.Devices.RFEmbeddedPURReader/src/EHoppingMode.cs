/*
 * Frequency hopping mode, with STATIC_UP as 0 and RANDOM as 1.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EHoppingMode
	{
		STATIC_UP = 0,
		RANDOM
	}
}
