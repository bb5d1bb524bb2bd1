using System;
using System.Linq;
using System.Text;

namespace Connect.Tools
{
    /// <summary>
    /// Utility class handling strings
    /// </summary>
    public class StringUtil
    {
        /// <summary>
        /// Returns a string build of the value of a byte.
        /// </summary>
        public static string GetBitString(ulong value, int length, bool lsbFirst, bool insertSpaces, bool addBitNumbers)
        {
            // Builds length digits, with bit 0 as the least significant bit. Value 5 with length 4
            // gives "0101" MSB first, or "1010" LSB first.
            StringBuilder sb = new StringBuilder();

            string space = "";
            // The separator is one space up to 8 bits. From 9 bits on it is two spaces, but only
            // when bit numbers are shown; otherwise it is empty, so insertSpaces alone adds
            // nothing.
            if (addBitNumbers || insertSpaces)
            {
                if (length < 9)
                {
                    space = " ";
                }
                else if (addBitNumbers)
                {
                    space = "  ";
                }
            }

            // Shifting 1UL supports bit positions 0..63 of the ulong.
            for (int i = 0; i < length; i++)
            {
                if (lsbFirst == true)
                {
                    sb.Append(((value & (1UL << (i))) != 0) ? "1" : "0");
                }
                else
                {
                    sb.Append(((value & (1UL << ((length - 1) - i))) != 0) ? "1" : "0");
                }

                if (insertSpaces == true)
                {
                    sb.Append(space);
                }
            }

            // The second line prints two-digit bit numbers, ascending for LSB first and descending
            // for MSB first.
            if (addBitNumbers == true)
            {
                sb.Append("\n");

                for (int i = length - 1; i >= 0; i--)
                {
                    if (lsbFirst == true)
                    {
                        sb.Append((length - i - 1).ToString("D02"));
                        sb.Append(" ");
                    }
                    else
                    {
                        sb.Append(i.ToString("D02"));
                        sb.Append(" ");
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Overloads all end in the byte[] form below. The ones taking start and length first cut
        /// that range through DataBuffer.
        /// </summary>
        public static string ToHumanReadable(string data)
        {
            int t, tl;
            return ToHumanReadable(BinTools.GetBytesFromString(data), 0, out t, out tl);
        }

        public static string ToHumanReadable(byte[] data)
        {
            int t, tl;
            return ToHumanReadable(data, 0, out t, out tl);
        }

        public static string ToHumanReadable(byte[] data, int start, int length)
        {
            int t, tl;
            DataBuffer dbu = new DataBuffer(data);
            return ToHumanReadable(dbu.GetContent(start, length), 0, out t, out tl);
        }

        public static string ToHumanReadable(byte[] data, int start, int length, int sourceIndex, out int targetIndex, out int targetIndexLength)
        {
            DataBuffer dbu = new DataBuffer(data);
            return ToHumanReadable(dbu.GetContent(start, length), sourceIndex, out targetIndex, out targetIndexLength);
        }

        public static string ToHumanReadable(string data, int sourceIndex, out int targetIndex, out int targetIndexLength)
        {
            return ToHumanReadable(BinTools.GetBytesFromString(data), sourceIndex, out targetIndex, out targetIndexLength);
        }

        /// <summary>
        /// Returns the string build of the byte values. Values that are printable chars aren't replaced. 
        /// Non printable chars are replaced with following format '0xNN' e.g. 0x55.
        /// This method returns also the current position of the target char (parameter targetIndex). 
        /// This is helpful when printing marker lines using the sorucece data byte array.
        /// The parameter sourceIndex is the start position of the string, as the string can contain non prinatble chars too.
        /// You can ignore these bytes, so the string starts at the position you need.
        /// </summary>
        public static string ToHumanReadable(byte[] data, int sourceIndex, out int targetIndex, out int targetIndexLength)
        {
            // Example: bytes 'A','B',0x01 give "AB 0x01". Runs of printable characters are joined,
            // and every other piece is prefixed with a space unless it is the first piece.
            targetIndex = 0;
            targetIndexLength = 0;

            StringBuilder sb = new StringBuilder();
            bool isCurrentPrintable = false;
            bool isLastPrintable;
            string s = "";
            int delta = 0;
            // An empty array gives an empty string with targetIndex and targetIndexLength set to
            // 0.
            for (int i = 0; i < data.Length; i++)
            {
                isLastPrintable = isCurrentPrintable;
                // Each byte is cast straight to a char, so a byte matches only if it equals a
                // character code in this list.
                if ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZäÄöÖüÜ0123456789^°!\"§$%&/{([)]=}ß?\\´`+*~#',;.:-_<>|@ ".IndexOf((char)data[i]) >= 0)
                {
                    isCurrentPrintable = true;
                    if (isLastPrintable == true || sb.Length == 0)
                    {
                        s = ((char)data[i]) + "";
                    }
                    else
                    {
                        s = " " + ((char)data[i]);
                    }
                }
                else
                {
                    if (isLastPrintable == true || sb.Length > 0)
                    {
                        s = " 0x" + data[i].ToString("X02");
                    }
                    else
                    {
                        s = "0x" + data[i].ToString("X02");
                    }
                    isCurrentPrintable = false;
                }

                sb.Append(s);

                // Adds up output lengths until the source position is reached. delta removes the
                // extra characters that hex pieces add, so the test stays in source units. For "AB
                // 0x01" with sourceIndex 2, targetIndex is 2 and targetIndexLength is 1.
                if (targetIndex - delta < sourceIndex)
                {
                    targetIndexLength = s.Length;
                    targetIndex = (targetIndex + s.Length);
                    if(s.Length > 1)
                    {
                        delta += s.Length - 1;
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a text marker consisting of whitespaces (used as index pointer for index to length) and "^" char.
        /// Used to mark texts in output streams for logging.
        /// </summary>
        public static string BuildTextMarker(int index, int length)
        {
            // Example: index 3 and length 2 give "   ^^". Zero or negative counts add nothing.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < index; i++)
            {
                sb.Append(" ");
            }

            for (int i = 0; i < length; i++)
            {
                sb.Append("^");
            }

            return sb.ToString();
        }
    }
}
