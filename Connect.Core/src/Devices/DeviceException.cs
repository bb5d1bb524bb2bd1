/*
 * Thrown for device failures, carrying only a message and no inner exception.
 */
using System;

namespace Connect.Core.Devices
{
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message)
        {
        }
    }
}
