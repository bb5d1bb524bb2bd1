/*
 * Decodes a tag-write reply. It logs the raw bytes, lets the base class check for an error and
 * fill ResponseCode, and on success reads the written word count from offset 3.
 */
using Connect.Core.IO.Protocol;
using Connect.Tools;

namespace Connect.Devices.MTIRU888Reader
{
    internal class MTIRU888RFID_18K6CTagWriteResponse : MTIRU888Response
    {
        #region variables

        /// <summary>
        /// 1 byte Words written
        /// </summary>
        [MessageResponseField]
        public byte WordsWritten;

        /// <summary>
        /// 1 byte ResponseCode
        /// </summary>
        [MessageResponseField]
        public byte ResponseCode;
        #endregion

        #region construction
        public MTIRU888RFID_18K6CTagWriteResponse(byte[] responseData) : base(responseData)
        {
            _logger.Debug("Write response: " + BinTools.GetHexString(responseData, true));

            // When the check fails, WordsWritten stays 0, so only ResponseCode carries the
            // outcome.
            if (!CheckResponseError(responseData, out ResponseCode))
            {
                return;
            }

            WordsWritten = responseData[3];
        }
        #endregion
    }
}
