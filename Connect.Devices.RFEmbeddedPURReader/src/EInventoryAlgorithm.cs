/*
 * Inventory algorithm codes 0 to 4, each value given explicitly.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EInventoryAlgorithm
	{
		Gen2FastMultiTag = 0,
		Gen2FastSingleTag = 1,
		Gen2StandardMultiTag = 2,
		Gen2NXPReadProtectInventory = 3,
		Gen2StandardSingleTag = 4
	}
}
