/*
 * Response classes that decode the reader's frames. In these frames byte 0 is the response code,
 * byte 1 the packet length, and byte 2 the status. Most classes either run CheckResponseError and
 * leave their fields at default values when it fails, or read the status byte directly. The two
 * inventory classes pass the frame to MTIRU888Util.ParseInventoryResponse, telling it whether RSSI
 * is present and passing on the parser's isLeo flag.
 */
using System;
using Connect.Core.IO.Protocol;
using Connect.Core.Tag;
using Connect.Tools;
using Connect.Tools.Logging;
using Connect.Core.Devices.RfidDevice;

namespace Connect.Devices.MTIRU888Reader
{
	internal class MTIRU888GetDeviceInformationResponse : MTIRU888Response
	{
		[MessageResponseField]
		public byte[] DeviceInformation;
		[MessageResponseField]
		public EMTIError Status;

		public MTIRU888GetDeviceInformationResponse(byte[] responseData)
			: base(responseData)
		{
			// If byte 2 is not one of the four listed status codes, it is taken as the first data
			// byte. Status is forced to OK, and DeviceInformation gets length-2 bytes from index
			// 2. For example, a length of 0x0A gives 8 bytes, at indices 2 to 9.
			Status = (EMTIError)responseData[2];
			if (Status != EMTIError.RFID_STATUS_OK && Status != EMTIError.RFID_ERROR_CMD_INVALID_DATA_LENGTH
				&& Status != EMTIError.RFID_ERROR_CMD_INVALID_PARAMETER && Status != EMTIError.RFID_ERROR_SYS_MODULE_FAILURE)
			{
				Status = EMTIError.RFID_STATUS_OK;
				DeviceInformation = new byte[responseData[1] - 2];
				Array.Copy(responseData, 2, DeviceInformation, 0, responseData[1] - 2);
				return;
			}
			// For the three listed error codes, DeviceInformation stays null.
			if (Status != EMTIError.RFID_STATUS_OK) return;
			// The reader's length covers the whole packet, so the data after the status byte is
			// length minus 3 bytes, index 3 through length - 1.
			DeviceInformation = new byte[responseData[1] - 3];
			Array.Copy(responseData, 3, DeviceInformation, 0, responseData[1] - 3);
		}
	}

	internal class MTIRU888ReadOEMConfigDataResponse : MTIRU888Response
	{
		[MessageResponseField]
		public byte ConfigData;

		public MTIRU888ReadOEMConfigDataResponse(byte[] responseData)
			: base(responseData)
		{
			// Takes the single byte after the status byte without examining the status. A frame
			// shorter than 4 bytes throws here.
			this.ConfigData = responseData[3];
		}
	}

	internal class MTIRU888RFID_18K6CTagInventoryResponse : MTIRU888Response
	{
		[MessageResponseField]
		public IIdentifier Tag;
		[MessageResponseField]
		public byte RSSI;
		[MessageResponseField]
		public int Frequency;
		[MessageResponseField]
		public int TagsFound;
		[MessageResponseField]
		public EMTIError Status;
		[MessageResponseField]
		public byte PC;

		public MTIRU888RFID_18K6CTagInventoryResponse(byte[] responseData, bool isLeo)
			: base(responseData)
		{
			// false selects the layout without RSSI. Status, count, RSSI, PC and frequency all
			// come back through out parameters.
			this.Tag = MTIRU888Util.ParseInventoryResponse(responseData, false, isLeo, out Status, out TagsFound, out RSSI, out PC, out Frequency);
		}
	}

	internal class MTIRU888RFID_18K6CTagInventoryRSSIResponse : MTIRU888Response
	{
		[MessageResponseField]
		public IIdentifier Tag;
		[MessageResponseField]
		public Int32 TagsFound;
		[MessageResponseField]
		public byte RSSI;
		[MessageResponseField]
		public Int32 Frequency;
		[MessageResponseField]
		public EMTIError Status;
		[MessageResponseField]
		public byte PC;

		public MTIRU888RFID_18K6CTagInventoryRSSIResponse(byte[] responseData, bool isLeo)
			: base(responseData)
		{
			// Same decoding as the plain inventory response, but with the RSSI layout selected.
			this.Tag = MTIRU888Util.ParseInventoryResponse(responseData, true, isLeo, out Status, out TagsFound, out RSSI, out PC, out Frequency);
		}
	}

