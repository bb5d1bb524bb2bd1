/*
 * Reads a stream through a chain of BeginRead callbacks. Start begins the first read, and each
 * completion raises DataReceived with the bytes read and begins the next read into the same
 * buffer. The chain ends when closing is requested, the stream returns zero bytes, or an exception
 * occurs, which is reported through ReadError. Stop sets the closing flag and waits up to one
 * second for the chain's end signal.
 */
using System;
using System.IO;
using System.Threading;
using Connect.Tools;
using Connect.Tools.Logging;
using Connect.Core.IO.Transport;
using Connect.Core.Network;

namespace Connect.Core.Windows.IO.StreamReceiver
{
  public class AsyncStreamReceiver : AbstractStreamReceiver
  {
    #region Constants

    private const int _dataFetchedTimeout = 10 * 1000; //10 seconds

    #endregion

    #region Variables

    private ILog _logger = LogManager.GetLogger(typeof(AsyncStreamReceiver));
    private bool _closing;
    /// <summary>
    /// Starts signalled, so Stop returns at once when no read chain has been started; Start resets
    /// it.
    /// </summary>
    private ManualResetEvent _closeFinishedEvent = new ManualResetEvent(true);
    private Action _onClosing;

    #endregion

    public AsyncStreamReceiver(Stream stream)
      : base(stream)
    {
      _logger.Debug("Creating AsyncStreamReceiver (event triggered)");

      _clientData.CustomData = stream;
    }

    #region IStreamReceiver Interface

    public override event EventHandler<DataReceivedEventArgs> DataReceived;

    public override event EventHandler<ReadErrorEventArgs> ReadError;

    public override ClientData RawData
    {
      get { return _clientData; }
    }

    public override bool Closing
    {
      set { _closing = value; }
    }

    public override Action OnClosing
    {
      set { _onClosing = value; }
    }

    public override void Start()
    {
      _closing = false;
      _closeFinishedEvent.Reset();
      Stream stream = (Stream)_clientData.CustomData;
      stream.BeginRead(_clientData.DataBuffer, 0, ClientData.BuffSize, ReadCompleted, _clientData);
    }

    /// <summary>
    /// Returns after one second even if no read has completed, so the chain may still be running.
    /// </summary>
    public override void Stop()
    {
      _closing = true;
      _closeFinishedEvent.WaitOne(1000, false);
    }

    public override void Dispose()
    {
      Stop();
      _clientData = null;
    }

    #endregion

    #region private Stuff

    internal void ReadCompleted(IAsyncResult ar)
    {
      int readSize = 0;
      try
      {
        // The state is the ClientData handed to BeginRead; a null one leaves readSize at 0 and is
        // treated as the end of the stream.
        _clientData = (ClientData)ar.AsyncState;
        if (_clientData != null)
        {
          var clientStream = (Stream)_clientData.CustomData;
          readSize = clientStream.EndRead(ar);
        }
        if (readSize > 0)
        {
          // Raised before the next BeginRead, which reuses the same DataBuffer.
          EventsHelper.SyncEvent(this, DataReceived, new DataReceivedEventArgs(_clientData.DataBuffer, readSize));
        }

        // Closing is checked only after a read completes. A stop therefore takes effect when the
        // next data arrives, and no further read is begun. A read of zero bytes means the stream
        // has ended, which ends the chain as well.
        if (_closing || readSize == 0)
        {
          // A stream that ends while reading is still wanted is reported through ReadError.
          if (!_closing)
            OnReadError(this, new ReadErrorEventArgs("The stream has ended.", new EndOfStreamException()));
          if (_onClosing != null)
          {
            _logger.Debug("Calling onClosing delegate");
            _onClosing();
          }

          _closeFinishedEvent.Set();
          return;
        }
        else
        {
          Stream stream = (Stream)_clientData.CustomData;
          stream.BeginRead(_clientData.DataBuffer, 0, ClientData.BuffSize, ReadCompleted, _clientData);
        }
      }
      catch (Exception e)
      {
        // No read is begun after an error, so the chain ends here, but the finished event stays
        // reset and a later Stop waits its full second.
        ReadErrorEventArgs args = new ReadErrorEventArgs("Error in Receiver.", e);
        OnReadError(this, args);
      }
    }

    internal void OnReadError(object sender, ReadErrorEventArgs e)
    {
      EventsHelper.SyncEvent(sender, ReadError, e);
    }

    #endregion

  }
}
