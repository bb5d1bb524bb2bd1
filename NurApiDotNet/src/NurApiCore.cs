using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace NurApiDotNet
{
    /// <summary>
    /// Creating the API, the native library's version and notifications, and the helpers the
    /// other parts of NurApi call.
    /// </summary>
    public partial class NurApi
    {
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Most permalock mask words one call takes: the block range is one byte.
        /// </summary>
        public const int MAX_BLOCKLOCK_WORDS = 0xFF;

        // Notification types the native library delivers through its callback.
        private const int NotificationAccessory = 1;
        private const int NotificationTagTrackingChange = 2;
        private const int NotificationTagTrackingScan = 3;

        private IntPtr hApi = INVALID_HANDLE_VALUE;
        private List<AccessorySensorConfig> sensors;
        private EventHandler<AccessoryEventArgs> accessoryEvent;
        private EventHandler<AccessorySensorChangedEventArgs> accessorySensorChangedEvent;
        private EventHandler<AccessoryRangeDataEventArgs> accessoryRangeDataEvent;
        private EventHandler<TagTrackingScanEventArgs> tagTrackingScanEvent;
        private EventHandler<TagTrackingChangeEventArgs> tagTrackingChangeEvent;
        private Thread mProgrammingThread;
        private char mProgramType;
        private string mProgramFname;
        private bool oldNative;
        private int mNativeVersion;
        private int mInternalSetupFlagMask;
        private Queue<ModuleSetup> availableSetups = new Queue<ModuleSetup>();
        private IntPtr hTTUpdateTagStorageMem = IntPtr.Zero;
        private int hTTUpdateTagStorageMemLen;

        // Kept with the object: the native library calls it for as long as the API lives.
        private readonly NurApiDll.NotificationCallback notificationCallback;

        /// <summary>
        /// Creates the API's handle and reads the native library's version: before 150 it has no
        /// erase, block write or EPC enumeration, before 160 no permalock, before 184 no
        /// per-antenna tag tracking values and no extended setup fields.
        /// </summary>
        public NurApi()
        {
            hApi = NurApiDll.NurApiCreate();
            if (hApi == INVALID_HANDLE_VALUE || hApi == IntPtr.Zero)
            {
                hApi = INVALID_HANDLE_VALUE;
                throw new NurApiException("NurApiCreate failed");
            }
            NurApiDll.NurApiGetDllVersion(ref mNativeVersion);
            oldNative = mNativeVersion < 150;
            if (mNativeVersion < 184)
                mInternalSetupFlagMask = (int)(SetupSelect.PER_ANT_POWER_EX | SetupSelect.RX_SENSITIVITY | SetupSelect.RF_PROFILE);
            notificationCallback = OnNotification;
            NurApiDll.NurApiSetNotificationCallback(hApi, notificationCallback);
        }

        private void OnNotification(IntPtr api, UInt32 timestamp, Int32 type, Int32 status, IntPtr data, Int32 dataLen)
        {
            var bytes = new byte[dataLen];
            if (dataLen > 0)
                Marshal.Copy(data, bytes, 0, dataLen);
            try
            {
                if (type == NotificationAccessory)
                    HandleAccessoryEvent(timestamp, status, bytes);
                else if (type == NotificationTagTrackingChange)
                    HandleTagTrackingEvent(timestamp, bytes);
                else if (type == NotificationTagTrackingScan)
                    HandleTagTrackingScanEvent(timestamp, bytes);
            }
            catch (Exception e)
            {
                ELog("Notification " + type + " failed: " + e);
            }
        }

        private void VLog(string message)
        {
            Trace.WriteLine("NurApi: " + message);
        }

        private void ELog(string message)
        {
            Trace.WriteLine("NurApi error: " + message);
        }

        private void CheckCreated()
        {
            if (hApi == INVALID_HANDLE_VALUE)
                throw new NurApiException("API not created");
        }

        private static void Check(string function, int error)
        {
            if (error != 0)
                throw new NurApiException(function, error);
        }

        /// <summary>
        /// Sends a custom command and returns the module's answer.
        /// </summary>
        public byte[] CustomCmd(Int32 cmd, byte[] parameters)
        {
            CheckCreated();
            var answer = new byte[1024];
            var answerLen = 0;
            Check("NurApiCustomCmd", NurApiDll.NurApiCustomCmd(hApi, cmd, parameters, parameters == null ? 0 : parameters.Length, answer, answer.Length, ref answerLen));
            return answer.Take(answerLen).ToArray();
        }

        /// <summary>
        /// Whether an error code is the tag's own answer rather than a failure of the module.
        /// </summary>
        public static bool IsTagError(int error)
        {
            return error == (int)ErrorCodes.G2_TAG_RESP;
        }

        public Int32 GetBaudrate()
        {
            CheckCreated();
            var setting = 0;
            Check("NurApiGetBaudrate", NurApiDll.NurApiGetBaudrate(hApi, ref setting));
            return setting;
        }

        public void SetBaudrate(Int32 setting)
        {
            CheckCreated();
            Check("NurApiSetBaudrate", NurApiDll.NurApiSetBaudrate(hApi, setting));
        }

        public Int32 GetRealBaudrate()
        {
            CheckCreated();
            var baudrate = 0;
            Check("NurApiGetRealBaudrate", NurApiDll.NurApiGetRealBaudrate(hApi, ref baudrate));
            return baudrate;
        }

        public void SetRealBaudrate(Int32 baudrate)
        {
            CheckCreated();
            Check("NurApiSetRealBaudrate", NurApiDll.NurApiSetRealBaudrate(hApi, baudrate));
        }

        public void GetInventoryPeriod(ref Int32 period)
        {
            CheckCreated();
            Check("NurApiGetInventoryPeriod", NurApiDll.NurApiGetInventoryPeriod(hApi, ref period));
        }

        /// <summary>
        /// Sets the inventory period; save keeps it over a module restart.
        /// </summary>
        public void SetInventoryPeriod(Int32 period, bool save)
        {
            CheckCreated();
            Check("NurApiSetInventoryPeriod", NurApiDll.NurApiSetInventoryPeriod(hApi, period, save));
        }

        public UInt32 GetEnabledGridAntennas()
        {
            CheckCreated();
            UInt32 mask = 0;
            Check("NurApiGetEnabledGridAntennas", NurApiDll.NurApiGetEnabledGridAntennas(hApi, ref mask));
            return mask;
        }

        public void SetEnabledGridAntennas(UInt32 mask)
        {
            CheckCreated();
            Check("NurApiSetEnabledGridAntennas", NurApiDll.NurApiSetEnabledGridAntennas(hApi, mask));
        }

        /// <summary>
        /// The whole module setup.
        /// </summary>
        public ModuleSetup GetModuleSetup()
        {
            return GetModuleSetup((int)SetupSelect.ALL);
        }
    }
}
