/*
 * Base for stream receivers. It keeps the stream in the CustomData of a ClientData, holds a
 * cancellation source whose token is captured at construction, and holds a stopped event for
 * subclasses to signal when reading ends. Event wiring, start and stop are left to subclasses.
 */
using System;
using System.IO;
using System.Threading;
using Connect.Tools.Logging;
using Connect.Core.IO.Transport;
using Connect.Core.Network;

namespace Connect.Core.Windows.IO.StreamReceiver
{
  public abstract class AbstractStreamReceiver : Connect.Core.IO.StreamReceiver.IStreamReceiver, IDisposable
  {
    protected AutoResetEvent _receiverStoppedEvent = new AutoResetEvent(false);
    protected CancellationTokenSource _cancellationSource = new CancellationTokenSource();

    protected ClientData _clientData;
    protected CancellationToken _cancelToken;

    public abstract event EventHandler<DataReceivedEventArgs> DataReceived;
    public abstract event EventHandler<ReadErrorEventArgs> ReadError;
    public abstract ClientData RawData { get; }
    public abstract bool Closing { set; }

    public abstract void Start();
    public abstract void Stop();
    public abstract void Dispose();

    public abstract Action OnClosing { set; }

    /// <summary>
    /// A null stream is accepted and leaves CustomData null.
    /// </summary>
    protected AbstractStreamReceiver(Stream stream)
    {
      _clientData = new ClientData();
      _clientData.CustomData = stream;
      _cancelToken = _cancellationSource.Token;
    }
  }
}
