namespace Connect.Devices.MTIRU888Reader
{
    /// <summary>
    /// The reader's command ids; a reply carries the command id + 1. Int-based: the parser checks
    /// an int against it.
    /// </summary>
    public enum MTIRU888Command
    {
        RFID_MacGetModuleID = 0x10,
        RFID_18K6CTagInventory = 0x31,
        RFID_18K6CTagSelect = 0x33,
        RFID_18K6CTagWrite = 0x35,
        RFID_18K6CTagRead = 0x37,
        RFID_18K6CTagLock = 0x3B,
        RFID_18K6CTagKill = 0x3D,
        RFID_AntennaPortSetFrequency = 0x41,
        RFID_18K6CTagInventoryRSSI = 0x43,
        RFID_18K6CTagNXPCommand = 0x45,
        RFID_18K6CSetQueryParameter = 0x59,
        RFID_MacGetDebugValue = 0xA2,
        RFID_MacReadOemData = 0xA6,
        RFID_RadioSetRegion = 0xA8,
        RFID_RadioGetRgion = 0xAA,
        RFID_AntennaPortSetPowerLevel = 0xC0,
    }
}
