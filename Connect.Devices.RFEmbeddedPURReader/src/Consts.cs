/*
 * Holds the frame header text, its byte form in StartBytes, and constants named for the command,
 * length, payload and checksum starts.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
    public class Consts
    {
        public const string Header = "RFE";
        public const byte CommandStart = 1;
        public const byte LengthStart = 2;
        public const byte PayloadStart = 3;
        public const byte ChecksumStart = 4;
        

        public static byte[] StartBytes = BinTools.GetBytesFromString( Header );
    }
}
