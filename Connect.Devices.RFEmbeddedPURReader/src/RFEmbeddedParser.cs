/*
 * Splits a received byte stream into reader frames and turns each frame into a typed message.
 * DelimitStream finds the start marker and, once enough bytes follow it, reports the frame's
 * offset and length. ParseMessage takes such a frame, whose offsets are counted from the marker,
 * reads the command code and payload, and picks the response or notification class for that
 * command. The sizes assume ten bytes for a frame without payload, or eleven plus the payload
 * length when a data tag and payload are present.
 */
using Connect.Core.IO.Protocol;
using Connect.Core.IO;
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
  public class RFEmbeddedParser : IMessageParser
  {
    #region IMessageParser Members

    public DelimiterResult DelimitStream(byte[] streamData)
    {
      // With no marker anywhere there is nothing to report, so no offset is returned.
      int start = BinTools.FindBytes(streamData, Consts.StartBytes);
      if (start < 0) 
        return new DelimiterResult(false);

      // Ten bytes is the smallest frame, so fewer bytes after the marker mean the frame is still
      // incomplete, and the marker offset is returned with the incomplete result.
      if (streamData.Length < start + 10) 
        return new DelimiterResult(false, start);
      
      // The payload length byte sits at offset 7 from the marker, and the payload itself starts at
      // offset 9.
      int payloadLength = streamData[start + 7];

      // The frame's size is counted from the start marker, so it must be buffered after start.
      if ((payloadLength == 0 && streamData.Length < start + 10) ||
          (payloadLength > 0 && streamData.Length < start + payloadLength + 11)) 
        return new DelimiterResult(false, start);

      // Example: a payload of 4 bytes gives 10 + 4 + 1 = 15, the extra byte being the data tag; an
      // empty payload has no data tag and stays at 10.
      int i = 10;
      if (payloadLength > 0)
        i += payloadLength + 1;

      // The length is the frame's size i, counted from start.
      return new DelimiterResult(true, start, i);
    }

    /// <summary>
    /// Expects frameData to begin at the start marker, as DelimitStream's offsets do; the marker
    /// argument is not read.
    /// </summary>
    public ProtocolMessage ParseMessage(DataBuffer frameData, object marker)
    {
      // The command code is read high byte first from offsets 4 and 5, so 0x01 then 0x02 gives
      // 0x0102.
      ECommand cmd = (ECommand)((frameData[4] << 8) + frameData[5]);
      byte length = frameData[7];
      DataBuffer data = null;
      
      // When the length byte is zero, data stays null, and that null is what the chosen
      // constructor below receives.
      if (length > 0)
        data = new DataBuffer(frameData.GetContent(9, length));

      // Each listed command code maps to exactly one message class, which is handed the payload
      // buffer as it is.
      switch (cmd)
      {
        case ECommand.GetSerialNumber:
          return new GetSerialNumberResponse(data);
        case ECommand.GetReaderType:
          return new GetReaderTypeResponse(data);
        case ECommand.GetHardwareRevision:
          return new GetHardwareRevisionResponse(data);
        case ECommand.GetSoftwareRevision:
          return new GetSoftwareRevisionResponse(data);
        case ECommand.GetBootloaderRevision:
          return new GetBootloaderRevisionResponse(data);
        case ECommand.GetCurrentSystem:
          return new GetCurrentSystemResponse(data);
        case ECommand.GetCurrentState:
          return new GetCurrentStateResponse(data);
        case ECommand.GetStatusRegister:
          return new GetStatusRegisterResponse(data);
        case ECommand.GetAntennaCount:
          return new GetAntennaCountResponse(data);
        case ECommand.GetAttenuation:
          return new GetAttenuationResponse(data);
        case ECommand.GetFrequency:
          return new GetFrequencyResponse(data);
        case ECommand.GetSensitivity:
          return new GetSensitivityResponse(data);
        case ECommand.GetLBTParams:
          return new GetLBTParamsResponse(data);
        
        // Setter and device commands follow the same pattern: the payload, possibly null, goes
        // straight to the matching class.
        case ECommand.SetAttenuation:
          return new SetAttenuationResponse(data);
        case ECommand.SetFrequency:
          return new SetFrequencyResponse(data);
        case ECommand.SetSensitivity:
          return new SetSensitivityResponse(data);
        case ECommand.SetLBTParams:
          return new SetLBTParamsResponse(data);
        case ECommand.Reboot:
          return new RebootResponse(data);
        case ECommand.SetHeartBeat:
          return new SetHeartBeatResponse(data);
        case ECommand.SetAntennaPower:
          return new SetAntennaPowerResponse(data);
        case ECommand.RestoreFactorySettings:
          return new RestoreFactorySettingsResponse(data);
        case ECommand.SaveSettingsPermanent:
          return new SaveSettingsPermanentResponse(data);
        
        case ECommand.SetParam:
          return new SetParamResponse(data);
        case ECommand.GetParam:
          return new GetParamResponse(data);
        case ECommand.SetDeviceName:
          return new SetDeviceNameResponse(data);
        case ECommand.GetDeviceName:
          return new GetDeviceNameResponse(data);
        case ECommand.SetDeviceLocation:
          return new SetDeviceLocationResponse(data);
        case ECommand.GetDeviceLocation:
          return new GetDeviceLocationResponse(data);
        case ECommand.SetTagMode:
          return new SetTagModeResponse(data);
        case ECommand.GetCurrentTagMode:
          return new GetCurrentTagModeResponse(data);
        case ECommand.GetTagFunctionList:
          return new GetTagFunctionListResponse(data);
        
        case ECommand.GetGPIOCaps:
          return new GetGPIOCapsResponse(data);
        case ECommand.GetGPIODirection:
          return new GetGPIODirectionResponse(data);
        case ECommand.SetGPIODirection:
          return new SetGPIODirectionResponse(data);
        case ECommand.GetGPIO:
          return new GetGPIOResponse(data);
        case ECommand.SetGPIO:
          return new SetGPIOResponse(data);
        case ECommand.ClearGPIO:
          return new ClearGPIOResponse(data);

        case ECommand.SetAntennaSequence:
          return new SetAntennaSequenceResponse(data);
        case ECommand.GetAntennaSequence:
          return new GetAntennaSequenceResponse(data);

        case ECommand.SetWorkingAntenna:
          return new SetWorkingAntennaResponse(data);
        case ECommand.GetWorkingAntenna:
          return new GetWorkingAntennaResponse(data);
        
        case ECommand.ActivateNotifications:
          return new ActivateNotificationsResponse(data);
        case ECommand.DeactivateNotifications:
          return new DeactivateNotificationsResponse(data);
        case ECommand.GetActiveNotifications:
          return new GetActiveNotificationsResponse(data);

        case ECommand.InventorySingle:
          return new InventorySingleResponse(data);
        case ECommand.InventoryCyclic:
          return new InventoryCyclicResponse(data);
        case ECommand.ReadFromTag:
          return new ReadFromTagResponse(data);
        case ECommand.WriteToTag:
          return new WriteToTagResponse(data);
        case ECommand.LockTag:
          return new LockTagResponse(data);
        case ECommand.KillTag:
          return new KillTagResponse(data);
        case ECommand.CustomTagCommand:
          return new CustomTagCommandResponse(data);
        case ECommand.ReadMultipleFromTag:
          return new ReadMultipleFromTagResponse(data);

        case ECommand.HeartBeatInterrupt:
          return new HearBeatInterruptNotification(data);
        case ECommand.InventoryCyclicInterrupt:
          return new InventoryCyclicInterruptNotification(data);
        case ECommand.StateChangedInterrupt:
          return new StateChangedInterruptNotification(data);
        case ECommand.StatusRegChangedInterrupt:
          return new StatusRegChangedInterruptResponse(data);
        case ECommand.BootUpFinished:
          return new BootUpFinishedResponse(data);
        case ECommand.NotificationInterrupt:
          return new NotificationInterruptResponse(data);
        case ECommand.OperationResultInterrupt:
           return new OperationResultInterruptResponse(data);
        case ECommand.GPIOValuesChangedInterrupt:
          return new GPIOValuesChangedInterruptResponse(data);
      }

      // A command code not listed above gives null rather than an exception, so callers must
      // handle a null message.
      return null;
    }

    #endregion
  }
}
