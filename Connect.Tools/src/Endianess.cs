/*
 * Byte order choice. BigEndian is 0, so an unset field defaults to big-endian.
 */
namespace Connect.Tools
{
    public enum Endianess
    {
        BigEndian = 0,
        LittleEndian = 1,
    }
}
