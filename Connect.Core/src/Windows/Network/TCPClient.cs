/*
 * Wraps a System.Net.Sockets.TcpClient created with each instance and exposes it untyped through
 * TCPClientImplementation, whose setter discards its value. Connect blocks until the connection
 * succeeds or fails.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Net.Sockets;
using Connect.Core.Network;
using Connect.Tools;
using Connect.Tools.Logging;

namespace Connect.Core.Windows.Network
{
    public class TCPClient : ITCPClient
    {
        #region Properties

        public object TCPClientImplementation
        {
            private set { }
            get { return _nativeClient; }
        }

        public IPEndPoint SocketEndPoint { get; set; }

        #endregion

        public TCPClient()
        {
            _nativeClient = new TcpClient();
        }

        public void Connect(string hostname, int port)
        {
            try
            {
                _nativeClient.Connect(hostname, port);
            }
            catch (Exception e)
            {
                // A failure is logged as a warning instead of thrown, so callers must check the
                // native client to learn the outcome.
                _logger.Warn("Error connecting to host " + hostname, e);
            }
        }

        #region Member Variables

        private TcpClient _nativeClient;
        private ILog _logger = LogManager.GetLogger(typeof(TCPClient));

        #endregion
    }
}
