/*
 * Command group codes; each equals the high byte of the matching ECommand values.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum ECommandType
	{
		ReaderCommon = 0x01,
		ReaderRF = 0x02,
		ReaderControl = 0x03,
		ReaderTagMode = 0x04,
		GPIOControl = 0x05,
		AntennaControl = 0x06,
		Notifications = 0x10,
		TagFunctions = 0x50,
		Interrupt = 0x90
    }
}
