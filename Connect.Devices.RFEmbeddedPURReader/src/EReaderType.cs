/*
 * Reader type codes, backed by uint because 0x81080001 is larger than int.MaxValue.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EReaderType : uint
	{
		PURDongle = 0x81080001,
        PURDesktopQ = 0x81080101
	}
}
