using System;
using Connect.Core.IO.Transport;

namespace Connect.Core.Devices
{
    /// <summary>
    /// A device the runtime creates from the project file: Init, Connect, Activate to run it;
    /// Deactivate, Disconnect, Dispose to stop it.
    /// </summary>
    public interface IDevice : IDisposable
    {
        string Name { get; set; }
        ITransport Transport { get; set; }
        void Init();
        void Connect();
        void Activate();
        void Deactivate();
        void Disconnect();
        void Reset();
    }

    /// <summary>
    /// How a device's frames are shown in the protocol log.
    /// </summary>
    public enum EProtocolFormat
    {
        Binary,
        Ascii,
    }

    /// <summary>
    /// Whether a device's frames are logged.
    /// </summary>
    public enum EProtocolLogtype
    {
        None,
        Full,
    }
}
