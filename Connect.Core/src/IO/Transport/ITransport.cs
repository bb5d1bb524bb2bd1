using System;
using System.IO;
using Connect.Core.IO.StreamReceiver;
using Connect.Tools.Serialization;

namespace Connect.Core.IO.Transport
{
    /// <summary>
    /// A connection to a device. Connect opens it and creates its stream receiver, whose
    /// DataReceived events deliver what arrives once StartReading has been called.
    /// </summary>
    public interface ITransport : IDisposable
    {
        string Name { get; }
        bool IsConnected { get; }
        string ConnectionInfo { get; }
        Stream TransportStream { get; set; }
        IStreamReceiver StreamReceiver { get; }
        EStreamReceiverType StreamReceiverType { get; set; }
        SerializableTimeSpan ReceiveTimeout { get; set; }

        void Connect();
        void Disconnect();
        void BeforeWrite();
        void Write(byte[] data, int offset, int length);
        void AfterWrite();
        void StartReading();
        void StopReading();
    }

    /// <summary>
    /// A transport over a TCP connection.
    /// </summary>
    public interface ITCPTransport : ITransport
    {
    }

    /// <summary>
    /// A transport over a serial line.
    /// </summary>
    public interface ISerialTransport : ITransport
    {
    }
}
