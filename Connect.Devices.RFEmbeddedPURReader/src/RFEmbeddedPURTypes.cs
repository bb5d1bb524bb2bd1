/*
 * Defines request classes for the reader's commands and response classes for its replies. Each
 * request passes its ECommand to RFEmbeddedRequest and, when the command takes arguments, fills
 * the inherited _payload in its constructor. RawData later wraps that payload in the tagged,
 * checksummed frame. RFEmbeddedParser.ParseMessage picks a response class by the frame's command
 * code and passes it the payload bytes, which its constructor decodes into read-only properties.
 * Classes deriving from RFEmbeddedStatusResponse have their first byte checked as an EStatus
 * before their own constructor body runs; the others read their bytes without that check.
 */
using System;
using System.Collections;
using Connect.Tools;
using Connect.Tools.Standards;

namespace Connect.Devices.RFEmbeddedPURReader
{
  /// <summary>
  /// Like the other parameterless requests here, this leaves _payload empty, so RawData produces
  /// the minimum 10-byte frame: 3 start bytes, the command tag, 2 command bytes, the length tag, a
  /// length of 0, the checksum tag and the checksum, with no data tag.
  /// </summary>
  public class GetSerialNumberRequest : RFEmbeddedRequest
  {
    public GetSerialNumberRequest() : base(ECommand.GetSerialNumber){    }
  }

  public class GetReaderTypeRequest : RFEmbeddedRequest
  {
    public GetReaderTypeRequest() : base(ECommand.GetReaderType){    }
  }

  public class GetHardwareRevisionRequest : RFEmbeddedRequest
  {
    public GetHardwareRevisionRequest() : base(ECommand.GetHardwareRevision){    }
  }

  public class GetSoftwareRevisionRequest : RFEmbeddedRequest
  {
    public GetSoftwareRevisionRequest() : base(ECommand.GetSoftwareRevision){    }
  }

  public class GetBootloaderRevisionRequest : RFEmbeddedRequest
  {
    public GetBootloaderRevisionRequest() : base(ECommand.GetBootloaderRevision){    }
  }

  public class GetCurrentSystemRequest : RFEmbeddedRequest
  {
    public GetCurrentSystemRequest() : base(ECommand.GetCurrentSystem){    }
  }

  public class GetCurrentStateRequest : RFEmbeddedRequest
  {
    public GetCurrentStateRequest() : base(ECommand.GetCurrentState){    }
  }

  public class GetStatusRegisterRequest : RFEmbeddedRequest
  {
    public GetStatusRegisterRequest() : base(ECommand.GetStatusRegister){    }
  }

  public class GetAntennaCountRequest : RFEmbeddedRequest
  {
    public GetAntennaCountRequest() : base(ECommand.GetAntennaCount) {    }
  }

  public class GetAttenuationRequest : RFEmbeddedRequest
  {
    public GetAttenuationRequest() : base(ECommand.GetAttenuation){    }
  }

  public class GetFrequencyRequest : RFEmbeddedRequest
  {
    public GetFrequencyRequest() : base(ECommand.GetFrequency){    }
  }

  public class GetSensitivityRequest : RFEmbeddedRequest
  {
    public GetSensitivityRequest() : base(ECommand.GetSensitivity){    }
  }

  public class GetLBTParamsRequest : RFEmbeddedRequest
  {
    public GetLBTParamsRequest() : base(ECommand.GetLBTParams){    }
  }

  public class SetAttenuationRequest : RFEmbeddedRequest
  {
    /// <summary>
    /// A byte input always has a zero upper half in this 16-bit field, so the payload is 2 bytes
    /// and the frame is 13 bytes: the 10-byte minimum plus the data tag and the payload.
    /// </summary>
    public SetAttenuationRequest(byte dBm) : base(ECommand.SetAttenuation)
    {
      // The byte value is widened to two bytes on the wire.
      _payload.AppendUInt16(dBm);
    }
  }

