/*
 * Bit flags for IP address family choices; values can be combined.
 */
namespace Connect.Core.Windows.IO.Transport
{
    [System.Flags]
    public enum EResolveAdressesPolicy
    {
        Any = 1, 
        IPV4 = 2,
        IPV6 = 4,
        IPV4Preferred = 8,
        IPV6Preferred = 16
    }
}
