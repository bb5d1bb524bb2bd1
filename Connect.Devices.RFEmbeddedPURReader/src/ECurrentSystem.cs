/*
 * Byte codes that tell whether the reader is running its bootloader or its firmware.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum ECurrentSystem
	{
	    RFE_SYS_BOOTLOADER = 0x22,
	    RFE_SYS_FIRMWARE = 0xBB
	}
}
