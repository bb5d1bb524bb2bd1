using System;

namespace Connect.Tools
{
    /// <summary>
    /// Static helpers for sums, BCC and CRC variants; only CalculateSum and the table-driven
    /// CalculateCRC take the shared lock.
    /// </summary>
    public class CRCUtil
    {
        private static readonly object crcLock = new object();

        /// <summary>
        ///     Performs simple checksum algorithm based on summing up all bytes (both HEX and raw data) (modulo 256)
        /// </summary>
        /// <param name="data">Data to count checksum from</param>
        /// <returns>CRC based on summing</returns>
        public static byte CalculateSum(byte[] data)
        {
            return CalculateSum(data, 0, data.Length);
        }

        public static byte CalculateSum(byte[] data, int start, int length)
        {
            // Summation touches no shared state, yet it still serializes on the same lock as
            // CalculateCRC.
            lock (crcLock)
            {
                var sum = 0;
                var end = start + length;
                for (var i = start; i < end; i++)
                    sum += data[i];

                // The int accumulator holds the full total and only the low byte is returned, e.g.
                // 0xFF + 0x02 = 0x101 gives 0x01.
                return (byte)(sum & 0xFF);
            }
        }

        /// <summary>Calculate algorithm specified CRC value.</summary>
        /// <param name="crcType">Type of CRC algorithm.</param>
        /// <param name="data">bytes to calculate CRC from</param>
        /// <param name="start">index of firt byte to take</param>
        /// <param name="length">number of bytes to take</param>
        /// <returns>calculated CRC</returns>
        public static uint CalculateCRC(CRCType crcType, byte[] data, int start, int length)
        {
            return CalculateCRC(crcType, BinTools.SubBytes(data, start, length));
        }

        /// <summary>Calculate algorithm specified CRC value.</summary>
        /// <param name="crcType">Type of CRC algorithm.</param>
        /// <param name="data">bytes to calculate CRC from</param>
        /// <returns></returns>
        public static uint CalculateCRC(CRCType crcType, byte[] data)
        {
            // The lock is required because Init and the loop work on static fields shared by every
            // caller.
            lock (crcLock)
            {
                Init(crcType);

                for (var offset = 0; offset < data.Length; offset++)
                {
                    workb = data[offset];
                    if (parms.ReflectInput) workb = CRCTables.LUT8[workb];

                    // Bit by bit, MSB first: the data bit meets the register's top bit, and a 1
                    // shifts the chosen polynomial in. This works for every width from 1 to 32.
                    for (var i = 0; i < 8; i++)
                    {
                        var feedback = ((workb >> (7 - i)) & 1) != 0 ^ (parwb & CRCTables.topbit[parms.Width]) > 0;
                        parwb = parwb << 1;
                        if (feedback)
                            parwb ^= parms.Polynom;
                    }
                }
                // Masking to the width drops the bits shifted past the top during the loop.
                parwb &= CRCTables.widmask[parms.Width];
                // Reflected output uses the 16-bit lookup table for Width 16 and bit-by-bit
                // mirroring otherwise; the output XOR comes last.
                return (parms.ReflectOutput ? parms.Width == 16 ? CRCTables.LUT16[parwb] : mirrorMSB_LSB(parwb, (ushort)(parms.Width)) : parwb) ^ parms.XorOutput;
            }
        }

        /// <summary>
        /// MSB-first CRC with polynomial 0x1021 and initial value 0; the data bit and the CRC top
        /// bit are compared before each shift.
        /// </summary>
        public static ushort CalculateInsightCRC(byte[] buffer)
        {
            ushort crc = 0;

            for (var i = 0; i < buffer.Length; i++)
            {
                var data = (ushort) (buffer[i] << 8);
                for (var k = 0; k < 8; k++)
                {
                    if (((data & 0x8000) ^ (crc & 0x8000)) > 0)
                    {
                        crc = (ushort) ((crc << 1) & 0xffff);
                        crc ^= 0x1021;
                    }
                    else
                        crc = (ushort) ((crc << 1) & 0xffff);
                    data = (ushort) ((data << 1) & 0xffff);
                }
            }
            return crc;
        }

