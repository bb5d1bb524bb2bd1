/*
 * A receiver with no stream that does nothing. It never raises its events, ignores Start, Stop,
 * Dispose and the closing setters, and returns a new ClientData on each RawData read.
 */
using System;

using Connect.Core.IO.Transport;
using Connect.Core.Network;

namespace Connect.Core.Windows.IO.StreamReceiver
{
  public class DummyStreamReceiver : AbstractStreamReceiver
  {
    public DummyStreamReceiver() : base(null)
    {

    }

    public override event EventHandler<DataReceivedEventArgs> DataReceived;
    public override event EventHandler<ReadErrorEventArgs> ReadError;

    public override ClientData RawData
    {
      get { return new ClientData(); }
    }

    public override bool Closing { set{} }
    public override Action OnClosing { set{} }

    public override void Start()
    {

    }

    public override void Stop()
    {

    }

    public override void Dispose()
    {

    }
  }
}