  public class SetFrequencyRequest : RFEmbeddedRequest
  {
    /// <summary>
    /// Each enabled channel adds a fixed 24-bit frequency value, written in the order 4, 7, 10, 13.
    /// </summary>
    public SetFrequencyRequest(EHoppingMode hoppingMode, bool channel4, bool channel7, bool channel10, bool channel13) : base(ECommand.SetFrequency)
    {
      // The payload is the hopping mode (1 byte), the channel count (1 byte), then 3 bytes per
      // enabled channel. For example, with channels 4 and 13 enabled it is 1 + 1 + 6 = 8 bytes.
      _payload.AppendByte((byte)hoppingMode);

      // With no channel enabled the count stays 0, and the payload is just the mode byte and that
      // zero.
      byte freqCount = 0;
      if (channel4) freqCount++;
      if (channel7) freqCount++;
      if (channel10) freqCount++;
      if (channel13) freqCount++;

      // The count goes before the list; it equals the number of 24-bit entries that follow.
      _payload.AppendByte(freqCount);

      if(channel4)
        _payload.Append24Bit((uint)EETSIChannel.Channel4MainFrequency);
      if (channel7)
        _payload.Append24Bit((uint)EETSIChannel.Channel7MainFrequency);
      if (channel10)
        _payload.Append24Bit((uint)EETSIChannel.Channel10MainFrequency);
      if (channel13)
        _payload.Append24Bit((uint)EETSIChannel.Channel13MainFrequency);
    }
  }

  public class SetSensitivityRequest : RFEmbeddedRequest
  {
    public SetSensitivityRequest(sbyte sensitivity) : base(ECommand.SetSensitivity)
    {
      // The leading 0xFF byte is sent before the signed sensitivity, which is written as its
      // two's-complement byte.
      _payload.AppendByte(0xFF);
      // For example, -60 is sent as 0xC4 (196) and -1 as 0xFF.
      _payload.AppendByte((byte)sensitivity);
    }
  }

  public class SetLBTParamsRequest : RFEmbeddedRequest
  {
    public SetLBTParamsRequest() : base(ECommand.SetLBTParams)
    {
  
    }
  }

  /// <summary>
  /// Derives from RFEmbeddedMessage, so its frame has the same layout as a request but its message
  /// type is Command. ParseMessage still maps a Reboot reply to RebootResponse.
  /// </summary>
  public class RebootMessage : RFEmbeddedMessage
  {
    public RebootMessage() : base(ECommand.Reboot)
    {
    }
  }

  public class SetHeartBeatRequest : RFEmbeddedRequest
  {
    public SetHeartBeatRequest(EHeartBeatType type, TimeSpan interval) : base(ECommand.SetHeartBeat)
    {
      // The payload is 3 bytes: this type byte, then the 16-bit millisecond count. The cast also
      // drops fractions, so 1500.7 ms is sent as 1500.
      _payload.AppendByte((byte)type);
      // Milliseconds are cast to ushort, so intervals of 65536 ms or more wrap around. For
      // example, 70000 ms becomes 4464.
      _payload.AppendUInt16((ushort)interval.TotalMilliseconds);
    }
  }

  public class SetAntennaPowerRequest : RFEmbeddedRequest
  {
    public SetAntennaPowerRequest(EAntennaMode mode) : base(ECommand.SetAntennaPower)
    {
      // The single mode byte is the whole payload, so the frame is 12 bytes, matching the parser's
      // 11 + n rule with n = 1.
      _payload.AppendByte((byte)mode);
    }
  }

  public class RestoreFactorySettingsRequest : RFEmbeddedRequest
  {
    public RestoreFactorySettingsRequest() : base(ECommand.RestoreFactorySettings)
    {
    }
  }

  public class SaveSettingsPermanentRequest : RFEmbeddedRequest
  {
    public SaveSettingsPermanentRequest() : base(ECommand.SaveSettingsPermanent)
    {
    }
  }

  public class SetParamRequest : RFEmbeddedRequest
  {
    /// <summary>
    /// The payload is the 2-byte address, the 1-byte length, then the data itself. For example, a
    /// 3-byte payload gives 6 payload bytes. A null payload throws when its Length is read.
    /// </summary>
    public SetParamRequest(EPUR_ADDR addr, byte[] payload) : base(ECommand.SetParam)
    {
      // The address is cut to a byte first, then written as two bytes.
      _payload.AppendUInt16((byte)addr);
      // The length is one byte, so payloads of more than 255 bytes lose their true length.
      _payload.AppendByte((byte)payload.Length);
      // Byte by byte, so that the data keeps its order in the high-byte-first payload.
      foreach (var b in payload) _payload.AppendByte(b);
    }
  }

  public class GetParamRequest : RFEmbeddedRequest
  {
    public GetParamRequest() : base(ECommand.GetParam)
    {
    }
  }

