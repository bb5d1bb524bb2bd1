/*
 * Names CRC algorithm variants. No values are assigned, so members number consecutively from zero
 * in declared order: CRC_4_ITU is 0 and ARC is 13. Inserting or reordering members changes the
 * number of every later member and any stored numeric value.
 */
namespace Connect.Tools
{
    public enum CRCType
    {        
        CRC_4_ITU,
        CRC_5_EPC,
        CRC_5_ITU,
        CRC_5_USB,
        CRC_6_ITU,
        CRC_7,
        CRC_8,
        CRC_8_I_CODE,
        CRC_8_ITU,
        CRC_8_MAXIM,
        CRC_10,
        CRC_11,
        CRC_15,
        ARC,
        CRC_16_AUG_2_CCITT,
        CRC_16_AUG_CCITT,
        CRC_16_BUYPASS,
        CRC_16_CCITT_FALSE,
        CRC_16_DNP,
        CRC_16_EN_13757,
        CRC_16_I_CODE,
        CRC_16_MAXIM,
        CRC_16_MCRF4XX,
        CRC_16_RIELLO,
        CRC_16_USB,
        KERMIT,
        MODBUS,
        X_25,
        XMODEM,
        CRC_24,
        CRC_24_FLEXRAY_A,
        CRC_24_FLEXRAY_B,
        CRC_32,
        CRC_32_BZIP2,
        CRC_32C,
        CRC_32D,
        CRC_32_MPEG_2,
        CRC_32_POSIX,
        CRC_32Q,
        JAMCRC,
        XFER,
        TST,
    }
}
