using Connect.Core.IO.Transport;
using Connect.Core.Network;
using Connect.Tools;
using Connect.Tools.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Connect.Core.Windows.IO.StreamReceiver
{
  public class SyncStreamReceiver : AbstractStreamReceiver
  {
    #region Constants

    /// <summary>
    /// Stop waits only 100 ms for the pump. If the pump is still blocked in a read, Stop logs a
    /// timeout, keeps the pump and continues.
    /// </summary>
    private const int _receiverFinishedTimeout = 100;
    private const int _syncReceiverBufferSize = 10000;

    #endregion

    #region Variables

    private ILog _logger = LogManager.GetLogger(typeof(SyncStreamReceiver));
    private bool _exitReceiver;
    private Task _receiver;
    private bool _closing;
    private Action _onClosing;

    #endregion

    public SyncStreamReceiver(Stream stream)
      : base(stream)
    {
      _logger.Debug("Creating SyncStreamReceiver (polling)");
    }

    #region IStreamReceiver Interface

    public override event EventHandler<DataReceivedEventArgs> DataReceived;

    public override event EventHandler<ReadErrorEventArgs> ReadError;

    public override ClientData RawData
    {
      get { throw new Exception("The method or operation is not implemented."); }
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
      // A pump that Stop left blocked in a read goes on once the exit flags are cleared, so a new
      // one is only started when there is none. Stop clears _receiver when its pump has ended.
      _closing = false;
      _exitReceiver = false;
      if (_receiver == null || _receiver.IsCompleted)
      {
        _receiverStoppedEvent.Reset();
        _receiver = Task.Factory.StartNew(() => Receiver());
      }
    }

    public override void Stop()
    {
      _logger.Debug("SyncStreamReceiver::Stop()");
      if (_receiver != null)
      {
        _closing = true;
        _exitReceiver = true;
        _cancellationSource.Cancel();

        if (!_receiverStoppedEvent.WaitOne(_receiverFinishedTimeout, false))
        {
          _logger.Debug("Timeout during waiting for _receiverStoppedEvent");
        }
        else
        {
          _receiver = null;
        }

        if (_clientData != null)
        {
          _clientData.Clear();
        }

        _logger.Debug("Receiver stopped");
      }
    }

    public override void Dispose()
    {
      Stop();
      try
      {
        if (_clientData != null)
        {
          _clientData.Dispose();
        }
      }
      catch (Exception e)
      {
        _logger.Debug("Error disposing _clientData: ", e);
      }
      _clientData = null;
      _logger.Debug("Dispose()");
    }

    #endregion

    #region Private Stuff

    internal void Receiver()
    {
      Byte[] receiverBuffer = new Byte[_syncReceiverBufferSize];
      int readSize = 0;
      int firstByte;

      _logger.Debug("Stream receiver pump started.");

      if (_clientData.CustomData == null)
      {
        _logger.Fatal("Transportstream not set!");
      }

      var stream = (Stream)_clientData.CustomData;
      if (stream.CanTimeout)
      {
        // The first byte is awaited with an effectively unlimited timeout, so an idle connection
        // does not time out.
        stream.ReadTimeout = int.MaxValue;
        _logger.Debug("Stream read timeout has been set to: " + stream.ReadTimeout);
      }

      while (!_exitReceiver && !_closing)
      {
        try
        {
          // Blocks for the first byte of the next data. A result of -1 means the stream has ended.
          firstByte = stream.ReadByte();
          if (firstByte == -1)
          {
            //Stream was closed.
            throw new IOException("Socket was closed by client!");
          }
          if (stream.CanTimeout)
          {
            // Once data arrives, the rest is read with a short 200 ms limit, and the long limit is
            // restored afterwards for the next wait.
            stream.ReadTimeout = 200;
          }

          // Reads at most 9999 further bytes in a single call. Anything beyond that arrives in
          // later iterations. When nothing more comes within the short limit, the first byte is
          // handed on alone.
          try
          {
            readSize = stream.Read(receiverBuffer, 0, receiverBuffer.Length - 1);
          }
          catch (TimeoutException)
          {
            readSize = 0;
          }
          catch (IOException)
          {
            readSize = 0;
          }
          finally
          {
            if (stream.CanTimeout)
            {
              stream.ReadTimeout = int.MaxValue;
            }
          }

          // The byte consumed by ReadByte is put in front of the bytes from Read, so handlers see
          // them in stream order.
          _clientData.Set((byte)firstByte);
          _clientData.Append(receiverBuffer, readSize);

          EventsHelper.SyncEvent(this, DataReceived, new DataReceivedEventArgs(_clientData.DataBuffer, _clientData.DataSize));
        }
        catch (TimeoutException te)
        {
          _logger.Debug("TimeoutException", te);
        }
        catch (IOException e1)
        {
          // The stream has ended or failed: the pump reports it and ends.
          _logger.Debug("Receiver caught an IO exception: " + e1.Message);
          OnReadError(this, new ReadErrorEventArgs("Error in Receiver.", e1));
          break;
        }
        catch (Exception e2)
        {
          _logger.Debug("Receiver died because of: " + e2.Message, e2);
          OnReadError(this, new ReadErrorEventArgs("Error in Receiver.", e2));
          break;
        }
      }

      // Signalled only after the loop exits. This is what Stop waits for.
      _receiverStoppedEvent.Set();
      _logger.Debug("Stream receiver pump exiting.");
    }

    internal void OnReadError(object sender, ReadErrorEventArgs e)
    {
      EventsHelper.SyncEvent(sender, ReadError, e);
    }

    #endregion
  }
}