  public class SetDeviceNameRequest : RFEmbeddedRequest
  {
    public SetDeviceNameRequest() : base(ECommand.SetDeviceName)
    {
    }
  }

  public class GetDeviceNameRequest : RFEmbeddedRequest
  {
    public GetDeviceNameRequest() : base(ECommand.GetDeviceName)
    {
    }
  }

  public class SetDeviceLocationRequest : RFEmbeddedRequest
  {
    public SetDeviceLocationRequest() : base(ECommand.SetDeviceLocation)
    {
    }
  }

  public class GetDeviceLocationRequest : RFEmbeddedRequest
  {
    public GetDeviceLocationRequest() : base(ECommand.GetDeviceLocation)
    {
    }
  }

  public class SetTagModeRequest : RFEmbeddedRequest
  {
    public SetTagModeRequest() : base(ECommand.SetTagMode)
    {
    }
  }

  public class GetCurrentTagModeRequest : RFEmbeddedRequest
  {
    public GetCurrentTagModeRequest() : base(ECommand.GetCurrentTagMode)
    {
    }
  }

  public class GetTagFunctionListRequest : RFEmbeddedRequest
  {
    public GetTagFunctionListRequest() : base(ECommand.GetTagFunctionList)
    {
    }
  }

  public class GetGPIOCapsRequest : RFEmbeddedRequest
  {
    public GetGPIOCapsRequest()
      : base(ECommand.GetGPIOCaps)
    {
    }
  }

  public class GetGPIODirectionRequest : RFEmbeddedRequest
  {
    public GetGPIODirectionRequest()
      : base(ECommand.GetGPIODirection)
    {
    }
  }

  public class SetGPIODirectionRequest : RFEmbeddedRequest
  {
    public SetGPIODirectionRequest()
      : base(ECommand.SetGPIODirection)
    {
    }
  }

  public class GetGPIORequest : RFEmbeddedRequest
  {
    public GetGPIORequest()
      : base(ECommand.GetGPIO)
    {
    }
  }

  public class SetGPIORequest : RFEmbeddedRequest
  {
    public SetGPIORequest()
      : base(ECommand.SetGPIO)
    {
    }
  }

  public class ClearGPIORequest : RFEmbeddedRequest
  {
    public ClearGPIORequest()
      : base(ECommand.ClearGPIO)
    {
    }
  }

  public class SetAntennaSequenceRequest : RFEmbeddedRequest
  {
    public SetAntennaSequenceRequest() : base(ECommand.SetAntennaSequence)
    {
    }
  }

  public class GetAntennaSequenceRequest : RFEmbeddedRequest
  {
    public GetAntennaSequenceRequest() : base(ECommand.GetAntennaSequence)
    {
    }
  }

  public class SetWorkingAntennaRequest : RFEmbeddedRequest
  {
    public SetWorkingAntennaRequest() : base(ECommand.SetWorkingAntenna)
    {
    }
  }

  public class GetWorkingAntennaRequest : RFEmbeddedRequest
  {
    public GetWorkingAntennaRequest() : base(ECommand.GetWorkingAntenna)
    {
    }
  }

  public class ActivateNotificationsRequest : RFEmbeddedRequest
  {
    public ActivateNotificationsRequest() : base(ECommand.ActivateNotifications)
    {
    }
  }

  public class DeactivateNotificationsRequest : RFEmbeddedRequest
  {
    public DeactivateNotificationsRequest() : base(ECommand.DeactivateNotifications)
    {
    }
  }

  public class GetActiveNotificationsRequest : RFEmbeddedRequest
  {
    public GetActiveNotificationsRequest() : base(ECommand.GetActiveNotifications)
    {
    }
  }

  public class InventorySingleRequest : RFEmbeddedRequest
  {
    public InventorySingleRequest() : base(ECommand.InventorySingle)
    {
    }
  }

  public class InventoryCyclicRequest : RFEmbeddedRequest
  {
    public InventoryCyclicRequest(EInventory onOff) : base(ECommand.InventoryCyclic)
    {
      // The EInventory value cast to one byte is the whole payload, as with
      // SetAntennaPowerRequest.
      _payload.AppendByte((byte)onOff);
    }
  }

  public class ReadFromTagRequest : RFEmbeddedRequest
  {
    public ReadFromTagRequest() : base(ECommand.ReadFromTag)
    {
    }
  }

