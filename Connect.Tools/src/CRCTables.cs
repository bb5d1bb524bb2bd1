/*
 * Holds static lookup data for CRC work: bit-reversal tables for 8-bit and 16-bit values, top-bit
 * and mask tables for register widths 1 to 32, and a catalogue of named CRC parameter sets.
 * Reflected builds the reversal tables once, as the static fields initialize. The static
 * constructor then fills the width tables. Callers read these arrays directly by index, and none
 * of the code here computes a CRC itself.
 */
namespace Connect.Tools
{
    public partial class CRCTables
    {
        /// <summary>
        /// The constructor does nothing. The tables and the catalogue are static, so they are
        /// reached through the class rather than through an instance.
        /// </summary>
        public CRCTables()
        {
        }

        /// <summary>
        /// LUT8[b] is b with its 8 bits in reverse order.
        /// </summary>
        public static readonly uint[] LUT8 = Reflected(8);

        /// <summary>
        /// LUT16[v] is v with its 16 bits in reverse order.
        /// </summary>
        public static readonly uint[] LUT16 = Reflected(16);

        /// <summary>
        /// topbit[w] is the highest bit of a w bit register, widmask[w] masks all its w bits.
        /// </summary>
        public static readonly uint[] topbit = new uint[33];
        /// <summary>
        /// Index 0 of both arrays is never written and stays zero, so only widths 1 to 32 are
        /// meaningful. For example, width 5 gives topbit 0x10 and widmask 0x1F.
        /// </summary>
        public static readonly uint[] widmask = new uint[33];

        /// <summary>
        /// One entry per CRCType, in the enum's order, with the catalogue parameters and the
        /// check value (the CRC of the ASCII string "123456789").
        /// </summary>
        public static readonly CRCParameter[] parameters =
        {
            new CRCParameter(new[] { "CRC-4/ITU" }, 4, 0x3, 0x0, true, true, 0x0, 0x7, null, null),
            new CRCParameter(new[] { "CRC-5/EPC" }, 5, 0x09, 0x09, false, false, 0x00, 0x00, null, null),
            new CRCParameter(new[] { "CRC-5/ITU" }, 5, 0x15, 0x00, true, true, 0x00, 0x07, null, null),
            new CRCParameter(new[] { "CRC-5/USB" }, 5, 0x05, 0x1F, true, true, 0x1F, 0x19, null, null),
            new CRCParameter(new[] { "CRC-6/ITU" }, 6, 0x03, 0x00, true, true, 0x00, 0x06, null, null),
            new CRCParameter(new[] { "CRC-7" }, 7, 0x09, 0x00, false, false, 0x00, 0x75, null, null),
            new CRCParameter(new[] { "CRC-8" }, 8, 0x07, 0x00, false, false, 0x00, 0xF4, null, null),
            new CRCParameter(new[] { "CRC-8/I-CODE" }, 8, 0x1D, 0xFD, false, false, 0x00, 0x7E, null, null),
            new CRCParameter(new[] { "CRC-8/ITU" }, 8, 0x07, 0x00, false, false, 0x55, 0xA1, null, null),
            new CRCParameter(new[] { "CRC-8/MAXIM" }, 8, 0x31, 0x00, true, true, 0x00, 0xA1, null, null),
            new CRCParameter(new[] { "CRC-10" }, 10, 0x233, 0x000, false, false, 0x000, 0x199, null, null),
            new CRCParameter(new[] { "CRC-11" }, 11, 0x385, 0x01A, false, false, 0x000, 0x5A3, null, null),
            new CRCParameter(new[] { "CRC-15" }, 15, 0x4599, 0x0000, false, false, 0x0000, 0x059E, null, null),
            new CRCParameter(new[] { "ARC" }, 16, 0x8005, 0x0000, true, true, 0x0000, 0xBB3D, null, null),
            new CRCParameter(new[] { "CRC-16/AUG2-CCITT" }, 16, 0x1021, 0x84C0, false, false, 0x0000, 0x19CF, null, null),
            new CRCParameter(new[] { "CRC-16/AUG-CCITT" }, 16, 0x1021, 0x1D0F, false, false, 0x0000, 0xE5CC, null, null),
            new CRCParameter(new[] { "CRC-16/BUYPASS" }, 16, 0x8005, 0x0000, false, false, 0x0000, 0xFEE8, null, null),
            new CRCParameter(new[] { "CRC-16/CCITT-FALSE" }, 16, 0x1021, 0xFFFF, false, false, 0x0000, 0x29B1, null, null),
            new CRCParameter(new[] { "CRC-16/DNP" }, 16, 0x3D65, 0x0000, true, true, 0xFFFF, 0xEA82, null, null),
            new CRCParameter(new[] { "CRC-16/EN-13757" }, 16, 0x3D65, 0x0000, false, false, 0xFFFF, 0xC2B7, null, null),
            new CRCParameter(new[] { "CRC-16/I-CODE" }, 16, 0x1021, 0xFFFF, false, false, 0xFFFF, 0xD64E, null, null),
            new CRCParameter(new[] { "CRC-16/MAXIM" }, 16, 0x8005, 0x0000, true, true, 0xFFFF, 0x44C2, null, null),
            new CRCParameter(new[] { "CRC-16/MCRF4XX" }, 16, 0x1021, 0xFFFF, true, true, 0x0000, 0x6F91, null, null),
            new CRCParameter(new[] { "CRC-16/RIELLO" }, 16, 0x1021, 0xB2AA, true, true, 0x0000, 0x63D0, null, null),
            new CRCParameter(new[] { "CRC-16/USB" }, 16, 0x8005, 0xFFFF, true, true, 0xFFFF, 0xB4C8, null, null),
            new CRCParameter(new[] { "KERMIT" }, 16, 0x1021, 0x0000, true, true, 0x0000, 0x2189, null, null),
            new CRCParameter(new[] { "MODBUS" }, 16, 0x8005, 0xFFFF, true, true, 0x0000, 0x4B37, null, null),
            new CRCParameter(new[] { "X-25" }, 16, 0x1021, 0xFFFF, true, true, 0xFFFF, 0x906E, null, null),
            new CRCParameter(new[] { "XMODEM" }, 16, 0x1021, 0x0000, false, false, 0x0000, 0x31C3, null, null),
            new CRCParameter(new[] { "CRC-24" }, 24, 0x864CFB, 0xB704CE, false, false, 0x000000, 0x21CF02, null, null),
            new CRCParameter(new[] { "CRC-24/FLEXRAY-A" }, 24, 0x5D6DCB, 0xFEDCBA, false, false, 0x000000, 0x7979BD, null, null),
            new CRCParameter(new[] { "CRC-24/FLEXRAY-B" }, 24, 0x5D6DCB, 0xABCDEF, false, false, 0x000000, 0x1F23B8, null, null),
            new CRCParameter(new[] { "CRC-32" }, 32, 0x04C11DB7, 0xFFFFFFFF, true, true, 0xFFFFFFFF, 0xCBF43926, null, null),
            new CRCParameter(new[] { "CRC-32/BZIP2" }, 32, 0x04C11DB7, 0xFFFFFFFF, false, false, 0xFFFFFFFF, 0xFC891918, null, null),
            new CRCParameter(new[] { "CRC-32C" }, 32, 0x1EDC6F41, 0xFFFFFFFF, true, true, 0xFFFFFFFF, 0xE3069283, null, null),
            new CRCParameter(new[] { "CRC-32D" }, 32, 0xA833982B, 0xFFFFFFFF, true, true, 0xFFFFFFFF, 0x87315576, null, null),
            new CRCParameter(new[] { "CRC-32/MPEG-2" }, 32, 0x04C11DB7, 0xFFFFFFFF, false, false, 0x00000000, 0x0376E6E7, null, null),
            new CRCParameter(new[] { "CRC-32/POSIX" }, 32, 0x04C11DB7, 0x00000000, false, false, 0xFFFFFFFF, 0x765E7680, null, null),
            new CRCParameter(new[] { "CRC-32Q" }, 32, 0x814141AB, 0x00000000, false, false, 0x00000000, 0x3010BF7F, null, null),
            new CRCParameter(new[] { "JAMCRC" }, 32, 0x04C11DB7, 0xFFFFFFFF, true, true, 0x00000000, 0x340BC6D9, null, null),
            new CRCParameter(new[] { "XFER" }, 32, 0x000000AF, 0x00000000, false, false, 0x00000000, 0xBD0BE338, null, null),
            new CRCParameter(new[] { "TST" }, 16, 0x1021, 0x0000, false, false, 0x0000, 0x31C3, "Test entry with the XMODEM parameters", null),
        };

