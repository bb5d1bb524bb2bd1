/*
 * Builds the request frames for the reader. Each subclass passes its command to the base
 * constructor, then appends its parameter bytes to the inherited data buffer in wire order. The
 * base RawData then puts the command byte and a length byte (data length plus 2) in front. The tag
 * select and tag read layouts depend on the static MTIRU888Consts.Version, so it must hold the
 * right value before those requests are built. In the read, lock and write requests a null
 * password is replaced by four zero bytes.
 */
using System;
using Connect.Tools;
using Connect.Core.Devices.RfidDevice;
using Connect.Core.Tag;

namespace Connect.Devices.MTIRU888Reader
{
	internal class MTIRU888GetDeviceInformationRequest : MTIRU888Request
	{
		public MTIRU888GetDeviceInformationRequest(MTIRU888DeviceInformationType informationType)
			: base(MTIRU888Command.RFID_MacGetModuleID)
		{
			// One data byte, so the frame is the command byte, 3, and then the type byte.
			data.AppendByte((byte)informationType);
		}
	}

	internal class MTIRU888GetDebugInformationRequest : MTIRU888Request
	{
		public MTIRU888GetDebugInformationRequest()
			: base(MTIRU888Command.RFID_MacGetDebugValue)
		{ }
	}

	internal class MTIRU888ReadOEMConfigDataRequest : MTIRU888Request
	{
		public MTIRU888ReadOEMConfigDataRequest(UInt16 addr)
			: base(MTIRU888Command.RFID_MacReadOemData)
		{
			data.AppendUInt16(addr);
		}
	}

	internal class MTIRU888RFID_18K6CTagInventoryRequest : MTIRU888Request
	{
		public MTIRU888RFID_18K6CTagInventoryRequest(MTIRU888InventoryMethod inventoryMethod)
			: base(MTIRU888Command.RFID_18K6CTagInventory)
		{
			data.AppendByte((byte)inventoryMethod);
		}
	}

	internal class MTIRU888RFID_18K6CTagInventoryRSSIRequest : MTIRU888Request
	{
		public MTIRU888RFID_18K6CTagInventoryRSSIRequest(MTIRU888InventoryMethod inventoryMethod)
			: base(MTIRU888Command.RFID_18K6CTagInventoryRSSI)
		{
			data.AppendByte((byte)inventoryMethod);
		}
	}

	internal class MTIRU888RFID_RadioSetRegionRequest : MTIRU888Request
	{
		public MTIRU888RFID_RadioSetRegionRequest(ERegionOfOperation regionOfOperation)
			: base(MTIRU888Command.RFID_RadioSetRegion)
		{
			data.AppendByte((byte)regionOfOperation);
		}
	}

	internal class MTIRU888RFID_RadioGetRegionRequest : MTIRU888Request
	{
		public MTIRU888RFID_RadioGetRegionRequest()
			: base(MTIRU888Command.RFID_RadioGetRgion)
		{ }
	}

	internal class MTIRU888RFID_AntennaPortSetPowerLevelRequest : MTIRU888Request
	{
		public MTIRU888RFID_AntennaPortSetPowerLevelRequest(byte power)
			: base(MTIRU888Command.RFID_AntennaPortSetPowerLevel)
		{
			data.AppendByte(power);
		}
	}

	internal class MTIRU888RFID_AntennaPortSetFrequencyRequest : MTIRU888Request
	{
		/// <summary>
		/// Data is seven bytes (mask, three frequency bytes, RSSI level, two zero bytes), so the
		/// length byte is 9.
		/// </summary>
		public MTIRU888RFID_AntennaPortSetFrequencyRequest(EAntennaMask mask, Int64 frequency, byte rssiLevel)
			: base(MTIRU888Command.RFID_AntennaPortSetFrequency)
		{
			data.AppendByte((byte)mask);
			// The frequency is packed into three bytes, least significant first, and bits above 24
			// are dropped. For example, 0x0DBBA0 is sent as A0 BB 0D.
			data.AppendByte((byte)(frequency & 0xff));
			data.AppendByte((byte)((frequency & 0xff00) >> 8));
			data.AppendByte((byte)((frequency & 0xff0000) >> 16));
			data.AppendByte(rssiLevel);
			data.AppendByteArray(new byte[2]);
		}
	}

	internal class MTIRU888RFID_18K6CSetQueryParameterRequest : MTIRU888Request
	{
		/// <summary>
		/// Each setting is a flag byte (1 to apply, 0 to skip) followed by its value. The value
		/// byte is sent even when the flag is 0, so the data is always 12 bytes and the length byte
		/// is 14.
		/// </summary>
		public MTIRU888RFID_18K6CSetQueryParameterRequest(Boolean setFrequency, ETRFrequency linkFrequency, Boolean setMiller, EMillerValue millerValue, Boolean setSession, EpcSelectTarget session, Boolean setTRext, ETRextValue trextValue, Boolean setQValue, byte qValue, Boolean setRSSI, ERSSIValue rssiValue)
			: base(MTIRU888Command.RFID_18K6CSetQueryParameter)
		{
			data.AppendByte(setFrequency ? (byte)1 : (byte)0);
			data.AppendByte((byte)linkFrequency);
			data.AppendByte(setMiller ? (byte)1 : (byte)0);
			data.AppendByte((byte)millerValue);
			data.AppendByte(setSession ? (byte)1 : (byte)0);
			data.AppendByte((byte)session);
			data.AppendByte(setTRext ? (byte)1 : (byte)0);
			data.AppendByte((byte)trextValue);
			data.AppendByte(setQValue ? (byte)1 : (byte)0);
			data.AppendByte(qValue);
			data.AppendByte(setRSSI ? (byte)1 : (byte)0);
			data.AppendByte((byte)rssiValue);
		}

	}

