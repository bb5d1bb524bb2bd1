/*
 * Inventory switch flag, with Off as 0 and On as 1.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EInventory
	{
		Off = 0,
		On = 1
	}
}