  public class WriteToTagRequest : RFEmbeddedRequest
  {
    public WriteToTagRequest() : base(ECommand.WriteToTag)
    {
    }
  }

  public class LockTagRequest : RFEmbeddedRequest
  {
    public LockTagRequest() : base(ECommand.LockTag)
    {
    }
  }

  public class KillTagRequest : RFEmbeddedRequest
  {
    public KillTagRequest() : base(ECommand.KillTag)
    {
    }
  }

  public class CustomTagCommandRequest : RFEmbeddedRequest
  {
    public CustomTagCommandRequest() : base(ECommand.CustomTagCommand)
    {
    }
  }

  public class ReadMultipleFromTagRequest : RFEmbeddedRequest
  {
    public ReadMultipleFromTagRequest() : base(ECommand.ReadMultipleFromTag)
    {
    }
  }

  /// <summary>
  /// For this code and the other interrupt and boot-up codes below, ParseMessage decodes incoming
  /// frames into the Notification or Response classes it names for them, not into replies to these
  /// request classes.
  /// </summary>
  public class HearBeatInterruptRequest : RFEmbeddedRequest
  {
    public HearBeatInterruptRequest() : base(ECommand.HeartBeatInterrupt)
    {
    }
  }

  public class InventoryCyclicInterruptRequest : RFEmbeddedRequest
  {
    public InventoryCyclicInterruptRequest() : base(ECommand.InventoryCyclicInterrupt)
    {
    }
  }

  public class StateChangedInterruptRequest : RFEmbeddedRequest
  {
    public StateChangedInterruptRequest() : base(ECommand.StateChangedInterrupt)
    {
    }
  }

  public class StatusRegChangedInterruptRequest : RFEmbeddedRequest
  {
    public StatusRegChangedInterruptRequest() : base(ECommand.StatusRegChangedInterrupt)
    {
    }
  }

  public class BootUpFinishedRequest : RFEmbeddedRequest
  {
    public BootUpFinishedRequest() : base(ECommand.BootUpFinished)
    {
    }
  }

  public class NotificationInterruptRequest : RFEmbeddedRequest
  {
    public NotificationInterruptRequest() : base(ECommand.NotificationInterrupt)
    {
    }
  }

  public class OperationResultInterruptRequest : RFEmbeddedRequest
  {
    public OperationResultInterruptRequest()
      : base(ECommand.OperationResultInterrupt)
    {
    }
  }

  public class GPIOValuesChangedInterruptRequest : RFEmbeddedRequest
  {
    public GPIOValuesChangedInterruptRequest()
      : base(ECommand.GPIOValuesChangedInterrupt)
    {
    }
  }
  
  public class GetSerialNumberResponse : RFEmbeddedResponse
  {
    public String SerialNumber { get; private set; }

    /// <summary>
    /// Formats each byte as two hex digits joined by '-'. For example, {0x0A, 0xFF} gives "0A-FF".
    /// </summary>
    public GetSerialNumberResponse(DataBuffer data) : base(data)
    {
      // Starts empty so that the separator check skips the first byte. An empty payload leaves the
      // result empty, and a null payload throws when data.Length is read.
      SerialNumber = "";
      for (int i = 0; i < data.Length; i++)
      {
        // The string is empty only before the first byte, so every later byte gets a '-' in front
        // of it.
        if (SerialNumber != "")
          SerialNumber += "-";
        SerialNumber += data[i].ToString("X02");
      }
    }
  }

  public class GetReaderTypeResponse : RFEmbeddedResponse
  {
    public String ReaderType { get; private set; }

    public GetReaderTypeResponse(DataBuffer data) : base(data)
    {
      // Reads a UInt32 from offset 0 and shows it as 8 hex digits.
      ReaderType = BinTools.GetUInt32(data, 0).ToString("X08");
    }
  }

  public class GetHardwareRevisionResponse : RFEmbeddedResponse
  {
    public float HardwareRevision { get; private set; }

    public GetHardwareRevisionResponse(DataBuffer data) : base(data)
    {
      // Byte 2 is the major part and byte 3 the hundredths. For example, 1 and 5 give 1.05. Byte 3
      // values of 100 or more spill into the major part.
      HardwareRevision = (float)(data[2] + data[3] / 100d);
    }
  }

