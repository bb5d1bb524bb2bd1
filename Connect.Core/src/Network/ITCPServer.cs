/*
 * Contracts for a TCP server made of port listeners, plus the event payloads they raise. A server
 * keeps its listeners in a dictionary with int keys and passes on client connect and disconnect
 * events. Each listener raises those events for its own port, along with ClientDataReceived when a
 * client sends bytes. Ports are ushort, so they stay within 0 to 65535.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Connect.Core.Network
{
    public interface ITCPServer
    {
        event EventHandler<ClientConnectedEventArgs> ClientConnected;
        event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
        /// <summary>
        /// The setter lets callers replace the whole listener set, not only add to it.
        /// </summary>
        Dictionary<int, ITCPListener> TCPListeners { get; set; }
        /// <summary>
        /// With startImmediately false, the listener is only registered and waits for
        /// StartListening.
        /// </summary>
        void AddListener(ITCPListener listener, bool startImmediately);
        void StartListening();
        void StopListening();
    }

    public interface ITCPListener
    {
        event EventHandler<ClientDataReceivedEventArgs> ClientDataReceived;
        event EventHandler<ClientConnectedEventArgs> ClientConnected;
        event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
        ushort Port { get; }
        bool IsListening { get; }
        void StartListening();
        void StopListening();
    }

    public interface ITCPClient
    {
        /// <summary>
        /// Typed as object, so callers must cast it to the concrete client type.
        /// </summary>
        object TCPClientImplementation { get; }
        IPEndPoint SocketEndPoint { get; set; }
        void Connect(string hostname, int port);
    }

    public class ClientConnectedEventArgs : EventArgs
    {
        public ClientConnectedEventArgs(ushort port, TcpClient client)
        {
            Port = port;
            Client = client;
        }

        public ushort Port { get; private set; }
        public TcpClient Client { get; private set; }
    }

    public class ClientDisconnectedEventArgs : EventArgs
    {
        /// <summary>
        /// There is no constructor, so Port stays 0 unless the raiser sets it.
        /// </summary>
        public ushort Port { get; set; }
    }

    public class ClientDataReceivedEventArgs : EventArgs
    {
        public ClientDataReceivedEventArgs(ClientData data)
        {
            // Holds the ClientData reference itself, unlike DataReceivedEventArgs, which copies.
            // The valid bytes are DataBuffer up to DataSize.
            Data = data;
        }

        public ClientData Data { get; private set; }
    }
}
