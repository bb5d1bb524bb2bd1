/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using System.Net.NetworkInformation;

namespace Connect.Core.Windows.Network
{
	class PingExtension
	{
		public PingExtension()
		{
		}

	}
}
