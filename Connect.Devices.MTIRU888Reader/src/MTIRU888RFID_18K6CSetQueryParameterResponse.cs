/*
 * Decodes the reply to the 18K6C set-query-parameter command into typed fields. The constructor
 * logs the raw bytes, lets the base class check for an error and fill ResponseCode, and stops if
 * that check fails. Otherwise it needs at least 14 bytes and casts the bytes at offsets 3 to 13
 * into the six parameter fields.
 */
using Connect.Core.Devices;
using Connect.Core.Devices.RfidDevice;
using Connect.Core.IO.Protocol;
using Connect.Tools;

namespace Connect.Devices.MTIRU888Reader
{
    internal class MTIRU888RFID_18K6CSetQueryParameterResponse : MTIRU888Response
    {
        #region variables
        /// <summary>
        /// 1 byte ETRFrequency
        /// </summary>
        [MessageResponseField]
        public ETRFrequency LinkFrequency;

        /// <summary>
        /// 1 byte EMillerValue
        /// </summary>
        [MessageResponseField]
        public EMillerValue MillerValue;

        /// <summary>
        /// 1 byte Session
        /// </summary>
        [MessageResponseField]
        public EpcSelectTarget Session;

        /// <summary>
        /// 1 byte ETRextValue
        /// </summary>
        [MessageResponseField]
        public ETRextValue TRextValue;

        /// <summary>
        /// 1 byte QValue
        /// </summary>
        [MessageResponseField]
        public byte QValue;

        /// <summary>
        /// 1 byte ERSSIValue
        /// </summary>
        [MessageResponseField]
        public ERSSIValue RSSIValue;

        /// <summary>
        /// 1 byte ResponseCode
        /// </summary>
        [MessageResponseField]
        public byte ResponseCode;
        #endregion

        #region construction
        public MTIRU888RFID_18K6CSetQueryParameterResponse(byte[] responseData) : base(responseData)
        {
            _logger.Debug("SetQuery response: " + BinTools.GetHexString(responseData, true));

            // On a failed check, every field except ResponseCode keeps its default of zero.
            if (!CheckResponseError(responseData, out ResponseCode))
            {
                return;
            }

            // Offset 13 is the last byte read, so 14 is the shortest length that keeps every index
            // below in range.
            if (responseData.Length < 14)
            {
                throw new DeviceException("Response for setting 18K6C query parameters failed with data shortage");
            }

            // Values sit only at odd offsets, and the even bytes between them are skipped. Enum
            // casts don't validate, so an unknown byte becomes an unnamed enum value.
            LinkFrequency = (ETRFrequency)responseData[3];
            MillerValue = (EMillerValue)responseData[5];
            Session = (EpcSelectTarget)responseData[7];
            TRextValue = (ETRextValue)responseData[9];
            QValue = responseData[11];
            RSSIValue = (ERSSIValue)responseData[13];
        }
        #endregion
    }
}