	internal class MTIRU888RFID_RadioSetRegionResponse : MTIRU888Response
	{
		[MessageResponseField]
		public byte ResponseCode;

		public MTIRU888RFID_RadioSetRegionResponse(byte[] responseData)
			: base(responseData)
		{
			// Only the code is kept; the pass/fail result is discarded. ResponseCode stays 0 when
			// the frame is too short to hold a status.
			CheckResponseError(responseData, out ResponseCode);
		}
	}

	internal class MTIRU888RFID_RadioGetRegionResponse : MTIRU888Response
	{
		[MessageResponseField]
		public ERegionOfOperation RegionOfOperation;
		[MessageResponseField]
		public byte ResponseCode;

		public MTIRU888RFID_RadioGetRegionResponse(byte[] responseData)
			: base(responseData)
		{
			// The region byte sits at index 3, so at least 4 bytes are required. On any failure,
			// RegionOfOperation keeps its default value.
			if (!CheckResponseError(responseData, 4, out ResponseCode)) return;
			RegionOfOperation = (ERegionOfOperation)responseData[3];
		}
	}

	internal class MTIRU888RFID_AntennaPortSetStateResponse : MTIRU888Response
	{
		[MessageResponseField]
		public byte ResponseCode;

		public MTIRU888RFID_AntennaPortSetStateResponse(byte[] responseData)
			: base(responseData)
		{
			// Requires at least 4 bytes, but only the status code is stored.
			CheckResponseError(responseData, 4, out ResponseCode);
		}
	}

	internal class MTIRU888RFID_18K6CTagSelectResponse : MTIRU888Response
	{
		[MessageResponseField]
		public byte ErrorCode;

		public MTIRU888RFID_18K6CTagSelectResponse(byte[] responseData)
			: base(responseData)
		{
			// Stores the raw status byte without a length check or lookup. A frame shorter than 3
			// bytes throws.
			ErrorCode = responseData[2];
		}
	}

	internal class MTIRU888RFID_18K6CTagNXPCommandResponse : MTIRU888Response
	{
		[MessageResponseField]
		public byte[] NXPResponse;
		[MessageResponseField]
		public byte Status;
		[MessageResponseField]
		public byte ResponseCode;

		public MTIRU888RFID_18K6CTagNXPCommandResponse(byte[] responseData)
			: base(responseData)
		{
			// After a passing status, the copy starts at index 2, so NXPResponse includes the
			// status byte. For example, a length of 8 gives 6 bytes, at indices 2 to 7.
			if (!CheckResponseError(responseData, out ResponseCode)) return;
			Status = responseData[2];
			NXPResponse = new byte[responseData[1] - 2];
			Array.Copy(responseData, 2, NXPResponse, 0, responseData[1] - 2);
		}
	}

	internal class MTIRU888RFID_18K6CTagReadResponse : MTIRU888Response
	{
		[MessageResponseField]
		public byte[] Data;
		[MessageResponseField]
		public byte ResponseCode;

		public MTIRU888RFID_18K6CTagReadResponse(byte[] responseData)
			: base(responseData)
		{
			if (!CheckResponseError(responseData, out ResponseCode)) return;
			// Byte 3 is the word count, and the data starts at index 4. A count of 3 copies 6
			// bytes, at indices 4 to 9.
			Data = new byte[responseData[3] * 2];
			Array.Copy(responseData, 4, Data, 0, responseData[3] * 2);
		}
	}

	internal class MTIRU888RFID_18K6CTagKillResponse : MTIRU888Response
	{
		[MessageResponseField]
		public byte Status;

		public MTIRU888RFID_18K6CTagKillResponse(byte[] responseData)
			: base(responseData)
		{
			// The status check is skipped. Status is set from byte 2 only when the frame has more
			// than 2 bytes, and stays 0 otherwise.
			_logger.Debug("Kill response: " + BinTools.GetHexString(responseData, true));
			if (responseData != null && responseData.Length > 2)
				Status = responseData[2];
		}
	}
}
