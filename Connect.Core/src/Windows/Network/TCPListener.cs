/*
 * Accepts TCP connections asynchronously on one port and turns them into events. Each accept
 * starts a socket poller, raises ClientConnected and begins a read loop that raises
 * ClientDataReceived for every chunk read. An empty or failed read, a failed probe or a failed
 * read restart raises ClientDisconnected, which also disposes the poller. Callbacks and events run
 * on thread-pool threads from the asynchronous socket calls. _listenerLock guards start, stop and
 * dispose, while _socketLock serialises the connection probe.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Connect.Core.Network;
using Connect.Tools;
using Connect.Tools.Logging;

namespace Connect.Core.Windows.Network
{
    /// <summary>
    /// Listens on all interfaces and keeps only the most recently accepted client in _client. A new
    /// accept first reports the previous client as disconnected if it is still connected, and
    /// closes it.
    /// </summary>
    public class TCPListener : ITCPListener, IComparable, IDisposable
    {
        #region Fields

        private IAsyncResult _result;
        private readonly object _socketLock = new object();
        private readonly object _listenerLock = new object();

        /// <summary>
        /// Created for each accepted client around PollSocket, then disposed and cleared by the
        /// next disconnect report.
        /// </summary>
        private SequentialTask _socketPoller = null;
        TcpClient _client;
        TcpListener _listenerImpl = null;
        /// <summary>
        /// Kept after the client closes, so later disconnect events can still name it.
        /// </summary>
        EndPoint _endPoint;
        /// <summary>
        /// Set by StopListening and cleared by StartListening; an accept callback begins a new
        /// accept only while this is false.
        /// </summary>
        bool _isStopping = false;

        #endregion

        #region Constructor

        public TCPListener(ushort listenerPort)
        {
            Port = listenerPort;
            IsListening = false;
        }

        private TCPListener() { }

        #endregion

        #region ITCPListener members

        public event EventHandler<ClientDataReceivedEventArgs> ClientDataReceived;
        public event EventHandler<ClientConnectedEventArgs> ClientConnected;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

        public ushort Port { get; private set; }

        public bool IsListening { get; private set; }

        /// <summary>
        /// Each step is tried and logged on its own, so nothing throws to the caller, and
        /// IsListening becomes true only after BeginAcceptTcpClient succeeds. For a port already in
        /// use, Start fails and is logged at Debug, then BeginAcceptTcpClient fails because the
        /// listener never started, which leaves IsListening false.
        /// </summary>
        public void StartListening()
        {
            lock (_listenerLock)
            {
                _logger.Info("TCPListener is listening to port " + Port);
                _isStopping = false;

                // Begin listening asynchronously
                try
                {
                    _listenerImpl = new TcpListener(IPAddress.Any, Port);
                }
                catch (Exception e)
                {
                    _logger.Warn("There was an error instantiating the tcp listener implemenation.", e);
                }

                try
                {
                    _listenerImpl.Start();
                }
                catch (Exception e)
                {
                    _logger.Debug("Error during start of the listener", e);
                }

                try
                {
                    _result = _listenerImpl.BeginAcceptTcpClient(
                    new AsyncCallback(AcceptClientCallback), new ClientData());
                    IsListening = true;
                }
                catch (Exception e)
                {
                    _logger.Warn("There was an error calling BeginAcceptTcpClient", e);
                }
            }
        }

        /// <summary>
        /// _isStopping is set before the early returns, so it holds even when nothing is listening.
        /// Stop ends the pending accept, whose callback then fails in EndAcceptTcpClient and, with
        /// _isStopping set, begins no new accept. StartListening always builds a new listener.
        /// </summary>
        public void StopListening()
        {
            lock (_listenerLock)
            {
                _isStopping = true;

                if (_listenerImpl == null)
                    return;

                if (_listenerImpl != null && !IsListening)
                    return;

                try
                {
                    _listenerImpl.Stop();
                    IsListening = false;
                }
                catch (Exception e)
                {
                    _logger.Debug("Error stopping listener on port " + Port, e);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns 0 for equal ports and -1 otherwise, never a positive value, so it tests equality
        /// by port rather than giving an order. A non-TCPListener argument throws from the cast,
        /// and null throws on the Port access.
        /// </summary>
        public int CompareTo(object obj)
        {
            return Port == ((TCPListener)obj).Port == true ? 0 : -1;
        }

        /// <summary>
        /// Monitor locks are re-entrant, so the StopListening call inside this lock does not
        /// deadlock.
        /// </summary>
        public void Dispose()
        {
            lock (_listenerLock)
            {
                if (_listenerImpl == null)
                    return;

                StopListening();
                _listenerImpl = null;
                if (_client != null)
                    _client.Close();
            }
        }

        /// <summary>
        /// Runs for each arrival and also when Stop ends the pending accept. On the first accept
        /// _client is null, so the Connected probe returns false and nothing is reported. Failures
        /// are logged and, unless stopping, another accept is begun, so one bad connection does not
        /// end listening.
        /// </summary>
        private void AcceptClientCallback(IAsyncResult result)
        {
            ClientData data = null;
            try
            {
                if (Connected == true)
                {
                    OnClientDisconnected(new Exception("Unknown"));
                }
                // The previous client is let go before it is closed, so that its read loop ends
                // without reporting it a second time.
                var previous = _client;
                _client = null;
                if (previous != null)
                    previous.Close();

                // if we get here, there is a new incoming connection
                data = (ClientData)result.AsyncState;

                _client = _listenerImpl.EndAcceptTcpClient(result);
                // RemoteEndPoint is the client's side of the connection, and it is the value carried
                // by disconnect events.
                _logger.Info("Client connected from " + _client.Client.RemoteEndPoint.ToString());
                _endPoint = _client.Client.RemoteEndPoint;

                _socketPoller = new SequentialTask(PollSocket, 5000, 5000);

                OnClientConnected();

                // Tying the read state to this client lets ReadCompleted tell the current client
                // from a replaced one.
                data.CustomData = _client;
                System.Net.Sockets.NetworkStream stream = null;
                if (null != (stream = _client.GetStream()))
                {
                    // The read loop reuses this ClientData and its DataBuffer for every read on
                    // this client.
                    stream.BeginRead(data.DataBuffer, 0, data.DataBuffer.Length, new AsyncCallback(ReadCompleted), data);
                }
                else
                {
                    OnClientDisconnected(new Exception("Could not get network stream from client"));
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error during EndAcceptClient", e);
            }

            // continue listening
            if (!_isStopping)
            {
                try
                {
                    _logger.Debug("Retrying to begin accept client");

                    _listenerImpl.BeginAcceptTcpClient(new AsyncCallback(AcceptClientCallback), new ClientData());
                }
                catch (Exception e)
                {
                    _logger.Error("Error start listening, shutting down tcplistener", e);
                }
            }
        }

        /// <summary>
        /// Probes with a zero-byte Send on a non-blocking socket. It is false when _client or its
        /// socket cannot be reached, for example while _client is null. A SocketException from the
        /// send raises the disconnect report from inside the getter.
        /// </summary>
        private bool Connected
        {
            get
            {
                lock (_socketLock)
                {
                    try
                    {
                        _client.Client.Blocking = false;
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    byte[] probe = new byte[] { };
                    try
                    {
                        _client.Client.Send(probe);
                    }
                    catch (SocketException e)
                    {
                        OnClientDisconnected(e);
                    }

                    _client.Client.Blocking = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// Passed to the poller; reports a disconnect when the probe cannot reach the client.
        /// </summary>
        private void PollSocket()
        {
            if (Connected == false)
            {
                OnClientDisconnected(new Exception("Unknown"));
            }
        }

        /// <summary>
        /// A failed EndRead leaves bytesRead at 0, so it is treated like an empty read: the client
        /// is closed and its disconnect reported once.
        /// </summary>
        private void ReadCompleted(IAsyncResult res)
        {
            ClientData data = (ClientData)res.AsyncState;

            int bytesRead = 0;
            try
            {
                bytesRead = ((TcpClient)data.CustomData).GetStream().EndRead(res);
            }
            catch (Exception e)
            {
                _logger.Debug("Error in TCPServer EndRead", e);
            }

            // GetStream throws once the TcpClient has been closed, so a read that completes on a
            // closed client ends in the catch below.
            try
            {
                var stream = ((TcpClient)data.CustomData).GetStream();
                if (stream == null)
                {
                    _logger.Warn("Error getting client stream");
                    StartReading(data);
                }
            }
            catch (Exception e)
            {
                // A client that was replaced was reported and closed then; its read loop ends quietly.
                if (data.CustomData == _client)
                    OnClientDisconnected(e);
                return;
            }

            // Handlers see the byte count of this read, which can be less than the buffer length.
            data.DataSize = bytesRead;
            if (bytesRead > 0)
            {
                data.DataSize = bytesRead;
                // Handlers run before the next read starts, and the same buffer is refilled after
                // they return, so a handler that keeps the bytes must copy them. Handler
                // exceptions are logged so the loop continues.
                if (ClientDataReceived != null)
                {
                    try
                    {
                        ClientDataReceived(this, new ClientDataReceivedEventArgs(data));
                    }
                    catch (Exception e)
                    {
                        _logger.Warn("Error calling ClientDataReceived", e);
                    }
                }
            }
            else
            {
                // A read of zero bytes means the client has closed the connection. Closing it here
                // keeps the next accept's Connected probe from reporting it again.
                ((TcpClient)data.CustomData).Close();
                OnClientDisconnected(new Exception("Client closed the connection"));
                return;
            }

            StartReading(data);
        }

        /// <summary>
        /// A failure to begin the next read is reported as a disconnect and ends this client's
        /// loop.
        /// </summary>
        private void StartReading(ClientData data)
        {
            try
            {
                ((TcpClient)data.CustomData).GetStream().BeginRead(data.DataBuffer, 0, data.DataBuffer.Length, new AsyncCallback(ReadCompleted), data);
            }
            catch (Exception e)
            {
                OnClientDisconnected(e);
            }
        }

        #region Event delegates

        /// <summary>
        /// Handler exceptions are logged at Debug so they cannot break the accept callback.
        /// </summary>
        private void OnClientConnected()
        {
            if (ClientConnected != null)
            {
                try
                {
                    ClientConnected(this, new ClientConnectedEventArgs(Port, _client));
                }
                catch (Exception e)
                {
                    _logger.Debug("Error calling client connected delegate", e);
                }
            }
        }

        /// <summary>
        /// The event carries Port and the end point of the last accepted client. The poller is then
        /// disposed and cleared so a later report does not dispose it again, and errors from
        /// handlers or disposal are logged, not thrown.
        /// </summary>
        private void OnClientDisconnected(Exception reason)
        {
            if (ClientDisconnected != null)
            {
                try
                {
                    ClientDisconnected(this, new WindowsClientDisconnectedEventArgs(Port, _endPoint));
                }
                catch (Exception e)
                {
                    _logger.Debug("Error calling client disconnected delegate", e);
                }
            }

            if (_socketPoller != null)
            {
                _logger.Debug("Disposing socket poller");
                // cleanup
                try
                {
                    _socketPoller.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Warn("Error disposing socket poller", e);
                }
                _socketPoller = null;
            }
        }

        #endregion

        #region Member Variables

        private ILog _logger = LogManager.GetLogger(typeof(TCPListener));
        #endregion
    }
}
