/*
 * Declares the native entry points as P/Invoke imports that NurApi wraps. NurApiCreate yields the
 * handle that every other call takes first. NurApi passes each Int32 result to its Check, which
 * throws NurApiException on a non-zero code. Structures travel by reference, some with a size
 * argument beside them. Output buffers come with their capacity and with a length passed by
 * reference. Any callback delegate handed to the library must stay reachable from managed code
 * while the library may call it, or the garbage collector can free it.
 */
using System;
using System.Runtime.InteropServices;

namespace NurApiDotNet
{
    /// <summary>
    /// The native module library's functions. "NurApi" resolves to NurApi.dll on Windows and
    /// libNurApi.so on Linux. Every function returns 0 on success or an error code.
    /// </summary>
    public static class NurApiDll
    {
        /// <summary>
        /// The one library name shared by every import below.
        /// </summary>
        private const string Lib = "NurApi";

        public delegate void NurAccSensorEnumerateCallback(IntPtr hApi, ref NurApi.AccessorySensorConfig cfg, Int32 cfgSize);

        /// <summary>
        /// Receives the module's notifications: type, its status and its data.
        /// </summary>
        public delegate void NotificationCallback(IntPtr hApi, UInt32 timestamp, Int32 type, Int32 status, IntPtr data, Int32 dataLen);

        /// <summary>
        /// NurApi treats both -1 and zero as a failed create.
        /// </summary>
        [DllImport(Lib)] public static extern IntPtr NurApiCreate();
        /// <summary>
        /// NurApi ignores this call's result and compares the version it gets with 150 and 184 to
        /// choose features.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiGetDllVersion(ref Int32 version);
        /// <summary>
        /// NurApi keeps the delegate in a readonly field for the object's lifetime, because the
        /// library goes on calling it after this returns.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiSetNotificationCallback(IntPtr hApi, NotificationCallback callback);
        /// <summary>
        /// NurApi passes a 1024-byte outBuffer and sends a null inBuffer with inLen 0 when there
        /// are no parameters. It keeps only the first outLen bytes of the answer.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiCustomCmd(IntPtr hApi, Int32 cmd, byte[] inBuffer, Int32 inLen, byte[] outBuffer, Int32 outBufferSize, ref Int32 outLen);
        /// <summary>
        /// The getters write through a ref parameter. NurApi seeds it with 0 and returns it only
        /// after Check passes.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiGetBaudrate(IntPtr hApi, ref Int32 setting);
        [DllImport(Lib)] public static extern Int32 NurApiSetBaudrate(IntPtr hApi, Int32 setting);
        [DllImport(Lib)] public static extern Int32 NurApiGetRealBaudrate(IntPtr hApi, ref Int32 baudrate);
        [DllImport(Lib)] public static extern Int32 NurApiSetRealBaudrate(IntPtr hApi, Int32 baudrate);
        [DllImport(Lib)] public static extern Int32 NurApiGetInventoryPeriod(IntPtr hApi, ref Int32 period);
        /// <summary>
        /// A bool parameter uses the default marshalling, a four-byte Win32 BOOL, unlike the
        /// one-byte mode of NurApiGetMode.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiSetInventoryPeriod(IntPtr hApi, Int32 period, bool save);
        [DllImport(Lib)] public static extern Int32 NurApiGetEnabledGridAntennas(IntPtr hApi, ref UInt32 mask);
        [DllImport(Lib)] public static extern Int32 NurApiSetEnabledGridAntennas(IntPtr hApi, UInt32 mask);

        [DllImport(Lib)] public static extern Int32 NurAccImagerAIM(IntPtr hApi, bool aim);
        [DllImport(Lib)] public static extern Int32 NurAccImagerCmd(IntPtr hApi, byte[] cmd, Int32 cmdLen, Int32 imagerType, byte[] resp, ref Int32 respLen);
        [DllImport(Lib)] public static extern Int32 NurAccImagerSaveConfig(IntPtr hApi, Int32 imagerType);
        [DllImport(Lib)] public static extern Int32 NurAccSensorEnumerate(IntPtr hApi, NurAccSensorEnumerateCallback callback);
        /// <summary>
        /// Config and filter structures are passed by reference next to an explicit size argument
        /// the caller fills.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurAccSensorSetConfig(IntPtr hApi, ref NurApi.AccessorySensorConfig cfg, Int32 cfgSize);
        [DllImport(Lib)] public static extern Int32 NurAccSensorGetConfig(IntPtr hApi, ref NurApi.AccessorySensorConfig cfg, Int32 cfgSize);
        [DllImport(Lib)] public static extern Int32 NurAccSensorSetFilter(IntPtr hApi, byte source, ref NurApi.AccessorySensorFilter filter, Int32 filterSize);
        [DllImport(Lib)] public static extern Int32 NurAccSensorGetFilter(IntPtr hApi, byte source, ref NurApi.AccessorySensorFilter filter, Int32 filterSize);
        [DllImport(Lib)] public static extern Int32 NurAccSensorGetValue(IntPtr hApi, byte source, ref byte dataType, byte[] value, Int32 valueSize);