  public class GetSoftwareRevisionResponse : RFEmbeddedResponse
  {
    public float AppRevision { get; private set; }
    public float KernelRevision { get; private set; }

    public GetSoftwareRevisionResponse(DataBuffer data) : base(data)
    {
      // Two revisions: the app from bytes 0 and 1, the kernel from bytes 2 and 3, each as major +
      // minor/100.
      AppRevision = (float)(data[0] + data[1] / 100d);
      KernelRevision = (float)(data[2] + data[3] / 100d);
    }
  }

  public class GetBootloaderRevisionResponse : RFEmbeddedResponse
  {
    public float BootloaderRevision { get; private set; }

    public GetBootloaderRevisionResponse(DataBuffer data) : base(data)
    {
      // Uses bytes 2 and 3 as major + minor/100, like the hardware revision.
      BootloaderRevision = (float)(data[2] + data[3] / 100d);
    }
  }

  public class GetCurrentSystemResponse : RFEmbeddedResponse
  {
    public ECurrentSystem CurrentSystem { get; private set; }

    public GetCurrentSystemResponse(DataBuffer data) : base(data)
    {
      // The byte is cast without a range check, so a value with no ECurrentSystem member is kept
      // as its raw number.
      CurrentSystem = (ECurrentSystem)data[0];
    }
  }

  public class GetCurrentStateResponse : RFEmbeddedResponse
  {
    public EReaderState ReaderState { get; private set; }

    public GetCurrentStateResponse(DataBuffer data) : base(data)
    {
      // The same unchecked cast as for the current system: an unknown state keeps its numeric
      // value.
      ReaderState = (EReaderState)data[0];
    }
  }

  public class GetStatusRegisterResponse : RFEmbeddedResponse
  {
    public UInt64 StatusRegister { get; private set; }

    public GetStatusRegisterResponse(DataBuffer data) : base(data)
    {
      // Needs at least 8 payload bytes.
      StatusRegister = BinTools.GetUInt64(data, 0);
    }
  }

  public class GetAntennaCountResponse : RFEmbeddedResponse
  {
    /// <summary>
    /// Declares no properties, so the antenna count is reachable only as raw bytes through the
    /// inherited ResponseData.
    /// </summary>
    public GetAntennaCountResponse(DataBuffer data) : base(data)
    {
    }
  }

  /// <summary>
  /// Derives from RFEmbeddedResponse, not RFEmbeddedStatusResponse, so no return-code check runs on
  /// the skipped byte 0.
  /// </summary>
  public class GetAttenuationResponse : RFEmbeddedResponse
  {
    public UInt16 MaxAttenuation { get; private set; }
    public UInt16 CurrentAttenuation { get; private set; }

    public GetAttenuationResponse(DataBuffer data) : base(data)
    {
      // Byte 0 is skipped; the two 16-bit values are at offsets 1 and 3.
      MaxAttenuation = BinTools.GetUInt16(data, 1);
      CurrentAttenuation = BinTools.GetUInt16(data, 3);
    }
  }

  public class GetFrequencyResponse : RFEmbeddedResponse
  {
    public EStatus Status { get; private set; }
    public EHoppingMode HoppingMode { get; private set; }
    public byte MaxFrequencyCount { get; private set; }
    public ArrayList Frequencies { get; private set; }

    public GetFrequencyResponse(DataBuffer data) : base(data)
    {
      // Read without the EStatus check that RFEmbeddedStatusResponse performs, so a nonzero or
      // undefined code is kept and the remaining fields are still decoded.
      Status = (EStatus)data[0];
      HoppingMode = (EHoppingMode)data[1];
      // Stored only; it does not bound the loop below, which relies on byte 3 alone.
      MaxFrequencyCount = data[2];
      // Each frequency takes 3 bytes from offset 4. For example, entry 2 is at offset 10. The
      // payload must be at least 4 + 3 × count bytes long.
      byte freqCount = data[3];
      // A count of 0 leaves the list empty. Entries are added in payload order, so list index i
      // holds frame entry i.
      Frequencies = new ArrayList();

      for (int i = 0; i < freqCount; i++)
        Frequencies.Add(BinTools.GetUInt32From24Bit(data, 4 + (3 * i)));
    }
  }

  public class GetSensitivityResponse : RFEmbeddedResponse
  {
    public EStatus Status { get; private set; }
    public short MaxSensitivity { get; private set; }
    public short MinSensitivity { get; private set; }
    public short CurrentSensitivity { get; private set; }

