using System;
using Connect.Core.IO.Transport;
using Connect.Core.Network;

namespace Connect.Core.IO.StreamReceiver
{
    /// <summary>
    /// Reads a transport's stream and raises DataReceived for what arrives.
    /// </summary>
    public interface IStreamReceiver : IDisposable
    {
        event EventHandler<DataReceivedEventArgs> DataReceived;
        event EventHandler<ReadErrorEventArgs> ReadError;
        ClientData RawData { get; }
        bool Closing { set; }
        Action OnClosing { set; }
        void Start();
        void Stop();
    }

    /// <summary>
    /// How a stream is read: by a chain of asynchronous reads (AsyncEvent) or by a polling task
    /// (SyncPoll). The transports name the same two kinds under their own names.
    /// </summary>
    public enum EStreamReceiverType
    {
        AsyncEvent = 0,
        SyncPoll = 1,
        Async = AsyncEvent,
        TCP = AsyncEvent,
        Sync = SyncPoll,
        SynchronousStreamReceiver = SyncPoll,
    }
}
