/*
 * P/Invoke declarations, available to derived classes, for finding and driving HID devices. The
 * usual order is: take HIDGuid, list present devices with that interface through
 * SetupDiGetClassDevs, and enumerate them by index with SetupDiEnumDeviceInterfaces. Next, read
 * each device path with SetupDiGetDeviceInterfaceDetail, open it with CreateFile, read report
 * sizes through HidD_GetPreparsedData and HidP_GetCaps, and free the preparsed data. Output is
 * sent with HidD_SetOutputReport, and the device list is released with
 * SetupDiDestroyDeviceInfoList.
 */
using System;
using System.Runtime.InteropServices;

namespace Connect.Core.Windows.IO.Transport
{
    /// <summary>
    /// The Windows setupapi, hid and kernel32 declarations HIDTransport calls to find, open and
    /// write to a USB HID device. Windows only: on other systems these libraries do not exist.
    /// </summary>
    public class NativeHIDMethods
    {
        /// <summary>
        /// Win32 access rights for CreateFile's desiredAccess; combine them with | for read and
        /// write access.
        /// </summary>
        protected const uint GENERIC_READ = 0x80000000;
        protected const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Win32 creation disposition: the open fails if the device path does not exist, and
        /// nothing is created.
        /// </summary>
        protected const uint OPEN_EXISTING = 3;
        /// <summary>
        /// Win32 flag asking CreateFile for a handle that allows overlapped (asynchronous) I/O.
        /// </summary>
        protected const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        /// <summary>
        /// Returned by SetupDiGetClassDevs and CreateFile on failure; compare results against it,
        /// not against IntPtr.Zero.
        /// </summary>
        protected static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// Combined with | for SetupDiGetClassDevs, both flags together list only connected devices
        /// that expose the given interface class.
        /// </summary>
        [Flags]
        protected enum DiGetClassFlags : uint
        {
            DIGCF_PRESENT = 0x02,
            DIGCF_DEVICEINTERFACE = 0x10,
        }

        /// <summary>SP_DEVICE_INTERFACE_DATA</summary>
        [StructLayout(LayoutKind.Sequential)]
        protected struct DeviceInterfaceData
        {
            /// <summary>
            /// Win32 requires cbSize to be Marshal.SizeOf of this struct before the first
            /// enumeration call, or the call fails.
            /// </summary>
            public int Size;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        /// <summary>SP_DEVICE_INTERFACE_DETAIL_DATA_A (ANSI: cbSize is 5 on x86 and 8 on x64)</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        protected struct DeviceInterfaceDetailData
        {
            public int Size;
            /// <summary>
            /// ByValTStr keeps one of the 256 characters for the terminating null, so a path can
            /// have at most 255 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        /// <summary>HIDP_CAPS</summary>
        [StructLayout(LayoutKind.Sequential)]
        protected struct HidCaps
        {
            /// <summary>
            /// Fields follow the Win32 HIDP_CAPS layout in order; any reordering or size change
            /// would misplace every later field.
            /// </summary>
            public short Usage;
            public short UsagePage;
            public short InputReportByteLength;
            /// <summary>
            /// Counts the report ID byte, so it is the buffer length to give HidD_SetOutputReport.
            /// </summary>
            public short OutputReportByteLength;
            public short FeatureReportByteLength;
            /// <summary>
            /// The 17 reserved values keep the counts below at their native offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public short[] Reserved;
            public short NumberLinkCollectionNodes;
            public short NumberInputButtonCaps;
            public short NumberInputValueCaps;
            public short NumberInputDataIndices;
            public short NumberOutputButtonCaps;
            public short NumberOutputValueCaps;
            public short NumberOutputDataIndices;
            public short NumberFeatureButtonCaps;
            public short NumberFeatureValueCaps;
            public short NumberFeatureDataIndices;
        }

        /// <summary>
        /// Asks hid.dll on each access and does not cache the result.
        /// </summary>
        protected static Guid HIDGuid
        {
            get
            {
                Guid guid;
                HidD_GetHidGuid(out guid);
                return guid;
            }
        }

        [DllImport("hid.dll")]
        private static extern void HidD_GetHidGuid(out Guid hidGuid);

        /// <summary>
        /// Passing enumerator null lists devices of every enumerator. The returned list must be
        /// released with SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        protected static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent,
                                                           DiGetClassFlags flags);

        /// <summary>deviceInfoData is the optional SP_DEVINFO_DATA pointer; the caller passes 0 (NULL).</summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, uint deviceInfoData,
                                                                 ref Guid interfaceClassGuid, uint memberIndex,
                                                                 ref DeviceInterfaceData deviceInterfaceData);

        /// <summary>
        /// With this overload, a caller can pass IntPtr.Zero and size 0; the call then fails and
        /// only sets requiredSize to the buffer size it needs.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        protected static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet,
                                                                     ref DeviceInterfaceData deviceInterfaceData,
                                                                     IntPtr deviceInterfaceDetailData,
                                                                     uint deviceInterfaceDetailDataSize,
                                                                     ref uint requiredSize, IntPtr deviceInfoData);

        /// <summary>
        /// This overload fills the marshalled struct; the size passed must not be larger than the
        /// native size of the struct.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        protected static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet,
                                                                     ref DeviceInterfaceData deviceInterfaceData,
                                                                     ref DeviceInterfaceDetailData deviceInterfaceDetailData,
                                                                     uint deviceInterfaceDetailDataSize,
                                                                     ref uint requiredSize, IntPtr deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error give the cause when the result is
        /// InvalidHandleValue.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        protected static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode,
                                                  IntPtr securityAttributes, uint creationDisposition,
                                                  uint flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// Allocates the preparsed data, which must go back through HidD_FreePreparsedData.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        protected static extern bool HidD_GetPreparsedData(IntPtr hidDeviceObject, out IntPtr preparsedData);

        /// <summary>
        /// Returns an NTSTATUS, not a bool; success is HIDP_STATUS_SUCCESS, and capabilities is
        /// only valid then.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        protected static extern int HidP_GetCaps(IntPtr preparsedData, out HidCaps capabilities);

        /// <summary>Takes the preparsed data pointer by value, as HidD_GetPreparsedData returned it.</summary>
        [DllImport("hid.dll", SetLastError = true)]
        protected static extern bool HidD_FreePreparsedData(IntPtr preparsedData);

        /// <summary>
        /// The first byte of reportBuffer is the report ID, and the rest is the report payload.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        protected static extern bool HidD_SetOutputReport(IntPtr hidDeviceObject, byte[] reportBuffer, int reportBufferLength);
    }
}