        /// <summary>
        /// C# runs the static field initializers above, in textual order, before this body. So
        /// topbit and widmask are filled only after LUT8, LUT16 and parameters already exist.
        /// </summary>
        static CRCTables()
        {
            // The loop starts at 1 because a width of 0 would shift by -1.
            for (var w = 1; w <= 32; w++)
            {
                // For width 32 this is 1u << 31, which is 0x80000000, the highest bit a uint can
                // hold.
                topbit[w] = 1u << (w - 1);
                // The mask is built as topbit | (topbit - 1) rather than (1u << w) - 1. C# masks a
                // uint shift count to five bits, so 1u << 32 yields 1, and the subtraction would
                // give 0 instead of 0xFFFFFFFF. With this form, width 32 gives 0x80000000 |
                // 0x7FFFFFFF = 0xFFFFFFFF.
                widmask[w] = topbit[w] | (topbit[w] - 1);
            }
        }

        /// <summary>
        /// Builds a table with 2^bits entries, in which each entry is its own index with the low
        /// bits positions mirrored. The work is bits × 2^bits steps, so the 16-bit table takes
        /// about a million inner iterations. Since 1 &lt;&lt; bits is an int shift, bits must stay
        /// well below 31.
        /// </summary>
        private static uint[] Reflected(int bits)
        {
            // A new uint array starts zeroed, which lets the loop below build each entry by OR-ing
            // in one bit at a time.
            var table = new uint[1 << bits];
            // Each set bit i of v is moved to position bits-1-i. For example, with bits = 8, v =
            // 0x01 becomes 0x80, and v = 0x06 (bits 1 and 2) becomes bits 6 and 5, giving 0x60.
            for (uint v = 0; v < table.Length; v++)
                for (var i = 0; i < bits; i++)
                    if ((v & (1u << i)) != 0) table[v] |= 1u << (bits - 1 - i);
            // Any bits of v above the given width are never tested, because the index never
            // exceeds 2^bits - 1.
            return table;
        }
    }
}