	internal class MTIRU888RFID_18K6CTagSelectRequest : MTIRU888Request
	{
		public MTIRU888RFID_18K6CTagSelectRequest(byte[] identifier)
			: base(MTIRU888Command.RFID_18K6CTagSelect)
		{
			// A length byte comes first, then the identifier itself.
			data.AppendByte((byte)identifier.Length);
			data.AppendByteArray(identifier);
			// When Version is below 10000, zeros pad the frame to a fixed 64 bytes. The data is 1
			// + n + (61 - n) = 62 bytes, so with a 12-byte identifier, 49 zeros are added. An
			// identifier longer than 61 bytes makes the padding size negative, and array creation
			// throws.
			if (MTIRU888Consts.Version < 10000) data.AppendByteArray(new byte[64 - identifier.Length - 3]);
		}
	}

	internal class MTIRU888RFID_18K6CTagNXPCommandRequest : MTIRU888Request
	{

		public MTIRU888RFID_18K6CTagNXPCommandRequest(byte[] nxpData, byte[] accessPassword)
			: base(MTIRU888Command.RFID_18K6CTagNXPCommand)
		{
			// Two fixed bytes precede the password. The password and NXP data are appended as
			// given, in that order, without any length check here.
			data.AppendByte(9);
			data.AppendByte(0);
			data.AppendByteArray(accessPassword);
			data.AppendByteArray(nxpData);
		}
	}

	internal class MTIRU888RFID_18K6CTagReadRequest : MTIRU888Request
	{
		public MTIRU888RFID_18K6CTagReadRequest(byte[] accessPassword, EpcMemoryBank memoryBank, byte address, byte length)
			: base(MTIRU888Command.RFID_18K6CTagRead)
		{
			data.AppendByte((byte)memoryBank);
			data.AppendByte(address);
			// The 4-byte password field exists only when Version is 10000 or higher. Older layouts
			// send just bank, address and length.
			if (MTIRU888Consts.Version >= 10000)
			{
				if (accessPassword == null)
					data.AppendByteArray(new byte[4]);
				else
					data.AppendByteArray(accessPassword);
			}
			data.AppendByte(length);
		}

	}

	internal class MTIRU888RFID_18K6CTagKillRequest : MTIRU888Request
	{
		public MTIRU888RFID_18K6CTagKillRequest(byte[] killPassword)
			: base(MTIRU888Command.RFID_18K6CTagKill)
		{
			// The data is exactly the four password bytes, so the length byte is 6. A null
			// password or one of any other length is rejected before anything is appended.
			if (killPassword == null) throw new ArgumentNullException("killPassword");
			if (killPassword.Length != 4) throw new ArgumentOutOfRangeException("killPassword", "password must be exactly 4 bytes");
			data.AppendByteArray(killPassword);
		}

	}

	internal class MTIRU888RFID_18K6CTagLockRequest : MTIRU888Request
	{
		public MTIRU888RFID_18K6CTagLockRequest(byte[] accessPassword, byte lockAction, byte memorySpace)
			: base(MTIRU888Command.RFID_18K6CTagLock)
		{
			// A null password is allowed and becomes four zero bytes. A non-null password must be
			// exactly 4 bytes. The order is lock action, memory space, password.
			if (accessPassword != null && accessPassword.Length != 4) throw new ArgumentOutOfRangeException("accessPassword", "password must be exactly 4 bytes");
			data.AppendByte(lockAction);
			data.AppendByte(memorySpace);
			data.AppendByteArray(accessPassword ?? new byte[4]);
		}

	}

	internal class MTIRU888RFID_18K6CTagWriteRequest : MTIRU888Request
	{
		public MTIRU888RFID_18K6CTagWriteRequest(EpcMemoryBank memoryBank, byte address, byte[] accessPassword, byte[] memoryData)
			: base(MTIRU888Command.RFID_18K6CTagWrite)
		{
			data.AppendByte((byte)memoryBank);
			data.AppendByte(address);
			if (accessPassword != null) data.AppendByteArray(accessPassword);
			else data.AppendByteArray(new byte[4]);
			// The count is in 16-bit words. For example, 8 data bytes give a count of 4, followed
			// by all 8 bytes.
			data.AppendByte((byte)(memoryData.Length / 2));
			data.AppendByteArray(memoryData);
		}

	}

}