        /// <summary>
        /// Each data bit, MSB first, is shifted into the low end of the register; the polynomial is
        /// applied when the bit shifted out of the top was set.
        /// </summary>
        public static ushort CalculateThingMagicCRC(byte[] data, ushort crcInit, ushort crcPoly)
        {
            ushort crc = crcInit;
            for (var i = 0; i < data.Length; i++)
            {
                var bitmask = 0x80;
                for (var j = 0; j < 8; j++)
                {
                    var x = (crc & 0x8000) != 0;
                    crc = (ushort) ((crc << 1) & 0xffff);
                    if ((data[i] & bitmask) != 0)
                        crc++;
                    if (x)
                        crc ^= crcPoly;
                    bitmask >>= 1;
                }
            }
            return crc;
        }

        /// <summary>
        /// Reflected (LSB-first) CRC-16; crcPolynom must be given in its bit-reversed form because
        /// the register shifts right.
        /// </summary>
        public static ushort CalculateCRC16(byte[] data, ushort crcPolynom, ushort crcInitial)
        {
            return CalculateCRC16(data, crcPolynom, crcInitial, 0, data.Length);
        }

        public static ushort CalculateCRC16(byte[] data, ushort crcPolynom, ushort crcInitial, int offset, int len)
        {
            ushort crc = crcInitial;
            var end = offset + len;
            for (var i = offset; i < end; i++)
            {
                crc ^= data[i];
                for (var j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (ushort) ((crc >> 1) ^ crcPolynom);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }

        /// <summary>
        ///     Performs BCC (Block Check Character) algorithm. Parameters are data from which BCC is counted and initial value
        ///     of checksum. Usually this value is 0x00 so the overall BCC checksum is accumulation (indlucing even checksum byte)
        ///     is 0x00
        /// </summary>
        /// <param name="data">Data to count checksum from</param>
        /// <param name="initialValue">Initial value, usually 0x00</param>
        /// <returns>Calculated BCC checksum</returns>
        public static byte CalculateBCC(byte[] data, byte initialValue)
        {
            return CalculateBCC(data, initialValue, 0, data.Length);
        }

        /// <summary>
        /// XOR of all bytes in the range; with initial value 0, XORing in the BCC byte itself gives
        /// 0.
        /// </summary>
        public static byte CalculateBCC(byte[] data, byte initialValue, int offset, int len)
        {
            var bcc = initialValue;
            var end = offset + len;
            for (var i = offset; i < end; i++)
                bcc = (byte) (bcc ^ data[i]);
            return bcc;
        }

        public static bool VerifyBCC(byte[] data, byte initialValue, byte bccValue)
        {
            return VerifyBCC(data, initialValue, bccValue, 0, data.Length);
        }

        public static bool VerifyBCC(byte[] data, byte initialValue, byte bccValue, int offset, int len)
        {
            var bcc = CalculateBCC(data, initialValue, offset, len);
            return bcc == bccValue;
        }

        public override string ToString()
        {
            // parms is only set by the first CalculateCRC.
            return parms == null ? base.ToString() : parms.ToString();
        }


        #region private 

        /// <summary>
        /// Loads the parameters into the shared static fields, so callers must hold crcLock.
        /// </summary>
        private static void Init(CRCType crcType)
        {
            parms = CRCTables.parameters[(int) crcType];
            workb = parms.Initial;
            parwb = workb;
        }

        /// <summary>
        /// Reverses the lowest bits bits of value, e.g. 0b0011 over 4 bits becomes 0b1100; higher
        /// bits are left unchanged.
        /// </summary>
        private static uint mirrorMSB_LSB(uint value, ushort bits)
        {
            ulong mem = value;
            for (var i = 0; i < bits; i++)
            {
                if ((mem & 1L) == 1)
                    value |= (uint) (1 << bits - 1 - i);
                else
                    value &= ~(uint) (1 << bits - 1 - i);
                mem >>= 1;
            }
            return value;
        }

        #endregion

        #region fields

        private static CRCParameter parms;
        private static uint parwb;
        private static uint workb;

        #endregion
    }
}
