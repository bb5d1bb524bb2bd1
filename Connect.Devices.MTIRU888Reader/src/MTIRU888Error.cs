/*
 * Maps EMTIError status codes to readable text and decides which codes count as errors. The first
 * read of Instance creates the single object and runs InitErr, which fills a static dictionary.
 * GetErrorDescription looks codes up in that dictionary and falls back to a hex text for codes it
 * lacks. IsError treats every value except RFID_STATUS_OK as a failure. The response classes reach
 * both methods through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connect.Devices.MTIRU888Reader
{
	internal class MTIRU888Error
	{
		/// <summary>
		/// Static and shared, and filled only by InitErr. Dictionary.Add throws on a duplicate key,
		/// so the table must be filled once; the Instance getter guarantees this by calling InitErr
		/// only when it creates the object.
		/// </summary>
		private static Dictionary<EMTIError, String> errors = new Dictionary<EMTIError, string>();

		private bool initialized = false;
		/// <summary>
		/// Adds one description per listed status code. The initialized flag makes a second call on
		/// the same object do nothing.
		/// </summary>
		private void InitErr()
		{
			if (!initialized)
			{
				errors.Add(EMTIError.RFID_STATUS_OK, "Performed result of command is success or tags have been found.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_REQRN, "Requesting allowance to access tag has failed.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_ACCESS, "Requesting is not permitted; or no tags response to reader.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_KILL, "Killing a tag is failed.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_NOREPLY, "Tag does not reply to Read/Write/Lock/Kill command. Completeness of command is not guaranteed.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_LOCK, "Locking a certain tag memory bank is failed.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_BLOCKWRITE, "Writing blocks of words to tag memory bank has failed.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_BLOCKERASE, "Erasing blocks of words of tag memory bank has failed.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_READ, "Reading tag memory is failed; reader do not get response from tag.");
				errors.Add(EMTIError.RFID_ERROR_18K6C_SELECT, "Trying to find certain tag has failed.");
				errors.Add(EMTIError.RFID_ERROR_SYS_CHANNEL_TIMEOUT, "Occupational time of operational channel is overtime.");
				errors.Add(EMTIError.RFID_ERROR_CMD_INVALID_DATA_LENGTH, "The value range in the data length field of command is invalid.");
				errors.Add(EMTIError.RFID_ERROR_CMD_INVALID_PARAMETER, "One of the function parameters of command is invalid.");
				errors.Add(EMTIError.RFID_ERROR_18K6B_INVALID_CRC, "CRC error occurred.");
				errors.Add(EMTIError.RFID_ERROR_18K6B_RFICREG_FIFO, "FIFO error occurred in the RFIC.");
				errors.Add(EMTIError.RFID_ERROR_18K6B_NO_RESPONSE, "No response from any tag.");
				errors.Add(EMTIError.RFID_ERROR_18K6B_NO_ACKNOWLEDGE, "The tag sends not acknowledge.");
				errors.Add(EMTIError.RFID_ERROR_18K6B_PREAMBLE, "Preamble error occurred.");
				errors.Add(EMTIError.RFID_ERROR_6CTAG_OTHER_ERROR, "Catch-all for errors not covered by other codes.");
				errors.Add(EMTIError.RFID_ERROR_6CTAG_MEMORY_OVERRUN, "The specified memory location does not exist or the PC value is not supported by the tag.");
				errors.Add(EMTIError.RFID_ERROR_6CTAG_MEMORY_LOCKED, "The specified memory location is locked unless access password is applied; or it is “Always Not Accessible” and is either not writeable or not readable permanently.");
				errors.Add(EMTIError.RFID_ERROR_6CTAG_INSUFFICIENT_POWER, "The tag has insufficient power to perform the memory-write operation.");
				errors.Add(EMTIError.RFID_ERROR_6CTAG_NONSPECIFIC_ERROR, "The tag does not support error-specific codes.");
				errors.Add(EMTIError.RFID_ERROR_HWOPT_READONLY_ADDRESS, "The OEMCfg address is read only.");
				errors.Add(EMTIError.RFID_ERROR_HWOPT_UNSUPPORTED_REGION, "The region selection is unsupported.");
				errors.Add(EMTIError.RFID_ERROR_SYS_SECURITY_FAILURE, "Checking security protection of product has failed.");
				errors.Add(EMTIError.RFID_ERROR_SYS_MODULE_FAILURE, "The underlying module encountered an error. The RFID module indicated a failure. For tag operation, the RFID module did not get any reply from tag.");

				initialized = true;
			}
		}

		#region singleton
		private MTIRU888Error()
		{ }

		/// <summary>
		/// provides singleton access
		/// </summary>
		public static MTIRU888Error Instance
		{
			get
			{
				// The first access creates the object and fills the table before returning it, so
				// GetErrorDescription never sees an unfilled table through Instance.
				if (instance == null)
				{
					instance = new MTIRU888Error();
					instance.InitErr();
				}
				return instance;
			}
		}
		private static MTIRU888Error instance = null;
		#endregion

		/// <summary>
		/// Returns a string describing an error
		/// </summary>
		/// <param name="error">The errorcode</param>
		/// <returns></returns>
		public String GetErrorDescription(EMTIError error)
		{
			// A code with no entry is reported by its byte value as two uppercase hex digits. For
			// example, a value of 0x7F gives "unknown errorcode 7F".
			if (!errors.ContainsKey(error))
				return "unknown errorcode " + ((byte)error).ToString("X02");

			return errors[error];
		}

		/// <summary>
		/// Returns true if the given errorcode is an actual error
		/// </summary>
		public bool IsError(EMTIError error)
		{
			// Only RFID_STATUS_OK passes. Any other value is an error, including values with no
			// description.
			return error != EMTIError.RFID_STATUS_OK;
		}
	}
}
