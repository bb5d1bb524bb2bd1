/*
 * Reader state codes: idle and rebooting are 0x00 and 0x01, and scanning, writing and reading are
 * 0x10 to 0x12.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EReaderState
	{
	    RFE_STATE_IDLE = 0x00,
	    RFE_STATE_REBOOTING = 0x01,
	    RFE_STATE_SCANNING = 0x10,
	    RFE_STATE_WRITING = 0x11,
	    RFE_STATE_READING = 0x12
    }
}
