using System;

namespace Connect.Core.Devices.RfidDevice
{
    /// <summary>
    /// Gen2 backscatter link frequency codes.
    /// </summary>
    public enum ETRFrequency : byte
    {
        TR40kHz = 0x00,
        TR160kHz = 0x06,
        TR213kHz = 0x08,
        TR256kHz = 0x09,
        TR320kHz = 0x0C,
        TR640kHz = 0x0F,
    }

    /// <summary>
    /// Gen2 tag-to-reader encoding: FM0 or Miller with 2, 4 or 8 subcarrier cycles.
    /// </summary>
    public enum EMillerValue : byte
    {
        FM0 = 0,
        M2 = 1,
        M4 = 2,
        M8 = 3,
    }

    /// <summary>
    /// Gen2 sessions S0 to S3 and the SL flag.
    /// </summary>
    public enum EpcSelectTarget : byte
    {
        S0 = 0,
        S1 = 1,
        S2 = 2,
        S3 = 3,
        SL = 4,
    }

    /// <summary>
    /// Whether tags send the pilot tone.
    /// </summary>
    public enum ETRextValue : byte
    {
        NoPilotTone = 0,
        PilotTone = 1,
    }

    /// <summary>
    /// A reader's receive sensitivity, as the reader codes it.
    /// </summary>
    public enum ERSSIValue : byte
    {
    }

    /// <summary>
    /// A reader's region of operation, as the reader codes it.
    /// </summary>
    public enum ERegionOfOperation : byte
    {
    }

    /// <summary>
    /// Antenna ports as bits.
    /// </summary>
    [Flags]
    public enum EAntennaMask : byte
    {
        Antenna1 = 0x01,
        Antenna2 = 0x02,
        Antenna3 = 0x04,
        Antenna4 = 0x08,
    }
}
