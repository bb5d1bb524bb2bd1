/*
 * Disconnect event data that adds the remote EndPoint to the port number held by the base class.
 */
namespace Connect.Core.Windows.Network
{
	using Connect.Core.Network;
    using System.Net;


	public class WindowsClientDisconnectedEventArgs : ClientDisconnectedEventArgs
	{
		// Constructors.
        public WindowsClientDisconnectedEventArgs(ushort port, EndPoint endPoint)
		{
			Port = port;
			this.EndPoint = endPoint;
		}

        public EndPoint EndPoint { get; set; }
	}
}
