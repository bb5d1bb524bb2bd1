/*
 * Command codes for the reader protocol. The high byte of each value matches a group in
 * ECommandType, such as 0x01 for ReaderCommon or 0x50 for TagFunctions. The low byte picks the
 * command within that group.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum ECommand
	{
		GetSerialNumber = 0x0101,
		GetReaderType = 0x0102,
		GetHardwareRevision = 0x0103,
		GetSoftwareRevision = 0x0104,
		GetBootloaderRevision = 0x0105,
		GetCurrentSystem = 0x0106,
		GetCurrentState = 0x0107,
		GetStatusRegister = 0x0108,
		GetAntennaCount = 0x0110,
		GetAttenuation = 0x0201,
		GetFrequency = 0x0202,
		GetSensitivity = 0x0203,
		GetLBTParams = 0x0204,
		/// <summary>
		/// In the RF group each setter is its getter plus 0x80. GetAttenuation 0x0201 pairs with
		/// SetAttenuation 0x0281, and the same holds up to 0x0204 and 0x0284.
		/// </summary>
		SetAttenuation = 0x0281,
		/// <summary>
		/// 0x282 is the same value as 0x0282; only the leading zero is left out.
		/// </summary>
		SetFrequency = 0x282,
		SetSensitivity = 0x0283,
		SetLBTParams = 0x0284,
		Reboot = 0x0301,
		SetHeartBeat = 0x0302,
		SetAntennaPower = 0x0303,
		RestoreFactorySettings = 0x0320,
		SaveSettingsPermanent = 0x0321,
		SetParam = 0x0330,
		GetParam = 0x0331,
		SetDeviceName = 0x0332,
		GetDeviceName = 0x0333,
		SetDeviceLocation = 0x0334,
		GetDeviceLocation = 0x0335,
		SetTagMode = 0x0401,
		GetCurrentTagMode = 0x0402,
		GetTagFunctionList = 0x0403,
		GetGPIOCaps = 0x0501,
		GetGPIODirection = 0x0502,
		SetGPIODirection = 0x0503,
		GetGPIO = 0x0504,
		SetGPIO = 0x0505,
		ClearGPIO = 0x0506,
		SetAntennaSequence = 0x0601,
		GetAntennaSequence = 0x0602,
		SetWorkingAntenna = 0x0603,
		GetWorkingAntenna = 0x0604,
		ActivateNotifications = 0x1001,
		DeactivateNotifications = 0x1002,
		GetActiveNotifications = 0x1003,
		InventorySingle = 0x5001,
		InventoryCyclic = 0x5002,
        ReadFromTag = 0x5003,
        WriteToTag = 0x5004,
        LockTag = 0x5005,
        KillTag = 0x5006,
        CustomTagCommand = 0x5010,
        ReadMultipleFromTag = 0x5020,
        /// <summary>
        /// Codes from 0x9001 on fall in the Interrupt group, 0x90 in ECommandType.
        /// </summary>
        HeartBeatInterrupt = 0x9001,
        InventoryCyclicInterrupt = 0x9002,
        StateChangedInterrupt = 0x9003,
        StatusRegChangedInterrupt = 0x9004,
        BootUpFinished = 0x9005,
        NotificationInterrupt = 0x9006,
        OperationResultInterrupt = 0x9007,
        GPIOValuesChangedInterrupt = 0x9008
    }
}
