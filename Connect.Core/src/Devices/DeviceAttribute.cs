using System;

namespace Connect.Core.Devices
{
    /// <summary>
    /// Marks a class as a device the runtime and the Builder can create.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DeviceAttribute : Attribute
    {
        public DeviceAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }
}
