/*
 * Reads a tag-lock reply by logging the raw bytes and taking the byte at offset 2 as Status.
 */
using Connect.Core.IO.Protocol;
using Connect.Tools;

namespace Connect.Devices.MTIRU888Reader
{
    internal class MTIRU888RFID_18K6CTagLockResponse : MTIRU888Response
    {
        #region variables
        /// <summary>
        /// 1 byte Status
        /// </summary>
        [MessageResponseField]
        public byte Status;
        #endregion

        #region construction
        public MTIRU888RFID_18K6CTagLockResponse(byte[] responseData) : base(responseData)
        {
            _logger.Debug("Lock response: " + BinTools.GetHexString(responseData, true));

            // A null reply, or one of two bytes or fewer, leaves Status at 0 instead of throwing.
            if (responseData != null && responseData.Length > 2)
            {
                Status = responseData[2];
            }
        }
        #endregion
    }
}
