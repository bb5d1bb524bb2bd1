using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Connect.Tools;

namespace Connect.Core.Windows
{
    public static class PingExtension
    {
        [DllImport("Ws2_32.dll")]
        private static extern Int32 inet_addr(String ip);

        [DllImport("Iphlpapi.dll")]
        private static extern Int32 SendARP(Int32 dest, Int32 host, ref Int64 mac, ref Int32 len);

        /// <summary>
        /// Returns the MAC Adresss of the remote side.
        /// </summary>
        /// <param name="ping">A System.Net.NetworkInformation.Ping object.</param>
        /// <param name="remoteIP">A remote IPAdress</param>
        /// <returns>The remote MAC Adress or a special String, if failed.</returns>
        public static string GetRemoteMAC(this Ping ping, string remoteIP)
        {
            // inet_addr returns the IPv4 address in network byte order, which is the form SendARP
            // takes.
            Int32 ipInt = inet_addr(remoteIP);

            try
            {
                Int64 macInt = 0;
                // Size in bytes of the MAC buffer passed in. The Int64 holds eight bytes, so only
                // the low six are kept below.
                Int32 length = 6;
                SendARP(ipInt, 0, ref macInt, ref length);

                // SendARP fills the six MAC bytes in wire order from the lowest byte of macInt up.
                byte[] mac = BinTools.SubBytes(BitConverter.GetBytes(macInt), 0, 6);

                string result = BinTools.GetHexString(mac);

                return result;
            }
            catch (Exception)
            {
                // Six zero bytes written as twelve hex digits.
                return "000000000000";
            }
        }
    }
}
