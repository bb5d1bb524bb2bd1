using System;

namespace Connect.Core.Devices.Events
{
    /// <summary>
    /// Raised when a transport has found and opened its device, with the device's path.
    /// </summary>
    public class DeviceGuidReceivedEventArgs : EventArgs
    {
        public DeviceGuidReceivedEventArgs(string devicePath)
        {
            DevicePath = devicePath;
        }

        public string DevicePath { get; private set; }
    }
}
