/*
 * Declares the shapes exchanged with the native module. These are an exception carrying the
 * module's error code, and enums for error codes, setup-field selection and accessory event kinds.
 * Event-argument classes each pair a uint timestamp with the decoded data. The structs' fields are
 * laid out by the interop marshaller in declaration order. SetupSelect and ModuleSetup form a
 * pair: flag bit n stands for the n-th field of ModuleSetup, and there are 29 of each. Fixed
 * arrays are inlined through ByValArray sizes, so each struct has a fixed byte size, and changing
 * a field's type, order or array size moves every field after it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NurApiDotNet
{
    /// <summary>
    /// A failed call: the function's name and the module's error code, or a plain message.
    /// </summary>
    public class NurApiException : Exception
    {
        /// <summary>
        /// Set only by the two-argument constructor; otherwise it stays at its default of 0.
        /// </summary>
        public int error;

        /// <summary>
        /// A message-only exception leaves error at 0, which equals ErrorCodes.NURAPI_OK, so error
        /// alone cannot tell this case apart from a code-bearing failure.
        /// </summary>
        public NurApiException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message is built by concatenation, e.g. ("Inventory", 5) gives "Inventory failed
        /// with error 5", and the 5 is also kept in error.
        /// </summary>
        public NurApiException(string function, int error) : base(function + " failed with error " + error)
        {
            this.error = error;
        }
    }

    /// <summary>
    /// The module's error codes; tag errors are those the tag itself answered.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Only seven codes are named; any other error number still casts to ErrorCodes, e.g.
        /// (ErrorCodes)3 keeps the value 3 and prints as "3".
        /// </summary>
        NURAPI_OK = 0,
        INVALID_COMMAND = 1,
        NOT_READY = 2,
        INVALID_PARAMETER = 5,
        NO_TAG = 0x20,
        NOT_APPLICABLE_COMMAND = 0x30,
        G2_TAG_RESP = 0x40,
    }

    /// <summary>
    /// Which fields of a ModuleSetup a get or set covers.
    /// </summary>
    [Flags]
    public enum SetupSelect
    {
        /// <summary>
        /// Bit n pairs with ModuleSetup's n-th field: REGION is 1 &lt;&lt; 4 = 16 and regionId is
        /// the fifth field; OPFLAGS | TX_POWER = 4096 + 4 = 4100 stands for opFlags and txLevel.
        /// </summary>
        LINK_FREQUENCY = 1 << 0,
        RX_DECODING = 1 << 1,
        TX_POWER = 1 << 2,
        TX_MODULATION = 1 << 3,
        REGION = 1 << 4,
        INV_Q = 1 << 5,
        INV_SESSION = 1 << 6,
        INV_ROUNDS = 1 << 7,
        INV_ANTENNA_SELECT = 1 << 8,
        SCAN_SINGLE_TRIGGER_TIMEOUT = 1 << 9,
        INV_TRIGGER_TIMEOUT = 1 << 10,
        SELECTED_ANTENNA = 1 << 11,
        OPFLAGS = 1 << 12,
        INV_TARGET = 1 << 13,
        INV_EPCLEN = 1 << 14,
        RSSI_FILTER_RD = 1 << 15,
        RSSI_FILTER_WR = 1 << 16,
        RSSI_FILTER_INV = 1 << 17,
        TIMEOUT_RD = 1 << 18,
        TIMEOUT_WR = 1 << 19,
        TIMEOUT_LOCK = 1 << 20,
        TIMEOUT_KILL = 1 << 21,
        PER_ANT_POWER = 1 << 22,
        PER_ANT_OFFSET = 1 << 23,
        ANTENNAMASKEX = 1 << 24,
        AUTOTUNE = 1 << 25,
        PER_ANT_POWER_EX = 1 << 26,
        RX_SENSITIVITY = 1 << 27,
        RF_PROFILE = 1 << 28,
        /// <summary>
        /// (1 &lt;&lt; 29) - 1 = 0x1FFFFFFF sets bits 0 to 28, exactly the 29 flags above; a flag
        /// added at bit 29 would fall outside ALL unless this shift grows with it.
        /// </summary>
        ALL = (1 << 29) - 1,
    }

    public enum ImagerType
    {
        Imager1D = 0,
        Imager2D = 1,
    }

    /// <summary>
    /// The first byte of an accessory notification.
    /// </summary>
    public enum AccessoryEventType
    {
        Imager = 1,
        SensorChanged = 2,
        SensorRangeData = 3,
    }

    public class AccSensorData
    {
        public byte source;
    }

    public class AccSensorRangeData : AccSensorData
    {
        public int range;
    }

    public class AccessoryEventArgs : EventArgs
    {
        public AccessoryEventArgs(uint timestamp, int status, AccessoryEventType type, byte[] data)
        {
            this.timestamp = timestamp;
            this.status = status;
            this.type = type;
            // The array is stored by reference, so later changes to the caller's array show
            // through this field.
            this.data = data;
        }

        public uint timestamp;
        public int status;
        public AccessoryEventType type;
        public byte[] data;
    }

    public class AccessorySensorChangedEventArgs : EventArgs
    {
        public AccessorySensorChangedEventArgs(uint timestamp, NurApi.AccessorySensorChanged data)
        {
            this.timestamp = timestamp;
            this.data = data;
        }

        public uint timestamp;
        public NurApi.AccessorySensorChanged data;
    }

    public class AccessoryRangeDataEventArgs : EventArgs
    {
        public AccessoryRangeDataEventArgs(uint timestamp, AccSensorRangeData data)
        {
            this.timestamp = timestamp;
            this.data = data;
        }

        public uint timestamp;
        public AccSensorRangeData data;
    }

    public partial class NurApi
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RssiFilter
        {
            public sbyte min;
            public sbyte max;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AutotuneSetup
        {
            public enum Mode
            {
                AT_ENABLED = 1,
                AT_THRESHOLD_ENABLED = 2,
            }

            /// <summary>
            /// Held as a raw byte rather than as Mode, so values are cast both ways, e.g.
            /// (byte)Mode.AT_THRESHOLD_ENABLED is 2.
            /// </summary>
            public byte mode;
            public sbyte threshold_dBm;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ModuleSetup
        {
            public int linkFreq;
            public int rxDecoding;
            public int txLevel;
            public int txModulation;
            public int regionId;
            public int inventoryQ;
            public int inventorySession;
            public int inventoryRounds;
            public int antennaMask;
            public int scanSingleTriggerTimeout;
            public int inventoryTriggerTimeout;
            public int selectedAntenna;
            public uint opFlags;
            public int inventoryTarget;
            public int inventoryEpcLength;
            public RssiFilter readRssiFilter;
            public RssiFilter writeRssiFilter;
            public RssiFilter inventoryRssiFilter;
            /// <summary>
            /// The three two-byte RssiFilter fields occupy offsets 60 to 65, so the marshaller
            /// inserts two padding bytes and readTO lands at the 4-aligned offset 68.
            /// </summary>
            public int readTO;
            public int writeTO;
            public int lockTO;
            public int killTO;
            /// <summary>
            /// Inlined as exactly 4 ints; a default ModuleSetup leaves this and the other
            /// ByValArray fields null, so they must be allocated with their SizeConst length before
            /// being filled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] perAntPower;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] perAntOffset;
            public uint antennaMaskEx;
            /// <summary>
            /// autotune is two bytes at offset 120, so two padding bytes put antPowerEx at 124. The
            /// whole struct then marshals to 124 + 128 + 4 + 4 = 260 bytes.
            /// </summary>
            public AutotuneSetup autotune;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] antPowerEx;
            public int rxSensitivity;
            public int rfProfile;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AccessorySensorConfig
        {
            public byte source;
            public byte type;
            public byte feature;
            public byte mode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AccessorySensorFilter
        {
            public uint flags;
            public int rangeLo;
            public int rangeHi;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AccessorySensorChanged
        {
            public byte source;
            public byte removed;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ScanChannelInfo
        {
            public int freq;
            public int rssi;
            public int rawiq;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ReflectedPowerInfo
        {
            public int iPart;
            public int qPart;
            public int div;
            public uint freqKhz;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CustomExchangeParams
        {
            /// <summary>
            /// Two ushorts, ten uints and the 128 inlined bytes of bitBuffer give a marshalled size
            /// of 2 + 2 + 40 + 128 = 172 bytes.
            /// </summary>
            public ushort txLen;
            public ushort rxLen;
            public uint rxTimeout;
            public uint asWrite;
            public uint appendHandle;
            public uint xorRN16;
            public uint txOnly;
            public uint noTxCRC;
            public uint noRxCRC;
            public uint txCRC5;
            public uint rxLenUnknown;
            public uint rxStripHandle;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] bitBuffer;
        }

        public struct CustomExchangeResponse
        {
            public int error;
            public byte[] tagBytes;
        }

        /// <summary>
        /// EPC enumeration: the tags seen get EPCs counted up from startValue in their last
        /// bitLength bits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct EPCEnumInfo
        {
            public int antenna;
            public int bitLength;
            public uint startValue;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PermalockParam
        {
            public uint bank;
            public uint startAddr;
            public uint range;
            /// <summary>
            /// SizeConst needs a compile-time constant, so MAX_BLOCKLOCK_WORDS must be a const of
            /// NurApi. Changing it resizes both this struct and PermalockResp.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_BLOCKLOCK_WORDS)]
            public ushort[] wMask;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PermalockResp
        {
            public int nBlocks;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_BLOCKLOCK_WORDS)]
            public ushort[] lockStates;
        }

        /// <summary>
        /// A tracked tag as native libraries before version 184 give it: no per-antenna values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TagTrackingTag_v1
        {
            /// <summary>
            /// These 17 fields match the first 17 of TagTrackingTag one for one, so both start with
            /// the same 128 bytes: 16 four-byte fields plus the 64-byte epc.
            /// </summary>
            public int changedEvents;
            public int visible;
            public float X;
            public float Y;
            public int sector;
            public int prevSector;
            public int firstTTIOReadSource;
            public int secondTTIOReadSource;
            public int directionTTIO;
            public uint lastSeenTime;
            public uint lastUpdateTime;
            public int rssi;
            public int maxRssi;
            public int maxScaledRssi;
            public int maxRssiAnt;
            public int epcLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] epc;
        }

        /// <summary>
        /// A tracked tag: the v1 fields and the RSSI per antenna (two 32-entry arrays).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TagTrackingTag
        {
            public int changedEvents;
            public int visible;
            public float X;
            public float Y;
            public int sector;
            public int prevSector;
            public int firstTTIOReadSource;
            public int secondTTIOReadSource;
            public int directionTTIO;
            public uint lastSeenTime;
            public uint lastUpdateTime;
            public int rssi;
            public int maxRssi;
            public int maxScaledRssi;
            public int maxRssiAnt;
            public int epcLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] epc;
            /// <summary>
            /// Each of the two per-antenna arrays adds 32 × 4 = 128 bytes after epc, so this struct
            /// is 384 bytes against 128 for the v1 form. Records of one form cannot be read as the
            /// other.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] antennaRssi;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] antennaScaledRssi;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TagTrackingEventData
        {
            public int changedEventMask;
            public int changedCount;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TagTrackingScanEventData
        {
            public int stopped;
            public int visibleTags;
        }

        public class TagTrackingScanEventArgs : EventArgs
        {
            public TagTrackingScanEventArgs(uint timestamp, TagTrackingScanEventData data)
            {
                this.timestamp = timestamp;
                this.data = data;
            }

            public uint timestamp;
            public TagTrackingScanEventData data;
        }

        public class TagTrackingChangeEventArgs : EventArgs
        {
            public TagTrackingChangeEventArgs(uint timestamp, TagTrackingEventData data, List<TagTrackingTag> changedTags)
            {
                this.timestamp = timestamp;
                this.data = data;
                // The list is kept by reference, so adding to or removing from it afterwards
                // changes what handlers of this event see.
                this.changedTags = changedTags;
            }

            public uint timestamp;
            public TagTrackingEventData data;
            public List<TagTrackingTag> changedTags;
        }
    }
}
