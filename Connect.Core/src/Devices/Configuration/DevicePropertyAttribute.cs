using System;

namespace Connect.Core.Devices.Configuration
{
    /// <summary>
    /// Where a device or transport property shows in a configuration UI.
    /// </summary>
    public enum DevicePropertyVisibility
    {
        Default,
        Visible,
        Basic,
        Simple,
        Advanced,
        Read_Write,
        Read,
        Readonly,
        Hidden,
    }

    /// <summary>
    /// Describes a configurable property. DefaultString, when not empty, is the value the
    /// property gets when the device is created.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DevicePropertyAttribute : Attribute
    {
        public DevicePropertyAttribute()
        {
        }

        public DevicePropertyAttribute(string displayName, string category, string description, string defaultString)
        {
            DisplayName = displayName;
            Category = category;
            Description = description;
            DefaultString = defaultString;
        }

        public DevicePropertyAttribute(string displayName, string category, string description, string defaultString,
                                       DevicePropertyVisibility visibility)
            : this(displayName, category, description, defaultString)
        {
            Visibility = visibility;
        }

        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string DefaultString { get; set; }
        public DevicePropertyVisibility Visibility { get; set; }
    }
}