    public GetSensitivityResponse(DataBuffer data) : base(data)
    {
      // As in GetFrequencyResponse, the status is cast without validation. The payload needs at
      // least 7 bytes: the status byte plus three 16-bit values.
      Status = (EStatus)data[0];
      // Three signed 16-bit values follow the status byte, at offsets 1, 3 and 5.
      MaxSensitivity = BinTools.GetInt16(data, 1);
      MinSensitivity = BinTools.GetInt16(data, 3);
      CurrentSensitivity = BinTools.GetInt16(data, 5);
    }
  }

  public class GetLBTParamsResponse : RFEmbeddedResponse
  {
    public EStatus Status { get; private set; }
    public UInt16 ListenTime { get; private set; }
    public UInt16 IdleTime { get; private set; }
    public UInt16 MaxAllocationTime { get; private set; }
    public Int16 RSSIThreshold { get; private set; }

    public GetLBTParamsResponse(DataBuffer data) : base(data)
    {
      // Needs at least 9 bytes: the status byte plus four 16-bit fields. Like the other Get
      // responses, this class does not validate the status.
      Status = (EStatus)data[0];
      // Four 16-bit values at offsets 1, 3, 5 and 7; the RSSI threshold is signed.
      ListenTime = BinTools.GetUInt16(data, 1);
      IdleTime = BinTools.GetUInt16(data, 3);
      MaxAllocationTime = BinTools.GetUInt16(data, 5);
      RSSIThreshold = BinTools.GetInt16(data, 7);
    }
  }

  /// <summary>
  /// The base constructor throws when byte 0 is not a defined EStatus, so any constructed instance
  /// holds a defined Status. A nonzero status is logged, not thrown.
  /// </summary>
  public class SetAttenuationResponse : RFEmbeddedStatusResponse
  {
    public EStatus Status { get; private set; }

    public SetAttenuationResponse(DataBuffer data) : base(data)
    {
      // Repeats the status byte that the base class has already checked.
      Status = (EStatus)data[0];
    }
  }

  public class SetFrequencyResponse : RFEmbeddedStatusResponse
  {
    public EStatus Status { get; private set; }

    /// <summary>
    /// Only the status byte is decoded; any further bytes in the reply are not read.
    /// </summary>
    public SetFrequencyResponse(DataBuffer data) : base(data)
    {
      Status = (EStatus)data[0];
    }
  }

  public class SetSensitivityResponse : RFEmbeddedStatusResponse
  {
    public EStatus Status { get; private set; }
    public short CurrentValue { get; private set; }

    /// <summary>
    /// The reply must be at least 3 bytes: the status byte plus the 16-bit value.
    /// </summary>
    public SetSensitivityResponse(DataBuffer data) : base(data)
    {
      Status = (EStatus)data[0];
      // The signed sensitivity in effect after the change, at offset 1.
      CurrentValue = BinTools.GetInt16(data, 1);
    }
  }

  public class SetLBTParamsResponse : RFEmbeddedStatusResponse
  {
    /// <summary>
    /// Exposes no fields. RFEmbeddedStatusResponse keeps no copy of the bytes, unlike
    /// RFEmbeddedResponse, so nothing of the reply remains after the status check and its logging.
    /// </summary>
    public SetLBTParamsResponse(DataBuffer data) : base(data)
    {
    }
  }

  public class RebootResponse : RFEmbeddedResponse
  {
    /// <summary>
    /// Derives from RFEmbeddedResponse, so a Reboot reply is kept as raw bytes in ResponseData and
    /// no return-code check or logging takes place.
    /// </summary>
    public RebootResponse(DataBuffer data) : base(data)
    {
    }
  }

  public class SetHeartBeatResponse : RFEmbeddedStatusResponse
  {
    public SetHeartBeatResponse(DataBuffer data) : base(data)
    {
      // Same status byte the base class checked and logged.
      Status = (EStatus)data[0];
    }

    public EStatus Status { get; private set; }
  }

  public class SetAntennaPowerResponse : RFEmbeddedStatusResponse
  {
    public SetAntennaPowerResponse(DataBuffer data) : base(data)
    {
      // The same pattern as SetHeartBeatResponse: the base constructor has already validated and
      // logged this byte before it is stored here.
      Status = (EStatus)data[0];
    }

    public EStatus Status { get; private set; }
  }
}
