/*
 * Keeps TCP listeners in a dictionary keyed by port and exposes connect and disconnect events
 * through ITCPServer. Stopping walks every stored listener. Disposal stops them all, then disposes
 * each one and clears its slot.
 */
using System;
using System.Collections.Generic;
using Connect.Tools.Logging;
using Connect.Core.Network;

namespace Connect.Core.Windows.Network
{
	/// <summary>
	/// TCP server holding a set of TCP listeners.
	/// </summary>
	public class TCPServer : ITCPServer, IDisposable
	{
		#region Fields
		
		ILog _logger = LogManager.GetLogger(typeof(TCPServer));
		
		#endregion

		#region Construction & Cleanup
		
		public TCPServer()
		{
		}
		#endregion
		
		#region ITCPServer Members
		public event EventHandler<ClientConnectedEventArgs> ClientConnected;

		public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

		
		public void AddListener(ITCPListener listener, bool startImmediately)
		{
			throw new NotSupportedException();
		}


		public void StartListening()
		{
		}

		/// <summary>
		/// Stop all listeners
		/// </summary>
		public void StopListening()
		{
            foreach (ITCPListener listener in _tcpListeners.Values)
            {
                listener.StopListening();
            }
		}

        public void Dispose()
        {
            // Stopping first means each listener gets StopListening before its Dispose call.
            StopListening();
            foreach (int port in _tcpListeners.Keys)
            {
                _tcpListeners[port].Dispose();
                _tcpListeners[port] = null;
            }
        }

		public Dictionary<int, ITCPListener> TCPListeners
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

        /// <summary>
        /// Keyed by port number; on disposal, entries are set to null rather than removed.
        /// </summary>
        private Dictionary<int, TCPListener> _tcpListeners = new Dictionary<int, TCPListener>();

		#endregion

		public void AddListener(ITCPListener listener)
		{
			throw new NotSupportedException();
		}

		public void RemoveListener(ITCPListener listener)
		{
			throw new NotSupportedException();
		}
	}
}