        /// <summary>
        /// File names are marshalled as ANSI strings, so characters outside the system code page
        /// may not reach the library intact.
        /// </summary>
        [DllImport(Lib, CharSet = CharSet.Ansi)] public static extern Int32 NurApiProgramSmartFile(IntPtr hApi, string fname);
        [DllImport(Lib, CharSet = CharSet.Ansi)] public static extern Int32 NurApiProgramAppFile(IntPtr hApi, string fname);
        [DllImport(Lib, CharSet = CharSet.Ansi)] public static extern Int32 NurApiProgramBootloaderFile(IntPtr hApi, string fname);
        [DllImport(Lib, CharSet = CharSet.Ansi)] public static extern Int32 NurApiProgramSecChipFile(IntPtr hApi, string fname);

        /// <summary>The mode is one byte ('A' application, 'B' bootloader).</summary>
        [DllImport(Lib)] public static extern Int32 NurApiGetMode(IntPtr hApi, [MarshalAs(UnmanagedType.U1)] ref char mode);
        [DllImport(Lib)] public static extern Int32 NurApiEnterBoot(IntPtr hApi);
        [DllImport(Lib)] public static extern Int32 NurApiModuleRestart(IntPtr hApi);
        [DllImport(Lib)] public static extern Int32 NurApiContCarrier(IntPtr hApi, byte[] data, UInt32 dataLen);
        [DllImport(Lib)] public static extern Int32 NurApiStopContCarrier(IntPtr hApi);
        /// <summary>
        /// Takes a raw pointer rather than a managed array. The caller allocates and frees the
        /// unmanaged buffer and reads the entries out itself; count goes by reference.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiScanChannels(IntPtr hApi, IntPtr infoArray, ref UInt32 count);
        [DllImport(Lib)] public static extern Int32 NurApiGetReflectedPower(IntPtr hApi, ref NurApi.ReflectedPowerInfo info);
        [DllImport(Lib)] public static extern Int32 NurApiGetReflectedPowerFreq(IntPtr hApi, UInt32 freq, ref NurApi.ReflectedPowerInfo info);
        [DllImport(Lib)] public static extern Int32 NurApiGetReflectedPowerValue(IntPtr hApi, UInt32 freq, ref Int32 dBmx1000);
        /// <summary>
        /// Returns a bool rather than an Int32 error code, so its result cannot go through
        /// NurApi.Check.
        /// </summary>
        [DllImport(Lib)] public static extern bool NurApiGetCommTimeout(IntPtr hApi, ref UInt32 timeout);
        [DllImport(Lib)] public static extern Int32 NurApiSetCommTimeout(IntPtr hApi, UInt32 timeout);
        /// <summary>
        /// flags selects which setup fields apply; NurApi's GetModuleSetup() passes
        /// SetupSelect.ALL.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiSetModuleSetup(IntPtr hApi, UInt32 flags, ref NurApi.ModuleSetup setup, UInt32 setupSize);
        [DllImport(Lib)] public static extern Int32 NurApiGetModuleSetup(IntPtr hApi, UInt32 flags, ref NurApi.ModuleSetup setup, UInt32 setupSize);

