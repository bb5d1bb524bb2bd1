/*
 * Provides a TCP transport that connects to Address and Port, exposes the connection as a
 * NetworkStream and builds a stream receiver on it. Connect resolves the address, starts an
 * asynchronous connect and waits on an event for at most ConnectTimeout, then applies receive and
 * send timeouts, wraps the socket in a NetworkStream and creates the receiver from
 * StreamReceiverFactory. Read and Write go straight to that stream, StartReading and StopReading
 * delegate to the receiver, and Disconnect closes stream then socket, logging and swallowing each
 * error. _transportLock serializes Connect, Disconnect and the IsConnected probe. Timeouts are
 * stored as milliseconds and exposed as SerializableTimeSpan device properties.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.ComponentModel.Composition;
using Connect.Core.IO.Transport;
using Connect.Core.IO.StreamReceiver;
using Connect.Core.Devices.Configuration;
using Connect.Core.Windows.IO.StreamReceiver;
using Connect.Tools.Logging;
using Connect.Tools;
using Connect.Tools.Extensions;
using Connect.Tools.Serialization;
using System.Linq;

namespace Connect.Core.Windows.IO.Transport
{
    /// <summary>
    /// Exported as ITransport so MEF composition can supply this class wherever that contract is
    /// imported.
    /// </summary>
    [Export(typeof(ITransport))]
    public class TCPTransport : ITCPTransport
    {
        #region Private fields
        /// <summary>
        /// Null while disconnected; Connect replaces it and Disconnect sets it back to null.
        /// </summary>
        private Socket _socket = null;
        private ILog _logger = LogManager.GetLogger(typeof(TCPTransport));
        private object _transportLock = new object();
        /// <summary>
        /// Created anew on each successful Connect over the new stream and disposed by a later
        /// Connect or by Dispose.
        /// </summary>
        private IStreamReceiver _streamReceiver = null;
        private NetworkStream _networkStream;

        /// <summary>
        /// All three timeouts default to 5000 ms; Connect turns a receive timeout of 0 or less into
        /// int.MaxValue and a send timeout of -1 into the receive value.
        /// </summary>
        private int _receiveTimeout = 5000;
        //receive timeout in milliseconds
        private int _sendTimeout = 5000;
        //send timeout in milliseconds
        private int _connectTimeout = 5000;
        //connect timeout in milliseconds
        private AutoResetEvent _connectedEvent = new AutoResetEvent(false);
        #endregion

        #region Construction and destruction
        /// <summary>
        /// Constructor to setup IP address, port number and resolve policies
        /// </summary>
        /// <param name="address">IP or domain address</param>
        /// <param name="port">Port number from 0-65535</param>
        /// <param name="resolvePolicy">IPV4, IPV6 etc.</param>
        public TCPTransport(string address, int port, EResolveAdressesPolicy resolvePolicy)
        {
            Address = address;
            Port = port;
            // Only this constructor selects the TCP receiver type.
            StreamReceiverType = EStreamReceiverType.TCP;
            ResolveAddressPolicy = resolvePolicy;
        }

        public TCPTransport()
        {
            // StreamReceiverType is left at its default enum value here and must be set before
            // Connect builds the receiver.
            ResolveAddressPolicy = EResolveAdressesPolicy.Any;
        }
        #endregion

        #region Transport interface

        /// <summary>
        /// Consulted only when Address does not parse as a literal IP address.
        /// </summary>
        public EResolveAdressesPolicy ResolveAddressPolicy { get; set; }

        public string Name
        {
            get { return "TCP transport"; }
        }

        /// <summary>
        /// Exposes the transports NetworkStream
        /// </summary>

        [DeviceProperty(Visibility = DevicePropertyVisibility.Hidden)]
        public Stream TransportStream
        {
            get { return _networkStream; }
            set
            {
                // A null value also fails this check, since null is never a NetworkStream, so the
                // setter cannot clear the stream.
                if (!(value is NetworkStream))
                    throw new ArgumentException("The type of stream has to be a NetworkStream");

                _networkStream = (NetworkStream)value;
            }

        }
        [DeviceProperty(Visibility = DevicePropertyVisibility.Hidden)]
        public IStreamReceiver StreamReceiver
        {
            get { return _streamReceiver; }
        }

        [DeviceProperty(Visibility = DevicePropertyVisibility.Hidden)]
        public EStreamReceiverType StreamReceiverType { get; set; }

        [DeviceProperty(Visibility = DevicePropertyVisibility.Hidden)]
        public bool IsConnected
        {
            get
            {
                lock (_transportLock)
                {
                    // No socket means not connected, without sending anything.
                    if (_socket == null)
                        return false;
                    // The zero-byte send throws SocketException once the peer is gone. It leaves
                    // the socket blocking, so a read running on another thread is unaffected. The
                    // lock keeps Connect and Disconnect from swapping the socket mid-probe.
                    var probe = new byte[0];
                    var connected = false;
                    try
                    {
                        _socket.Send(probe, 0, SocketFlags.None);
                        connected = true;
                    }
                    catch (SocketException)
                    {
                    }
                    return connected;
                }
            }
        }

        [DeviceProperty("Connect Timeout", "Connection", "The connect timeout for the stream.", "", DevicePropertyVisibility.Simple)]
        public SerializableTimeSpan ConnectTimeout
        {
            get { return new TimeSpan(0, 0, 0, 0, _connectTimeout); }
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even one, so
            // 2.5 ms is stored as 2; spans over int.MaxValue milliseconds throw OverflowException.
            set { this._connectTimeout = Convert.ToInt32(value.Value.TotalMilliseconds); }
        }

        [DeviceProperty("Send Timeout", "Connection", "The send timeout for the stream.", "", DevicePropertyVisibility.Simple)]
        public SerializableTimeSpan SendTimeout
        {
            get { return new TimeSpan(0, 0, 0, 0, _sendTimeout); }
            set { this._sendTimeout = Convert.ToInt32(value.Value.TotalMilliseconds); }
        }

        [DeviceProperty("Receive Timeout", "Connection", "The receive timeout for the stream.", "", DevicePropertyVisibility.Hidden)]
        public SerializableTimeSpan ReceiveTimeout
        {
            get { return new TimeSpan(0, 0, 0, 0, _receiveTimeout); }
            set { this._receiveTimeout = Convert.ToInt32(value.Value.TotalMilliseconds); }
        }

        [DeviceProperty("Connection Info", "Connection", "ConnectionInfo", "", DevicePropertyVisibility.Simple)]
        public string ConnectionInfo
        {
            get
            {
                return
                    "Host: " + Address + ", port: " + Port;
            }
        }

        [DeviceProperty("Address", "Connection", "IP-Address of Connection", "", DevicePropertyVisibility.Simple)]
        public string Address { get; set; }

        [DeviceProperty("Port", "Connection", "TCP port number", "", DevicePropertyVisibility.Simple)]
        public int Port { get; set; }

        /// <summary>
        /// Connects to the port
        /// </summary>
        public void Connect()
        {
            lock (_transportLock)
            {
                // Reconnecting an open transport first tears down the previous socket and stream.
                if ((_socket != null) || (_networkStream != null))
                {
                    Disconnect();
                    // The old receiver read the stream that Disconnect closed.
                    if (_streamReceiver != null)
                    {
                        _streamReceiver.Dispose();
                        _streamReceiver = null;
                    }
                }
                try
                {
                    // If ResolveAddress returns null, the IPEndPoint constructor throws
                    // ArgumentNullException, which the general catch wraps in a
                    // TransportConnectException.
                    var remoteEp = new IPEndPoint(ResolveAddress(Address), Port);
                    // The address family comes from the resolved address, so IPv4 and IPv6
                    // endpoints both get a matching socket.
                    _socket = new Socket(remoteEp.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                    _connectedEvent.Reset();
                    // The socket is the async state, so the callback completes the connect and
                    // signals the event. WaitOne returning true then means the connect completed,
                    // and Connected tells whether it succeeded.
                    _socket.BeginConnect(remoteEp, ConnectCallback, _socket);
                    // Waits at most _connectTimeout milliseconds; the connect attempt is not
                    // cancelled here but closed by Disconnect in the catch.
                    var signalled = _connectedEvent.WaitOne(_connectTimeout, false);

                    if (!signalled)
                        throw new TransportConnectException("Connection attempt to " + remoteEp + " timed out.");
                    if (!_socket.Connected)
                        throw new TransportConnectException("Connection attempt to " + remoteEp + " failed.");
                    
                    // The adjusted value is written back to the field, so ReceiveTimeout reports
                    // int.MaxValue milliseconds afterwards.
                    if (_receiveTimeout <= 0)
                        _receiveTimeout = int.MaxValue;
                    _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, _receiveTimeout);
                    _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                    // Lingering is disabled, so closing the socket does not wait for unsent data.
                    _socket.LingerState = new LingerOption(false, 0);
                    // Uses the already adjusted receive value: with receive 0 and send -1, both
                    // end up as int.MaxValue.
                    if (_sendTimeout == -1)
                        _sendTimeout = _receiveTimeout;
                    _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, _sendTimeout);
                    _networkStream = new NetworkStream(_socket);
                    // TransportStream returns the _networkStream created on the previous line.
                    _streamReceiver = StreamReceiverFactory.CreateStreamReceiver(StreamReceiverType, TransportStream);
                    _logger.Debug("Streamreceiver created");
                }
                catch (TransportException exc)
                {
                    _logger.Debug("Transport exception caught", exc);
                    // The new socket and its pending connect are closed.
                    Disconnect();
                    throw;
                }
                catch (Exception exc)
                {
                    _logger.Debug("Other exception caught in TCPTransport: Exc.:", exc);
                    Disconnect();
                    //Exception 'converting' - outer exception
                    throw new TransportConnectException("Failed to open TCP connection.", exc);
                }
            }
        }

        /// <summary>
        /// Disconnect from the port
        /// </summary>
        public void Disconnect()
        {
            // Stream close and dispose, then socket shutdown, disconnect and close, each run in
            // its own try, so one failure does not skip the remaining steps, and both fields end
            // up null. The stream receiver is not touched here.
            lock (_transportLock)
            {
                _logger.Debug("Disconnecting...");
                if (_networkStream != null)
                {
                    try
                    {
                        _logger.Debug("Trying to close the stream");
                        _networkStream.Close();
                        
                        _logger.Debug("Success");
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("Error during closing the stream.", ex);
                    }

                    try
                    {
                        _logger.Debug("Trying to dispose the stream");
                        _networkStream.Dispose();
                        _logger.Debug("Stream disposed");
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("Error during disposing of the stream.", ex);
                    }
                    _logger.Debug("Stream closed");
                    _networkStream = null;
                }
                if (_socket != null)
                {
                    try
                    {
                        _logger.Debug("Trying to shutdown the socket...");
                        // Shutdown throws on a socket that never connected; the error is only
                        // logged and the close below still runs.
                        _socket.Shutdown(SocketShutdown.Both);
                        _logger.Debug("Socket shut down");
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("Error during closing of socket", ex);
                    }
                    try
                    {
                        _logger.Debug("Trying to disconnect the socket...");
                        _socket.Disconnect(false);
                        _logger.Debug("Socket disconnected");
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("Error during socket disconnection", ex);
                    }
                    try
                    {
                        _logger.Debug("Trying to close the socket...");
                        _socket.Close();
                        _logger.Debug("Socket closed");
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("Socket close exception", ex);
                    }
                    _socket = null;
                }
            }
        }

        /// <summary>
        /// Starts reading events from stream
        /// </summary>
        public void StartReading()
        {
            // Needs a successful Connect first; before that _streamReceiver is null and this
            // throws NullReferenceException.
            _streamReceiver.Start();
        }

        /// <summary>
        /// Stops reading events from stream
        /// </summary>
        public void StopReading()
        {
            if (_streamReceiver != null)
                _streamReceiver.Stop();
        }
        /// <summary>
        /// NOT USED. To be overriden by XBee transport
        /// </summary>
        public virtual void BeforeWrite()
        { }

        /// <summary>
        /// NOT USED. To be overriden by XBee transport.
        /// </summary>
        public virtual void AfterWrite()
        { }

        /// <summary>
        /// Write to the stream.
        /// </summary>
        /// <param name="data">Data buffer</param>
        /// <param name="offset">Offset of the buffer</param>
        /// <param name="length">Length to be send</param>
        public virtual void Write(byte[] data, int offset, int length)
        {
            // Flushing after every write hands the data to the socket at once; a send exceeding
            // the send timeout throws IOException.
            TransportStream.Write(data, offset, length);
            TransportStream.Flush();
            
        }

        /// <summary>
        /// Read from stream
        /// </summary>
        /// <param name="buff">Buffer to read into</param>
        /// <param name="offset">Offset from read to start</param>
        /// <param name="count">Expected to read length</param>
        /// <returns>Actual length read</returns>
        public virtual int Read(byte[] buff, int offset, int count)
        {
            // Returns the bytes actually read, which may be fewer than count, 0 when the peer has
            // closed, and throws IOException when the receive timeout expires.
            return TransportStream.Read(buff, offset, count);
        }

        public virtual void Dispose()
        {
            // The receiver is disposed before the stream it reads is closed.
            if (_streamReceiver != null)
            {
                _streamReceiver.Dispose();
                _streamReceiver = null;
            }

            this.Disconnect();
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// A literal address is returned directly; otherwise DNS is queried and the first IPv4 and
        /// first IPv6 entries are picked according to ResolveAddressPolicy.
        /// </summary>
        protected IPAddress ResolveAddress(string addr)
        {
            try
            {
                return IPAddress.Parse(addr);
            }
            catch (FormatException)
            {
                // Dns.GetHostEntry throws SocketException for an unknown host; inside Connect that
                // is wrapped in a TransportConnectException.
                var ipHostEntry = Dns.GetHostEntry(addr);

                if (ipHostEntry.AddressList.Length > 0)
                {
                    var ipV4Addresses = ipHostEntry.AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork);
                    var ipV6Addresses = ipHostEntry.AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetworkV6);

                    IPAddress ipV4 = ipV4Addresses.FirstOrDefault();
                    IPAddress ipV6 = ipV6Addresses.FirstOrDefault();

                    // The branches are tested in this order and the first match wins, so the Any
                    // flag overrides all others and then prefers IPv4; when no branch matches,
                    // null is returned.
                    if (ResolveAddressPolicy.HasFlag(EResolveAdressesPolicy.Any)) return ipV4 ?? ipV6;

                    else if (ipV4 != null && (ResolveAddressPolicy.HasFlag(EResolveAdressesPolicy.IPV4) || ResolveAddressPolicy.HasFlag(EResolveAdressesPolicy.IPV4Preferred))) return ipV4;
                    else if (ipV6 != null && (ResolveAddressPolicy.HasFlag(EResolveAdressesPolicy.IPV6) || ResolveAddressPolicy.HasFlag(EResolveAdressesPolicy.IPV6Preferred))) return ipV6;
                    else if (ipV4 == null && ResolveAddressPolicy.HasFlag(EResolveAdressesPolicy.IPV4Preferred)) return ipV6;
                    else if (ipV6 == null && ResolveAddressPolicy.HasFlag(EResolveAdressesPolicy.IPV6Preferred)) return ipV4;
                    else return null;
                }
                else
                {
                    // Reached when DNS answers with an empty address list.
                    throw new IOException("Host not found: " + addr);
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Runs on a pool thread when the asynchronous connect finishes; EndConnect errors are only
        /// logged, and Connect then sees Connected as false.
        /// </summary>
        protected void ConnectCallback(IAsyncResult res)
        {
            var sock = res.AsyncState as Socket;
            try
            {
                if (sock != null)
                {
                    sock.EndConnect(res);
                }
            }
            catch (Exception e)
            {
                _logger.Debug("Exception caught during socket.EndConnect()", e);
            }
            // Set runs also when EndConnect throws, so a failed connect is seen at once. The
            // callback of an earlier socket signals nothing.
            if (sock == _socket)
                _connectedEvent.Set();
        }
        #endregion
    }
}
