/*
 * Base class for reader responses. It keeps its own copy of the raw frame and offers a status
 * check to the subclasses. CheckResponseError reads the status byte at index 2 and logs the
 * description from MTIRU888Error when the status is a failure. Subclasses use its result to decide
 * whether to decode further fields.
 */
using System;
using System.Linq;
using Connect.Core.IO.Protocol;

namespace Connect.Devices.MTIRU888Reader
{
	/// <summary>
	/// Base class for all responses from the MTIRU888 device.
	/// </summary>
	internal class MTIRU888Response : ProtocolMessage
	{
		protected Tools.Logging.ILog _logger = Tools.Logging.LogManager.GetLogger(typeof(MTIRU888Response));

		[MessageResponseField]
		public byte[] ResponseData;

		public MTIRU888Response(byte[] responseData)
			: base(EMessageType.Response)
		{
			// Copying into a new array keeps ResponseData unaffected by later changes to the
			// caller's buffer.
			ResponseData = new byte[responseData.Length];
			Array.Copy(responseData, ResponseData, responseData.Length);
		}

		protected bool CheckResponseError(byte[] responseData, out byte responseCode)
		{
			return CheckResponseError(responseData, 0, out responseCode);
		}

		/// <summary>
		/// Returns false, leaving responseCode at 0, for null data, data shorter than 3 bytes, or
		/// data shorter than a positive minLen. Otherwise responseCode gets the status byte, and
		/// the result is false when IsError reports a failure. A minLen of 0 skips the extra length
		/// check.
		/// </summary>
		protected bool CheckResponseError(byte[] responseData, int minLen, out byte responseCode)
		{
			lock(this)
			{
				responseCode = 0;
				if (responseData == null)
				{
					_logger.Warn("Could not check the response data since it is null.");
					return false;
				}
				if (responseData.Length < 3)
				{
					_logger.Warn("The error response can not be parsed (data shortage); the response data is " + Tools.BinTools.GetHexString(responseData, true));
					return false;
				}
				if (minLen > 0 && responseData.Length < minLen)
				{
					_logger.Warn("The error response can not be parsed (data shortage); the response data is " + Tools.BinTools.GetHexString(responseData, true));
					return false;
				}

				responseCode = responseData[2];
				if (MTIRU888Error.Instance.IsError((EMTIError)responseData[2]))
				{
					// The command name is derived as in the parser, from the first byte minus one.
					_logger.Debug("Retrieved response error of command " + (MTIRU888Command)(responseData[0] - 1) + ": " + MTIRU888Error.Instance.GetErrorDescription((EMTIError)responseData[2]));
					return false;
				}

				return true;
			}
		}
	}
}