        [DllImport(Lib)] public static extern Int32 NurApiSetUseBlockWrite(IntPtr hApi, bool val);
        [DllImport(Lib)] public static extern Int32 NurApiDisableCustomReselect(IntPtr hApi);
        [DllImport(Lib)] public static extern Int32 NurApiGetUseBlockWrite(IntPtr hApi, ref bool val);
        /// <summary>
        /// The write, exchange, erase, block write and permalock calls come in up to three forms.
        /// Singulated picks the tag by select bank, address and mask, ByEPC picks it by the EPC
        /// bytes and their length, and the plain form takes no selection at all.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiCustomWriteSingulatedTag32(IntPtr hApi, UInt32 wrCmd, byte cmdBits, UInt32 wrBank, byte bankBits, UInt32 passwd, bool secured, byte sBank, UInt32 sAddress, Int32 sMaskBitLength, byte[] sMask, UInt32 wrAddress, Int32 wrByteCount, byte[] wrBuffer);
        [DllImport(Lib)] public static extern Int32 NurApiCustomWriteTag32(IntPtr hApi, UInt32 wrCmd, byte cmdBits, UInt32 wrBank, byte bankBits, UInt32 passwd, bool secured, UInt32 wrAddress, Int32 wrByteCount, byte[] wrBuffer);
        [DllImport(Lib)] public static extern Int32 NurApiCustomWriteTagByEPC(IntPtr hApi, UInt32 wrCmd, byte cmdBits, UInt32 wrBank, byte bankBits, UInt32 passwd, bool secured, byte[] epc, UInt32 epcLen, UInt32 wrAddress, Int32 wrByteCount, byte[] wrBuffer);
        [DllImport(Lib)] public static extern Int32 NurApiCustomExchangeSingulated32(IntPtr hApi, UInt32 passwd, bool secured, byte sBank, UInt32 sAddress, Int32 sMaskBitLength, byte[] sMask, ref NurApi.CustomExchangeParams cxcParams, byte[] resp, ref Int32 respLen);
        [DllImport(Lib)] public static extern Int32 NurApiCustomExchangeByEPC(IntPtr hApi, UInt32 passwd, bool secured, byte[] epc, UInt32 epcLen, ref NurApi.CustomExchangeParams cxcParams, byte[] resp, ref Int32 respLen);
        [DllImport(Lib)] public static extern Int32 NurApiCustomExchange32(IntPtr hApi, UInt32 passwd, bool secured, ref NurApi.CustomExchangeParams cxcParams, byte[] resp, ref Int32 respLen);
        /// <summary>
        /// erWordCount is a byte, so one call erases at most 255 words.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiEraseSingulatedTag32(IntPtr hApi, UInt32 passwd, bool secured, byte sBank, UInt32 sAddress, Int32 sMaskBitLength, byte[] sMask, byte erBank, UInt32 erAddress, byte erWordCount);
        [DllImport(Lib)] public static extern Int32 NurApiBlockWriteSingulatedTag32(IntPtr hApi, UInt32 passwd, bool secured, byte sBank, UInt32 sAddress, Int32 sMaskBitLength, byte[] sMask, byte wrBank, UInt32 wrAddress, Int32 wrByteCount, byte[] wrBuffer, byte blSize);
        [DllImport(Lib)] public static extern Int32 NurApiBlockWriteByEPC(IntPtr hApi, UInt32 passwd, bool secured, byte[] epc, UInt32 epcLen, byte wrBank, UInt32 wrAddress, Int32 wrByteCount, byte[] wrBuffer, byte blSize);
        [DllImport(Lib)] public static extern Int32 NurApiBlockWriteTag32(IntPtr hApi, UInt32 passwd, bool secured, byte wrBank, UInt32 wrAddress, Int32 wrByteCount, byte[] wrBuffer, byte blSize);
        [DllImport(Lib)] public static extern Int32 NurApiStartEPCEnumeration(IntPtr hApi, ref NurApi.EPCEnumInfo info);
        [DllImport(Lib)] public static extern Int32 NurApiStopEPCEnumeration(IntPtr hApi);
        /// <summary>
        /// Both reading and setting permalock take PermalockParam by reference;
        /// NurApi.MAX_BLOCKLOCK_WORDS bounds the mask words of one call.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiReadPermalock(IntPtr hApi, UInt32 password, bool secured, ref NurApi.PermalockParam param, ref NurApi.PermalockResp resp);
        [DllImport(Lib)] public static extern Int32 NurApiReadPermalockByEPC(IntPtr hApi, UInt32 password, bool secured, byte[] epc, UInt32 epcLen, ref NurApi.PermalockParam param, ref NurApi.PermalockResp resp);
        [DllImport(Lib)] public static extern Int32 NurApiReadPermalockSingulated32(IntPtr hApi, UInt32 password, bool secured, byte sBank, UInt32 sAddress, Int32 sMaskBitLength, byte[] sMask, ref NurApi.PermalockParam param, ref NurApi.PermalockResp resp);
        [DllImport(Lib)] public static extern Int32 NurApiPermalock(IntPtr hApi, UInt32 password, bool secured, ref NurApi.PermalockParam param);
        [DllImport(Lib)] public static extern Int32 NurApiPermalockByEPC(IntPtr hApi, UInt32 password, bool secured, byte[] epc, UInt32 epcLen, ref NurApi.PermalockParam param);
        [DllImport(Lib)] public static extern Int32 NurApiPermalockSingulated32(IntPtr hApi, UInt32 password, bool secured, byte sBank, UInt32 sAddress, Int32 sMaskBitLength, byte[] sMask, ref NurApi.PermalockParam param);
        /// <summary>
        /// The caller supplies a raw buffer and the size of one entry in it; count goes by
        /// reference.
        /// </summary>
        [DllImport(Lib)] public static extern Int32 NurApiTagTrackingGetTags(IntPtr hApi, Int32 events, IntPtr buffer, ref Int32 count, Int32 szSingleEntry);
    }
}
