/*
 * Parameter addresses for reader settings. The Gen2 entries start at 32 and count up by one, so
 * Gen2_Bit_Encoding is 33 and Gen2_Read_Block_Size is 44.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EPUR_ADDR
	{
		Inventory_Mode = 0,
        Power_Safe_Settings = 1,
        RSSI = 2,
        Tag_Id_Behavior_Mode = 3,
        Send_Frequency = 5,
        PostDetect_READ = 6,

        Gen2_Link_Frequency = 32,
        Gen2_Bit_Encoding,
        Gen2_Modulation_Depth,
        Gen2_EPC_Size,
        Gen2_Send_Handle,
        Gen2_Send_PC,
        Gen2_Q_Setting,
        Gen2_Q_Method,
        Gen2_Session,
        Gen2_InventoryCount,
        Gen2_Select_Mask_1,
        Gen2_Select_Mask_2,
        Gen2_Read_Block_Size
    }
}
