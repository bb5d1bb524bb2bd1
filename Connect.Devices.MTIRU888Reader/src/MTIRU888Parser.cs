/*
 * Splits the incoming byte stream into frames and turns each frame into a typed response object.
 * DelimitStream reports a frame as complete once the buffered byte count reaches the length byte
 * at index 1. ParseMessage subtracts one from the first byte to get an MTIRU888Command. It hands
 * the frame to MTIRU888Util.DisplayResponseData, then builds the matching response class from the
 * frame content. The public isLeo field is read only by the two inventory cases, so it must be set
 * before those frames are parsed.
 */
using System;
using System.Linq;
using Connect.Core.IO.Protocol;
using Connect.Core.Parser.MTIRU888;
using Connect.Tools;

namespace Connect.Devices.MTIRU888Reader
{
	/// <summary>
	/// Parses Messages for MTI RU888 reader communication.
	/// </summary>
	internal class MTIRU888Parser : IMessageParser
	{
		private Tools.Logging.ILog _logger = Tools.Logging.LogManager.GetLogger(typeof(MTIRU888Parser));

		/// <summary>
		/// Checks for completeness of the frame data
		/// </summary>
		/// <remarks>
		/// The length byte of the packet is compared to the length of the received data.
		/// </remarks>
		public DelimiterResult DelimitStream(byte[] streamData)
		{
			// Index 1 holds the packet length, so at least two bytes are needed before it can be
			// read.
			if (streamData.Length < 2)
				return new DelimiterResult(false);
			int currentPacketLength = streamData[1];
			// The length byte counts the whole packet. With 0x10 at index 1, a 12-byte buffer is
			// reported incomplete, and 16 or more bytes are reported complete.
			if (streamData.Length < currentPacketLength)
				return new DelimiterResult(false);
			return new DelimiterResult(true, 0, 0x40);
		}

		/// <summary>
		/// Decodes the Response recieved from the Reader.
		/// </summary>
		/// <param name="frameData">Data of one partial Response (without the start and end elements).</param>
		/// <param name="marker">Unused</param>
		public ProtocolMessage ParseMessage(DataBuffer frameData, object marker)
		{
			// The response code is one higher than the request's command code, so a first byte of
			// 0x11 is checked as command 0x10. An undefined code throws instead of returning null.
			if (!Enum.IsDefined(typeof(MTIRU888Command), frameData[0] - 1))
				throw new Core.Devices.DeviceException("The command " + (frameData[0] - 1).ToString("X02") + " is not accepted");

			MTIRU888Command cmd = (MTIRU888Command)(frameData[0] - 1);

			switch (cmd)
			{
				case MTIRU888Command.RFID_MacGetModuleID:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888GetDeviceInformationResponse(frameData.Content);

				case MTIRU888Command.RFID_MacGetDebugValue:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888GetDebugInformationResponse(frameData.Content);

				case MTIRU888Command.RFID_MacReadOemData:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888ReadOEMConfigDataResponse(frameData.Content);

				// Only the inventory responses take isLeo, and they take the value the field holds
				// when this frame is parsed.
				case MTIRU888Command.RFID_18K6CTagInventory:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CTagInventoryResponse(frameData.Content, isLeo);

				case MTIRU888Command.RFID_18K6CTagInventoryRSSI:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CTagInventoryRSSIResponse(frameData.Content, isLeo);

				case MTIRU888Command.RFID_RadioSetRegion:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_RadioSetRegionResponse(frameData.Content);

				case MTIRU888Command.RFID_RadioGetRgion:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_RadioGetRegionResponse(frameData.Content);

				case MTIRU888Command.RFID_AntennaPortSetPowerLevel:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_AntennaPortSetPowerLevelResponse(frameData.Content);

				case MTIRU888Command.RFID_AntennaPortSetFrequency:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_AntennaPortSetFrequencyResponse(frameData.Content);

				case MTIRU888Command.RFID_18K6CTagSelect:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CTagSelectResponse(frameData.Content);

				case MTIRU888Command.RFID_18K6CTagNXPCommand:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CTagNXPCommandResponse(frameData.Content);

				case MTIRU888Command.RFID_18K6CTagRead:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CTagReadResponse(frameData.Content);

				case MTIRU888Command.RFID_18K6CTagWrite:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CTagWriteResponse(frameData.Content);

				case MTIRU888Command.RFID_18K6CTagKill:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CTagKillResponse(frameData.Content);

				case MTIRU888Command.RFID_18K6CTagLock:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CTagLockResponse(frameData.Content);

				case MTIRU888Command.RFID_18K6CSetQueryParameter:
					MTIRU888Util.DisplayResponseData(cmd, frameData.Content);
					return new MTIRU888RFID_18K6CSetQueryParameterResponse(frameData.Content);
			}

			// Reached only for defined commands that have no case above. The log shows the raw
			// first byte, not the decremented command value.
			_logger.Warn("Received unknown response: " + frameData[0].ToString("X02"));
			_logger.Warn("Returning null");
			return null;
		}

		public bool CanDistinguishBetweenReponsesAndNotifications()
		{
			return false;
		}

		public EMessageType GetMessageType(byte[] frameData)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Public and settable by the owner of the parser. It defaults to false and is passed
		/// unchanged to both inventory response constructors.
		/// </summary>
		public bool isLeo = false;

	}
}
