using System;
using Connect.Core.IO.Protocol;
using Connect.Core.Tag;
using Connect.Tools;

namespace Connect.Core.Parser.MTIRU888
{
}

namespace Connect.Devices.MTIRU888Reader
{
    /// <summary>
    /// What RFID_MacGetModuleID asks for.
    /// </summary>
    internal enum MTIRU888DeviceInformationType
    {
        FirmwareId = 0,
        HardwareId = 1,
        OEMCfgId = 2,
        OEMCfgUpdateId = 3,
    }

    /// <summary>
    /// An inventory request starts a round (returning its first tag) or fetches the next tag.
    /// </summary>
    internal enum MTIRU888InventoryMethod
    {
        StartInventoryRound = 1,
        NextTag = 2,
        GetAllTags = 3,
    }

    internal static class MTIRU888Util
    {
        private static readonly Tools.Logging.ILog _logger = Tools.Logging.LogManager.GetLogger(typeof(MTIRU888Util));

        /// <summary>
        /// Logs a reply frame when MTIRU888Consts.ShowResponseData is set.
        /// </summary>
        public static void DisplayResponseData(MTIRU888Command command, byte[] frame)
        {
            if (MTIRU888Consts.ShowResponseData)
                _logger.Debug("Response to " + command + ": " + BinTools.GetHexString(frame, true));
        }

        /// <summary>
        /// Decodes the tag of an inventory reply: [2] status, [3] tags still to fetch, then for
        /// the RSSI form [4] RSSI and [5..7] frequency (kHz, low byte first), then the PC+EPC
        /// length, the PC (its first byte is returned) and the EPC. The Leo module answers in the
        /// same layout. No tag (null) when the status is not OK or the EPC is empty.
        /// </summary>
        public static IIdentifier ParseInventoryResponse(byte[] frame, bool withRssi, bool isLeo, out EMTIError status,
                                                         out int tagsFound, out byte rssi, out byte pc, out int frequency)
        {
            status = (EMTIError)frame[2];
            tagsFound = frame[3];
            rssi = 0;
            frequency = 0;
            pc = 0;
            var offset = 4;
            if (withRssi)
            {
                rssi = frame[4];
                frequency = frame[5] | frame[6] << 8 | frame[7] << 16;
                offset = 8;
            }
            var epcLength = frame[offset] - 2;
            if (status != EMTIError.RFID_STATUS_OK || epcLength <= 0)
                return null;
            pc = frame[offset + 1];
            return EpcFactoryService.GetInstance().CreateEpc(BinTools.SubBytes(frame, offset + 3, epcLength));
        }
    }

    internal class MTIRU888GetDebugInformationResponse : MTIRU888Response
    {
        [MessageResponseField]
        public byte ResponseCode;

        public MTIRU888GetDebugInformationResponse(byte[] responseData)
            : base(responseData)
        {
            CheckResponseError(responseData, out ResponseCode);
        }
    }

    internal class MTIRU888RFID_AntennaPortSetPowerLevelResponse : MTIRU888Response
    {
        [MessageResponseField]
        public byte ResponseCode;

        public MTIRU888RFID_AntennaPortSetPowerLevelResponse(byte[] responseData)
            : base(responseData)
        {
            CheckResponseError(responseData, out ResponseCode);
        }
    }

    internal class MTIRU888RFID_AntennaPortSetFrequencyResponse : MTIRU888Response
    {
        [MessageResponseField]
        public byte ResponseCode;

        public MTIRU888RFID_AntennaPortSetFrequencyResponse(byte[] responseData)
            : base(responseData)
        {
            CheckResponseError(responseData, out ResponseCode);
        }
    }
}
